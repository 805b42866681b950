using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Responses;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Project;
using System.Windows;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Library.Gateway;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Requests;
using System.Threading;
using Torritix.RALVORIA.ImageUploader.Client.Core.Workflow;
using Torritix.RALVORIA.ImageUploader.Client.Core.Global;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Settings;
using Microsoft.VisualBasic;

namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    /// <summary>
    /// Helper class that manages the work on the Select SI number page
    /// </summary>
    public class SiSelectionViewModel : PageViewModelBase
    {
        /// <summary>
        /// Keyed by SI number and component ID respectively, the two "last validated" caches let a
        /// repeated Next skip the service call and the prompts.
        /// </summary>
        private List<ProjectDetail> _projects = new List<ProjectDetail>();
        private List<ProjectDetail> _components = new List<ProjectDetail>();
        private List<ProjectDetail> combinedList = new List<ProjectDetail>();
        private string _logonUserTextToAppend;
        private string _lastSiNumberValidated = string.Empty;
        private Guid _lastComponentIDValidated = new Guid();

        #region Public Properties
        /// <summary>
        /// Indicates whether or not to do work
        /// </summary>
        public override bool RequiresWork
        {
            get
            {
                // if the user hasn't selected an SI number yet, we need to do work.
                return (ProjectData.ProjectDetail == null);
            }
        }

        /// <summary>
        /// Overridden activate method that starts work
        /// </summary>
        public override void Activate()
        {
            // Loading runs on a worker thread so the service calls do not block the UI; the busy
            // indicator covers the wait.
            ThreadHelper.CreateThread(new ThreadStart(this.LoadProjectsAndComponents)).Start();
        }

        /// <summary>
        /// Resets the view model back to its initial state
        /// </summary>
        public override void Reset()
        {
            // CCUpload is written through ProjectData here, so Reset expects ProjectData to be
            // set.
            _projects.Clear();
            _components.Clear();
            combinedList.Clear();
            CCUpload = false;
            _lastSiNumberValidated = string.Empty;
            _lastComponentIDValidated = Guid.Empty;
        }

        public List<ProjectDetail> Components
        {
            get
            {
                // An empty list reads as null so the caller sees "not loaded"; callers must test
                // for null before Count.
                if (_components.Count == 0)
                {
                    // if we haven't loaded the project list yet, don't return anything
                    return null;
                }
                else
                {
                    // Sort the list of projects by the SortOrder
                    return _components.OrderBy(o => o.SortOrder).ToList();
                }
            }
            set
            {
                // Only a different list reference raises the change; refilling the same list
                // instance raises nothing.
                if( value != _components)
                {
                _components = value;
                OnPropertyChanged("Components");
                }
            }
        }

        /// <summary>
        /// Gets the list of projects loaded from the service
        /// </summary>
        public List<ProjectDetail> Projects
        {
            get
            {   
                if (_projects.Count == 0)
                {
                    // if we haven't loaded the project list yet, don't return anything
                    return null;
                }
                else
                { 
                    // Sort the list of projects by the SortOrder
                    return _projects.OrderBy(o => o.SortOrder).ToList();
                }
            }

            set
            {
                if ( value != _projects)
                {
                    _projects = value;
                    OnPropertyChanged("Projects");
                }
            }
        }

        /// <summary>
        /// Property which contains the currently selected project
        /// </summary>
        public ProjectDetail SelectedProject
        {
            get
            {
                if (ProjectData == null)
                {
                    return null;
                }
                else
                {
                    return ProjectData.ProjectDetail;
                }
            }

            set
            {
                // The setter reads ProjectData without a null check, unlike the getter, so it
                // expects ProjectData to be set.
                if (value != ProjectData.ProjectDetail)
                {
                    // Calling OnWorkCompleted for the "Next" button push will reset the workflow
                    //  This sets up the mechanism where the SI Number will be reset and ProjectDetail will be
                    //  refreshed for the newly selected SI Number.
                    // Need to cache the image friendly name prior to the reset to avoid flashing value in the
                    //  image friendly name on the project name and description page.  Can reset prior to entering
                    //  the images and captions page, but not so on the project name/description page since it
                    //  is immediately after the the SI selection page.
                    string projectName = ProjectData.ProjectDetail == null ? null : ProjectData.ProjectDetail.ImageFriendlyName;

                    // The image friendly name is read before this assignment because afterwards it
                    // would come from the new detail.
                    ProjectData.ProjectDetail = value;
                    if (value == null)
                    {
                        // Clearing the selection (null) goes back rather than forward.
                        OnWorkCompleted( WorkState.FinishBack );
                    }
                    else
                    {
                        // The cached name is written onto the newly selected detail object itself.
                        ProjectData.ProjectDetail.ImageFriendlyName = projectName;
                        ProjectData.ProjectDetail.Customer.Culture = MainApplication.CultureManager.GetSafeCulture();

                        OnWorkCompleted( WorkState.FinishSelected );
                        OnPropertyChanged("SelectedProject");
                    }
                }
            }
        }

        // Validates SI Number in use.
        public override bool ValidateMoveNext
        {
            get
            {             
                // An empty component ID means an SI-number project; any other value goes through
                // the component status check.
                if (ProjectData.ProjectDetail.componentID == Guid.Empty)
                {
                // A true result means the SI number may be used: it matched the last accepted
                // value or the user cleared the in-use prompts.
                bool isSiNumberNotInUse = _lastSiNumberValidated.Equals(ProjectData.ProjectDetail.SINumber) ||
                        !IsSiNumberInUse(ProjectData.ProjectDetail.SINumber, ProjectData.ProjectDetail.GptRegionId);
                if (isSiNumberNotInUse)
                {
                    UpdateStatusBarWithSiNumber();
                }
                return isSiNumberNotInUse;
                }
                else
                {
                    bool isComponentNotInUse = _lastComponentIDValidated.Equals(ProjectData.ProjectDetail.componentID) || !IsComponentIDInUse(ProjectData.ProjectDetail.componentID);

                    if (isComponentNotInUse)
                    {
                        UpdateStatusBarWithSiNumber();
                    }
                    return isComponentNotInUse;
                }
                
            }
        }

        public bool CCUpload
        {
            get
            {
                if (ProjectData == null)
                {
                    return false;
                }
                else
                {
                    return ProjectData.CCUpload;
                }
            }
            set 
            {
                ProjectData.CCUpload = value;
                OnPropertyChanged("CCUpload");
            }
        }

        #endregion

        #region Private Properties
        private bool IsSiNumberInUse(string siNumber, string region)
        {
            // Statuses not handled in the switch leave this false, so the number counts as free.
            bool isSiNumberInUse = false;

            using (ProjectGateway gateway = new ProjectGateway())
            {

                try
                {
                    SiNumberStatus siNumberStatus = gateway.GetSiNumberStatus(siNumber, region);

                    InternalLogger.LogDebug("IsSiNumberInUse", "SI Number {0} in region {1} is in status of {2}.",
                        siNumber, region, siNumberStatus);

                    switch (siNumberStatus)
                    {
                        case SiNumberStatus.PreventUpload:
                            isSiNumberInUse = ShowPreventUploadMessage(siNumber);
                            break;

                        case SiNumberStatus.InProgress:
                            isSiNumberInUse = ShowInProgressMessage(siNumber);
                            break;

                        case SiNumberStatus.Error:
                            isSiNumberInUse = ShowErrorMessage(siNumber);
                            break;
                    }
                }
                catch (InvalidSessionException sessionException)
                {
                    // Error occurs attempting to contact the web service
                    InternalLogger.LogError("IsSiNumberInUse", 5001, string.Format("Could not get the status for SI Number {0} in {1} due to an invalid or expired session.", siNumber, region), sessionException);
                    // After an invalid session the number counts as in use, so it is neither
                    // cached nor accepted.
                    isSiNumberInUse = true;
                    OnWorkCompleted(WorkState.Error);
                }
                catch (Exception ex)
                {
                    // Error occurs attempting to contact the web service
                    InternalLogger.LogError("IsSiNumberInUse", 1010, "Could not get the status for SI Number " + siNumber + 
                        " in region " + region, ex);

                    // When the status cannot be read, the user's answer decides; answering No
                    // keeps the user on this page.
                    isSiNumberInUse = ShowErrorMessage(siNumber);
                }
            }

            // Only a number accepted here is cached; a rejected one is checked again on the next
            // Next.
            if (!isSiNumberInUse)
            {
                // The cache holds one value; checking another number replaces it.
                _lastSiNumberValidated = siNumber;
            }
            return isSiNumberInUse;
        }

        private bool IsComponentIDInUse(Guid componentID)
        {
            bool isComponentIDInUse = false;

            using (ProjectGateway gateway = new ProjectGateway())
            {

                try
                {
                    SiNumberStatus siNumberStatus = gateway.GetCTMComponentStatus(componentID);

                    InternalLogger.LogDebug("IsComponentIDInUse", "componentID {0} is in status of {1}.",
                        componentID, siNumberStatus);

                    switch (siNumberStatus)
                    {
                        case SiNumberStatus.PreventUpload:
                            isComponentIDInUse = ShowPreventUploadMessage(componentID.ToString());
                            break;

                        case SiNumberStatus.InProgress:
                            isComponentIDInUse = ShowInProgressMessage(componentID.ToString());
                            break;

                        case SiNumberStatus.Error:
                            isComponentIDInUse = ShowErrorMessage(componentID.ToString());
                            break;
                    }
                }
                catch (InvalidSessionException sessionException)
                {
                    // Error occurs attempting to contact the web service
                    InternalLogger.LogError("IsComponentIDInUse", 5001, string.Format("Could not get the status for componentID {0} due to an invalid or expired session.", componentID ), sessionException);
                    // As with SI numbers, an invalid session counts the ID as in use.
                    isComponentIDInUse = true;
                    OnWorkCompleted(WorkState.Error);
                }
                catch (Exception ex)
                {
                    // Error occurs attempting to contact the web service
                    InternalLogger.LogError("IsComponentIDInUse", 1010, "Could not get the status for componentID " + componentID,ex);

                    isComponentIDInUse = ShowErrorMessage(componentID.ToString());
                }
            }

            if (!isComponentIDInUse)
            {
                // Holds one ID; a later accepted ID replaces it.
                _lastComponentIDValidated = componentID;
            }
            return isComponentIDInUse;
        }

        private static bool ShowPreventUploadMessage(string siNumber)
        {
            InternalLogger.LogInfo("SiSelectionViewModel", "SI Number {0} is in a state that an image cannot be uploaded against it.", siNumber);

            MessageBox.Show(Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SiSelectionPage_SiPreventUploadMessage, Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SiSelectionPage_SiPreventUploadCaption, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.No);
            // PreventUpload always blocks: the dialog only offers OK.
            return true;
        }

        private static bool ShowInProgressMessage(string siNumber)
        {
            InternalLogger.LogInfo("SiSelectionViewModel", "Found SI Number {0} to be in progress.", siNumber);

            MessageBoxResult buttonClicked = MessageBox.Show(Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SiSelectionPage_SiInUseMessage, Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SiSelectionPage_SiInUseCaption, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
            InternalLogger.LogInfo("SiSelectionViewModel", "Customer has selected {0} when prompted to continue.", buttonClicked);

            // No is both the default and the blocking answer; Yes lets the user continue with an
            // in-progress number.
            return (buttonClicked == MessageBoxResult.No);
        }

        private static bool ShowErrorMessage(string siNumber)
        {
            InternalLogger.LogInfo("SiSelectionViewModel", "Could not get the status for SI Number {0}", siNumber);

            MessageBoxResult buttonClicked = MessageBox.Show(Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SiSelectionPage_CantCheckSiInUseMessage, Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SiSelectionPage_CantCheckSiInUseCaption, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
            InternalLogger.LogInfo("SiSelectionViewModel", "Customer has selected {0} when prompted to continue.", buttonClicked);

            // The user may continue on Yes although the status is unknown.
            return (buttonClicked == MessageBoxResult.No);
        }

        private void UpdateStatusBarWithSiNumber()
        {
            MainApplicationViewModel.Instance.StatusBarText = string.Format(Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SISelectionPage_StatusBarWithSiFormat,
                _logonUserTextToAppend, Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SISelectionPage_SINumber, ProjectData.ProjectDetail.SINumber,
                Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SISelectionPage_ProjectName, ProjectData.ProjectDetail.ProjectName);
        }

        private void UpdateStatusBarWithOrderNumber()
        {
            MainApplicationViewModel.Instance.StatusBarText = string.Format(Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SISelectionPage_StatusBarWithSiFormat,
                _logonUserTextToAppend, Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SISelectionPage_OrderNumber, ProjectData.ProjectDetail.orderNumber,
                Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SISelectionPage_ProjectName, ProjectData.ProjectDetail.ProjectName);
        }
        #endregion Private Properties

        #region Private Methods
        private void loadcombineList()
        {
                    // The combined list is built only once; Reset clears it so the next load
                    // rebuilds it.
                    if (combinedList.Count == 0)
                    {
                        if(_projects.Count != 0)
                        {
                        // ToList copies the projects so that AddRange does not add the components
                        // into _projects.
                        combinedList = _projects.ToList();
                            if(_components.Count !=0)
                            {
                                combinedList.AddRange(_components); 
                            }
                        }
                        else
                        {
                        // Without projects, the combined list is the component list instance
                        // itself, not a copy.
                        combinedList = _components;
                        }
                    }
                    // After this call _projects holds projects plus components, so the Projects
                    // getter returns the combined list sorted by SortOrder.
                    Projects = combinedList;
        }
        /// <summary>
        /// Thread starting method that gets the project list from the service
        /// </summary>
        private void LoadProjectsAndComponents()
        {
            try
            {
                MainApplicationViewModel.SetBusyIndicator(Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.BusyIndicatorText, 0);
                // Projects must load first: LoadComponents drops components whose SI number is
                // already in _projects.
                // A failed load has already been reported to the workflow, so nothing more is
                // loaded or shown.
                if (!LoadProjects() || !LoadComponents())
                {
                    return;
                }
                
                // The "no accounts" error shows only when both lists are empty; one empty list is
                // enough to continue.
                if(Projects == null || Projects.Count == 0)
                {
                    if (Components == null || Components.Count == 0)
                    {
                        MessageBox.Show(Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SISelectionPage_NoAccountsFound, Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SISelectionPage_MessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                        InternalLogger.LogError(GetType().Name, "No SI and Components returned for the given email.");
                        OnWorkCompleted(WorkState.Error);
                    }
                }
                
                // Runs even after the error path above, giving an empty list in that case.
                loadcombineList();
            }
            finally
            {
                // The busy indicator is cleared even when InvalidClientAccessException passes
                // through.
                MainApplicationViewModel.ClearBusyIndicator();
            }
        }
        /// <summary>
        /// This method loads the projects into the Projects list; false when loading failed
        /// </summary>
        private bool LoadProjects()
        {
            try
            {
                // Only load from the service if we haven't pulled them down yet.
                if (_projects.Count == 0)
                {
                    using (ProjectGateway gateway = new ProjectGateway())
                    {
                        
                        bool canContinue = false;
                        // Sets Projects before canContinue is checked, so partial data stays
                        // assigned on the early returns.
                        Projects = gateway.GetProjectList(ProjectData.MyAccountEmail, ProjectData.Location.RegionCode, ref canContinue);

                        // evaluate the canContinue flag BEFORE the projects count, if there was a problem pulling the data,
                        // the count would be 0 and show the "no emails" messaging
                        if (!canContinue)
                        {
                            InternalLogger.LogInfo(GetType().Name, "No email account found in GPT.");
                            return true;
                        }

                        if (Projects == null || Projects.Count == 0)
                        {
                            InternalLogger.LogInfo(GetType().Name, "No si numbers returned for the given email.");
                            return true;
                        }

                        InternalLogger.LogInfo(GetType().Name, "Getting of SI Numbers returned {0} results.", Projects.Count);
                        // The status bar text from login is captured here for later status bar
                        // formats.
                        _logonUserTextToAppend = MainApplicationViewModel.Instance.StatusBarText;
                    }
                }
            }
            catch (InvalidSessionException sessionException)
            {
                // Show the expired session prompt.
                InternalLogger.LogError(GetType().Name,5002,"Could not get the project list due to an expired session.", sessionException );
                // An expired session sends the workflow to the Expired state instead of showing an
                // error dialog.
                OnWorkCompleted(WorkState.Expired);
                return false;
            }
            catch (InvalidClientAccessException)
            {
                // Passed on to the caller without being handled or shown here.
                throw;
            }
            catch (Exception e)
            {
                // Error occurs attempting to contact the web service
                InternalLogger.LogError(GetType().Name,1009,"Could not get project list.",e );

                MessageBox.Show(Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SISelectionPage_ErrorGettingAccounts, Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SISelectionPage_MessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                OnWorkCompleted(WorkState.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method removes SI numbers from component list.
        /// </summary>
        private List<ProjectDetail> componentsWithoutSI(List<ProjectDetail> components)
        {
            // Keeps components whose SI number matches no project, so nothing is listed twice.
            List<ProjectDetail> newList = new List<ProjectDetail>();
            foreach(ProjectDetail component in components)
            {
                if(!_projects.Exists(p=>p.SINumber == component.SINumber))
                {
                    newList.Add(component);
                }
            }

            return newList;
        }

        /// <summary>
        /// This method loads the components into the Components list; false when loading failed
        /// </summary>
        private bool LoadComponents()
        {
            try
            {
                // Only load from the service if we haven't pulled them down yet.
                if (_components.Count == 0)
                {
                    bool canContinue = false;
                    using (ProjectGateway gateway = new ProjectGateway())
                    {
                        // The component request is made with the e-mail only, with no region code.
                        Components = gateway.GetCTMComponentList(ProjectData.MyAccountEmail, ref canContinue);

                        // evaluate the canContinue flag BEFORE the projects count, if there was a problem pulling the data,
                        // the count would be 0 and show the "no emails" messaging
                        if (!canContinue)
                        {
                            InternalLogger.LogInfo(GetType().Name, "No email account found in CTM.");
                            return true;
                        }

                        if (Components == null || Components.Count == 0)
                        {
                            InternalLogger.LogInfo(GetType().Name, "No components returned for the given email.");
                            return true;
                        }

                        // The filtered list replaces the loaded one; if all are filtered out,
                        // later reads of Components return null.
                        Components = componentsWithoutSI(Components);

                        // Components can be null here when filtering leaves nothing, so the count
                        // is logged only for a non-empty list.
                        if (Components != null)
                        {
                        InternalLogger.LogInfo(GetType().Name, "Getting of Components returned {0} results.", Components.Count);
                        }
                        _logonUserTextToAppend = MainApplicationViewModel.Instance.StatusBarText;
                    }
                }
            }
            catch (InvalidSessionException sessionException)
            {
                // Show the expired session prompt.
                InternalLogger.LogError(GetType().Name, 5002, "Could not get the Components list due to an expired session.", sessionException);
                OnWorkCompleted(WorkState.Expired);
                return false;
            }
            catch (InvalidClientAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Error occurs attempting to contact the web service
                InternalLogger.LogError(GetType().Name, 1009, "Could not get Components list.", e);

                MessageBox.Show(Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SISelectionPage_ErrorGettingAccounts, Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_SISelectionPage_MessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                OnWorkCompleted(WorkState.Error);
                return false;
            }
            return true;
        }

       
        #endregion Private Methods
    }
}
