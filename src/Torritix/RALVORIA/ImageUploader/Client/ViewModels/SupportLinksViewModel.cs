using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Torritix.RALVORIA.ImageUploader.Client.Core;
using Torritix.RALVORIA.ImageUploader.Client.Core.Common;
using Torritix.RALVORIA.ImageUploader.Client.Core.ExceptionHandling;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Client.Core.Repository;
using Torritix.RALVORIA.ImageUploader.Client.Properties;
using Torritix.RALVORIA.ImageUploader.Library.Gateway.Service_Proxy;
using Resources = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources;

namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    public class SupportLinksViewModel : BaseViewModel
    {
        #region fields

        private const string _userGuideLogFile = "SeenGuide.log";
        /// <summary>
        /// Falls back to the executing assembly when there is no entry assembly.
        /// </summary>
        private readonly string _applicationDirectory = Path.GetDirectoryName(GetAssembly().Location);
        private readonly Dictionary<string, Window> _windows = new Dictionary<string, Window>();
        private readonly string currentCulture = MainApplication.CultureManager == null ? new CultureManager(null).GetSafeCulture() : MainApplication.CultureManager.GetSafeCulture();
        private const string _logFileLinkName = "LogFile";
        private ReadOnlyCollection<SupportLink> _commands;
        private DocumentWindowContentRepository _documentWindowContentRepository;
        
        #endregion

        # region constructors
        public SupportLinksViewModel()
        {
            _documentWindowContentRepository = new DocumentWindowContentRepository();

            // Only critical errors open the log window. The handler is marshalled onto the UI
            // thread because errors can be raised from other threads.
            MainApplication.ErrorManager.ErrorRaised += (sender, args) => 
                {
                    if (args.IsCritical)
                    {
						OnUiThread(ShowLogWindow);
                    }
                };

            // Runs during construction, so the browser can open before the main window is shown.
            if (FirstLoad())
            {
                LoadUserGuide();
            }
            
        }
        #endregion

        #region public

        /// <summary>
        /// Returns the list of menu links in the support links ItemsRepeater.
        /// </summary>
        public ReadOnlyCollection<SupportLink> Links
        {
            get
            {
                if (_commands == null)
                {
                    _commands = new ReadOnlyCollection<SupportLink>(LoadCommands());
                }
                return _commands;
            }
        }
        #endregion

        #region private

        // Loads the list of links from the repository and provides each with a command instance.
        //
        private IList<SupportLink> LoadCommands()
        {
            var repository = new SupportLinkRepository();
            var commands = repository.GetAll();
            commands.ForEach(c =>
                {
                    // add click action to each link
                    c.Command = new SupportLinkCommand(param => LoadDocumentWindow(_documentWindowContentRepository.GetByName(c.Name)));
                    c.Display = GetLocalizedDisplayName(c.Display);
                }
            );
            // The settings index must lie between 0 and the repository link count, inclusive. Any
            // other value makes Insert throw.
            commands.Insert(Properties.Settings.Default.UserGuidePlacementIndex, CreateUserGuideSupportLink());
            return commands;
        }

        /// <summary>
        /// Gets the strings from resources.
        /// </summary>
        private string GetLocalizedDisplayName(string displayName)
        {
            try
            {
                // build property name for resource
                var propertyname = string.Format("Link_{0}", displayName);
                // get type
                var type = typeof(Properties.Resources);
                // get property
                var prop = type.GetProperty(propertyname, BindingFlags.Static | BindingFlags.NonPublic);
                // check if property found
                if (prop != null)
                    displayName = prop.GetValue(null, null) as string;
            }
            catch { }
            return displayName;
        }

        // Creates the support link that displays the user guide.
        //
        private SupportLink CreateUserGuideSupportLink()
        {
            return new SupportLink
            {
                Display = Resources.c_SupportLinksViewModel_UserGuide,
                Command = new SupportLinkCommand(param => LoadUserGuide())
            };
        }

        // Loads the user guide.
        private void LoadUserGuide()
        {
            DisplayUserGuide();
        }

        // Displays user guide by passing URL to browser.
        private void DisplayUserGuide()
        {
            try
            {
                using (var process = new Process())
                {
                    // The culture is fixed when this view model is built, so changing culture
                    // later does not change the guide language.
                    var navigateUri = URLs.HelpDocumentationURL + "?lang=" + currentCulture;
                    // With a URL as the file name, the shell opens it in the default browser.
                    process.StartInfo = new ProcessStartInfo(navigateUri) { UseShellExecute = true };
                    process.Start();
                }
            }
            catch (Exception ex)
            {
                InternalLogger.LogError("DisplayUserGuide", 1024, "Could not display user guide.", ex);
                MessageBox.Show(Resources.c_SupportLinks_ErrorLoadingUserGuide, Resources.c_SupportLinks_ErrorLoadingUserGuideCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // Loads content in a new ContentWindow, or focuses the existing ContentWindow if it is already active.
        //
        private void LoadDocumentWindow(DocumentWindowContent content)
        {
            // Windows are keyed by title, so two contents with the same title share one window.
            if (_windows.ContainsKey(content.WindowTitle))
            {
                var existingWindow = _windows[content.WindowTitle];
                existingWindow.Focus();
                return;
            }

            var contentWindow = new DocumentWindow();
            contentWindow.SetDataContext(content);
            // Closing fires CloseRequested from both the Close button and the Closing event.
            // RemoveWindow tolerates the second call.
            contentWindow.CloseRequested +=
                (sender, args) => RemoveWindow(content.WindowTitle);
            _windows.Add(content.WindowTitle, contentWindow);
            contentWindow.Show();
        }

        // Removes the window reference from the repository.
        //
        private void RemoveWindow(string windowTitle)
        {
            if (_windows.ContainsKey(windowTitle))
            {
                _windows.Remove(windowTitle);
            }
        }

        // Determines if this is the first app load since viewing the user guide or installing this version of the container.
        //
        private bool FirstLoad()
        {
            if (!Properties.Settings.Default.ShowGuideOnFirstLoad)
                return false;

            // have to accept EULA
            if (!Eula.EulaAccepted)
                return true;

            var seenGuideLog = Path.Combine(_applicationDirectory, _userGuideLogFile);
            var firstLoad = !File.Exists(seenGuideLog);
            // Rewritten on every load, so only the first load after the file goes missing returns
            // true. Without write access to the application directory the file stays missing and
            // the guide shows on every load.
            try
            {
                File.WriteAllText(seenGuideLog, DateTime.UtcNow.ToString());
            }
            catch (Exception ex)
            {
                InternalLogger.LogWarning("FirstLoad", "Could not write {0}: {1}", seenGuideLog, ex.Message);
            }
            return firstLoad;
        }

        private void ShowLogWindow()
        {
            // find log link
            var logLink = Links.FirstOrDefault(l => l.Name == _logFileLinkName);

            // open log window
            if (logLink != null)
            {
                // call that command since we already have a handler for this
                logLink.Command.Execute(null);
            }
        }

        // Convenience method that abstracts the two means by which an Assembly can be retrieved.
        //
        private static Assembly GetAssembly()
        {
            return Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        }
        #endregion
    }
}
