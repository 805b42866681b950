/*
 * Asks the ConnectivityCheckViewModel in the DataContext to start its check on the first render,
 * then renders as usual. The flag field makes sure the attempt happens only once.
 */
using System.Windows.Media;
using Torritix.RALVORIA.ImageUploader.Client.ViewModels;

namespace Torritix.RALVORIA.ImageUploader.Client.Controls
{
    /// <summary>
    /// Interaction logic for ConnectivityCheckControl.
    /// Starts the connectivity check the first time the control is rendered.
    /// </summary>
    public partial class ConnectivityCheckControl
    {
        #region Constructors and Destructors

        public ConnectivityCheckControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Protected Methods

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The flag is set even when the DataContext is not a ConnectivityCheckViewModel, so a
            // DataContext assigned after the first render never gets StartCheck called.
            if (_connectivityCheckStarted == false)
            {
                var viewModel = DataContext as ConnectivityCheckViewModel;
                if (viewModel != null) viewModel.StartCheck();
                _connectivityCheckStarted = true;
            }
            base.OnRender(drawingContext);
        }

        #endregion

        #region Private Fields

        private bool _connectivityCheckStarted;

        #endregion

    }
}
