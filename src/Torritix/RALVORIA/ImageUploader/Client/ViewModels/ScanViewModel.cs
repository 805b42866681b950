/*
 * Runs the scan phase of an upload job. On activation it creates a new project record, chooses a
 * dedupe or snapshot job, and starts a scan on a background thread picked by the image kind. The
 * Hybir engine then raises step and state events. The step handler turns scan and analyze block
 * counts into status text and a 0 to 100 progress value, and the state handler, on Finished,
 * writes file counts and sizes to ProjectData.ScanDetails and updates the project. Progress
 * reaching 100 marks the scan complete so a later activation starts nothing; Reset clears the
 * counters so a fresh scan can run.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Globalization;

namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    using System.Windows;

    using Core.Logging;
    using Core.Global;
    using Core.Models;
    using Core.Workflow;
    using Core.ExceptionHandling;
    using Torritix.RALVORIA.ImageUploader.Hybir;
    using Torritix.RALVORIA.ImageUploader.Hybir.Events;
    using System.IO;
    using Torritix.RALVORIA.ImageUploader.Library.Gateway;
    using ClientResources = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources;

    public class ScanViewModel :
        HybirViewModel
    {
        /// <summary>
        /// Culture name captured on the constructing thread and applied to the engine's event
        /// threads in HybirProcessOnStepChanged.
        /// </summary>
        private readonly string culture;
        private int _progress = 0;
        private int _inventory = 0;
        private string _scanCount;
        /// <summary>
        /// Latest TotalBlocks from the engine; copied into DeltaFileCount when the scan finishes.
        /// </summary>
        private uint _expected = 0;
        /// <summary>
        /// Last step seen, so each step's event log entry is written once per change rather than on
        /// every progress event.
        /// </summary>
        private TransferProcessStep _currentProcessStep;

        public ScanViewModel() 
        {
            culture = Thread.CurrentThread.CurrentCulture.ToString();
        }

        public override void Activate()
        {
         
            // ScanComplete means ProgressValue == 100, so returning to this page after a finished
            // scan creates no second project or thread.
            if (!ScanComplete)
            {
                Stopwatch.Restart();
                OnPropertyChanged("IsImage");
                OnPropertyChanged("DisplaySummary");
                OnPropertyChanged("PauseSummary");
                ProjectData.Status.JobStatus = JobStatus.Scanning;
                // A new GUID for each scan; the event log entries written by the step handler use
                // it.
                ProjectData.ProjectGuid = Guid.NewGuid();
                ProjectData.Status.JobType = CheckForAllowDeDupe() ? JobType.DEDUPE : JobType.SNAPSHOT;

                CreateProject();
                // The OS set by an earlier page, for example "CC" from the CC upload page, is
                // copied into the scan details before UpdateProjectOS runs.
                ProjectData.ScanDetails.OS = ProjectData.OperatingSystemDiscovered;
                UpdateProjectOS();

                // Thread choice: monolithic uploads start the Hybir engine directly, a disk scan
                // scans physical disks, WIM/SWM/WIMBoot and GHOST files each get their own scanner
                // on an STA thread, and any other image type, such as CCUpload, starts no thread
                // here.
                if (ProjectData.IsMonolithic)  
                {
                    Thread scanThread = ThreadHelper.CreateThread(StartHybirEngine);
                    scanThread.Start();
                }
                else if (ProjectData.ImageType == ImageType.DiskScan)
                {
                    Thread scanThread = ThreadHelper.CreateThread(ScanPhysicalDisk, ApartmentState.STA);
                    scanThread.Start();
                }
                else
                {
                    switch (ProjectData.ImageType)
                    {
                        case ImageType.WIM:
                        case ImageType.SWM:
                        case ImageType.WIMBoot:
                            Thread scanThreadWim = ThreadHelper.CreateThread(ScanWimOrSwmFile, ApartmentState.STA);
                            scanThreadWim.Start();
                            break;
                        case ImageType.GHOST:
                            Thread scanThreadGhost = ThreadHelper.CreateThread(ScanGhostFile, ApartmentState.STA);
                            scanThreadGhost.Start();
                            break;
                    }

                }

                // Initial status text, shown until the first step event replaces it with a count.
                ScanCount = Properties.Resources.c_ScanPage_Scanning;
            }
        }

        public override void Deactivate()
        {
            Stopwatch.Stop();
            // The time since Activate restarted the stopwatch is recorded as the scan time, and
            // events are unregistered so this page stops reacting to the engine once it is left.
            ProjectData.ScanDetails.ScanTime = Stopwatch.Elapsed;
            UnRegisterEvents();
        }

        public override void Reset()
        {
            Stopwatch.Stop();
            ProgressValue = 0;
            InventoryValue = 0;
            ScanCount = string.Empty;
            // _expected raises no change notification, so it is cleared directly.
            _expected = 0;
            base.Reset();
        }

        public override bool RequiresWork
        {
            get { return !ScanComplete; }
        }

        public bool IsImage
        {
            get
            {
                if (ProjectData == null)
                {
                    return false;
                }

                return !ProjectData.IsMonolithic && ProjectData.ImageType != ImageType.DiskScan;
            }
        }
        /// <summary>
        /// Both flags live in static fields of ScanSummaryViewModel, so every instance of this page
        /// and that page see the same value.
        /// </summary>
        public bool DisplaySummary
        {
            get { return ScanSummaryViewModel._displaySummary; }
            // The setter writes the given value to the shared static flag.
            set { ScanSummaryViewModel._displaySummary = value; }
        }
        public bool PauseSummary
        {
            get { return ScanSummaryViewModel._pauseSummary; }
            // Written in the same way as DisplaySummary.
            set { ScanSummaryViewModel._pauseSummary = value; }
        }
        public String PauseSummaryString
        {
            get
            {
                int time = Properties.Settings.Default.ScanSummaryPauseMinutes;
                // Inserts the configured pause length in minutes into the resource text; a setting
                // of 5 fills its placeholder with 5.
                return String.Format(Properties.Resources.c_ScanPage_PauseSummary, time.ToString());

            }
        }
        /// <summary>
        /// Completion is judged only by the progress value reaching exactly 100.
        /// </summary>
        private bool ScanComplete
        {
            get { return ProgressValue == 100; }
        }
         public string ScanCount
        {
            get { return _scanCount; }
            set
            {
                if (_scanCount != value)
                {
                    _scanCount = value;
                    OnPropertyChanged("ScanCount");
                }
            }
        }

        public int ProgressValue
        {
            get { return _progress; }
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged("ProgressValue");
                }
            }
        }

        public int InventoryValue
        {
            get { return _inventory; }
            set
            {
                if (_inventory != value)
                {
                    _inventory = value;
                    OnPropertyChanged("InventoryValue");
                }
            }
        }
        
        protected override void HybirProcessOnStepChanged(object sender, HybirProcessStepEventArgs args)
        {
            TransferProcessStep receivedTransferStep = args.Step;
            // Initialize all threads with current application culture
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);

            // Log entries and inventory steps run only when the step differs from the last one;
            // repeated progress events for the same step skip this block.
            if (receivedTransferStep != _currentProcessStep)
            {
                switch (receivedTransferStep)
                {
                    case TransferProcessStep.ShadowCopy:
                        CreateEventLogEntry(ProjectData.ProjectGuid, "Shadow Copy and Scan", "Shadow Copy and Scan");
                        break;
                    case TransferProcessStep.Analyzing:
                        CreateEventLogEntry(ProjectData.ProjectGuid, "Analyze", "Analyze");

                        // The first Analyzing event seen while the total is zero records the scan
                        // block count as the total file count; later events leave it alone.
                        if (ProjectData.ScanDetails.TotalFileCount == 0)
                        {
                            ProjectData.ScanDetails.TotalFileCount = args.ScanBlock;
                        }
                        break;
                    case TransferProcessStep.Inventorying:
                        CreateEventLogEntry(ProjectData.ProjectGuid, "Saving Inventory", "Saving Inventory");
                        // Inventory progress moves in fixed quarters across the three later steps
                        // and reaches 100 only when the state handler sees Finished.
                        InventoryValue = 25;
                        break;
                    case TransferProcessStep.UploadingInventory:
                        CreateEventLogEntry(ProjectData.ProjectGuid, "Uploading Inventory", "Uploading Inventory");
                        InventoryValue = 50;
                        break;
                    case TransferProcessStep.Uploading:
                        CreateEventLogEntry(ProjectData.ProjectGuid, "Uploading", "Uploading");
                        InventoryValue = 75;
                        break;
                }
                _currentProcessStep = receivedTransferStep;
            }

            // AnalyzeBlock 0 means analysis has not begun, so the raw scan count is shown; the
            // format groups thousands by the current culture, e.g. 12345 becomes 12,345 under
            // en-US.
            if (args.AnalyzeBlock == 0)
            {
                try
                {
                    ScanCount = string.Format("{0}: {1:#,###0}", Properties.Resources.c_ScanPage_Scanning, (int)args.ScanBlock);
                }
                catch (Exception ex)
                {
                    InternalLogger.LogError("ScanViewModel", (int)HybirErrorCodes.Invalid_Scan_Count, "Error parsing scan count.", ex);
                }
            }
            else
            {
                try
                {

                    // Percent analyzed: 250 of 1000 blocks gives 25.0, which is shown and stored
                    // truncated to 25.
                    var percentage = ((double)args.AnalyzeBlock / (double)args.ScanBlock) * 100.0;
                    // With the SIMPLE command-line argument a percent sign follows the number;
                    // otherwise the bare number is shown.
                    if (MainApplication.ArgumentDictionary.Arguments.ContainsKey("SIMPLE"))
                    {
                        ScanCount = string.Format("{0}: {1}%    {2}", Properties.Resources.c_ScanPage_Analyzing, (int)percentage, string.Empty);
                    }
                    else
                    {
                        ScanCount = string.Format("{0}: {1}    {2}", Properties.Resources.c_ScanPage_Analyzing, (int)percentage, string.Empty);
                    }

                    // Reaching 100 here makes ScanComplete true.
                    ProgressValue = (int)percentage;
                }
                catch (Exception ex)
                {
                    InternalLogger.LogError("ScanViewModel", (int)HybirErrorCodes.CantUpdateScanCountDisplay, "Error parsing analyze count.", ex);
                }
            }
            // Overwritten on every event, so the value used on Finished is the last TotalBlocks
            // reported.
            _expected = args.TotalBlocks;
        }

        protected override void HybirProcessOnStateChanged(object sender, HybirProcessStateChangeEventArgs args)
        {
            if (args.State == TransferProcessState.Finished)
            {
                try
                {
                    // DeltaFileCount takes the last TotalBlocks and DeltaFileSize takes the
                    // inherited ContentSize.
                    InventoryValue = 100;
                    ProjectData.ScanDetails.DeltaFileCount = _expected;
                    ProjectData.ScanDetails.DeltaFileSize = ContentSize; 
                  

                    // Total size is filled only if nothing set it earlier. Monolithic jobs sum
                    // their source files; disk scans and GHOST images sum used space (size minus
                    // free) on each drive in DiskToScan, so a 500 GB drive with 200 GB free adds
                    // 300 GB. Other image types leave it at 0 here.
                    if (ProjectData.ScanDetails.TotalFileSize == 0)
                    {
                        if (ProjectData.IsMonolithic)
                        {
                            foreach (var sf in ProjectData.ProjectSourceFile)
                            {
                                ProjectData.ScanDetails.TotalFileSize += sf.FileSize;
                            }
                        }
                        else if (ProjectData.ImageType == ImageType.DiskScan || ProjectData.ImageType == ImageType.GHOST)
                        {
                            foreach (var driveLetter in ProjectData.DiskToScan)
                            {
                                var drive = new DriveInfo(driveLetter);
                                ProjectData.ScanDetails.TotalFileSize += (drive.TotalSize - drive.TotalFreeSpace);
                            }
                        }

                    }

                    // The project update comes before PartialComplete, so a failing update takes a
                    // catch path and the workflow is not told that the scan part is done.
                    UpdateProjectScan();
                    OnWorkCompleted(WorkState.PartialComplete);
                }
                catch (ProjectUpdateException ex)
                {
                    // A failed project update and any other error take the same steps: stop the
                    // engine, clean up, set failed status, show the modal error box, then call
                    // TryUpdateToFailedStatus again with true once the user closes it.
                    InternalLogger.LogError("Error Updating the Project", (int)HybirErrorCodes.CannotUpdateProject, string.Format("Project update exception during scan: {0}", ex.Message), ex);
                    StopHybirEngine();
                    CleanUp();
                    TryUpdateToFailedStatus();
                    MessageBox.Show(ClientResources.c_ScanPage_ErrorText, ClientResources.c_ScanPage_ErrorCaption, System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                    TryUpdateToFailedStatus(true);
                }
                catch (Exception ex)
                {
                    InternalLogger.LogError("Exception", (int)HybirErrorCodes.GenericScanFailure, string.Format("Error during scan: {0}", ex.Message), ex);
                    StopHybirEngine();
                    CleanUp();
                    TryUpdateToFailedStatus();
                    MessageBox.Show(ClientResources.c_ScanPage_ErrorText, ClientResources.c_ScanPage_ErrorCaption, System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                    TryUpdateToFailedStatus(true);
                }
            }
            else
            {
                // Every state other than Finished goes to the base class.
                base.HybirProcessOnStateChanged(sender, args);
            }
        }
        
    }
}
