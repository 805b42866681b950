/*
 * Backs the licence agreement page: it shows the stored EULA document and either records
 * acceptance or closes the application.
 */
using Torritix.RALVORIA.ImageUploader.Client.Core;
using Torritix.RALVORIA.ImageUploader.Client.Core.Common;
using Torritix.RALVORIA.ImageUploader.Client.Core.Repository;
using System.Windows;
using System.Windows.Input;


namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    public class EULAViewModel : BaseViewModel
    {
        public EULAViewModel()
        {
            PageHeader = Properties.Resources.c_EULAControl_PageHeader;
        }

        /// <summary>
        /// Loaded on first read from the repository entry named EULA, then kept for later reads.
        /// </summary>
        private object _pageContent;
        public object PageContent
        {
            get
            {
                if (_pageContent == null)
                {
                    var dwcr = new DocumentWindowContentRepository();
                    var dwc = dwcr.GetByName("EULA");
                    _pageContent = dwc.Content;
                }
                return _pageContent;
            }
        }

        private string _pageHeader;
        public string PageHeader
        {
            get { return _pageHeader; }
            set { _pageHeader = value; }
        }

        /// <summary>
        /// Both commands can always run, and each read builds a new command object.
        /// </summary>
        public ICommand AcceptCommand
        {
            get
            {
                return new RelayCommand(action => Accept(), param => true);
            }
        }

        public ICommand DeclineCommand
        {
            get
            {
                return new RelayCommand(action => Decline(), param => true);
            }
        }

        /// <summary>
        /// Writes the acceptance file first, then sets the accepted flag on the main view model.
        /// </summary>
        private void Accept()
        {
            Eula.GenerateNewEulaAcceptanceFile();
            
            MainApplicationViewModel.Instance.EULAAccepted = true;
        }

        /// <summary>
        /// Declining ends the application and records nothing.
        /// </summary>
        private void Decline()
        {
            System.Windows.Application.Current.Shutdown();
        }
    }
}
