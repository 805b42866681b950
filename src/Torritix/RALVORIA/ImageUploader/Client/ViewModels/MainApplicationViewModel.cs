/*
 * Shell view model for the main window. It builds version and title strings from resources and
 * chooses which stage shows (EULA, connectivity check or wizard) from two flags. It also runs a
 * dispatcher timer that sends session heartbeats once login has succeeded, and exposes a busy
 * indicator. The constructor stores itself in the static Instance, which the static busy-indicator
 * methods depend on, so a view model must exist before they are called.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Torritix.RALVORIA.ImageUploader.Client.Core.Common;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Authentication;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Client.Properties;
using Torritix.RALVORIA.ImageUploader.Library.Gateway;

namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    public class MainApplicationViewModel : BaseViewModel
    {
        #region fields
        private readonly ProjectData _projectData = new ProjectData();
        private ApplicationVersion _version;
        private string _statusText;
        private bool _eulaAccepted = true; //EULA accepted
        private bool _connectivityCheckComplete;
        private bool _blockConnectivityCheck; // controls whether Connectivity test window can be shown
        private long _clientSessionKeepAliveTicks = 0; // tracks number of ticks since keep alive started
        private DispatcherTimer _clientSessionKeepAlive = null; // Dispatcher to send keep alive call to services
        #endregion

        /// <summary>
        /// Holds the most recently constructed view model; it is null until the first constructor
        /// runs.
        /// </summary>
        public static MainApplicationViewModel Instance;

        #region constructors
        public MainApplicationViewModel()
        {
            Instance = this;
            _version = new ApplicationVersion { ClientVersion = MainApplication.ClientVersion, UploaderVersion = MainApplication.HybirVersion };

            StatusBarText = Resources.c_MainApplicationViewModel_StatusBarText;
        }
        #endregion
        #region public methods

        /// <summary>
        /// interval is in minutes, because the TimeSpan takes hours, minutes and seconds; interval
        /// 5 gives a 00:05:00 period. The tick counter is reset here, not in Stop.
        /// </summary>
        public bool ClientSessionKeepAliveStart(int interval)
        {
            bool sessionMaintainerStarted = false;
            // At ApplicationIdle priority a tick runs only when the dispatcher has no
            // higher-priority work, so a heartbeat can fire later than the interval.
            _clientSessionKeepAlive = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
            sessionMaintainerStarted = _clientSessionKeepAlive != null;
            if (sessionMaintainerStarted)
            {
                int hour = 0;
                int sec = 0;
                _clientSessionKeepAliveTicks = 0;
                _clientSessionKeepAlive.Tick += new EventHandler(_clientSessionKeepAlive_Tick);
                _clientSessionKeepAlive.Interval = new TimeSpan(hour, interval, sec);
                _clientSessionKeepAlive.Start();
            }
            return sessionMaintainerStarted;
        }
  
        /// <summary>
        /// Stops and drops the timer, then returns the tick count it reached. Without a running
        /// timer it just returns the current count.
        /// </summary>
        public long ClientSessionKeepAliveStop()
        {
            if (_clientSessionKeepAlive != null)
            {
                _clientSessionKeepAlive.Stop();
            }
            _clientSessionKeepAlive = null;
            return _clientSessionKeepAliveTicks;
        }

        #endregion

        #region private methods

        // Send keep alive call to web application 
        private void _clientSessionKeepAlive_Tick(object sender, EventArgs e)
        {
            // check if global login was successful
            if (ProjectData.LoginSuccessful.HasValue && ProjectData.LoginSuccessful.Value)
            {
                // Session-expired and invalid-client failures tell the user and shut the
                // application down. Any other exception is only logged, and the timer keeps
                // firing.
                try
                {
                    var gateway = new AuthenticationGateway();
                    gateway.SendHeartbeat();
                }
                catch (InvalidSessionException sessionException)
                {
                    MessageBox.Show(Resources.c_WorkflowControl_SessionExpiredText, Resources.c_WorkflowControl_SessionExpiredCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    InternalLogger.LogError("SessionKeepAlive", 4000, "Error in keep alive call due to ivnalid session.", sessionException);
                    Application.Current.Shutdown();
                }
                catch (InvalidClientAccessException clientAccessException)
                {
                    MessageBox.Show(Resources.c_WorkflowControl_InvalidClientText, Resources.c_WorkflowControl_InvalidClientCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    InternalLogger.LogError("SessionKeepAlive", 4000, "Error in keep alive call due to ivnalid client.", clientAccessException);
                    Application.Current.Shutdown();
                }
                catch (Exception ex)
                {
                    // for any other exceptions
                    InternalLogger.LogError("SessionKeepAlive", 4000, "Error in session keep alive call.", ex);
                }
            }
            // increase ticks count
            if (_clientSessionKeepAliveTicks < long.MaxValue)
                _clientSessionKeepAliveTicks++;
        }
        #endregion

        #region member properties

        /// <summary>
        /// Each version string is its resource label, two spaces, then the value captured from
        /// MainApplication in the constructor.
        /// </summary>
        public string ClientVersion { get { return Resources.c_MainApplicationViewModel_ClientVersion + "  " + _version.ClientVersion; } }
        public string UploaderVersion { get { return Resources.c_MainApplicationViewModel_UploaderVersion + "  " + _version.UploaderVersion; } }
        public string ApplicationTitle { get { return Resources.c_MainApplicationViewModel_ApplicationTitle; } }
        public string WindowTitle { get { return Resources.c_MainApplicationViewModel_WindowTitle; } }
        public string StatusBarText
        {
            get { return _statusText; }
            set
            {
                // Notifies only on a real change, so assigning the same text twice raises no
                // PropertyChanged.
                if (value != _statusText)
                {
                    _statusText = value;
                    OnPropertyChanged(nameof(StatusBarText));
                }
            }
        }
        /// <summary>
        /// Project data on global level being used across app 
        /// </summary>
        public ProjectData ProjectData
        {
            get { return _projectData; }
        }

        /// <summary>
        ///     Sets whether the EULA was accepted.
        /// </summary>
        public bool EULAAccepted
        {
            // Only a change of value acts. Setting false shows the EULA and hides the connectivity
            // check and wizard. Setting true again clears the block, so the check shows until
            // ConnectionCheckComplete is set.
            set
            {
                if (_eulaAccepted != value)
                {
                    _eulaAccepted = value;
                    _blockConnectivityCheck = !value;
                    OnPropertyChanged(nameof(EULAVisibility));
                    OnPropertyChanged(nameof(ConnectionCheckVisibility));
                    OnPropertyChanged(nameof(WizardVisibility));
                }
            }
        }

        public bool ConnectionCheckComplete
        {
            set
            {
                if (_connectivityCheckComplete != value)
                {
                    _connectivityCheckComplete = value;
                    OnPropertyChanged(nameof(ConnectionCheckVisibility));
                    OnPropertyChanged(nameof(WizardVisibility));
                }
            }
        }
        
        /// <summary>
        /// Accepted and incomplete gives the connectivity check; accepted and complete gives the
        /// wizard; not accepted gives only the EULA. Because the block is only set while the EULA
        /// is unaccepted, at most one of the three is true.
        /// </summary>
        public bool ConnectionCheckVisibility => _eulaAccepted && !_connectivityCheckComplete && !_blockConnectivityCheck;
        public bool WizardVisibility => _eulaAccepted && _connectivityCheckComplete;
        public bool EULAVisibility => !_eulaAccepted;

        /// <summary>
        /// These are plain auto-properties that raise no notifications, so the static methods below
        /// raise PropertyChanged for them explicitly.
        /// </summary>
        public bool IsBusy { get; set; }
        public string BusyContent { get; set; }
        public TimeSpan DisplayAfter { get; set; }

        #endregion

        #region public methods

        /// <summary>
        /// waitSeconds becomes a seconds-only TimeSpan, so 3 gives 00:00:03. IsBusy is notified
        /// after the text and delay.
        /// </summary>
        public static void SetBusyIndicator(string text, int waitSeconds = 0)
        {
            Instance.BusyContent = text;
            Instance.DisplayAfter = new TimeSpan(0, 0, waitSeconds);
            Instance.IsBusy = true;

            Instance.OnPropertyChanged(nameof(BusyContent));
            Instance.OnPropertyChanged(nameof(DisplayAfter));
            Instance.OnPropertyChanged(nameof(IsBusy));
        }

        /// <summary>
        /// Only clears IsBusy; BusyContent and DisplayAfter keep their last values until the next
        /// SetBusyIndicator call.
        /// </summary>
        public static void ClearBusyIndicator()
        {
            Instance.IsBusy = false;
            Instance.OnPropertyChanged(nameof(IsBusy));
        }

        #endregion
	}
}
