using System;
using System.Collections.Generic;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using System.Windows;
using System.Linq;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Authentication;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Settings;
using Torritix.RALVORIA.ImageUploader.Client.Core.Global;
using Torritix.RALVORIA.ImageUploader.Client.Core.Workflow;
using System.Windows.Input;
using Torritix.RALVORIA.ImageUploader.Client.Core;
using System.ComponentModel;
using System.Windows.Threading;
using System.Diagnostics;

namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    /// <summary>
    /// Helper class that manages the work on the Login page
    /// </summary>
    public class LoginViewModel : PageViewModelBase, IDataErrorInfo
    {
        private string _userName;
        private string _password;
        private bool _validated;
        private Dictionary<string, string> _errors = new Dictionary<string, string>();
        #region Public Methods

        /// <summary>
        /// Overridden Activate method that hides the Refresh button while the user is on this page
        /// </summary>
        public override void Activate()
        {
            // Refresh is hidden on this page and shown again in Deactivate.
            ChangeButtonState(WorkFlowButton.Refresh, false);
            base.Activate();
        }

        /// <summary>
        /// Overridden Deactivate method that shows the Refresh button while the user is on any other page besides this one
        /// </summary>
        public override void Deactivate()
        {
            ChangeButtonState(WorkFlowButton.Refresh, true);
            base.Deactivate();
        }

        /// <summary>
        /// Resets the view model back to its initial state
        /// </summary>
        public override void Reset()
        {
            _validated = false;
            _errors.Clear();
            // Clears the login result and both fields, then stops the keep-alive timer that a
            // successful login started.
            ProjectData.LoginSuccessful = false;
            UserName = string.Empty;
            Password = string.Empty;
            MainApplicationViewModel.Instance.StatusBarText = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_MainApplicationViewModel_StatusBarText;

            long elapsed = MainApplicationViewModel.Instance.ClientSessionKeepAliveStop();
            InternalLogger.LogDebug("Login", "Client Session KeepAlive Ticks: {0}", elapsed);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Validation overriden property used with the "Next" button is pressed
        /// This "Next" button is actually a "Login" button on this page.
        /// </summary>
        public override bool ValidateMoveNext
        {
            get
            {
                // Attempt to login to GPT
                bool returnValue = Login();
                if (returnValue)
                {
                    // The setting is read as long and cast to int; values above int.MaxValue
                    // overflow.
                    int keepAliveInterval = (int)new SettingsGateway().GetSettings<long>("ClientSessionKeepAliveInterval");
                    MainApplicationViewModel.Instance.ClientSessionKeepAliveStart(keepAliveInterval);
                }
                else
                {
                    InternalLogger.LogInfo("Login", "Login Failed for:{0}", UserName);
                }
                
                return returnValue;
            }
        }

        /// <summary>
        /// Overriden NextButtonText property that sets the button text to "Log In"
        /// </summary>
        public override string NextButtonText
        {
            get
            {
                return Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_LoginPage_LoginButtonText;
            }
        }

        /// <summary>
        /// Property which contains the username that was entered
        /// </summary>
        public string UserName
        {
            get
            {
                return _userName;
            }

            set
            {
                if (_userName != value)
                {
                    // The value is trimmed after the check, so a value differing only by
                    // whitespace still raises change events; a null value throws here.
                    _userName = value.Trim();
                    ClearErrorForColumn("UserName");
                    OnPropertyChanged("UserName");
                    OnPropertyChanged("StatusVisible");
                }
            }
        }

        /// <summary>
        /// Property which contains the password that was entered
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                if (_password != value)
                {
                    _password = value;
                    ClearErrorForColumn("Password");
                    OnPropertyChanged("Password");
                    OnPropertyChanged("StatusVisible");
                }
            }
        }

        /// <summary>
        /// Command for forgot password link.
        /// </summary>
        public ICommand ForgotPasswordCommand
        {
            get
            {
                // A new command is created on each get.
                return new RelayCommand(action => ForgotPasswordLink(), predicateAction => true);
            }
        }

        /// <summary>
        /// Text for link.
        /// </summary>
        public string ForgortPasswordText
        {
            get
            {
                return Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_ForgotPasswordText;
            }
        }

        /// <summary>
        /// Property which determines the visibility of the login progress and status messages based on MainWindowViewModel
        /// </summary>
        public bool StatusVisible
        {
            get
            {
                if (InDesignMode)
                {
                    // If the app is in design mode, show the login failed message, so the grid is visible in Blend/Visual Studio
                    return true;
                }
                if (ProjectData == null)
                {
                    return false;
                }

                // A failed login shows only after field validation has passed; a login that ended
                // in an exception leaves LoginSuccessful as it was.
                bool validationFailureDetected = _errors.Count > 0 ||
                    _validated && ProjectData.LoginSuccessful.HasValue && !ProjectData.LoginSuccessful.Value;
                
                if (validationFailureDetected)
                {
                    // Raised from the getter so the bound message refreshes whenever the status is
                    // shown.
                    OnPropertyChanged("StatusMessage");
                }
                return validationFailureDetected;
            }
        }

        /// <summary>
        /// Property which determines the message that is shown when login progress or status occurs based on
        ///  MainWindowViewModel
        /// </summary>
        public string StatusMessage
        {
            get
            {
                    // With no field errors, the message is the generic login failure text.
                    if (string.IsNullOrEmpty(Error))
                    {
                        return Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_LoginPage_LoginFailedLabelText;
                    }

                return Error;
            }
        }
        public bool EnterKeyPressed
        {
            set
            {
                // Any assigned value triggers Next; the value itself is ignored.
                OnWorkCompleted(WorkState.FinishNext);
            }
        }

        #endregion

        #region Private Methods

        private void ForgotPasswordLink()
        {
            try
            {
                string country = ProjectData.Location.CountryCode; // This is the getting Location from Client Login Page Not GPT
                string lang = MainApplication.CultureManager.CurrentCulture.TwoLetterISOLanguageName; //This is getting the Language Locale from Available strings.resx in ClienLibrary

               // The configured URL format takes the country code as {0} and the language as {1}.
               string forgotPasswordUrl = string.Format(Torritix.RALVORIA.ImageUploader.Client.Core.Configuration.ForgotPasswordUrl.Url, country, lang);

                
                Process proc = new Process
                {
                    StartInfo = new ProcessStartInfo(forgotPasswordUrl) { UseShellExecute = true }
                };
                // Launching the URL string uses the shell's default handler; failures are only
                // logged.
                proc.Start();
            }
            catch (Exception)
            {             
                InternalLogger.LogError("ForgotPassword", 1008,"Could not launch forgot password link.");
            }
        }

        /// <summary>
        /// Validates the UserName and Password fields and logs the user into the web service
        /// </summary>
        /// <returns>True if the login succeeded, false otherwise.</returns>
        private bool Login()
        {
            try
            {
                // The wait cursor is reset in finally, so it is cleared on every exit path.
                Mouse.OverrideCursor = Cursors.Wait;
                AuthenticationGateway gtwy = new AuthenticationGateway() ;
                _validated = ValidateFields();

                if (!_validated)
                {
                    return false;
                }

                // The e-mail is stored even when authentication fails.
                ProjectData.LoginSuccessful = gtwy.AuthenticateUser(UserName, Password, ProjectData.Location.CountryCode);
                ProjectData.MyAccountEmail = UserName;
                OnPropertyChanged("StatusVisible");
                if (ProjectData.LoginSuccessful == true)
                {
                    MainApplicationViewModel.Instance.StatusBarText = string.Format("{0}  {1}", Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_LoginViewModel_User, UserName);
                }

                // The password is cleared after each attempt so it is not kept in the view model.
                Password = string.Empty;
                // .Value throws if the gateway returned null; the catch then turns that into
                // false.
                return ProjectData.LoginSuccessful.Value;
            }
            catch (Exception ex)
            {
                InternalLogger.LogError("Login", 1007,"Error logging in.",ex );
                OnPropertyChanged("StatusVisible");
            }
            finally
            {
                 Mouse.OverrideCursor = null;
            }
            return false;
        }

        /// <summary>
        /// Validates the UserName and Password fields.  This is used when the user hits the "Login" button.
        /// </summary>
        /// <returns>True if everything is valid, false otherwise.</returns>
        private bool ValidateFields()
        {
            // Cleared first so that Add cannot throw on duplicate keys from an earlier attempt.
            _errors.Clear();
            // Validate the user name is filled in
            if (string.IsNullOrEmpty(UserName))
            {
                _errors.Add("UserName", Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_LoginPage_LoginFailedNoUserNameText);
            }

            // Validate the password is filled in
            if (string.IsNullOrEmpty(Password))
            {
                _errors.Add("Password", Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_LoginPage_LoginFailedNoPasswordText);
            }

            // Notify the status bar that data has changed (if we don't, the first validation after showing the
            // page does not work)
            OnPropertyChanged("UserName");
            OnPropertyChanged("Password");
            OnPropertyChanged("StatusVisible");
            return _errors.Count == 0;
        }

        #endregion

        #region Private Properties

        private void ClearErrorForColumn(string columnName)
        {
            if (_errors.ContainsKey(columnName))
            {
                _errors.Remove(columnName); 
            }
        }
        #endregion
        #region IDataErrorInfo Members

        public string Error
        {
            get
            { 
            if (_errors.Count > 0)
            {
               // Dictionary order is not guaranteed, so which of two errors shows is not fixed.
               return _errors.Values.First();
            }
            else
            {
                return null;
            }
            }
        }

        public string this[string columnName]
        {
            get
            {
                if (_errors.ContainsKey(columnName))
                {
                    return _errors[columnName]; 
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        #endregion
    }
}
