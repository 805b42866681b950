/*
 * Loads the partition records of the current image file into an observable list of per-partition
 * view models, lets the user reorder, add, hide, remove and restore them, and validates the list
 * after each change. Activate reloads only when the image path changes: it calls Reset, reads the
 * records from PartitionRepository, then LoadViewModel. Each partition view model calls back into
 * ValidatePartitions through its ValidationCommand. On Deactivate, for Dd and Clonezilla images,
 * ExecuteUpdate writes the edited active list into ProjectData.DiskInformation. ExtraButtonHit
 * offers a skip path that switches the project to monolithic mode, after which Activate and
 * Deactivate return at once.
 */
using Torritix.RALVORIA.ImageUploader.Client.Core;
using Torritix.RALVORIA.ImageUploader.Client.Core.Common;
using Torritix.RALVORIA.ImageUploader.Client.Core.Repository;
using Torritix.RALVORIA.ImageUploader.Client.Core.Workflow;
using Torritix.RALVORIA.ImageUploader.Client.Properties;
using Torritix.RALVORIA.ImageUploader.Library.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;


namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    /// <summary>
    /// Page view model for reviewing and editing the partitions of an image.
    /// </summary>
    public class PartitionViewModel : PageViewModelBase
    {
        /// <summary>
        /// Active partitions in display order. Their position sets each item's 1-based Index
        /// through IndexPartitionList, and ExecuteUpdate turns that Index into the partition Id.
        /// </summary>
        private ObservableCollection<PartitionInfoViewModel> _partitionViewModel;
        /// <summary>
        /// Partitions the user removed. They are kept with their edits so RestoreSelected can move
        /// them back. ExecuteUpdate ignores them.
        /// </summary>
        private ObservableCollection<PartitionInfoViewModel> _disabledPartitionViewModel;
        /// <summary>
        /// Raw records from the repository, replaced only when Activate loads a different image.
        /// AddSelected looks up its argument here by reference.
        /// </summary>
        private List<PartitionInformation> _partitionList;
        /// <summary>
        /// Path of the image whose partitions are loaded. Activate compares it with
        /// ProjectData.ImageFileLocation to avoid reloading, and Reset sets it to empty.
        /// </summary>
        private string _lastWimLoaded;
        /// <summary>
        /// Starts as MBR and is put back to MBR by Reset. GptSelected and MbrSelected both read and
        /// write this one field.
        /// </summary>
        private DiskFormat _diskFormatSelected = DiskFormat.Mbr;
        /// <summary>
        /// Culture handed to Utils.TryParse when record enum values are turned into selections. It
        /// comes from MainApplication.CultureManager when that exists, otherwise from a new
        /// CultureManager built with null.
        /// </summary>
        private System.Globalization.CultureInfo currentCulture = (MainApplication.CultureManager == null) ? new Client.Core.CultureManager(null).CurrentCulture : MainApplication.CultureManager.CurrentCulture;

        /// <summary>
        /// Initializes a new instance of the <see cref="PartitionViewModel"/> class.
        /// </summary>
        public PartitionViewModel()
        { 

        }

        #region public members

        /// <summary>
        /// Gets or sets the partition view model data.
        /// </summary>
        /// <value>
        /// The partition view model data.
        /// </value>
        public ObservableCollection<PartitionInfoViewModel> PartitionViewModelData
        {
            get { return _partitionViewModel; }
            // Assigning a new collection here raises no change notification.
            set { _partitionViewModel = value; }
        }

        /// <summary>
        /// Gets or sets the disabled partition view model data.
        /// </summary>
        /// <value>
        /// The disabled partition view model data.
        /// </value>
        public ObservableCollection<PartitionInfoViewModel> DisabledPartitionViewModelData
        {
            get { return _disabledPartitionViewModel; }
            set { _disabledPartitionViewModel = value; }
        }

        /// <summary>
        /// Gets the partition list.
        /// </summary>
        /// <value>
        /// The partition list.
        /// </value>
        public List<PartitionInformation> PartitionList
        {
            // Null until Activate loads an image, so LoadViewModel and AddSelected rely on
            // Activate having run first.
            get { return _partitionList; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [GPT selected].
        /// </summary>
        /// <value>
        /// <c>true</c> if [GPT selected]; otherwise, <c>false</c>.
        /// </value>
        public bool GptSelected
        {
            // Both flags derive from the single format field, so GptSelected and MbrSelected are
            // always opposite.
            get { return (_diskFormatSelected == DiskFormat.Gpt); }
            set
            {
                // Assigning false does nothing; the format changes only when the other property is
                // set to true.
                if (value)
                {
                    _diskFormatSelected = DiskFormat.Gpt;
                    // The new format is stored before validation, because ValidatePartitions
                    // builds its PartitionValidationHelper from GptSelected. Passing 0 matches no
                    // partition, since indexes start at 1, so only the list-wide checks and the
                    // full revalidation run.
                    ValidatePartitions(0);
                    OnPropertyChanged("GptSelected");
                    OnPropertyChanged("MbrSelected");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [MBR selected].
        /// </summary>
        /// <value>
        /// <c>true</c> if [MBR selected]; otherwise, <c>false</c>.
        /// </value>
        public bool MbrSelected
        {
            get { return (_diskFormatSelected == DiskFormat.Mbr); }
            set
            {
                // Mirrors the GptSelected setter: assigning false is ignored, and validation sees
                // MBR before both notifications are raised.
                if (value)
                {
                    _diskFormatSelected = DiskFormat.Mbr;
                    ValidatePartitions(0);
                    OnPropertyChanged("MbrSelected");
                    OnPropertyChanged("GptSelected");
                }
            }
        }

        /// <summary>
        /// Text of the extra page button; pressing that button runs ExtraButtonHit.
        /// </summary>
        public override string RequiresExtraButton
        {
            get
            {
                return Resources.c_PartitionPage_SkipButtonText;
            }
        }

        /// <summary>
        /// Determines whether display is needed
        /// </summary>
        /// <value>
        /// <c>true</c> if [needs Display]; otherwise, <c>false</c>.
        /// </value>
        public override bool RequiresDisplay
        {
            get
            {
                // Always false.
                return false;
            }
        }

        /// <summary>
        /// Determines whether work is needed
        /// </summary>
        /// <value>
        /// <c>true</c> if [needs Work]; otherwise, <c>false</c>.
        /// </value>
        public override bool RequiresWork
        {
            get
            {
                // Follows RequiresDisplay, so it is also false.
                return RequiresDisplay;
            }
        }

        /// <summary>
        /// Activates the page view model.  Loads the passed in wim file and 
        /// sets up the partition view model.
        /// </summary>
        public override void Activate()
        {
            // In monolithic mode the page returns without loading anything and without signalling
            // completion.
            if (ProjectData.IsMonolithic)
                return;

            // Reload only when the image path differs from the one last loaded; revisiting the
            // page with the same image keeps the user's edits.
            if (!ProjectData.ImageFileLocation.Equals(_lastWimLoaded))
            {
                // Reset must come first. It replaces both collections and clears the ESP cache, so
                // LoadViewModel appends into empty lists and no result from the previous image is
                // reused.
                Reset();
                _partitionList = new PartitionRepository(ProjectData.ImageFileLocation).GetAll();
                _lastWimLoaded = ProjectData.ImageFileLocation;
                // LoadViewModel may switch the format to GPT while it loads, so the notifications
                // follow it.
                LoadViewModel();

                OnPropertyChanged("GptSelected");
                OnPropertyChanged("MbrSelected");
                OnPropertyChanged("PartitionViewModelData");
                OnPropertyChanged("DisabledPartitionViewModelData");
            }

            // Runs on every activation, including when no reload happened, so the completion state
            // reflects the current errors.
            OnWorkCompleted(ErrorsFound ? WorkState.Failed : WorkState.Completed);
        }

        /// <summary>
        /// Deactivates the page view model.
        /// </summary>
        public override void Deactivate()
        {
            if (ProjectData.IsMonolithic)
                return;

            // Only Dd and Clonezilla images write the edited partitions back; for other image
            // types DiskInformation is left untouched.
            if (ProjectData.ImageType == ImageType.Dd || ProjectData.ImageType == ImageType.Clonezilla)
                ExecuteUpdate(null);
        }

        /// <summary>
        /// Ensures the view model is in a state ready for first-time display.
        /// </summary>
        public override void Reset()
        { 
            // New collection instances are created rather than cleared. Views bound to the old
            // instances therefore need the PropertyChanged calls that Activate raises afterwards.
            _partitionViewModel = new ObservableCollection<PartitionInfoViewModel>();
            _disabledPartitionViewModel = new ObservableCollection<PartitionInfoViewModel>();
            _diskFormatSelected = DiskFormat.Mbr;
            // Guarantees that the next Activate reloads for any non-empty image path.
            _lastWimLoaded = string.Empty;
            // Cached ESP results are keyed only by WimImageId, so they must not carry over to
            // another image file.
            _cachedEspPartitions.Clear();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Loads the partition view model.
        /// </summary>
        private ObservableCollection<PartitionInfoViewModel> LoadViewModel()
        {
            // Builds one view model per record in repository order. Each enum value goes through
            // ToString and then Utils.TryParse with the resource manager and culture to set the
            // matching selection. The returned collection is the field itself, which Activate does
            // not use.
            foreach (PartitionInformation partition in PartitionList)
            {
                PartitionInfoViewModel partitionViewModel = new PartitionInfoViewModel
                {
                    SizeMBAsString = partition.Size.ToString(),
                    WimImageId = partition.WimImageId,
                    SelectedPartionSizeUnit = Utils.TryParse<PartitionSizeUnit>(partition.SizeUnit.ToString(), Resources.ResourceManager, currentCulture),
                    SelectedIfSizeChanges = Utils.TryParse<PartitionIfSizeChanges>(partition.IfSizeChanges.ToString(), Resources.ResourceManager, currentCulture),
                    SelectedFileSystem = Utils.TryParse<PartitionFileSystem>(partition.FileSystem.ToString(), Resources.ResourceManager, currentCulture),
                    SelectedType = Utils.TryParse<PartitionType>(partition.Type.ToString(), Resources.ResourceManager, currentCulture),
                    DriveLetter = partition.DriveLetter,
                    WimImageName = partition.WimImageName,
                    WimImageDescription = partition.WimImageDescription,
                    Label = partition.Label,
                    Visible = true,
                    SelectedFunction = Utils.TryParse<PartitionFunction>(partition.Function.ToString(), Resources.ResourceManager, currentCulture),
                    IsBootable = partition.IsBootable,
                    ValidationCommand = ValidatePartitions
                };
                _partitionViewModel.Add(partitionViewModel);
                // Once any loaded partition's Function equals the EFI name, GPT is chosen, and the
                // || keeps it chosen for later partitions. Assigning true runs the setter's
                // validation. Assigning false while MBR is in effect is ignored by the setter.
                GptSelected = GptSelected || partitionViewModel.Function.Equals(PartitionFunction.EFI.ToString());
                // Reindexing after each add gives the new item an Index equal to the current count
                // before it revalidates.
                IndexPartitionList();
                partitionViewModel.ReValidate();    
            }
            return _partitionViewModel;
        }

        #region MoveupCommand

        /// <summary>
        /// Gets the move up command.
        /// </summary>
        public RelayCommand MoveupCommand
        {
            get
            {
                // A new command is created on each read, and it can always execute.
                return new RelayCommand(param => MoveupSelected(param), p => true);
            }
        }

        /// <summary>
        /// Moves the up selected.
        /// </summary>
        /// <param name="param">The param.</param>
        private void MoveupSelected(object param)
        {
            // A null parameter is ignored.
            if (param == null)
                return;

            PartitionInfoViewModel partitionModel = (PartitionInfoViewModel)param;

            int oldIndex = PartitionViewModelData.IndexOf(partitionModel);
            // Clamps at the top. Position 2 becomes 1, and position 0 stays 0, so the item is
            // removed and reinserted in place.
            int newIndex = oldIndex - 1 < 0 ? 0 : oldIndex - 1;

            // Perform the actual move
            PartitionViewModelData.Remove(partitionModel);
            // The target index was computed before removal, and moving up never passes the new
            // end, so Insert is in range.
            PartitionViewModelData.Insert(newIndex, partitionModel);

            // Restores the rule that each Index equals position plus one after the move.
            IndexPartitionList();

            OnPropertyChanged("PartitionViewModelData");

            // Validation receives the 0-based position, while Index values start at 1. With
            // newIndex 0 no partition matches, so only the list-wide checks and the full
            // revalidation run.
            ValidatePartitions(newIndex);
        }

        #endregion

        #region MovedownCommand

        /// <summary>
        /// Gets the move down command.
        /// </summary>
        public RelayCommand MovedownCommand
        {
            get
            {
                return new RelayCommand(param => MovedownSelected(param), p => true);
            }
        }

        /// <summary>
        /// Moves the down selected.
        /// </summary>
        /// <param name="param">The param.</param>
        private void MovedownSelected(object param)
        {
            if (param == null)
                return;

            PartitionInfoViewModel partitionModel = (PartitionInfoViewModel)param;

            int oldIndex = PartitionViewModelData.IndexOf(partitionModel);
            // Clamps at the bottom. With 3 items, position 2 stays 2 and position 0 becomes 1.
            // After Remove the count drops to 2, and Insert at index 2 appends, so the last slot
            // stays reachable.
            int newIndex = oldIndex + 1 >= PartitionViewModelData.Count ? PartitionViewModelData.Count - 1 : oldIndex + 1;

            // Perform the actual move
            PartitionViewModelData.Remove(partitionModel);
            PartitionViewModelData.Insert(newIndex, partitionModel);

            IndexPartitionList();

            OnPropertyChanged("PartitionViewModelData");

            ValidatePartitions(newIndex);
        }

        #endregion

        #region RemoveCommand

        /// <summary>
        /// Gets the remove command.
        /// </summary>
        public RelayCommand RemoveCommand
        {
            get
            {
                return new RelayCommand(param => RemoveSelected(param), p => CanExecuteUpdate);
            }
        }

        /// <summary>
        /// Removes the selected.
        /// </summary>
        /// <param name="param">The param.</param>
        private void RemoveSelected(object param)
        {
            if (param == null)
                return;

            // Asks before changing anything; answering No leaves both lists as they were.
            if (ConfirmPartitionRemoval() == false)
                return;

            PartitionInfoViewModel partitionModel = (PartitionInfoViewModel)param;

            PartitionViewModelData.Remove(partitionModel);
            // The item is moved to the disabled list rather than discarded, so its edits survive a
            // later restore.
            DisabledPartitionViewModelData.Add(partitionModel);

            IndexPartitionList();

            OnPropertyChanged("PartitionViewModelData");
            OnPropertyChanged("DisabledPartitionViewModelData");

            // An empty active list fails the page directly without running validation.
            if (PartitionViewModelData.Count < 1)
                OnWorkCompleted(WorkState.Failed);
            else
                ValidatePartitions(0);
        }

        #endregion

        #region AddCommand

        /// <summary>
        /// Gets the Add command.
        /// </summary>
        public RelayCommand AddCommand
        {
            get
            {
                return new RelayCommand(param => AddSelected(param), p => CanExecuteUpdate); 
            }
        }

        /// <summary>
        /// Adds the selected.
        /// </summary>
        /// <param name="param">The param.</param>
        private void AddSelected(object param)
        {
            if (param == null)
                return;

            // The parameter is typed object, so == compares references, and the argument must be
            // the very instance held in PartitionList. Single throws InvalidOperationException
            // when no element matches.
            PartitionInformation partition = PartitionList.Single(a => a == param);

            // Built from the original record, like LoadViewModel, but Label starts empty and
            // Visible and IsBootable are not assigned here.
            _partitionViewModel.Add(new PartitionInfoViewModel
            {
                SizeMBAsString = partition.Size.ToString(),
                WimImageId = partition.WimImageId,
                SelectedPartionSizeUnit = Utils.TryParse<PartitionSizeUnit>(partition.SizeUnit.ToString(), Resources.ResourceManager, currentCulture),
                SelectedIfSizeChanges = Utils.TryParse<PartitionIfSizeChanges>(partition.IfSizeChanges.ToString(), Resources.ResourceManager, currentCulture),
                SelectedFileSystem = Utils.TryParse<PartitionFileSystem>(partition.FileSystem.ToString(), Resources.ResourceManager, currentCulture),
                SelectedType = Utils.TryParse<PartitionType>(partition.Type.ToString(), Resources.ResourceManager, currentCulture),
                SelectedFunction = Utils.TryParse<PartitionFunction>(partition.Function.ToString(), Resources.ResourceManager, currentCulture),
                DriveLetter = partition.DriveLetter,
                WimImageName = partition.WimImageName,
                WimImageDescription = partition.WimImageDescription,
                Label = "",
                ValidationCommand = ValidatePartitions
            });

            IndexPartitionList();

            OnPropertyChanged("PartitionViewModelData");

            // Passes Count - 1. The partition checked on its own is the one whose Index equals
            // that value.
            ValidatePartitions(_partitionViewModel.Count - 1);
        }

        #endregion

        #region UpdateCommand

        /// <summary>
        /// Gets the update partition command.
        /// </summary>
        public RelayCommand UpdatePartition
        {
            get
            {
                // The same ExecuteUpdate that Deactivate calls directly.
                return new RelayCommand(param => ExecuteUpdate(param), p => CanExecuteUpdate);
            }
        }

        #endregion

         #region HideCommand

        /// <summary>
        /// Gets the hide command.
        /// </summary>
        public RelayCommand HideCommand
        {
            get
            {
                return new RelayCommand(param => HideSelected(param), p => CanExecuteUpdate );
            }
        }

        /// <summary>
        /// Hides the selected.
        /// </summary>
        /// <param name="param">The param.</param>
        private void HideSelected(object param)
        {
            if (param == null)
                return;

            PartitionInfoViewModel partitionModel = (PartitionInfoViewModel)param;
            // Toggles visibility, so one command both hides and shows. Validation does not run
            // here.
            partitionModel.Visible = !partitionModel.Visible;

            OnPropertyChanged("PartitionViewModelData");
        }

        #endregion

        #region RestoreCommand

        /// <summary>
        /// Gets the restore command.
        /// </summary>
        public RelayCommand RestoreCommand
        {
            get
            {
                return new RelayCommand(param => RestoreSelected(param), p => CanExecuteUpdate);
            }
        }

        /// <summary>
        /// Restores the selected.
        /// </summary>
        /// <param name="param">The param.</param>
        private void RestoreSelected(object param)
        {
            // A restored partition is appended, so it takes the last Index after reindexing.
            PartitionInfoViewModel partition = (PartitionInfoViewModel)param;

            DisabledPartitionViewModelData.Remove(partition);
            PartitionViewModelData.Add(partition);

            IndexPartitionList();

            OnPropertyChanged("PartitionViewModelData");
            OnPropertyChanged("DisabledPartitionViewModelData");

            // Passing 0 matches no partition and runs only the list-wide checks and the full
            // revalidation.
            ValidatePartitions(0);
        }

        #endregion

        /// <summary>
        /// Executes the update.
        /// </summary>
        /// <param name="param">The param.</param>
        private void ExecuteUpdate(object param)
        {
            // Rebuilds PartitionInformation from each active view model in display order, with Id
            // taken from the 1-based Index. FileSystem, Function and IfSizeChanges parse
            // case-insensitively, and IfSizeChanges has its spaces replaced by underscores first.
            // SizeUnit and Type parse case-sensitively. Enum.Parse throws ArgumentException when a
            // string names no enum member.
            List<PartitionInformation> partitions = PartitionViewModelData.Select(partitionInfoViewModel => new PartitionInformation(partitionInfoViewModel.WimImageId,
                                                                                                                                    partitionInfoViewModel.WimImageName)
                                                                                    {
                                                                                        DriveLetter = partitionInfoViewModel.DriveLetter,
                                                                                        FileSystem = (PartitionFileSystem)Enum.Parse(typeof(PartitionFileSystem), partitionInfoViewModel.FileSystem, true),
                                                                                        Function = (PartitionFunction)Enum.Parse(typeof(PartitionFunction), partitionInfoViewModel.Function, true),
                                                                                        Id = partitionInfoViewModel.Index,
                                                                                        IfSizeChanges = (PartitionIfSizeChanges)Enum.Parse(typeof(PartitionIfSizeChanges), partitionInfoViewModel.IfSizeChanges.Replace(" ", "_"), true),
                                                                                        Label = partitionInfoViewModel.Label,
                                                                                        Size = partitionInfoViewModel.SizeMBAsNumber,
                                                                                        SizeUnit = (PartitionSizeUnit)Enum.Parse(typeof(PartitionSizeUnit), partitionInfoViewModel.SizeUnit),
                                                                                        Type = (PartitionType)Enum.Parse(typeof(PartitionType), partitionInfoViewModel.Type),
                                                                                        IsBootable = partitionInfoViewModel.IsBootable,
                                                                                        WimImageDescription = partitionInfoViewModel.WimImageDescription
                                                                                    }).ToList();
            
            
            // Creates the disk information on first use; otherwise the existing object is updated
            // in place.
            if (ProjectData.DiskInformation == null)
            {
                ProjectData.DiskInformation = new DiskInformation();
            }
            
            // Zeroed before summing, so repeated updates do not accumulate. Sizes 100 and 500 give
            // 600.
            ProjectData.DiskInformation.DiskSizeMB = 0;
            
            partitions.ForEach(partition =>
            {
                ProjectData.DiskInformation.DiskSizeMB += (ulong)partition.Size;
            });

            // The format and partition list replace whatever earlier updates stored.
            ProjectData.DiskInformation.Format = _diskFormatSelected;
            ProjectData.DiskInformation.Partitions = partitions;
        }

        /// <summary>
        /// Confirms the partition removal.
        /// </summary>
        /// <returns></returns>
        private bool ConfirmPartitionRemoval()
        {
            // Yes is the default button, and the method returns true only for a Yes answer.
            var result = MessageBox.Show(Resources.c_PartitionPage_RemovePartitionWarning,
                                           Resources.c_PartitionPage_RemovePartitionWarningCaption,
                                           MessageBoxButton.YesNo,
                                           MessageBoxImage.Question,
                                           MessageBoxResult.Yes);

            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Determines whether this instance [can execute advanced update]  .
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance [can execute advanced update]; otherwise, <c>false</c>.
        /// </value>
        private bool CanExecuteUpdate
        {
            get
            {
                // Always true, so the Remove, Add, Update, Hide and Restore commands are always
                // enabled.
                return true;
            }
        }

        /// <summary>
        /// Determines whether any partition has errors.
        /// </summary>
        /// <value>
        /// <c>true</c> if any partition has errors; otherwise, <c>false</c>.
        /// </value>
        private bool ErrorsFound
        {
            get
            {
                // Checks only active partitions; an empty list gives false.
                return _partitionViewModel.Any(p => p.PageHasError == true);
            }
        }

        #region IndexPartitionList

        /// <summary>
        /// Indexes the partition list.
        /// </summary>
        private void IndexPartitionList()
        {
            // Pre-increment makes the first Index 1. Three items get 1, 2 and 3, which is why
            // callers that pass 0 match no partition.
            int index = 0;
            foreach (var partition in PartitionViewModelData)
            {
                partition.Index = ++index;
            }
        }

        #endregion

        #endregion
      
        /// <summary>
        /// Skip path. A Yes answer marks the project monolithic, which makes Activate and
        /// Deactivate return early, and rebuilds the monolithic file list starting with the image
        /// itself. A No answer changes nothing.
        /// </summary>
        public override void ExtraButtonHit()
        {
            // Default behavior is to skip the page
            var result = MessageBox.Show(Resources.c_PartitionPage_WarningText,
                                   Resources.c_PartitionPage_WarningCaption,
                                   MessageBoxButton.YesNo,
                                   MessageBoxImage.Exclamation);

            if (MessageBoxResult.Yes == result)
            {
                ProjectData.IsMonolithic = true;
                ProjectData.MonolithicOverride = true;
                ProjectData.MonolithicFileList.Clear();
                ProjectData.MonolithicFileList.Add(ProjectData.ImageFileLocation);

                // Opens the image through the library utility, with the temp folder as its working
                // path, to read how many parts it has.
                Library.Utility.Utility utility = new Library.Utility.Utility(ProjectData.ImageFileLocation, Path.GetTempPath(), string.Empty, null);
                var accessor = utility.WimAccessor;
                // For a multi-part image, the other part names are built by putting the part
                // number before the extension: C:\data\image.wim with 3 parts adds
                // C:\data\image2.wim and C:\data\image3.wim.
                if (accessor.TotalParts != 1)
                {
                    FileInfo fi = new FileInfo(ProjectData.ImageFileLocation);
                    // Only the extension at the end is removed; the folder part is kept as it is.
                    var pathWithoutExtension = Path.ChangeExtension(fi.FullName, null);
                    // Starts at 2 because part 1 is the original file, which was already added.
                    for (int i = 2; i <= accessor.TotalParts; i++)
                    {
                        var newFile = String.Format("{0}{1}{2}", pathWithoutExtension, i, fi.Extension);
                        // The list was cleared above, so a duplicate can only arise if a generated
                        // name equals the original path.
                        if (!ProjectData.MonolithicFileList.Contains(newFile))
                        {
                            ProjectData.MonolithicFileList.Add(newFile);
                        }
                    }                
                }


                // Reported only after the user confirmed the skip.
                OnWorkCompleted(WorkState.Skipped);
            }
        }

        /// <summary>
        /// Shorthand overload: no column name, not revalidating, and messages discarded. It
        /// therefore always revalidates every partition and updates the completion state. Callers
        /// ignore its result.
        /// </summary>
        private bool ValidatePartitions(int partitionid)
        {
            Dictionary<string, string> messages;
            return ValidatePartitions(string.Empty ,partitionid, false, out messages);
        }
        /// <summary>
        /// 
        ///  Group Partition Validation 
        /// 
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="partitionId"></param>
        /// <param name="revalidating"></param>
        /// <param name="messages"></param>
        /// <returns></returns>
        private bool ValidatePartitions(string columnName, 
            int partitionId,
            bool revalidating,
            out Dictionary<string, string> messages)
        {
            // Messages are keyed by view model property names, and several results under one key
            // are joined with newlines.
            messages = new Dictionary<string, string>();

            string validationResult;
            // The validator takes the current format, so checks that depend on the format see any
            // change the caller just stored.
            var validator = new PartitionValidationHelper(GptSelected);
            // validate the selected or just changed partition
            var partitionList = _partitionViewModel.ToList();
            var partitionCount = partitionList.Count;
            
            // With no active partitions the page fails and no further checks or revalidation run.
            if (partitionCount < 1)
            {
                OnWorkCompleted(WorkState.Failed);
                return false;
            }

            // Selects by Index rather than position, so a value of 0 skips every per-partition
            // check.
            var selectedPartition = _partitionViewModel.FirstOrDefault(p => p.Index == partitionId);
            if (selectedPartition != null)
            {
                // The numeric size check is skipped for the ESP partition, which is checked
                // through SelectedEspSize instead.
                if (!selectedPartition.IsEspPartition && !validator.ValidateSizeValue(selectedPartition.SizeMBAsString, selectedPartition.SizeMBAsNumber, out validationResult))
                {
                    AddResultToCollection("SizeMBAsString", validationResult, messages);
                }

                if (selectedPartition.IsEspPartition && !validator.ValidateEspSizeSelected(selectedPartition.SelectedEspSize, out validationResult))
                {
                    AddResultToCollection("SelectedEspSize", validationResult, messages);
                }

                if (!validator.CheckPartitionSelectedType(selectedPartition.FileSystem, out validationResult))
                {
                    AddResultToCollection("SelectedFileSystem", validationResult, messages);
                }

                if (!validator.ValidateSize( selectedPartition.SizeMBAsNumber, 
                                                    selectedPartition.OriginalSize,
                                                    selectedPartition.SizeUnit, 
                                                    selectedPartition.FileSystem, 
                                                    out validationResult))
                {
                    // One size error is filed under the unit, size and file system keys, so each
                    // related field shows it.
                    AddResultToCollection("SelectedPartionSizeUnit", validationResult, messages);
                    AddResultToCollection("SizeMBAsString", validationResult, messages);
                    AddResultToCollection("SelectedFileSystem", validationResult, messages);
               }
               
                 if (!validator.CheckLabelLength(selectedPartition.FileSystem , selectedPartition.Label, out validationResult))
                {
                    AddResultToCollection("Label", validationResult, messages);
                }

                 if (!validator.VerifyDriveSizeChangeSelection(  selectedPartition.IfSizeChanges,
                                                                out validationResult))
                {
                    AddResultToCollection("SelectedIfSizeChanges", validationResult, messages);
                }

                if (!validator.VerifyDriveFunctionSelection(selectedPartition.Function,
                                                                    out validationResult))
                {
                    AddResultToCollection("SelectedFunction", validationResult, messages);
                }

                // Although it examines the whole list, this check runs only when a partition was
                // selected.
                if (!validator.VerifySingleBootablePartition(partitionList, out validationResult))
                {
                    AddResultToCollection("IsBootable", validationResult, messages);
                }

                if (!validator.CheckSizeAndGrowthCombination(selectedPartition.SizeText, selectedPartition.SizeMBAsNumber, selectedPartition.IfSizeChangesValue, out validationResult))
                {
                    AddResultToCollection("SizeMBAsString", validationResult, messages);
                    AddResultToCollection("SelectedIfSizeChanges", validationResult, messages);
                }

                if (!validator.VerifyBootableIsValidPartitionType(selectedPartition, out validationResult))
                {
                    AddResultToCollection("IsBootable", validationResult, messages);
                }

                // The ESP check runs only in GPT mode and is cached per image index. An empty
                // result adds nothing.
                if (GptSelected && selectedPartition.IsEspPartition)
                {
                    AddResultToCollection("SelectedFunction", CheckEspPartition(selectedPartition.WimImageId, validator), messages);
                }
            }

            // validate the complete partition list
            if (!validator.VerifyOneOsDrive(partitionList, out validationResult))
            {
                // Runs even for a single partition.
                AddResultToCollection("SelectedFunction", validationResult, messages);
            }

            // The checks below compare partitions with one another, so they run only when there
            // are at least two.
            if (partitionList.Count > 1)
            {
                // The partition type combination is checked only in MBR mode.
                if (!GptSelected && !validator.VerifyPartitionTypes(partitionList, out validationResult))
                {
                    AddResultToCollection("SelectedType", validationResult, messages);
                }

                if (!validator.VerifySizeTypes(partitionList, out validationResult))
                {
                    AddResultToCollection("SelectedPartionSizeUnit", validationResult, messages);
                }

                if (!validator.VerifySizeTotal(partitionList, out validationResult))
                {
                    AddResultToCollection("SizeMBAsString", validationResult, messages);
                }

                if (!validator.VerifyOnlyOnePartitionFill(partitionList, out validationResult))
                {
                    AddResultToCollection("SizeMBAsString", validationResult, messages);
                }

                if (!validator.VerifyPercentages(partitionList, out validationResult))
                {
                    AddResultToCollection("SelectedPartionSizeUnit", validationResult, messages);
                }

                if (!validator.VerifyPartitionOrder(partitionList, out validationResult))
                {
                    AddResultToCollection("SelectedFunction", validationResult, messages);
                }

                // The ESP-first order check runs only in GPT mode.
                if (GptSelected && !validator.VerifyEspPartitionFirst(partitionList, out validationResult))
                {
                    AddResultToCollection("SelectedFunction", validationResult, messages);
                }

                if (!validator.VerifyLabelValueIsUnique(partitionList, out validationResult))
                {
                    AddResultToCollection("Label", validationResult, messages);
                }
            }

            // revalidate all the fields that haven't already been checked
            if(!revalidating)
            {
                // When revalidating is false, every partition is revalidated and the page
                // completion state is recomputed from ErrorsFound. Callers passing true get only
                // the checks above.
                ReValidateAllPartitions();
                OnWorkCompleted(ErrorsFound ? WorkState.Failed : WorkState.Completed);
            }

            // Returns true only when no check produced a message, whether from the selected
            // partition or from the list as a whole.
            if (messages.Count > 0)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Maps a WimImageId to its ESP check message, or to an empty string when the check passed.
        /// Reset clears it.
        /// </summary>
        private Dictionary<int, string> _cachedEspPartitions = new Dictionary<int, string>();

        /// <summary>
        /// Results are cached per WimImageId until Reset, which runs whenever a different image file
        /// is loaded. An empty string means the image index passed the ESP check, and
        /// AddResultToCollection ignores it.
        /// </summary>
        private string CheckEspPartition(int wimImageId, PartitionValidationHelper validator)
        {
            // A cached entry avoids reading the image file again.
            if (_cachedEspPartitions.ContainsKey(wimImageId))
            {
                return _cachedEspPartitions[wimImageId];
            }

            string validationResult;
            // The validator checks the image file itself for the given index.
            if (!validator.VerifySelectedIndexIsEspPartition(this.ProjectData.ImageFileLocation, wimImageId, out validationResult))
            {
                _cachedEspPartitions.Add(wimImageId, validationResult);
            }
            else
            {
                _cachedEspPartitions.Add(wimImageId, string.Empty);
            }

            // The entry was just stored, so this recursive call returns from the cache after one
            // level.
            return CheckEspPartition(wimImageId, validator);
        }
        /// <summary>
        /// Revalidates every partition in the list.
        /// </summary>
        private void ReValidateAllPartitions()
        {
            // Revalidates active partitions only; disabled ones are not touched.
            foreach (var partInfo in _partitionViewModel)
            {
                partInfo.ReValidate();
            }
        }
        
        /// <summary>
        /// Adds a validation result to the collection under the given key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="result"></param>
        /// <param name="errors"></param>
        private void AddResultToCollection(string key, string result, Dictionary<string, string> errors)
        {
            // Null or empty results are ignored, so a passed ESP check adds no message.
            if (!String.IsNullOrEmpty(result))
            {
                if (!errors.ContainsKey(key))
                {
                    errors.Add(key, result);
                }
                else
                {
                    // Repeated keys accumulate. Results "A" and then "B" under one key become "A",
                    // a newline, then "B".
                    errors[key] += String.Format("{0}{1}", Environment.NewLine, result);
                }
            }
        }
 
    }
}
