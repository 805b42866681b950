/*
 * Backs the page where the user picks extra details for disk, ISO and OS-value images: content
 * type, operating system and disk type. Activate fills, from settings, only the dropdown lists
 * that the current image type shows, and each fill sets a default selection through the matching
 * property. Those setters write straight into the shared project data, recompute one shared
 * _validated flag, and report Incomplete or NotRequired through OnWorkCompleted. RequiresDisplay
 * and RequiresWork tell the page flow whether to stop here. ValidateMoveNext checks the image with
 * the project gateway and records the disk details before moving on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Settings;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Client.Core.Workflow;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Project;
using Torritix.RALVORIA.ImageUploader.Client.Core;

namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    public class ImageSelectionDetailViewModel : PageViewModelBase
    {
        #region Constructor
        public ImageSelectionDetailViewModel()
        {
            // Empty dictionaries give the bindings a list before Activate runs. A loader whose
            // dropdown is hidden returns early and leaves its list as it was.
            _contentTypesForDisplay = new Dictionary<byte, string>();
            _osValues = new Dictionary<string, string>();
            _diskTypeValues = new Dictionary<string, string>();
        }

        /// <summary>
        /// Loads the lists first, then raises every bound property so the view picks up the new
        /// lists, the visibility flags and the defaults the loaders set.
        /// </summary>
        public override void Activate()
        {
            LoadContentTypes();
            LoadOsValues();
            LoadDiskTypeValues();
            RefreshDisplay();
        }

        /// <summary>
        /// Key of the placeholder entry in the OS and disk type lists. While it is selected, the
        /// page does not validate.
        /// </summary>
        const string _selectDefaultValue = "_select";
        /// <summary>
        /// The setting holds key=text pairs separated by ';', each key a byte. For example, 1=A;2=B
        /// gives 0 for the select prompt, 1 for A and 2 for B. A key that is not a number from 0 to
        /// 255 makes byte.Parse throw, and a repeated key, or 0 itself, makes Add throw.
        /// </summary>
        private void LoadContentTypes()
        {
            if (!DisplayContentTypeDropdown)
            {
                return;
            }

            _contentTypesForDisplay = new Dictionary<byte, string>();

            _contentTypesForDisplay.Add(0, Properties.Resources.c_SATAViewModel_Select);

            var settingsGateway = new SettingsGateway();
            var contentTypes = settingsGateway.GetSettings<string>("ImageContentTypesDisplayed");

            var splitItems = contentTypes.Split(';');
            foreach (var item in splitItems.Select(item => item.Split('=')))
            {
                _contentTypesForDisplay.Add(byte.Parse(item[0]), item[1]);
            }
            DisplayContentTypeSelected = 0;
        }
        private void LoadOsValues()
        {
            if (!DisplayOsTypeDropdown)
            {
                return;
            }

            _osValues = new Dictionary<string, string>();

            var settingsGateway = new SettingsGateway();
            var osValue = settingsGateway.GetSettings<string>("OsListValues");
            // An empty setting leaves the list empty and the selection unchanged.
            if (!string.IsNullOrEmpty(osValue))
            {
                // Each OS name becomes a key with this suffix; for example, an entry Win gets the
                // key Win,Any,Any,0 and is shown as Win.
                const string order = ",Any,Any,0";

                _osValues.Add(_selectDefaultValue, Properties.Resources.c_SATAViewModel_Select);
                var splitOsValue = osValue.Split(';');

                foreach (var item in splitOsValue)
                {
                    var key = item + order;
                    _osValues.Add(key, item);
                }

                OsValueSelected = _selectDefaultValue;
            }
        }
        private void LoadDiskTypeValues()
        {
            if (!DisplayDiskTypeDropdown)
            {
                return;
            }

            _diskTypeValues = new Dictionary<string, string>();

            var settingsGateway = new SettingsGateway();
            var diskTypeValue = settingsGateway.GetSettings<string>("DiskTypeList");            
            if (!string.IsNullOrEmpty(diskTypeValue))
            {
                _diskTypeValues.Add(_selectDefaultValue, Properties.Resources.c_SATAViewModel_Select);
                var splitDiskValues = diskTypeValue.Split(';');

                foreach (var item in splitDiskValues)
                {
                    // Disk type names serve as both the key and the shown text, so a repeated name
                    // makes Add throw.
                    _diskTypeValues.Add(item, item);
                }

                DiskTypeSelected = _selectDefaultValue;
            }
        }

        private void RefreshDisplay()
        {
            OnPropertyChanged("ImageContentTypes");
            OnPropertyChanged("DisplayContentTypeDropdown");
            OnPropertyChanged("OsValues");
            OnPropertyChanged("DisplayOsTypeDropdown");
            OnPropertyChanged("DiskTypeValues");
            OnPropertyChanged("DisplayDiskTypeDropdown");
            OnPropertyChanged("DisplayContentTypeSelected");
            OnPropertyChanged("OsValueSelected");
            OnPropertyChanged("DiskTypeSelected");
        }
        #endregion

        #region Properties
        /// <summary>
        /// The content type is asked for disk and ISO images, the OS for OS-value images, and the
        /// disk type whenever either of the others is asked.
        /// </summary>
        public bool DisplayContentTypeDropdown
        {
            get
            {
                return ((ProjectData != null) &&
                        ((ProjectData.ImageType == ImageType.DiskImage) || (ProjectData.ImageType == ImageType.ISOImage)));
            }
        }
        public bool DisplayOsTypeDropdown
        {
            get
            {
                return ((ProjectData != null) && ProjectData.ImageType == ImageType.IniImageOsValue);
            }
        }
        public bool DisplayDiskTypeDropdown
        {
            get
            {
                return ((ProjectData != null) && (DisplayContentTypeDropdown || DisplayOsTypeDropdown));
            }
        }

        private Dictionary<byte, string> _contentTypesForDisplay;
        public Dictionary<byte, string> ImageContentTypes
        {
            get { return _contentTypesForDisplay; }
        }

        private Dictionary<string, string> _osValues;
        public Dictionary<string, string> OsValues
        {
            get { return _osValues; }
        }

        private Dictionary<string, string> _diskTypeValues;
        public Dictionary<string, string> DiskTypeValues
        {
            get { return _diskTypeValues; }
        }

        /// <summary>
        /// All three setters share this flag, and each recomputes it in full from its own new value
        /// and the current other selections, so the last setter called decides it. RequiresWork
        /// reads it.
        /// </summary>
        private bool _validated;

        public byte DisplayContentTypeSelected
        {
            set
            {
                if (ProjectData == null)
                {
                    return;
                }

                // The byte key from the content type list is cast straight to the enum.
                var imageContentType = (ImageContentType)value;

                ProjectData.ImageContentType = imageContentType;

                // Valid only once a known content type and a real disk type are both chosen.
                _validated = !((imageContentType == ImageContentType.Unknown) || (DiskTypeSelected == _selectDefaultValue));
                OnWorkCompleted(_validated ? WorkState.NotRequired : WorkState.Incomplete);
            }
            get
            {
                if (ProjectData == null)
                {
                    return 0;
                }

                return (byte)ProjectData.ImageContentType;
            }
        }

        public string OsValueSelected
        {
            set
            {
                if (ProjectData == null)
                {
                    return;
                }

                ProjectData.OperatingSystemDiscovered = value;

                // Valid only when both an OS and a disk type have been picked.
                _validated = !(value.Equals(_selectDefaultValue) || DiskTypeSelected.Equals(_selectDefaultValue));
                OnWorkCompleted(_validated ? WorkState.NotRequired : WorkState.Incomplete);
            }
            get
            {
                return ProjectData == null ? _selectDefaultValue : ProjectData.OperatingSystemDiscovered;
            }
        }

        public string DiskTypeSelected
        {
            set
            {
                if (ProjectData == null)
                {
                    return;
                }

                ProjectData.UserSelectedDiskType = value;
                
                DiskFormat partitionType;
                // The case-insensitive parse sets the disk format when the name matches a
                // DiskFormat member. The placeholder or any other text that does not match leaves
                // the stored format unchanged.
                if (Enum.TryParse(value, true, out partitionType))
                {
                    ProjectData.DiskInformation.Format = partitionType;
                }

                // This is the fullest check. A disk type must be chosen, and the OS or content
                // type must also be set when its dropdown is shown, with Unknown,,, counted as no
                // OS.
                _validated = !(value.Equals(_selectDefaultValue) ||
                               (DisplayOsTypeDropdown && (OsValueSelected.Equals("Unknown,,,") || OsValueSelected.Equals(_selectDefaultValue))) ||
                               (DisplayContentTypeDropdown && ProjectData.ImageContentType == ImageContentType.Unknown));
                OnWorkCompleted(_validated ? WorkState.NotRequired : WorkState.Incomplete);
            }
            get
            {
                return ProjectData == null ? _selectDefaultValue : ProjectData.UserSelectedDiskType;
            }
        }

        #endregion

        #region PageViewModelBase members
        /// <summary>
        /// Asks the gateway whether the image is supported. If it is not, shows a message, marks
        /// the page Incomplete and blocks the move. On success, disk, ISO and OS-value projects get
        /// a fresh IMUPInfo.xml built from the disk information.
        /// </summary>
        public override bool ValidateMoveNext
        {
            get
            {
                InternalLogger.LogInfo("ImageSelectionDetailViewModel.ValidateMoveNext", "Validating Image.");

                var projectGateway = new ProjectGateway();
                
                var unsupportedMessage = string.Empty;
                var validated = projectGateway.ValidateImage(ProjectData, ref unsupportedMessage);

                if (!validated)
                {
                    InternalLogger.LogInfo("ValidateMoveNext", "Found image to be unsupported.");
                    MessageBox.Show(Properties.Resources.c_ImageSelectionDetailPage_ValidateImageNotSupported,
                                    Properties.Resources.c_ImageSelectionDetailPage_ValidateImageNotSupportedCaption,
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
                    OnWorkCompleted(WorkState.Incomplete);

                    return validated;
                }

                switch (ProjectData.ImageType)
                {
                    case ImageType.DiskImage:
                    case ImageType.ISOImage:
                    case ImageType.IniImageOsValue:
                        // Removing any earlier entry first keeps a single IMUPInfo.xml even when
                        // the page is passed more than once.
                        ProjectData.ProjectInfoFile.RemoveAll(f => f.FileName == "IMUPInfo.xml");
                        ProjectData.ProjectInfoFile.Add(new ProjectInfoFile
                        {
                            FileName = "IMUPInfo.xml",
                            Content = ProjectData.DiskInformation.DiskInformationToXmlString(),
                            ProjectGuid = ProjectData.ProjectGuid
                        });
                        break;
                }

                return true;
            }
        }

        public override bool RequiresDisplay
        {
            get
            {
                // For the EMEA region the page is skipped, and reading this property sets an
                // Unknown content type to DCSD. Other regions see the page for the three image
                // types handled here.
                if (ProjectData.Location.RegionCode == "EMEA")
                {
                    ProjectData.ImageContentType = (ProjectData.ImageContentType == ImageContentType.Unknown) ? 
                        ImageContentType.DCSD : ProjectData.ImageContentType;

                    return false;
                }

                return
                    (ProjectData.ImageType == ImageType.DiskImage) ||
                    (ProjectData.ImageType == ImageType.ISOImage) ||
                    (ProjectData.ImageType == ImageType.IniImageOsValue);
            }
        }

        public override bool RequiresWork
        {
            // Work is needed while the page is shown and the selections have not validated.
            get { return (!_validated && RequiresDisplay); }
        }

        public override void Reset()
        {
            // Going through the setters writes the defaults into the project data and ends with
            // Incomplete reported. With no project data, the setters do nothing.
            DisplayContentTypeSelected = 0;
            OsValueSelected = _selectDefaultValue;
            DiskTypeSelected = _selectDefaultValue;

            base.Reset();
        }
        #endregion
    }
}
