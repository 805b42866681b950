/*
 * Application entry point. OnStartup first wires handlers for unhandled dispatcher exceptions and
 * for errors raised through ErrorManager. It then runs ordered steps (command-line parsing,
 * culture setup, elevation check, main window creation) and shuts down at the first one that
 * fails. Culture setup reads ArgumentDictionary, so parsing must come first. The static fields set
 * here are shared with the rest of the client, and CheckEula is handed to InternalLogger so
 * logging can ask whether the EULA was accepted.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Torritix.RALVORIA.ImageUploader.Client.Core;
using Torritix.RALVORIA.ImageUploader.Client.Core.Common;
using Torritix.RALVORIA.ImageUploader.Client.Core.ExceptionHandling;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.ViewModels;
using WPFLocalizeExtension.Engine;
using HybirLib.API;

namespace Torritix.RALVORIA.ImageUploader.Client
{
    /// <summary>
    /// The client application.
    /// </summary>
    public partial class MainApplication
    {
        #region Public Fields

        public static CommandLineArgumentDictionary ArgumentDictionary;
        public static ErrorManager ErrorManager;
        public static CultureManager CultureManager;

        /// <summary>
        /// Taken from the running assembly's version.
        /// </summary>
        internal static string ClientVersion = typeof(MainApplication).Assembly.GetName().Version.ToString();
        /// <summary>
        /// Computed during static initialization by constructing a HybirAPI and calling GetVersion;
        /// the "Version " prefix is stripped from the returned text.
        /// </summary>
        internal static string HybirVersion = new HybirAPI().GetVersion().Replace("Version ", "");

        #endregion

        #region Protected Methods

        protected override void OnStartup(StartupEventArgs e)
        {
            // Subscribed before anything else, so failures later in startup are logged too.
            Application.Current.DispatcherUnhandledException += delegate (object sender, DispatcherUnhandledExceptionEventArgs args)
            {
                InternalLogger.LogError("DispatcherUnhandledException", 1002,
                                        "Unhandled exception from " + sender,
                                        args.Exception, true, false);

                // Leaving Handled false lets the exception stay unhandled after it is logged,
                // instead of being swallowed.
                args.Handled = false;
            };
            base.OnStartup(e);

            // Instantiate GlobalErrorManager
            ErrorManager = new ErrorManager();

            //Register error event. Anyone can register this event, but it is mostly used for the UserMessageErrorManager or LogErrorManager.
            ErrorManager.ErrorRaised += delegate(object sender, ErrorRaisedEventArgs args)
            {
                // If a restart is required, notify the user and shut down.
                if (args.RequireRestart)
                {
                    // Only errors flagged RequireRestart get this message box; other raised errors
                    // are left to other subscribers.
                    MessageBox.Show(Client.Properties.Resources.c_MainApplication_ErrorRequiresRestart,
                        Client.Properties.Resources.c_MainApplication_ErrorRequiresRestartCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                    // Shuts down the application's dispatcher once the user dismisses the message
                    // box.
                    Dispatcher.InvokeShutdown();
                }
            };

            // Initialize command-line arguments.
            // Note: This MUST occur BEFORE the CultureManager can be called.
            InternalLogger.LogDebug("Startup", "Parsing command line arguments.");
            // On failure LoadCommandLineArguments has already warned the user, so startup just
            // stops.
            if (!LoadCommandLineArguments(e.Args))
            {
                // Shutdown does not end OnStartup by itself, so the return that follows is needed
                // to skip the remaining steps.
                Current.Shutdown();
                return;
            }

            // Initialize Culture Management.
            CultureManager = ArgumentDictionary.Arguments.ContainsKey(_languageKey) ? new CultureManager(ArgumentDictionary.Arguments[_languageKey]) : new CultureManager();
            // The culture chosen from the LANG argument, or the default when LANG is absent, goes
            // to both the localization engine and the UI thread. XAML bindings and resource
            // lookups then agree.
            LocalizeDictionary.Instance.Culture = CultureManager.CurrentCulture;
            Thread.CurrentThread.CurrentUICulture = CultureManager.CurrentCulture;
            // CheckEula returns false until _mainWindow and _eulaAccepted are both set below, so
            // log calls made before that see false.
            InternalLogger.SetLocalOnlyCheck(CheckEula);

            // Check for elevated permissions.
            InternalLogger.LogDebug("Startup", "Checking for elevated permissions.");
            // Runs after culture setup so its message boxes use the chosen language.
            if (!CheckForElevatedPermissions())
            {
                InternalLogger.LogDebug("MainApplication", "Application requires elevated permissions to run.", true);
                Current.Shutdown();
                return;
            }

            // Set the shutdown mode for the application so it closes
            // when the main window is closed.
            ShutdownMode = ShutdownMode.OnMainWindowClose;

            // Create the main window.
            _mainWindow = new MainWindow();

            // Set the application's main window to the view to notify
            // the framework to track and display it on start-up.
            MainWindow = _mainWindow;

            InternalLogger.LogDebug("Startup", "Checking for EULA to be accepted.");

            // Retrieve the main window's view model to handle the
            // window's user control content.
            var mainWindowViewModel = _mainWindow.DataContext as MainApplicationViewModel;
            // If the window's DataContext is not a MainApplicationViewModel the cast yields null
            // and startup stops.
            if (mainWindowViewModel == null)
            {
                InternalLogger.LogWarning("MainApplication", "Main window view model is null.  Application must be shutdown and restarted.", null, true);
                Current.Shutdown();
                return;
            }

            // This will take into account the check for local only (not going to the
            // web services).
            mainWindowViewModel.EULAAccepted = Core.Common.Eula.EulaAccepted;

            // In the code shown, this is the only assignment to _eulaAccepted, so CheckEula
            // reflects the acceptance state read at startup.
            _eulaAccepted = Core.Common.Eula.EulaAccepted;

            // Logged after _eulaAccepted is set, so whether these lines go beyond local logging
            // depends on that value.
            InternalLogger.LogInfo("Startup", "Started Client Version: {0}.", ClientVersion);
            InternalLogger.LogInfo("Startup", "Engine Version: {0}", HybirVersion);
            InternalLogger.LogInfo("Startup", "Session: {0}", InternalLogger.SessionId);

            // Show the main window and active it.
            _mainWindow.Show();
            // Activate brings the newly shown window to the foreground.
            _mainWindow.Activate();
        }
        #endregion

        #region Public and Private Methods

        /// <summary>
        /// Called by the internal logger to check for EULA acceptance.
        /// If not accepted/null, then log locally only.
        /// </summary>
        public bool CheckEula()
        {
            // True only once startup has reached window creation and the EULA was accepted at that
            // point.
            return _mainWindow != null && _eulaAccepted;
        }

        /// <summary>
        /// Logs the raw arguments and builds ArgumentDictionary. It returns false, after logging
        /// and warning the user, if anything throws.
        /// </summary>
        public bool LoadCommandLineArguments(string[] args)
        {
            bool loaded;
            try
            {
                // Create the command-line argument dictionary.
                string argList = string.Empty;
                // Each argument is appended after a space, so args "/a" and "b" log as " /a b"
                // with a leading space.
                args.ToList().ForEach(a => argList = string.Format("{0} {1}", argList, a));
                InternalLogger.LogInfo("LoadCommandLineArguments", "Args: {0}", argList);

                // The first call creates the shared dictionary. Later calls parse the new
                // arguments and merge each key into the existing dictionary through UpdateArg.
                if (ArgumentDictionary == null)
                {
                    ArgumentDictionary = new CommandLineArgumentDictionary(args);
                }
                else
                {
                    var argDictionary = new CommandLineArgumentDictionary(args);
                    foreach (var key in argDictionary.Arguments.Keys)
                        ArgumentDictionary.UpdateArg(key, argDictionary.Arguments[key]);
                }

                loaded = true;
            }
            catch (Exception ex)
            {
                // Parsing errors never escape this method; the caller decides what a false result
                // means.
                InternalLogger.LogError("LoadCommandLineArguments", 1005,
                                        "Could not load command line arguments", ex);

                MessageBox.Show(Client.Properties.Resources.c_MainApplication_LoadCommandLineArgsErrorText,
                                Client.Properties.Resources.c_MainApplication_LoadCommandLineArgsCaption,
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                loaded = false;
            }

            return loaded;
        }

        /// <summary>
        /// Fails only when the ElevatedRightsRequired setting is on and the process is not
        /// elevated, or when the check itself throws. Both cases log and show a warning.
        /// </summary>
        private bool CheckForElevatedPermissions()
        {
            bool success = true;
            try
            {
                if (Client.Properties.Settings.Default.ElevatedRightsRequired && !UacHelper.IsProcessElevated)
                {
                    InternalLogger.LogWarning(GetType().Name, "Application requires elevated permissions to run.", true);
                    MessageBox.Show(Client.Properties.Resources.c_MainApplication_PermissionCheckMessage,
                                    Client.Properties.Resources.c_MainApplication_PermissionCheckError,
                                    MessageBoxButton.OK, MessageBoxImage.Warning);
                    success = false;
                }
            }
            catch (Exception e)
            {
                InternalLogger.LogError(GetType().Name, 1006,
                    "Could not perform rights check.", e, true, false);
                MessageBox.Show(Client.Properties.Resources.c_MainApplication_PermissionCheckExceptionMessage,
                                Client.Properties.Resources.c_MainApplication_PermissionCheckExceptionError,
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                // An exception during the check counts as failure, so startup stops rather than
                // running with unknown rights.
                success = false;
            }

            return success;
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Command-line key whose value, when present, selects the UI culture.
        /// </summary>
        private const string _languageKey = "LANG";
        private MainWindow _mainWindow;
        private bool _eulaAccepted;

        #endregion
    }
}
