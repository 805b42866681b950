/*
 * Boots the client through the Visual Basic single-instance host. The first launch forces TLS 1.2,
 * then builds and runs MainApplication inside OnStartup. Later launches hand their command-line
 * arguments to that running instance instead of starting a second copy.
 */
using System.Linq;

namespace Torritix.RALVORIA.ImageUploader.Client
{
    public class ApplicationLoader : Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase
    {
        MainApplication _app;
        public ApplicationLoader()
        {
            // With single-instance mode on, a second launch never reaches OnStartup; the base
            // class routes its command line to OnStartupNextInstance in the first process.
            this.IsSingleInstance = true;
        }

        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs eventArgs)
        {
            Core.Logging.InternalLogger.LogDebug("ApplicationLoader", "Launching application.");

            // force .NET to use TLS 1.2.
            System.Net.ServicePointManager.SecurityProtocol =
                System.Net.SecurityProtocolType.Tls12;

            _app = new MainApplication();
            _app.InitializeComponent();
            _app.Run();
            // _app.Run() blocks until the WPF application ends. Returning false then stops the
            // base class from entering its own Windows Forms run loop.
            return false;
        }

        protected override void OnStartupNextInstance(Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventArgs eventArgs)
        {
            Core.Logging.InternalLogger.LogDebug("ApplicationLoader", "Next instance startup requested.");

            // A repeat launch with no arguments is only logged.
            if (eventArgs.CommandLine.Count > 0)
            {
                var args = eventArgs.CommandLine.ToArray();
                Core.Logging.InternalLogger.LogDebug("ApplicationLoader", "Applying {0} new arguments.", args.Length);
                _app.LoadCommandLineArguments(args);
            }
        }
    }
}
