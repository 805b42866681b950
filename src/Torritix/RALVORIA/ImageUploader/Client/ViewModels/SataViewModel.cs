using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using Torritix.RALVORIA.ImageUploader.Client.Core;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Client.Core.Repository;
using Torritix.RALVORIA.ImageUploader.Client.Core.Workflow;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Library.Gateway;
using Torritix.RALVORIA.ImageUploader.Library.Utility;

namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    /// <summary>
    /// This View Model corresponds to the SataView.xaml in the ByCopy Arhive Upload Management UI WF.
    /// </summary>
    public class SataViewModel : PageViewModelBase
    {
        /// <summary>
        /// A page is shown only when the count of detected modes differs from this value.
        /// </summary>
        private const int SINGLE_ONE = 1;

        private const string SELECT = "Select";

        private string _selectedMode;
        private List<string> _detectedSataModeList;
        private readonly IRepository<SataMapping> _sataRepository;
        private ObservableCollection<string> _sataModeList = new ObservableCollection<string>();

        private bool _activated;
        /// <summary>
        /// Default constructor for the SataViewModel class.
        /// </summary>
		public SataViewModel() : this(new SataRepository())
        {
        }
        /// <summary>
        /// Constructor for the sata view model class. Separated to allow dependency injection of sata repository for testability.
        /// </summary>
        /// <param name="sataRepository">Pipeline that allows communication with the sata mode from hybir API</param>
        public SataViewModel(IRepository<SataMapping> sataRepository)
        {
            _sataRepository = sataRepository;
        }

        /// <summary>
        /// Overrides the base <see cref="PageViewModelBase#Activate"/> method.
        /// 
        /// It sets the internal SataModeList field to the sata modes detected for the scanned disk to display in the UI. 
        /// If no sata mode was detected, all sata types found in the SataRepository are used.
        /// </summary>
        public override void Activate()
        {
            try
            {
                // Activate runs once until Reset, so returning to the page keeps the list and the
                // user's choice.
                if (_activated)
                {
                    return;
                }
                _activated = true;

                // The cast means the injected repository must be a SataRepository, or it throws
                // into the general catch below. An empty detection result falls back to every
                // known mode.
                _sataModeList = new ObservableCollection<string>(DetectedSataModeList.Count == 0 ? ((SataRepository)_sataRepository).GetAllSataType() : DetectedSataModeList);

                // The setter also reports work state, so the page state matches the new default.
                SelectedMode = GetDefaultSelectedMode();
            }
            catch (InvalidSessionException ex)
            {
                InternalLogger.LogError(GetType().Name, 5002, "Could not get the sata mode list due to an expired session.", ex, false, false);
                // Cancels the workflow; a property change is still raised below.
                OnWorkCompleted(WorkState.CANCELLED);
            }
			catch (Exception) // Don't fail out even if we aren't able to get the currnet mode.
			{
				// A failure here is not caught and goes to the caller.
				_sataModeList = new ObservableCollection<String>(((SataRepository)_sataRepository).GetAllSataType());
			}

			OnPropertyChanged("SataModeList");
            OnPropertyChanged("SelectedMode");
        }

        public override void Reset()
        {
            _selectedMode = null;
            // Setting the list to null makes RequiresWork true and the default selection null
            // until the next Activate. The detected list is kept and is not queried again.
            _sataModeList = null;
            _activated = false;
            base.Reset();
        }

        /// <summary>
        /// Used in the UI to display a list of selectable sata modes. A list of valid sata modes is retrieved from the SataRepo.
        /// </summary>
		public ObservableCollection<String> SataModeList
		{
			get { return _sataModeList; }
			set { _sataModeList = value; }
		}

        /// <summary>
        /// Returns the selected sata mode from the UI. If the SelectedMode is null, it sets it to the first item in the sata mode list.
        /// </summary>
        public string SelectedMode
        {
            get
            {
                if (_selectedMode == null)
                {
                    // This is a lazy default. The getter does not raise a work state change.
                    _selectedMode = GetDefaultSelectedMode();
                }
                return _selectedMode;
            }
            set
            {
                _selectedMode = value;
                // Every assignment reports PENDING or COMPLETED depending on whether the value is
                // in the current list.
                OnWorkCompleted(RequiresWork ? WorkState.PENDING : WorkState.COMPLETED);
            }
        }

        /// <summary>
        /// Returns the Detected Sata Mode list from the SataRepository.
        /// </summary>
        private List<String> DetectedSataModeList
        {
            get
            {
				if (_detectedSataModeList == null)
				{
					try
					{
						// A failure, including a missing ScanDetails, gives an empty list. That
						// leads to the fall back to all modes and shows the page.
						int diskNumber = ProjectData.ScanDetails.DiskNumber;
						_detectedSataModeList = ((SataRepository)_sataRepository).GetSataMode(diskNumber);
					}
					catch (Exception)
					{
						_detectedSataModeList = new List<string>();
					}
				}
				return _detectedSataModeList;
            }
        }

        /// <summary>
        /// Overrides the base <see cref="PageViewModelBase#Deactivate"/> method.
        /// 
        /// Calls the ExecuteUpdate() method to update the project data with the user selected sata mode.
        /// </summary>
        public override void Deactivate()
        {
            ExecuteUpdate();
        }

        /// <summary>
        /// Returns a true or false value based on whether the UI will display or not. It is based on the image type and whether or not the sata mode list contains only one sata type.
        /// </summary>
        public override bool RequiresDisplay
        {
            get
            {
                // Because && binds before ||, the check reads IsMonolithic || (HYBIRMONOLITHIC &&
                // SataMode is set).
                if (ProjectData.IsMonolithic || ProjectData.ImageType == ImageType.HYBIRMONOLITHIC && !string.IsNullOrEmpty(ProjectData.SataMode))
                {
                    return false;
                }
                // A single detected mode needs no choice. Zero or many modes show the page.
                return DetectedSataModeList.Count != SINGLE_ONE;
            }
        }

        /// <summary>
        /// Returns a true or false value determining whether the Next() button is disabled or not in the Next(), Deactivate() and ExecuteUpdate() method.
        /// </summary>
        public override bool RequiresWork
        {
            get
            {
                if (!RequiresDisplay)
                {
                    return false;
                }
                // A selection that is not in the offered list, including null, keeps Next
                // disabled.
                if (SataModeList != null && SataModeList.IndexOf(SelectedMode) >= 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Executes the UpdateSata, which in turn executes the ExecuteUpdate() method if the CanExecuteUpdate method is true.
        /// </summary>
        public ICommand UpdateSata
        {
            get
            {
                return new RelayCommand(a => ExecuteUpdate(), p => CanExecuteUpdate);
            }
        }

        /// <summary>
        /// Updates the project data with the user selected sata mode.
        /// </summary>
        private void ExecuteUpdate()
        {
            // A hidden page never writes SataMode, so a value already set on ProjectData stays as
            // it is.
            if (!RequiresDisplay)
            {
                return;
            }
            if (ProjectData == null)
            {
                ProjectData = new ProjectData();
            }
            ProjectData.SataMode = SelectedMode;
        }

        /// <summary>
        /// Used to determine whether the UpdateSata command can be executed and ExecuteUpdate method ran. It is true by default.
        /// </summary>
        private bool CanExecuteUpdate
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the default selected mode in the sata mode list.
        /// </summary>
        /// <returns></returns>
        private string GetDefaultSelectedMode()
        {
            var sataMode = SataModeList;
            if (sataMode == null || sataMode.Count <= 0)
            {
                return null;
            }

            return sataMode.ElementAt(0);
        }
    }
}
