/*
 * Runs the image-selection page. The user picks either one image file (Browse) or a set of upload
 * files (Add, Remove, Clear). The picked files are classified by extension, and for WIM and
 * split-WIM files the partition, OS and summary details are read from the image into the inherited
 * ProjectData. Each change ends in SetWorkComplete, which reports RequiresWork to the base page.
 * Initialize loads size limits and flags from the settings gateway once, and Activate/Deactivate
 * pair a subscription to command-line argument changes. ValidateMoveNext then runs, in order, the
 * standard-imaging tier, export-compliance and DIA checks through ProjectGateway, and finally
 * compares the total source size against a limit chosen by upload kind and region.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Torritix.RALVORIA.ImageUploader.Client.Core;
using Torritix.RALVORIA.ImageUploader.Client.Core.Common;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Settings;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Project;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Client.Core.Repository;
using Torritix.RALVORIA.ImageUploader.Client.Core.Workflow;
using Torritix.RALVORIA.ImageUploader.Client.Properties;
using Torritix.RALVORIA.ImageUploader.Library.Utility;
using Microsoft.Win32;
using Torritix.RALVORIA.ImageUploader.Services.Core.Model;
using Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Requests;
using System.Diagnostics;
using Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Responses;
using System.IO;
using System.Collections.Specialized;
using System.Collections;
using System.Windows.Controls;

#endregion

namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    /// <summary>
    /// State lives partly in private fields and partly in the inherited ProjectData object. Most
    /// setters write through to ProjectData and then raise OnPropertyChanged with the same string
    /// names the bindings use, so a renamed property must also be renamed in those strings.
    /// </summary>
    public class ImageSelectionViewModel : PageViewModelBase, IDataErrorInfo
    {
        private bool _initialized;
        /// <summary>
        /// Starts true, so the image-file option is the selected one until IsPhysicalDisk is turned
        /// on.
        /// </summary>
        private bool _isImageFile = true;
        private bool _isPhysicalDisk;
        private bool _allowMonolothic;
        private bool _allowPhysicalDisk;
        private bool _allowImageDeDuplication;
        private bool _validateStandardImaging;
        /// <summary>
        /// Read from application settings when the instance is built.
        /// ArgumentDictionaryOnArgumentsChanged compares each changed argument key against it.
        /// </summary>
        private readonly string _monoKey = Settings.Default.MonolithicSwitch;
        private string _imageFriendlyName = string.Empty;
        private bool _displayImageFriendlyName;
        private string _selectedDisk = string.Empty;
        private string _selectedFile;
        /// <summary>
        /// Byte limits loaded by Initialize. ValidateMoveNext picks one of the three according to
        /// upload kind and region.
        /// </summary>
        private long _fileLimitSize;
        private long _apjFileLimitSize;
        private long _ccFileLimitSize;
        /// <summary>
        /// _disks maps a shown disk name to a key into _disksDictionary, which holds that disk's
        /// drive entries. DrivesOnDisk and UpdateDiskList both look up through _disks first and
        /// then _disksDictionary.
        /// </summary>
        private readonly Dictionary<string, List<LBItems>> _disksDictionary = new Dictionary<string, List<LBItems>>();
        private readonly Dictionary<string, string> _disks = new Dictionary<string, string>();
        private readonly ISettingsGateway _settingsGateway;
        private bool _includeXmlEnabled;

        /// <summary>
        /// ImageSelectionViewModel constructor.
        /// </summary>
        public ImageSelectionViewModel()
        {
            // The gateway is created here but not read until Initialize runs.
            _settingsGateway = new SettingsGateway();
        }

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        public override bool Initialize()
        {
            // Settings are read only on the first call. Later calls return true at once, so
            // settings changed afterwards are not picked up by this instance.
            if (_initialized)
            {
                return true;
            }

            _initialized = true;

            _fileLimitSize = _settingsGateway.GetSettings<long>("ImageMaxBytes");
            _apjFileLimitSize = _settingsGateway.GetSettings<long>("ApjImageMaxBytes");
            _ccFileLimitSize = _settingsGateway.GetSettings<long>("ConConfigContainerMaxBytes");

            _validateStandardImaging = _settingsGateway.GetSettings<bool>("ValidateStandardImaging");

            DisplayFriendlyName = _settingsGateway.GetSettings<bool>("DisplayImageFriendlyName");

            // _displayImageFriendlyName starts false, so assigning false to DisplayFriendlyName
            // does not run its setter. This explicit "BLANK" is therefore what keeps the hidden
            // name from leaving RequiresWork true and from triggering the indexer's friendly-name
            // error.
            if (!DisplayFriendlyName)
            {
                ImageFriendlyName = "BLANK";
            }

            MajorPartValue = _settingsGateway.GetSettings<int>("MajorPartValue");

            // A stored zero counts as unset. The fallback thresholds 6 and 1 are what IsWin7
            // compares the kernel version against.
            if (MajorPartValue == 0)
            {
                MajorPartValue = 6; //Win7 COnstant
            }

            MinorPartValue = _settingsGateway.GetSettings<int>("MinorPartValue");

            if (MinorPartValue == 0)
            {
                MinorPartValue = 1;// Win7 COnstant
            }
            return true;
        }

        /// <summary>
        /// Version thresholds read by IsWin7. Initialize makes each one non-zero.
        /// </summary>
        internal int MajorPartValue
        {
            get;
            set;
        }
        internal int MinorPartValue
        {
            get;
            set;
        }

        /// <summary>
        /// Activates this view model
        /// </summary>
        public override void Activate()
        {
            // Subscribed on every Activate and removed on Deactivate. An Activate without a
            // matching Deactivate would make the handler run more than once per argument change.
            MainApplication.ArgumentDictionary.ArgumentsChanged += ArgumentDictionaryOnArgumentsChanged;
            base.Activate();
        }

        /// <summary>
        /// Deactivates this view model
        /// </summary>
        public override void Deactivate()
        {
            MainApplication.ArgumentDictionary.ArgumentsChanged -= ArgumentDictionaryOnArgumentsChanged;
            base.Deactivate();
            InternalLogger.LogInfo("ImageSelectionViewModel", "Deactivating ImageSelection", false);
        }

        /// <summary>
        /// Resets this view model
        /// </summary>
        public override void Reset()
        {
            // Reset writes the backing fields directly, skipping their setters and the
            // SetWorkComplete calls inside them. The notifications below then make the bindings
            // re-read every reset value.
            _selectedFile = null;
            NonImageChecked = false;
            _imageFriendlyName = DisplayFriendlyName ? string.Empty : "BLANK";
            // Goes back to the first known disk, or to an empty string when no disks are known,
            // which makes DrivesOnDisk return null.
            _selectedDisk = _disks.Count > 0 ? _disks.Keys.First() : string.Empty;
            ProjectData.ImageFileLocation = string.Empty;
            ProjectData.ProjectSourceFile.Clear();
            _includeXmlEnabled = false;

            OnPropertyChanged("IsImageFile");
            OnPropertyChanged("IsPhysicalDisk");
            OnPropertyChanged("IsMonolithic");
            OnPropertyChanged("SelectedDisk");
            OnPropertyChanged("ImageFileName");
            OnPropertyChanged("MonolithicFiles");
            OnPropertyChanged("SelectedFile");
            OnPropertyChanged("ImageFriendlyName");
            OnPropertyChanged("AllowMonolithic");
        }

        public override bool RequiresWork
        {
            get
            {
                // The page needs work while the friendly name is null, empty or whitespace, or
                // while no source file is listed. For example, a name of "BLANK" plus one file
                // gives false, so the page is complete.
                return string.IsNullOrWhiteSpace(ImageFriendlyName) || ProjectData.ProjectSourceFile.Count < 1;
            }
        }

        #region Events

        /// <summary>
        /// One drive entry in the disk list, carrying a check state. CheckChanged is static, so a
        /// single subscriber hears changes from every instance; the sender is the changed item and
        /// the EventArgs argument is null.
        /// </summary>
        public class LBItems
        {
            #region Delegates

            public delegate void CheckChangeHandler(object sender, EventArgs e);

            #endregion

            #region Event Handlers

            public static event CheckChangeHandler CheckChanged;

            #endregion

            #region Private Variables

            /// <summary>
            /// New entries start checked, so each drive counts as chosen until the user unchecks
            /// it.
            /// </summary>
            private bool _isChecked = true;

            #endregion

            #region Public Properties

            public string DriveLetter { get; set; }

            public string Label { get; set; }

            public bool IsChecked
            {
                get { return _isChecked; }
                set
                {
                    // The event fires only on a real change, so setting the same value again sends
                    // nothing.
                    if (value != _isChecked)
                    {
                        _isChecked = value;
                        if (CheckChanged != null)
                            CheckChanged(this, null);
                    }
                }
            }

            #endregion
        }

        #endregion

        #region Properties

        /// <summary>
        /// Like the other flags here, the setter notifies only when the value actually changes,
        /// which stops binding loops.
        /// </summary>
        public bool AllowMonolithic
        {
            get { return _allowMonolothic; }
            set
            {
                if (_allowMonolothic != value)
                {
                    _allowMonolothic = value;
                    OnPropertyChanged("AllowMonolithic");
                }
            }
        }

        public bool AllowPhysicalDisk
        {
            get { return _allowPhysicalDisk; }
            set
            {
                if (_allowPhysicalDisk != value)
                {
                    _allowPhysicalDisk = value;
                    OnPropertyChanged("AllowPhysicalDisk");
                }
            }
        }

        public bool AllowImageDeDuplication
        {
            get { return _allowImageDeDuplication; }
            set
            {
                if (_allowImageDeDuplication != value)
                {
                    _allowImageDeDuplication = value;
                    OnPropertyChanged("AllowImageDeDuplication");
                }
            }
        }

        /// <summary>
        /// Switching to image-file mode with a name already present re-runs classification for that
        /// file. The assignment below clears the physical-disk flag whenever image-file is true, so
        /// the two flags are never both true.
        /// </summary>
        public bool IsImageFile
        {
            get { return _isImageFile; }
            set
            {
                if (_isImageFile != value)
                {
                    _isImageFile = value;

                    if (_isImageFile && !String.IsNullOrEmpty(ImageFileName))
                    {
                        CheckImageFile(ImageFileName);
                    }

                    // For example, image=true gives physical=false; image=false leaves physical as
                    // it was.
                    _isPhysicalDisk = !_isImageFile && _isPhysicalDisk;
                    SetWorkComplete();
                    OnPropertyChanged("IsImageFile");
                    OnPropertyChanged("IsPhysicalDisk");
                }
            }
        }

        public bool IsPhysicalDisk
        {
            get { return _isPhysicalDisk; }
            set
            {
                if (_isPhysicalDisk != value)
                {
                    _isPhysicalDisk = value;
                    SetWorkComplete();

                    // This mirrors IsImageFile: turning physical disk on clears image-file, and
                    // turning it off leaves image-file unchanged.
                    _isImageFile = !_isPhysicalDisk && _isImageFile;

                    // ImageType becomes PhysicalDisk only when the flag turns on. Turning it off
                    // keeps whatever type was set before.
                    ProjectData.ImageType = _isPhysicalDisk ? ImageType.PhysicalDisk : ProjectData.ImageType;

                    OnPropertyChanged("IsPhysicalDisk");
                    OnPropertyChanged("IsImageFile");
                }
            }
        }

        public bool IsMonolithic
        {
            get
            {
                // Returns false when ProjectData is not yet assigned, so a binding can read the
                // property early.
                if (ProjectData == null)
                {
                    return false;
                }

                return ProjectData.IsMonolithic;
            }
            set
            {
                if (ProjectData.IsMonolithic != value)
                {
                    ProjectData.IsMonolithic = value;

                    // As with physical disk, only turning the flag on forces the type to
                    // Monolithic. Turning it off leaves the type as it was.
                    ProjectData.ImageType = value ? ImageType.Monolithic : ProjectData.ImageType;

                    SetWorkComplete();
                    OnPropertyChanged("IsMonolithic");
                }
            }
        }

        public bool DisplayFriendlyName
        {
            get { return _displayImageFriendlyName; }
            set
            {
                if (_displayImageFriendlyName != value)
                {
                    _displayImageFriendlyName = value;
                    // Showing the name box clears the name so the user must type one. Hiding it
                    // puts back "BLANK" so RequiresWork and validation stay satisfied.
                    ImageFriendlyName = value ? string.Empty : "BLANK";
                    OnPropertyChanged("DisplayFriendlyName");
                }
            }
        }

        public List<string> AttachedDisks
        {
            // Builds a fresh list from the _disks keys on every read.
            get { return _disks.Keys.ToList(); }
        }

        public string SelectedDisk
        {
            get { return _selectedDisk; }
            set
            {
                if (value != _selectedDisk)
                {
                    _selectedDisk = value;
                    // DrivesOnDisk is derived from _selectedDisk, so its binding is told to
                    // re-read as well.
                    OnPropertyChanged("DrivesOnDisk");
                    OnPropertyChanged("SelectedDisk");
                }
            }
        }

        public ObservableCollection<LBItems> DrivesOnDisk
        {
            get
            {
                // Returns null when there are no disks, no drive lists or no selection. Otherwise
                // it returns a new collection that holds the same LBItems objects, so check
                // changes made in the view land on the stored items.
                if (_disks.Count == 0 || _disksDictionary.Count == 0 || String.IsNullOrEmpty(_selectedDisk))
                {
                    return null;
                }

                return new ObservableCollection<LBItems>(_disksDictionary[_disks[_selectedDisk]]);
            }
        }

        public string ImageFileName
        {
            get
            {
                if (ProjectData == null)
                {
                    return string.Empty;
                }
                // The existing comment covers the monolithic path. When the list is empty the
                // getter gives an empty string rather than failing.
                if (ProjectData.IsMonolithic)
                {
                    // For monolithic uploads the shown path is that of the first source file.
                    return ProjectData.ProjectSourceFile.Count > 0 ? ProjectData.ProjectSourceFile[0].FilePath : string.Empty;
                }
                return ProjectData.ImageFileLocation;
            }
            set
            {
                // A path that does not exist is reported and left unstored. SetWorkComplete and
                // the notification below still run, so the binding re-reads and shows the stored
                // value again.
                if (!String.IsNullOrEmpty(value) && !File.Exists(value))
                {

                    System.Windows.MessageBox.Show(String.Format("The file {0} does not exist", value), "File Not Found", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (ProjectData.IsMonolithic)
                {
                    // In monolithic mode, a typed or browsed path replaces the first source
                    // entry's name, path and size instead of adding a second entry. The entry is
                    // created only when the list is empty. An empty value stores size 0.
                    if (ProjectData.ProjectSourceFile.Count > 0)
                    {
                        if (value != ProjectData.ProjectSourceFile[0].FilePath)
                        {
                            ProjectData.ProjectSourceFile[0].FileName = Path.GetFileName(value);
                            ProjectData.ProjectSourceFile[0].FilePath = value;
                            ProjectData.ProjectSourceFile[0].FileSize = String.IsNullOrEmpty(value) ? 0 : new FileInfo(value).Length;
                        }
                    }
                    else
                    {
                        ProjectData.ProjectSourceFile.Add(new ProjectSourceFile { FileName = Path.GetFileName(value), FilePath = value, FileSize = String.IsNullOrEmpty(value) ? 0 : new FileInfo(value).Length });
                    }
                }
                else if (value != ProjectData.ImageFileLocation)
                {
                    // In the other modes the path is kept only in ImageFileLocation, and
                    // ProjectSourceFile is left as it is.
                    ProjectData.ImageFileLocation = value;
                }

                SetWorkComplete();
                OnPropertyChanged("ImageFileName");
            }
        }

        public List<string> MonolithicFiles
        {
            get
            {
                if (ProjectData == null)
                {
                    return new List<string>();
                }
                // Shows file names rather than full paths, sorted by the default string comparer,
                // so the list order can differ from the order in which files were added.
                return
                    ProjectData.ProjectSourceFile.Select(m => m.FileName).OrderBy(o => o).ToList();
            }
        }

        public string SelectedFile
        {
            get { return _selectedFile; }
            set
            {
                if (_selectedFile != value)
                {
                    _selectedFile = value;
                    OnPropertyChanged("SelectedFile");
                }
            }
        }

        public string ImageFriendlyName
        {
            get
            {
                return _imageFriendlyName;
            }
            set
            {

                if (_imageFriendlyName != value)
                {
                    _imageFriendlyName = value;
                    // Written through to ProjectDetail only when both objects exist. The local
                    // value is kept either way, and completion is re-evaluated after the
                    // notification.
                    if (ProjectData != null && ProjectData.ProjectDetail != null)
                    {
                        ProjectData.ProjectDetail.ImageFriendlyName = _imageFriendlyName;
                    }
                    OnPropertyChanged("ImageFriendlyName");
                    SetWorkComplete();
                }
            }
        }

        /// <summary>
        /// Write-only. Any assigned value completes the page only when nothing is outstanding;
        /// otherwise the assignment does nothing.
        /// </summary>
        public bool EnterKeyPressed
        {
            set
            {
                if (!RequiresWork)
                {
                    OnWorkCompleted(WorkState.CompleteSuccess);
                }
            }
        }

        public bool NonImageChecked
        {
            get
            {
                if (ProjectData == null)
                {
                    return false;
                }
                return ProjectData.ProjectDetail.NonImageUpload;
            }
            set
            {
                // Skips the write when ProjectData or ProjectDetail is missing. Notifies only on a
                // real change.
                if (ProjectData != null &&
                    ProjectData.ProjectDetail != null &&
                    value != ProjectData.ProjectDetail.NonImageUpload)
                {
                    ProjectData.ProjectDetail.NonImageUpload = value;
                    OnPropertyChanged("NonImageChecked");
                }
            }
        }

        public bool IncludeXmlChecked
        {
            get
            {
                if (ProjectData == null)
                {
                    return false;
                }
                return ProjectData.ProjectDetail.IncludeXmlFile;
            }
            set
            {
                if (ProjectData != null &&
                    ProjectData.ProjectDetail != null &&
                    value != ProjectData.ProjectDetail.IncludeXmlFile)
                {
                    ProjectData.ProjectDetail.IncludeXmlFile = value;
                    OnPropertyChanged("IncludeXmlChecked");
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this one notifies on every assignment, even when the value
        /// does not change.
        /// </summary>
        public bool IncludeXmlEnabled
        {
            get { return _includeXmlEnabled; }
            set
            {
                _includeXmlEnabled = value;
                OnPropertyChanged("IncludeXmlEnabled");
            }
        }

        bool _hasError = false;
        public bool HasError
        {
            get { return _hasError; }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read builds a new RelayCommand. Browse and Clear can always run.
        /// </summary>
        public ICommand ImageBrowseCommand
        {
            get
            {
                return new RelayCommand(BrowseImage, param => true);
            }
        }

        public ICommand AddCommand
        {
            get
            {
                return new RelayCommand(AddFile, CanAddFile);
            }
        }

        /// <summary>
        /// Remove is enabled only while a file name is selected in the list.
        /// </summary>
        public ICommand RemoveCommand
        {
            get
            {
                return new RelayCommand(RemoveFile, CanRemoveFile);
            }
        }

        public ICommand ClearCommand
        {
            get
            {
                return new RelayCommand(Clear, param => true);
            }
        }

        #endregion

        #region Commands Implementation

        /// <summary>
        /// Single-file browse. The filter depends on CCUpload and, for uploads with that flag set,
        /// on IsWin7. Access and IO failures are logged with the chosen path (empty if the failure
        /// came before selection) and shown as a warning, and no file is kept on record.
        /// </summary>
        private void BrowseImage(object obj)
        {
            var fileName = string.Empty;
            try
            {
                var dialog = new OpenFileDialog();
                if (ProjectData.CCUpload)
                {
                    if(IsWin7())
                    {
                         dialog.Filter = Resources.c_ImageSelectionPage_FileDialogFilterCC_Win7;
                    }
                    else
                    {
                        dialog.Filter = Resources.c_ImageSelectionPage_FileDialogFilterCC;
                    }
                }
                else
                {
                    dialog.Filter = Resources.c_ImageSelectionPage_FileDialogFilter;
                }
                
                dialog.Multiselect = false;
                dialog.Title = Resources.c_ImageSelectionPage_DialogSelectFiles;

                if (dialog.ShowDialog() == true)
                {
                    fileName = dialog.FileName;
                    // Assigning through the property runs its existence check and its monolithic
                    // handling first. SetImageType classifies from ProjectSourceFile, which that
                    // setter updates only in monolithic mode; otherwise the new path goes to
                    // ImageFileLocation alone.
                    ImageFileName = fileName;
                    CheckImageFile(fileName);
                    OnPropertyChanged("MonolithicFiles");
                }
            }
            catch (AccessDeviceException ex)
            {
                InternalLogger.LogError("ImageSelectionViewModel", (int)FaultCode.FileAccessFailed,
                    string.Format("Access error accessing file [{0}].", fileName), ex);
                MessageBox.Show(Resources.c_ImageSelectionPage_FileAccessError,
                    Resources.c_ImageSelectionPage_FileAccessErrorCaption,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            catch (System.IO.IOException ex)
            {
                InternalLogger.LogError("ImageSelectionViewModel", (int)FaultCode.FileAccessFailed,
                    string.Format("IO error accessing file [{0}].", fileName), ex);
                MessageBox.Show(Resources.c_ImageSelectionPage_FileAccessError,
                    Resources.c_ImageSelectionPage_FileAccessErrorCaption,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        private bool IsWin7()
        {
          // Reads the product version of NTOSKRNL.EXE under %SystemRoot%\System32 on every call.
          var systemRootFolder = Environment.GetEnvironmentVariable("SystemRoot");
          string ntosPath = Path.Combine(systemRootFolder, "System32", "NTOSKRNL.EXE");
          FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(ntosPath);

          // With the fallback thresholds 6 and 1: a 6.1 kernel returns true, 10.0 fails the major
          // check, and 6.3 fails the minor check. Both of the latter return false.
          if (fileInfo.ProductMajorPart > MajorPartValue)
          {
              return false;
          }
          if (fileInfo.ProductMinorPart > MinorPartValue)
          {
            return false;
          }
          return true;
        }

        /// <summary>
        /// Returns an empty string for an empty name and the same name otherwise. Only WIM and
        /// split-WIM types get the image read; every other type is just classified.
        /// </summary>
        private string CheckImageFile(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }

            // The type comes from the whole ProjectSourceFile list, not from fileName alone.
            SetImageType();

            if (ProjectData.ImageType == ImageType.WIM || ProjectData.ImageType == ImageType.SplitWIM)
            {
                try
                {
                    // The wait cursor is cleared in the finally block even when reading fails.
                    // Exceptions still pass up to the caller's IO and access handlers.
                    Mouse.OverrideCursor = Cursors.Wait;

                    // InterrogateWim can overwrite ProjectData.ImageType with the type the
                    // interrogator reports, such as ImageAssist. That is why the type is tested
                    // again before the partition step.
                    ProjectData.DiskInformation = GetDiskInformation(fileName, ProjectData.ImageType);

                    if (ProjectData.ImageType == ImageType.WIM || ProjectData.ImageType == ImageType.SplitWIM)
                    {
                        // ProjectInfoFile has just been replaced by InterrogateWim, so this
                        // removes any IMUPInfo.xml entry from the new list. SingleOrDefault throws
                        // if two entries carry that name.
                        var imupInfoFile = ProjectData.ProjectInfoFile.SingleOrDefault(z => z.FileName.Equals("IMUPInfo.xml"));
                        if (imupInfoFile != null)
                        {
                            ProjectData.ProjectInfoFile.Remove(imupInfoFile);
                        }

                        var partRepository = new PartitionRepository(fileName);
                        var partitionInformation = partRepository.GetAllGeneric();

                        // The index is set by extractOS when an OS was found, and only a positive
                        // index is used to tag a partition.
                        if (ProjectData.OperatingSystemDiscoveredIndex > 0)
                        {
                            try
                            {
                                // If no partition has that WIM image id, FirstOrDefault yields
                                // null and the assignment throws. The catch logs it and leaves the
                                // partitions untagged.
                                partitionInformation.FirstOrDefault(p => p.WimImageId == ProjectData.OperatingSystemDiscoveredIndex).Function = PartitionFunction.WimBoot;
                            }
                            catch (Exception ex)
                            {
                                InternalLogger.LogError("ImageSelectionViewModel", "Error setting OS to partition.", ex);
                            }
                        }

                        ProjectData.DiskInformation.Partitions = partitionInformation;
                    }
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }
            return fileName;
        }

        /// <summary>
        /// Picks ImageType, and for some types ImageContentType, from the lower-cased source file
        /// extensions. An empty list leaves both untouched. A single file is matched by extension,
        /// with unknown extensions becoming Monolithic. Several files become SplitWIM, Ghost or
        /// Monolithic by the rules below.
        /// </summary>
        private void SetImageType()
        {
                // Lower-casing lets ".WIM" match ".wim". A file with no extension gives an empty
                // string, which falls to the default case.
                var extensions = ProjectData.ProjectSourceFile.Select(pfs => Path.GetExtension(pfs.FileName).ToLower()).ToList();

                if (extensions.Count == 0)
                {
                    return;
                }

                if (extensions.Count == 1)
                {
                    var extension = extensions[0];
                    switch (extension)
                    {
                        case ".wim":
                            ProjectData.ImageType = ImageType.WIM;
                            return;
                        case ".gho":
                            ProjectData.ImageType = ImageType.Ghost;
                            ProjectData.ImageContentType = ImageContentType.FactoryPreBuiltImageSolution;
                            return;
                        case ".ghs":
                            ProjectData.ImageType = ImageType.Ghost;
                            ProjectData.ImageContentType = ImageContentType.FactoryPreBuiltImageSolution;
                            return;
                        case ".gst":
                            ProjectData.ImageType = ImageType.Ghost;
                            ProjectData.ImageContentType = ImageContentType.FactoryPreBuiltImageSolution;
                            return;
                        case ".swm":
                            ProjectData.ImageType = ImageType.SplitWIM;
                            return;
                        case ".iso":
                            ProjectData.ImageType = ImageType.ISO;
                            ProjectData.ImageContentType = ImageContentType.ContainerConfiguration;
                            InternalLogger.LogInfo("ImageSelectionViewModel", "Switching to monolithic due to unsupported file type of [{0}].", extension);
                            return;
                        default:
                            ProjectData.ImageType = ImageType.Monolithic;
                            ProjectData.ImageContentType = ImageContentType.ContainerConfiguration;
                            InternalLogger.LogInfo("ImageSelectionViewModel", "Switching to monolithic due to unsupported file type of [{0}].", extension);
                            return;
                    }
                }

                // if the image file extensions are all .swm, then it is a Split Wim
                if (extensions.All(e => e.Equals(".swm")))
                {

                    // Opens the first split part to read how many parts the set has. The type is
                    // SplitWIM only when that count equals the number of listed files. For
                    // example, 3 parts with only 2 files listed gives Monolithic.
                    var util = new Utility(ProjectData.ProjectSourceFile[0].FilePath, Path.GetTempPath(), string.Empty, null);
                    var wimAccessor = util.WimAccessor;
                    if (wimAccessor.TotalParts == ProjectData.ProjectSourceFile.Count)
                    {
                        ProjectData.ImageType = ImageType.SplitWIM;
                        return;
                    }
                    else
                    {

                        ProjectData.ImageType = ImageType.Monolithic;
                        ProjectData.ImageContentType = ImageContentType.ContainerConfiguration;
                        return;
                    }
                }

                // if the image file extensions are all .gho, then it is a Ghost Image
                // else if the image file extensions are all numerical (001-999), then it is a Ghost Image
                if (extensions.All(e => e.Equals(".gho") || e.Equals(".gst") || e.Equals(".ghs")))
                {
                    ProjectData.ImageType = ImageType.Ghost;
                    ProjectData.ImageContentType = ImageContentType.FactoryPreBuiltImageSolution;
                    return;
                }
                else if (extensions.Any(IsNumber) && extensions.Contains(".gho"))
                {
                    ProjectData.ImageType = ImageType.Ghost;
                    ProjectData.ImageContentType = ImageContentType.FactoryPreBuiltImageSolution;
                    return;
                }

                // else monolithic

            ProjectData.ImageType = ImageType.Monolithic;
            ProjectData.ImageContentType = ImageContentType.ContainerConfiguration;
        }

        /// <summary>
        /// Drops the leading dot and tries int.TryParse on the rest. For example, ".001" parses to
        /// 1 and returns true, ".gho" returns false, and "." is too short and returns false.
        /// </summary>
        bool IsNumber(string extension)
        {
            int number;
            if (string.IsNullOrEmpty(extension) || extension.Length < 2)
            {
                return false;
            }
            var extNumber = extension.Substring(1);
            return int.TryParse(extNumber, out number);
        }

        /// <summary>
        /// Multi-file add. Paths already listed are skipped by case-insensitive comparison. When
        /// every picked file is ".swm", all files are added first and classified once. Otherwise
        /// each file is classified right after it is added. Any successful pick switches the
        /// project to monolithic mode.
        /// </summary>
        private void AddFile(object obj)
        {
            var dialog = new OpenFileDialog();
            if (ProjectData.CCUpload)
            {
                if( IsWin7())
                {
                    dialog.Filter = Resources.c_ImageSelectionPage_FileDialogFilterCC_Win7;
                }
                else
                {
                    dialog.Filter = Resources.c_ImageSelectionPage_FileDialogFilterCC;
                }
            }
            else
            {
                // Outside uploads with the CC flag, any file type may be added.
                dialog.Filter = "All Files|*.*";
            }
            
            dialog.Multiselect = true;
            dialog.Title = Resources.c_ImageSelectionPage_DialogSelectUploadFiles;

            var fileName = string.Empty;
            try
            {
                if (dialog.ShowDialog() == true)
                {
                    var fileCollection = new StringCollection();

                    var extensions = dialog.FileNames.Select(pfs => Path.GetExtension(pfs).ToLower()).ToList();
                    
                    // if the image file extensions are all .swm, then sort it, this allows the last file in the index to load last.
                    if(extensions.All(e=>e.Equals(".swm")))
                    {
                        try
                        {
                            foreach (var file in dialog.FileNames)
                            {
                                fileName = file;

                                if (!ProjectData.ProjectSourceFile.Any(sf => sf.FilePath.Equals(fileName, StringComparison.OrdinalIgnoreCase)))
                                {
                                    var fileInfo = new FileInfo(fileName);

                                    ProjectData.ProjectSourceFile.Add(new ProjectSourceFile
                                                                      {
                                                                          FileName = Path.GetFileName(fileName),
                                                                          FilePath = fileName,
                                                                          FileSize = fileInfo.Length
                                                                      });
                                }
                            }

                            // The paths of all listed files are sorted, not only those just
                            // picked. ArrayList.Adapter sorts the StringCollection in place with
                            // the default comparer, and the first path after sorting is the one
                            // read by CheckImageFile.
                            if (ProjectData.ProjectSourceFile.Count > 1)
                            {
                                foreach (var file in ProjectData.ProjectSourceFile)
                                {
                                    fileCollection.Add(file.FilePath);
                                }

                                var collection = ArrayList.Adapter(fileCollection);
                                collection.Sort();
                            }
                            else if (ProjectData.ProjectSourceFile.Count == 1)
                            {
                                fileCollection.Add(ProjectData.ProjectSourceFile[0].FilePath);
                            }

                            // The discovered OS text is reset before the image is read again, so a
                            // value from an earlier image is not kept.
                            ProjectData.OperatingSystemDiscovered = "Unknown,,,";
                            CheckImageFile(fileCollection[0]);
                        }
                        catch (AccessDeviceException ex)
                        {
                            InternalLogger.LogError("ImageSelectionViewModel.AddFile", (int)FaultCode.FileAccessFailed,
                                string.Format("Access error accessing file [{0}].", fileName), ex);
                            // A failure clears every listed file, including files added before
                            // this pick.
                            ProjectData.ProjectSourceFile.Clear();

                            MessageBox.Show(Resources.c_ImageSelectionPage_FileAccessError,
                                            Resources.c_ImageSelectionPage_FileAccessErrorCaption,
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Warning);
                        }
                        catch (System.IO.IOException ex)
                        {
                            InternalLogger.LogError("ImageSelectionViewModel.AddFile", (int)FaultCode.FileAccessFailed,
                                string.Format("IO error accessing file [{0}].", fileName), ex);
                            ProjectData.ProjectSourceFile.Clear();

                            MessageBox.Show(Resources.c_ImageSelectionPage_FileAccessError,
                                            Resources.c_ImageSelectionPage_FileAccessErrorCaption,
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Warning);
                        }
                    }
                    else
                    {
                        // SetImageType reads the whole list, so after the loop the type reflects
                        // every listed file. Each WIM or split-WIM file still triggers its own
                        // image read along the way.
                        foreach (var file in dialog.FileNames)
                        {
                            fileName = file;

                            if (!ProjectData.ProjectSourceFile.Any(sf=>sf.FilePath.Equals(fileName, StringComparison.OrdinalIgnoreCase)))
                            {
                                var fileInfo = new FileInfo(fileName);

                                ProjectData.ProjectSourceFile.Add(new ProjectSourceFile
                                {
                                    FileName = Path.GetFileName(fileName),
                                    FilePath = fileName,
                                    FileSize = fileInfo.Length
                                });
                            }
                            ProjectData.OperatingSystemDiscovered = "Unknown,,,";
                            CheckImageFile(fileName);
                        }
                        
                        // The Include XML option is re-evaluated only on this path, so a set made
                        // only of split parts leaves it unchanged.
                        SetIncludeXmlEnabled();
                    }

                    ProjectData.IsMonolithic = true;
                    SetWorkComplete();
                    OnPropertyChanged("MonolithicFiles");
                }
            }
            catch (AccessDeviceException ex)
            {
                InternalLogger.LogError("ImageSelectionViewModel.AddFile", (int)FaultCode.FileAccessFailed,
                    string.Format("Access error accessing file [{0}].", fileName), ex);
                ProjectData.ProjectSourceFile.Clear();
                MessageBox.Show(Resources.c_ImageSelectionPage_FileAccessError,
                    Resources.c_ImageSelectionPage_FileAccessErrorCaption,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            catch (System.IO.IOException ex)
            {
                InternalLogger.LogError("ImageSelectionViewModel.AddFile", (int)FaultCode.FileAccessFailed,
                    string.Format("IO error accessing file [{0}].", fileName), ex);
                ProjectData.ProjectSourceFile.Clear();
                MessageBox.Show(Resources.c_ImageSelectionPage_FileAccessError,
                    Resources.c_ImageSelectionPage_FileAccessErrorCaption,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// For uploads with the CC flag, the option is enabled only when exactly two files are
        /// listed, one whose upper-cased name contains ".VHD" and one containing ".XML". For
        /// example, disk.vhd with disk.xml enables it; adding a third file disables it.
        /// </summary>
        private void SetIncludeXmlEnabled()
        {
            // if not CC, don't show the xmlCheck box
            if(!ProjectData.CCUpload)
            {
                _includeXmlEnabled = false;
                // The box is unchecked as well as disabled, so ProjectDetail.IncludeXmlFile is not
                // left set for a hidden option.
                IncludeXmlChecked = false;
                return;
            }

            if (ProjectData.ProjectSourceFile.Count == 2)
            {
                if (ProjectData.ProjectSourceFile.Any(z => z.FileName.ToUpper().Contains(".VHD")))
                {
                    if (ProjectData.ProjectSourceFile.Any(z => z.FileName.ToUpper().Contains(".XML")))
                    {
                        IncludeXmlEnabled = true;
                        return;
                    }
                }
               
            }

            IncludeXmlEnabled = false;
            IncludeXmlChecked = false;
        }

        private bool CanAddFile(object obj)
        {
            return true;
        }

        private void RemoveFile(object obj)
        {
            // Matches on file name, not path, ignoring case. When two folders hold files with the
            // same name, the first listed one is removed.
            ProjectData.ProjectSourceFile.Remove(ProjectData.ProjectSourceFile.FirstOrDefault(sf => sf.FileName.Equals(_selectedFile, StringComparison.OrdinalIgnoreCase)));

            SetIncludeXmlEnabled();

            SetWorkComplete();
            OnPropertyChanged("MonolithicFiles");
        }

        private bool CanRemoveFile(object obj)
        {
            return !String.IsNullOrEmpty(_selectedFile);
        }

        private void Clear(object obj)
        {
            // Empties the list and re-evaluates the Include XML option and page completion. The
            // monolithic flag and ImageType stay as they were.
            ProjectData.ProjectSourceFile.Clear();

            SetIncludeXmlEnabled();
            
            SetWorkComplete();
            OnPropertyChanged("MonolithicFiles");
        }

        /// <summary>
        /// Rebuilds DiskToScan from scratch with the drive letters of the checked entries of the
        /// selected disk. It needs a selected disk that has entries in both dictionaries.
        /// </summary>
        private void UpdateDiskList(object sender, EventArgs e)
        {
            ProjectData.DiskToScan.Clear();
            foreach (var item in _disksDictionary[_disks[_selectedDisk]])
            {
                if (item.IsChecked)
                {
                    ProjectData.DiskToScan.Add(item.DriveLetter);
                }
            }

            SetWorkComplete();
        }

        #endregion

        private void SetWorkComplete()
        {
            // Reports RequiresWork or CompleteSuccess to the base page, which every state change
            // here routes through.
            OnWorkCompleted(RequiresWork ? WorkState.RequiresWork : WorkState.CompleteSuccess);
        }

        private void SetAllowMonolithic()
        {
        }

        private void ArgumentDictionaryOnArgumentsChanged(object sender, CommandLineArgumentDictionaryChangedEventArgs commandLineArgumentDictionaryChangedEventArgs)
        {
            // Only changes to the argument named by _monoKey are passed on.
            if (commandLineArgumentDictionaryChangedEventArgs.Key.Equals(_monoKey))
            {
                SetAllowMonolithic();
            }
        }

        /// <summary>
        /// Decides from the first event alone whether the user may go on. A warning asks Yes/No
        /// with No as the default, and Yes continues. Invalid or missing version shows a message
        /// and stops. A server error and any unlisted event let the user continue. Every case
        /// except the unlisted one reports the outcome through LogClientDIAResponse.
        /// </summary>
        private bool ShowDIAMessage(DIAvalidationResponse petResponse)
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.No;
            switch (petResponse.events[0].eventName)
            {
                case DIAEventName.VERSION_WARN:
                    messageBoxResult = System.Windows.MessageBox.Show(string.Format(Resources.c_ImageSelectionPage_DIA_VERSION_WARN, petResponse.recommendedVersion, petResponse.detectedVersion), Resources.c_SiSelectionPage_SiInUseCaption, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                    InternalLogger.LogInfo("ShowDIAMessage", "Customer has selected {0} when prompted to continue.", messageBoxResult == MessageBoxResult.Yes);
                    // bool.ToString gives "True" or "False", which LogClientDIAResponse
                    // lower-cases and maps to Continue or Cancel.
                    LogClientDIAResponse(petResponse, (messageBoxResult == MessageBoxResult.Yes).ToString());
                    return messageBoxResult == MessageBoxResult.Yes;

                case DIAEventName.VERSION_INVALID:
                    System.Windows.MessageBox.Show(string.Format(Resources.c_ImageSelectionPage_DIA_VERSION_ERROR, petResponse.minSupportedVersion), Resources.c_ImageSelectionPage_InvalidDIACaption, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.No);
                    LogClientDIAResponse(petResponse, DIAClientResponseEnum.NotSendToPET.ToString());
                    return false;

                case DIAEventName.VERSION_NOT_FOUND:
                    System.Windows.MessageBox.Show(Resources.c_ImageSelectionPage_DIA_VERSION_FAIL, Resources.c_ImageSelectionPage_InvalidDIACaption, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.No);
                    LogClientDIAResponse(petResponse, DIAClientResponseEnum.NotSendToPET.ToString());
                    return false;

                case DIAEventName.ERROR_SERVER:
                    InternalLogger.LogInfo("ShowDIAMessage", "PET retuned internal server error.");
                    LogClientDIAResponse(petResponse, DIAClientResponseEnum.NotSendToPET.ToString());
                    return true;

                default:
                    return true;

            }
        }

        /// <summary>
        /// Maps "true" to Continue, "false" to Cancel, and any other text, such as the NotSendToPET
        /// name, to NotSendToPET. Failures are logged and swallowed, so reporting never decides the
        /// outcome of a check.
        /// </summary>
        private void LogClientDIAResponse(DIAvalidationResponse petResponse, string clientResponse)
        {
            try
            {
                var clRes = DIAClientResponseEnum.NotSendToPET;
                if (clientResponse.ToLower() == "true")
                {
                    clRes = DIAClientResponseEnum.Continue;
                }
                else if (clientResponse.ToLower() == "false")
                {
                    clRes = DIAClientResponseEnum.Cancel;
                }
                var projectGateway = new ProjectGateway();
                projectGateway.CreateDIAClientResponse(petResponse, ProjectData.ProjectDetail.SINumber, ProjectData.ProjectDetail.GptRegionId, clRes);
            }
            catch (Exception ex)
            {
                InternalLogger.LogInfo("LogClientDIAResponse", "Error logging PET data :{0}", ex.Message);
            }
        }

        /// <summary>
        /// A VALID level on the first event passes without a prompt; any other level goes to
        /// ShowDIAMessage. A response with no events throws here, and ValidateDIAVersion catches
        /// that and returns true.
        /// </summary>
        private bool IsValidDIAVersion(PetDIARequest petDiaRequest)
        {
            ProjectGateway projectGateway = new ProjectGateway();
            DIAvalidationResponse validationResponse = projectGateway.PetDIAStatus(petDiaRequest);
            InternalLogger.LogInfo("ImageSelectionViewModel.IsValidDIAVersion", "Response :{0} {1}", validationResponse.events[0].eventName, validationResponse.events[0].details);
            return validationResponse.events[0].eventLevel == DIAvalidationStatus.VALID ? true : ShowDIAMessage(validationResponse);
        }

        /// <summary>
        /// Only ImageAssist images that have a system_summary entry with non-blank content are sent
        /// for checking. Every other case, and any exception, returns true, so this check can stop
        /// the page but its own failures never do.
        /// </summary>
        private bool ValidateDIAVersion()
        {
            try
            {
                if (this.ProjectData.ImageType == ImageType.ImageAssist)
                {
                    // The name prefix is compared after lower-casing, so "System_Summary.txt"
                    // matches.
                    var systemSummary = ProjectData.ProjectInfoFile.FirstOrDefault(z => z.FileName.ToLower().StartsWith("system_summary"));
                    if (systemSummary == null)
                    {
                        InternalLogger.LogError("ImageSelectionViewModel.ValidateDIAVersion", "System_Summary not found.");
                        return true;
                    }
                    if (!string.IsNullOrWhiteSpace(systemSummary.Content))
                    {
                        PetDIARequest petdiareq = new PetDIARequest();
                        petdiareq.SINumber = this.ProjectData.ProjectDetail.SINumber;
                        petdiareq.Region = this.ProjectData.ProjectDetail.GptRegionId;
                        petdiareq.SystemSummary = systemSummary.Content;
                        return IsValidDIAVersion(petdiareq);
                    }
                }

                InternalLogger.LogError("ImageSelectionViewModel.ValidateDIAVersion", "DIAVersion not validated.");
                return true;
            }
            catch (Exception ex)
            {
                InternalLogger.LogError("ImageSelectionViewModel.ValidateDIAVersion", "Exception in Validating DIAVersion.", ex);
                return true;
            }
        }

        /// <summary>
        /// A getter with side effects: it can show dialogs, call ProjectGateway and record failed
        /// projects. The checks run in this order and the first failure stops the rest: the file
        /// name for uploads with the CC flag, standard-imaging tier, export compliance, DIA
        /// version, and total size.
        /// </summary>
        public override bool ValidateMoveNext
        {
            get
            {
                if (ProjectData.CCUpload)
                {
                    InternalLogger.LogInfo("ImageSelectionViewModel", "Procedding CC Upload");

                    // Only a single-file upload with the CC flag is checked; a name with a space
                    // blocks moving on.
                    if (ProjectData.ProjectSourceFile.Count() == 1) // check for spaces
                    {
                        if (ProjectData.ProjectSourceFile[0].FileName.Contains(" "))
                        {
                            MessageBox.Show("VHD Filenames cannot contain spaces, please rename the file and try again.", "Filename Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                    }
                }

                // JobType is fixed here, before the monolithic flag is forced below.
                // ValidateExportCompliance therefore sees the job type the user selected.
                ProjectData.Status.JobType = ProjectData.IsMonolithic ? JobType.Monolithic : JobType.DeDuplication;
                // Reset to Unknown so that the failure recorders, which save and restore
                // JobStatus, start from a known value.
                ProjectData.Status.JobStatus = Client.Core.Models.JobStatus.Unknown;

                InternalLogger.LogInfo("ImageSelectionViewModel", "Validating Selected File");
                if (!ValidateSelectedFile())
                {
                    return false;
                }

                InternalLogger.LogInfo("ImageSelectionViewModel", "Validating Export Cpompliance");
                if (!ValidateExportCompliance())
                {
                    MessageBox.Show(Resources.c_ImageSelectionPage_InvalidEcMessage, Resources.c_ImageSelectionPage_InvalidEcCaption, MessageBoxButton.OK);
                    return false;
                }

                if (!ValidateDIAVersion())
                {
                    InternalLogger.LogInfo("ImageSelectionViewModel", "ValidateDIAVersion returned false");
                    return false;
                }

                long fileSize = 0;
                long maxFileSize = 0;
                string gptRegionLower;

                // hack force to Monolith
                ProjectData.IsMonolithic = true;
                
                InternalLogger.LogInfo("ImageSelectionViewModel", "Validating Image Size");
                if (ProjectData.IsMonolithic)
                {
                    // Sums the FileSize recorded when each file was added, not the current size on
                    // disk. For example, files of 3 GB and 2 GB give 5 GB.
                    fileSize += ProjectData.ProjectSourceFile.Sum(sf => sf.FileSize);
                }
                else
                {
                    switch (ProjectData.ImageType)
                    {
                        case ImageType.PhysicalDisk:
                            foreach (var disk in ProjectData.DiskToScan)
                            {
                                var driveInfo = new DriveInfo(disk);
                                fileSize += (driveInfo.TotalSize - driveInfo.TotalFreeSpace);
                            }
                            break;

                        case ImageType.Ghost:
                            var fileInfo = new FileInfo(ProjectData.ImageFileLocation);
                            var files = new DirectoryInfo(fileInfo.DirectoryName).GetFiles(fileInfo.Name.ToLower().Replace(".gho", "*.*"));
                            fileSize = files.Sum(z => z.Length);
                            break;

                        case ImageType.SplitWIM:
                            var swmFileInfo = new FileInfo(ProjectData.ImageFileLocation);
                            var swmFiles = new DirectoryInfo(swmFileInfo.DirectoryName).GetFiles(swmFileInfo.Name.ToLower().Replace(".swm", "*.swm"));
                            fileSize = swmFiles.Sum(z => z.Length);
                            break;
                        case ImageType.WIM:
                        case ImageType.ImageAssist:
                            var wimFileInfo = new FileInfo(ProjectData.ImageFileLocation);
                            fileSize = wimFileInfo.Length;
                            break;
                    }
                }

                // Uploads with the CC flag use their own limit. Otherwise region "apcc" or "ccc"
                // (any case) uses the APJ limit, and every other region uses the general limit.
                if (ProjectData.CCUpload)
                {
                    maxFileSize = _ccFileLimitSize;
                }
                else
                {
                    gptRegionLower = ProjectData.ProjectDetail.GptRegionId.ToLower();
                    switch (gptRegionLower)
                    {
                        case "apcc":
                        case "ccc":
                            maxFileSize = _apjFileLimitSize;
                            break;
                        case "amf":
                        case "emea":
                            maxFileSize = _fileLimitSize;
                            break;
                        default:
                            maxFileSize = _fileLimitSize;
                            break;
                    }
                }

                // Only strictly larger totals are rejected, so a total equal to the limit passes.
                if (fileSize > maxFileSize)
                {
                    MessageBox.Show(Resources.c_ImageSelectionPage_SizeExceededMessage, Resources.c_ImageSelectionPage_SizeExceededCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                InternalLogger.LogInfo("ImageSelectionViewModel", "Validating MoveNext Complete");
                return true;
            }
        }

        /// <summary>
        /// Runs only when the ValidateStandardImaging setting is on. Tiers 1 and 10 reject
        /// ImageAssist images, tier 2 requires one, and other tiers pass. A rejection records a
        /// failed project before the message is shown.
        /// </summary>
        private bool ValidateSelectedFile()
        {
            if (!_validateStandardImaging)
            {
                return true;
            }

            switch (ProjectData.ProjectDetail.StandardImagingTier)
            {
                case 1:
                    if (ProjectData.ImageType == ImageType.ImageAssist)
                    {
                        CreateFailedStandardImagingProject();
                        MessageBox.Show(Resources.c_ImageSelectionPage_Tier1InvalidMessage, Resources.c_ImageSelectionPage_Tier1InvalidCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    break;

                case 2:
                    if (ProjectData.ImageType != ImageType.ImageAssist)
                    {
                        CreateFailedStandardImagingProject();
                        MessageBox.Show(Resources.c_ImageSelectionPage_Tier2InvalidMessage, Resources.c_ImageSelectionPage_Tier2InvalidCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    break;
                case 10:
                    if (ProjectData.ImageType == ImageType.ImageAssist)
                    {
                        CreateFailedStandardImagingProject();
                        MessageBox.Show(Resources.c_ImageSelectionPage_Tier1InvalidMessage, Resources.c_ImageSelectionPage_Tier1InvalidCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Records a failed standard-imaging project under a fresh ProjectGuid. The special status
        /// is set only for the update call, and the earlier JobStatus is then put back in memory.
        /// Errors are logged and do not stop the caller from showing its message.
        /// </summary>
        private void CreateFailedStandardImagingProject()
        {
            var projectGateway = new ProjectGateway();
            var jobStatus = ProjectData.Status.JobStatus;

            try
            {
                InternalLogger.LogInfo("ImageSelectionViewModel", "Project is NOT valid Standard Imaging Project.");
                ProjectData.ProjectGuid = Guid.NewGuid();
                projectGateway.CreateProject(ProjectData);

                ProjectData.Status.JobStatus = Client.Core.Models.JobStatus.ImageUploadStandardImaging;
                projectGateway.UpdateProjectStatus(ProjectData);
                ProjectData.Status.JobStatus = jobStatus;
            }
            catch (Exception ex)
            {
                InternalLogger.LogError("ImageSelectionViewModel", "Could not create Standard Imaging Failed project.", ex);
            }
        }


        /// <summary>
        /// An SI project with an SI number is first checked through the CTM call, and success marks
        /// it Complete. A project already Complete passes with no further calls. Otherwise the
        /// general check must pass and the current job type must be allowed: DeDuplication needs
        /// AllowDeDupUpload, Monolithic needs AllowMonolithicUpload. A failure records a project
        /// under the manual export-control status.
        /// </summary>
        private bool ValidateExportCompliance()
        {
            var isValid = false;
            var projectGateway = new ProjectGateway();

            if (ProjectData.ProjectDetail.ProjectSourceTypeID == ProjectSourceTypeID.SIProject &&
                !string.IsNullOrWhiteSpace(ProjectData.ProjectDetail.SINumber))
            {
                isValid = projectGateway.ValidateGPTExportComplianceForCTM(ProjectData);

                if (isValid)
                {
                    ProjectData.ProjectDetail.ExportComplianceStatus = ExportComplianceStatus.Complete;
                }
            }

            // The Complete status stays on ProjectDetail, so a later attempt skips both gateway
            // checks.
            if (ProjectData.ProjectDetail.ExportComplianceStatus == ExportComplianceStatus.Complete)
            {
                InternalLogger.LogInfo("ImageSelectionViewModel", "Project is already export compliant.");

                return true;
            }

            isValid = projectGateway.ValidateExportCompliance(ProjectData);

            var returnValue = false;


            if (isValid == true)
            {
                if (ProjectData.Status.JobType == JobType.DeDuplication && ProjectData.AllowDeDupUpload == true)
                {
                    returnValue = true;
                }
                else if (ProjectData.Status.JobType == JobType.Monolithic && ProjectData.AllowMonolithicUpload == true)
                {
                    returnValue = true;
                }
            }

            InternalLogger.LogInfo("ImageSelectionViewModel", "Project export compliance check status. [{0}][{1}][{2}]", ProjectData.Status.JobType, isValid, returnValue);

            if (returnValue == false)
            {
                try
                {
                    InternalLogger.LogInfo("ImageSelectionViewModel", "Project is NOT export compliant.");
                    ProjectData.ProjectGuid = Guid.NewGuid();
                    // An UnKnown content type is saved as ContainerConfiguration; any known type
                    // is kept.
                    ProjectData.ImageContentType = ProjectData.ImageContentType == ImageContentType.UnKnown ? ImageContentType.ContainerConfiguration : ProjectData.ImageContentType;
                    projectGateway.CreateProject(ProjectData);

                    var jobStatus = ProjectData.Status.JobStatus;

                    ProjectData.Status.JobStatus = Client.Core.Models.JobStatus.ImageUploadRequiresManualExportControl;
                    projectGateway.UpdateProjectStatus(ProjectData);
                    ProjectData.Status.JobStatus = jobStatus;

                }
                catch (Exception ex)
                {
                    InternalLogger.LogError("ImageSelectionViewModel", "Could not create export compliance failed project.", ex);
                }
            }

            return returnValue;
        }

        #region Validation

        /// <summary>
        /// The indexer resets this on every call, so Error returns whatever the last column check
        /// found.
        /// </summary>
        string _error = String.Empty;

        public string Error
        {
            get { return _error; }
        }

        public string this[string columnName]
        {
            get
            {
                _error = String.Empty;
                // ImageFriendlyName is the only validated column; a blank or whitespace name gives
                // the error text.
                if ((columnName == "ImageFriendlyName") && (String.IsNullOrWhiteSpace(_imageFriendlyName)))
                    _error = "Must enter a friendly name.";
                return _error;
            }
        }
        #endregion

        #region GetDiskInformation

        DiskInformation GetDiskInformation(string fileName, ImageType imageType)
        {
            // Only WIM and split-WIM files are read; other types get an empty DiskInformation.
            switch (imageType)
            {
                case ImageType.WIM:
                case ImageType.SplitWIM:
                    return InterrogateWim(fileName);

                default:
                    return new DiskInformation();
            }
        }

        /// <summary>
        /// Uses its own interrogator to copy the SOFTWARE registry file from the image into the
        /// temp folder, then reads the Windows version from it. The copy is deleted in the finally
        /// block. ProjectData's OS text and index change only when a version was found, so
        /// otherwise the earlier values remain.
        /// </summary>
        private void extractOS(string wimFileName)
        {
            var interrogator = new WimInterrogator(wimFileName, ProjectData.ImageType);

            var tempFolderRootPath = Path.GetTempPath();
            // The leading separator makes this a rooted path. The cleanup trims it before
            // Path.Combine, because a rooted second argument would make Path.Combine drop the temp
            // folder.
            string systemFolderPath = @"\Windows\System32\Config";
            const string exportedSoftwareRegistryFileName = "SOFTWARE";

            string windowsOs = string.Empty;
            int windowsOsImageIndex = -1;
            try
            {
                // The returned WIM image index becomes OperatingSystemDiscoveredIndex, which
                // CheckImageFile uses to tag the WimBoot partition.
                windowsOsImageIndex = interrogator.ExtractWimFile(tempFolderRootPath, systemFolderPath, exportedSoftwareRegistryFileName);

                if (string.IsNullOrEmpty(windowsOs))
                {
                    var registryAccessor = new RegistryAccessor();
                    var tempWindowsOs = registryAccessor.GetWindowsVersion(tempFolderRootPath, false);
                    if (tempWindowsOs != null)
                    {
                        InternalLogger.LogInfo("ImageSelectionViewModel.checkOS", "Found OS: [{0}]", tempWindowsOs);
                        windowsOs = tempWindowsOs;
                    }
                }
            }
            finally
            {
                // Clean up temporary files
                TryDeleteFile(Path.Combine(tempFolderRootPath, systemFolderPath.Trim(new char[] { Path.DirectorySeparatorChar }), exportedSoftwareRegistryFileName));
            }

            if (!string.IsNullOrWhiteSpace(windowsOs))
            {
                ProjectData.OperatingSystemDiscovered = windowsOs;
                ProjectData.OperatingSystemDiscoveredIndex = windowsOsImageIndex;
            }
        }

        /// <summary>
        /// Sets the attributes to Archive alone, clearing flags such as read-only, before deleting.
        /// Errors are logged rather than thrown, so a failed cleanup in a finally block does not
        /// hide an earlier extraction error.
        /// </summary>
        void TryDeleteFile(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    File.SetAttributes(fileName, System.IO.FileAttributes.Archive);
                    File.Delete(fileName);
                }
            }
            catch (Exception ex)
            {
                InternalLogger.LogError("ImageSelectionViewModel.TryDeleteFile", (int)FaultCode.DeleteFileFailed, string.Concat("Could not delete file ", fileName, "."), ex);
            }
        }

        /// <summary>
        /// Reads the partition details first, then the OS, then copies SataMode, ImageType and the
        /// system summary files from the interrogator into ProjectData. An ImageAssist result also
        /// sets the content type to match.
        /// </summary>
        DiskInformation InterrogateWim(string wimFileName)
        {
            var interrogator = new WimInterrogator(wimFileName, ProjectData.ImageType);

            var diskInformation = interrogator.GetPartitionDetails();

            extractOS(wimFileName);

            ProjectData.SataMode = interrogator.SataMode;
            ProjectData.ImageType = interrogator.ImageType;
            ProjectData.ProjectInfoFile = interrogator.SystemSummaryFileContents;

            if (ProjectData.ImageType == ImageType.ImageAssist)
            {
                ProjectData.ImageContentType = ImageContentType.ImageAssist;
            }

            return diskInformation;
        }

        #endregion
    }
}
