using System.ComponentModel;
using System.Windows;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Authentication;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.ViewModels;
using Torritix.RALVORIA.ImageUploader.Client.Properties;

namespace Torritix.RALVORIA.ImageUploader.Client 
{
    public partial class MainWindow
    {
        // blocks closing. this is meant for processes like the EULA where we don't want to cancel the entire app
        public static bool BlockClose;
        // If user tries to exit out of app when scan is in progress
        public static bool InScan;

        public MainWindow()
        {
            InitializeComponent();
            InitializeSupportLinks();
        }

        private void InitializeSupportLinks()
        {
            SupportLinks.DataContext = new SupportLinksViewModel();
        }

        /// <summary>
        /// BlockClose takes precedence over the scan prompt. If the user answers No during a scan,
        /// nothing is aborted and the session stays open.
        /// </summary>
        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // blocks closing the app
            if (BlockClose)
            {
                // only show critical warning during forced closing
                MessageBox.Show(Properties.Resources.c_CantCloseMessage, Properties.Resources.c_CantCloseCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                e.Cancel = true;
            }
            else
            {
                // If trying to close while scanning, show warning
                if (InScan)   
                {
                    // The default button is No, so pressing Enter keeps the scan running.
                    var answer = MessageBox.Show(Properties.Resources.c_MainWindow_CloseDuringScanWarning, Properties.Resources.c_MainWindow_CloseDuringScanWarningCaption, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                    if (answer == MessageBoxResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                InternalLogger.LogInfo("Application", "Main Window closing");
                // The scan is aborted before the session closes.
                HybirViewModel.Abort();

                TryCloseSession();
            }
        }

        /// <summary>
        /// A failure while closing the session is ignored so that it cannot stop the app from
        /// shutting down.
        /// </summary>
        private void TryCloseSession()
        {
            try
            {
                using (var gateway = new AuthenticationGateway())
                {
                    gateway.CloseSession();
                }
            }
            catch
            {
                // ignoring exceptions while webservice is closing client session
            }
        }
   }
}
