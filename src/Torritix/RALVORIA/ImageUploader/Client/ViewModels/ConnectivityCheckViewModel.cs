/*
 * Runs the startup connectivity check as an ordered list of steps: get the location, validate it,
 * then check the client version. StartCheck clears the error text and runs CheckConnectivity on a
 * background task. That loop runs each step's command, retries a step that fails, and records each
 * state change through SetStepState, which raises a Steps change so the view reads the list again.
 * The first step saves the location in the shared project data and the two later steps read it, so
 * the order of the steps matters. The result is stored in _checkCompleted and on the main
 * application view model, and a passed check turns the retry command off.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torritix.RALVORIA.ImageUploader.Client.Core.ExceptionHandling;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Download;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.GeoLocation;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Reflection;
using Torritix.RALVORIA.ImageUploader.Client.Core;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Torritix.RALVORIA.ImageUploader.Client.Properties;

namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    public class ConnectivityCheckViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only when a check finishes its loop: true when every step is Complete. Once it is
        /// true, CanStartCheck disables RetryCommand.
        /// </summary>
        private bool _checkCompleted;
        /// <summary>
        /// Builds the three steps in run order, each starting NotRun with the not-run icon. Each
        /// step uses CheckPreviousStepState as its gate, and CheckConnectivity calls that gate with
        /// the index of the step before. The constructor calls this method, and the image paths are
        /// already set by then because field initializers run before the constructor body.
        /// </summary>
        private void SetupSteps()
        {
            _steps = new List<StepDetail>
                         {
                             new StepDetail
                                 {
                                     Text = Resources.c_ConnectivityCheckViewModel_GetLocation,
                                     State = StepState.NotRun,
                                     Command = GetLocation,
                                     CanExecute = CheckPreviousStepState,
                                     ImageSource = _notRunImageSource
                                 },
                             new StepDetail
                                 {
                                     Text = Resources.c_ConnectivityCheckViewModel_LocationValidation,
                                     State = StepState.NotRun,
                                     Command = ValidateLocation,
                                     CanExecute = CheckPreviousStepState,
                                     ImageSource = _notRunImageSource
                                 },
                             new StepDetail
                                 {
                                     Text = Resources.c_ConnectivityCheckViewModel_VersionCheck,
                                     State = StepState.NotRun,
                                     Command = CheckClientVersion,
                                     CanExecute = CheckPreviousStepState,
                                     ImageSource = _notRunImageSource
                                 }

                         };
        }

        public ConnectivityCheckViewModel()
        {
            SetupSteps();
        }

        private readonly string _notRunImageSource = "/Images/NotRun.png";
        private readonly string _runningImageSource = "/Images/Running.png";
        private readonly string _failedImageSource = "/Images/Failed.png";
        private readonly string _passedImageSource = "/Images/Passed.png";

        private List<StepDetail> _steps;
        /// <summary>
        /// Each read wraps _steps in a new collection, so a Steps change makes the view bind to a
        /// fresh copy holding the same StepDetail objects that SetStepState changed.
        /// </summary>
        public ObservableCollection<StepDetail> Steps
        {
            get { return new ObservableCollection<StepDetail>(_steps); }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            // Only a real change does anything. The visibility becomes Hidden for null or empty
            // text and Visible otherwise, and both properties are raised. For example, StartCheck
            // assigning an empty string over a null message counts as a change and hides the error
            // area.
            set
            {
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    _errorMessageVisibility = string.IsNullOrEmpty(_errorMessage) ? Visibility.Hidden : Visibility.Visible;
                    OnPropertyChanged("ErrorMessage");
                    OnPropertyChanged("ErrorMessageVisibility");
                }
            }
        }

        /// <summary>
        /// Only the ErrorMessage setter changes this field. Before any message is set it holds the
        /// enum's default value, Visible.
        /// </summary>
        private Visibility _errorMessageVisibility;
        public Visibility ErrorMessageVisibility
        {
            get { return _errorMessageVisibility; }
        }

        public ICommand RetryCommand
        {
            get
            {
                return new RelayCommand(act => StartCheck(),
                                        chk => CanStartCheck());
            }
        }

        /// <summary>
        /// Steps run in list order. A step whose gate fails is not run; the check is marked failed
        /// and the loop moves on to the next step.
        /// </summary>
        private void CheckConnectivity()
        {
            try
            {
                bool stepReturnValue;
                bool overallSuccess = true;
                bool repeat = false;
                // Counts failures in a row and is shared by all steps. It goes back to zero only
                // when a step succeeds.
                int retriesCount = 0;
                
                Stopwatch stopwatch = new Stopwatch(); 
                for (int i = 0; i < _steps.Count; i++)
                {
                    if (_steps[i].CanExecute(i - 1))
                    {
                        SetStepRunning(i);
                        stepReturnValue = false;
                        // An exception from a step is logged and leaves stepReturnValue false, so
                        // it is handled like a failed result and retried.
                        try
                        {
                            InternalLogger.LogDebug("CheckConnectivity", "Starting check: {0}", _steps[i].Text);
                            stopwatch.Restart();
                            stepReturnValue = _steps[i].Command();
                            stopwatch.Stop();
                        }
                        catch (Exception ex)
                        {
                            InternalLogger.LogError("CheckConnectivity", 1003, "Error in application startup check.", ex);
                        }
                        finally
                        {
                            InternalLogger.LogDebug("CheckConnectivity", string.Format("Check {0} took {1} milliseconds", _steps[i].Text, stopwatch.ElapsedMilliseconds), true, false);
                        }

                        if (stepReturnValue)
                        {
                            SetStepComplete(i);
                            repeat = false;
                            retriesCount = 0;
                        }
                        else
                        {
                            // A failure marks the step Failed. The first and second failures bring
                            // retriesCount to 1 and 2 and set repeat. The third brings it to 3,
                            // sets the default error text only if no step has set its own, and
                            // ends the loop.
                            retriesCount++;

                            SetStepFailed(i);
                            if (retriesCount < 3)
                            {
                                repeat = true;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(ErrorMessage))
                                {
                                    ErrorMessage = Resources.c_ConnectivityCheckViewModel_ExceptionErrorMessage;
                                }
                                overallSuccess = false;
                                break;//halt checking and print error (if not already defined)
                            }
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(ErrorMessage))
                        {
                            ErrorMessage = Resources.c_ConnectivityCheckViewModel_ExceptionErrorMessage;
                        }
                        overallSuccess = false;
                    }
                    // Stepping i back cancels the loop's i++, so the same step runs again.
                    if(repeat)
                        i--;

                    // Waits half a second after every pass, retries included.
                    System.Threading.Thread.Sleep(500);
                }

                // The loop result and the state of every step must both agree. A step skipped by
                // its gate never reaches Complete, so it also makes the result false.
                MainApplicationViewModel.Instance.ConnectionCheckComplete = (_checkCompleted = (overallSuccess &&
                    (!_steps.Any(s => s.State != StepState.Complete))));
            }
            catch (Exception ex)
            {
                // Reached only for exceptions outside the per-step handling. It leaves
                // _checkCompleted and the main view model flag as they were.
                ErrorMessage = Resources.c_ConnectivityCheckViewModel_ExceptionErrorMessage;
                InternalLogger.LogError("CheckConnectivity", 1004, "Could not complete connectivity check.", ex);
            }
        }

        public void StartCheck()
        {
            ErrorMessage = string.Empty;
            // The check runs off the calling thread, so the half-second waits and the step work do
            // not hold the caller. The steps pass shutdown requests through OnUiThread.
            Task.Factory.StartNew(CheckConnectivity);
        }

        private bool CanStartCheck()
        {
            return !_checkCompleted;
        }

        /// <summary>
        /// Saves the location in the shared project data for the two later steps. The step succeeds
        /// whenever the call returns without throwing.
        /// </summary>
        private bool GetLocation()
        {
            using (var geoLocationGateway = new GeoLocationGateway())
            {
                MainApplicationViewModel.Instance.ProjectData.Location = geoLocationGateway.GetLocation();
                return true;
            }
        }

        /// <summary>
        /// When the gateway rejects the stored location, shows a message and asks for the
        /// application to shut down on the UI thread. bReturn is not changed, so the step itself
        /// reports success.
        /// </summary>
        private bool ValidateLocation()
        {
            bool bReturn = true;
            using (var geoLocationGateway = new GeoLocationGateway())
            {
                if (!geoLocationGateway.ValidateLocation(MainApplicationViewModel.Instance.ProjectData.Location))
                {
                    MessageBox.Show(Properties.Resources.c_ConnectivityCheckViewModel_ValidationMessage,
                                    Properties.Resources.c_ConnectivityCheckViewModel_LocationValidation, MessageBoxButton.OK,
                                    MessageBoxImage.Hand);
                    this.OnUiThread(() => System.Windows.Application.Current.Shutdown());
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Fails while a torritix_downloader process runs, disposing the handles after counting
        /// them. Otherwise it asks the download gateway, using the stored region code, whether this
        /// client is current. If it is not current and UPDATEBYPASS is absent, the update is
        /// downloaded and started and the application shuts down. If UPDATEBYPASS is present, a
        /// message is shown and the application shuts down after OK.
        /// </summary>
        private bool CheckClientVersion()
        {
            var processes = Process.GetProcessesByName("torritix_downloader");
            var downloaderRunning = processes.Any();
            Array.ForEach(processes, p => p.Dispose());
            if (downloaderRunning) 
            {
                // CheckConnectivity writes its default text only into an empty message, so this
                // text is the one shown after three failed attempts.
                ErrorMessage = Properties.Resources.c_ConnectivityCheckViewModel_ExceptionErrorDownloader;
                return false;
            }

            ApplicationVersion applicationVersion = null;
            using (var clientDownloadGateway = new ClientDownloadGateway())
            {
                    applicationVersion = clientDownloadGateway.ClientIsCurrent(MainApplicationViewModel.Instance.ProjectData.Location.RegionCode);
            }
            if (!applicationVersion.IsCurrent)
            {
                if (!MainApplication.ArgumentDictionary.Arguments.ContainsKey("UPDATEBYPASS"))
                {
                    string startupDirectoryName = new FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location).DirectoryName;
                    if (startupDirectoryName == null)
                    {
                        throw new ImageUploaderException("Assembly.GetEntryAssembly().Location returned a null value");
                    }
                    DirectoryInfo startupDirectory = new DirectoryInfo(startupDirectoryName);
                    Uri updateAsUri = new Uri(applicationVersion.DownloadLocation);
                    // Uses the last path segment of the download address. For a path of
                    // /a/b/setup.exe the segments are /, a/, b/ and setup.exe, so the file is
                    // saved as setup.exe next to the entry assembly.
                    string filename = updateAsUri.Segments[updateAsUri.Segments.Count() - 1];
                    string updateAsString = System.IO.Path.Combine(startupDirectory.FullName, filename);

                    try
                    {
                        using (var webClient = new WebClient())
                        {
                            // NoCacheNoStore skips the local cache and stores nothing in it, so a
                            // fresh copy of the update is fetched.
                            webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                            webClient.Headers.Add("Pragma", "akamai - x - cache - on, akamai - x - cache - remote - on, akamai - x - cache - remote - on, akamai - x - check - cacheable, akamai - x - get - cache - key, akamai - x - get - true - cache - key, akamai - x - get - extracted - values, akamai - x - get - ssl - client - session - id, akamai - x - serial - no, akamai - x - get - request - id");
                            webClient.DownloadFile(updateAsUri, updateAsString);
                        }
                            // Shell execute with the runas verb asks Windows to start the
                            // downloaded file elevated, in the application directory.
                            var pInfo = new ProcessStartInfo
                        {
                            UseShellExecute = true,
                            Verb = "runas",
                            FileName = updateAsString,
                            WorkingDirectory = startupDirectory.FullName,
                            Arguments = "/UpdateApplication, True"
                        };
                        Process.Start(pInfo);

                        OnUiThread(() => System.Windows.Application.Current.Shutdown());
                    }
                    catch (Exception ex)
                    {
                        // A failure while downloading or starting is rethrown with the file name.
                        // CheckConnectivity catches it for the step, logs it and retries the step.
                        throw new ImageUploaderException(string.Format("Error downloading new {0}", filename), ex);
                    }
                }
                else
                {
                    var messageBoxResult = MessageBox.Show(Properties.Resources.c_ConnectivityCheckViewModel_VersionMessage,
                                    Properties.Resources.c_ConnectivityCheckViewModel_VersionCheck,
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);

                    if (messageBoxResult == MessageBoxResult.OK)
                    {
                        OnUiThread(() => System.Windows.Application.Current.Shutdown());
                    }
                }
            }

            return true;
        }

        private void SetStepComplete(int index){ SetStepState(index, StepState.Complete, _passedImageSource); }
        private void SetStepFailed(int index){ SetStepState(index, StepState.Failed, _failedImageSource); }
        private void SetStepRunning(int index) { SetStepState(index, StepState.Running, _runningImageSource); }
        /// <summary>
        /// Negative indexes are ignored. Each change raises Steps so the view rebuilds its copy and
        /// shows the new icon.
        /// </summary>
        private void SetStepState(int index, StepState state, string imageSource)
        {
            if (index < 0 || index > _steps.Count)
            {
                return;
            }
            var step = _steps[index];
            step.State = state;
            step.ImageSource = imageSource;

            OnPropertyChanged("Steps");
        }

        /// <summary>
        /// Returns true for an index of zero or below, so the first two steps run without a gate. A
        /// later step runs only if the step before it is Complete. For example, the version check
        /// at index 2 is called with 1 and needs the validation step to have passed.
        /// </summary>
        public bool CheckPreviousStepState(int previousStepIndex)
        {
            if (previousStepIndex <= 0)
            {
                return true;
            }
            var step = _steps[previousStepIndex];
            return ((step != null) && (step.State == StepState.Complete));
        }
    }
}
