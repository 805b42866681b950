namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Windows;

    using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
    using Torritix.RALVORIA.ImageUploader.Client.Core.Workflow;
    using Torritix.RALVORIA.ImageUploader.Client.Helpers;
    using Torritix.RALVORIA.ImageUploader.Library.Utility;

    using Torritix.RALVORIA.ImageUploader.Client.Properties;

    /// <summary>
    /// Represents the ViewModel for the scan summary ViewModel
    /// </summary>
    public class ScanSummaryViewModel : SummaryViewModel
    {
        /// <summary>
        /// These are static, so the display and pause flags are shared by every instance of this
        /// view model, not held per page.
        /// </summary>
        public static bool _displaySummary;
        public static bool _pauseSummary;
        System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Initializes a new instance of the ScanSummaryViewModel class
        /// </summary>
        public ScanSummaryViewModel()
        {
            dispatcherTimer.Tick += new EventHandler(ExeTimedEvent);
        }

        /// <summary>
        /// Creates the collection of SummaryItems to be displayed in the UI
        /// </summary>
        /// <returns>A collection of SummaryItems</returns>
        protected override System.Collections.Generic.List<Summary> CreateSummaryItemList()
        {
            System.Collections.Generic.List<Summary> summaryItemList = new System.Collections.Generic.List<Summary>();

            Summary summary = new Summary { Header = Properties.Resources.c_SiSummary_ProjectGroupHeader };
            summary.AddSummaryItem(Properties.Resources.c_SiSummary_SiNumber, this.ProjectData.ProjectDetail.SINumber);
            summary.AddSummaryItem(Properties.Resources.c_SiSummary_ProjectName, this.ProjectData.ProjectDetail.ProjectName);

            // add summary to be displayed about the folder being scanned and how many files found
            Summary scanSummary = new Summary { Header = Properties.Resources.c_ScanSummary_FileDetailsGroupHeader };
            scanSummary.AddSummaryItem(Properties.Resources.c_ScanSummary_FilesScanned, this.FormatNumberAsString(this.ProjectData.ScanDetails.TotalFileCount, false));
            scanSummary.AddSummaryItem(Properties.Resources.c_ScanSummary_TotalSize, this.FormatBytesAsString(this.ProjectData.ScanDetails.TotalFileSize));
            scanSummary.AddSummaryItem(Properties.Resources.c_ScanSummary_FilesToUpload, this.FormatNumberAsString(this.ProjectData.ScanDetails.DeltaFileCount, false));
            scanSummary.AddSummaryItem(Properties.Resources.c_ScanSummary_Size, this.FormatBytesAsString(this.ProjectData.ScanDetails.DeltaFileSize));

            Summary partitionDetailsSummary = null;

            Summary imageDetailsSummary = new Summary();

            // The friendly name is added before the group header is assigned, so it appears as the
            // first item in whichever image group follows.
            if (this.DisplayImageFriendlyName)
            {
                imageDetailsSummary.AddSummaryItem(Properties.Resources.c_ImageSelectionPage_ImageFriendlyName, this.ProjectData.ProjectDetail.ImageFriendlyName);
            }

            // The monolithic case lists at most three source file names, one per line. A fourth or
            // later file shows only as a trailing "..." line.
            if (this.ProjectData.IsMonolithic)
            {
                // scan summary for punp
                int maxDisplayFiles = 3;
                StringBuilder files = new StringBuilder();

                var sourceFiles = this.ProjectData.ProjectSourceFile.Take(maxDisplayFiles).ToList();
                foreach (var file in sourceFiles)
                {
                    files.AppendFormat("{0}{1}", this.FormatFileString(file.FileName), Environment.NewLine);
                }

                // This compares the full source file count, not the trimmed list. With exactly
                // three files no ellipsis is added; with four, the ellipsis is added.
                if (this.ProjectData.ProjectSourceFile.Count > maxDisplayFiles)
                {
                    files.AppendFormat("...{0}", Environment.NewLine);
                }

                imageDetailsSummary.Header = Properties.Resources.c_SiSummary_MonolithicGroupHeader;
                imageDetailsSummary.AddSummaryItem(Properties.Resources.c_SiSummary_MonolithicFiles, files.ToString());
            }
            else if (this.ProjectData.ImageType == ImageType.DiskToDisk)
            {
                imageDetailsSummary.Header = Properties.Resources.c_SiSummary_DiskDetailsGroupHeader;
                imageDetailsSummary.AddSummaryItem(Properties.Resources.c_ScanSummary_OS, this.ProjectData.ScanDetails.OS);

                string drives = string.Empty;

                try
                {
                    foreach (string selectedDrive in this.ProjectData.DiskToScan)
                    {
                        // The first drive is added without a separator and each later drive after
                        // ", ". Two drives "C:" and "D:" give "C:, D:".
                        drives = string.IsNullOrEmpty(drives) ? drives + selectedDrive : drives + ", " + selectedDrive;
                    }
                }
                catch (Exception ex)
                {
                    InternalLogger.LogError("SiSummaryViewModel", 1023, "Error formatting drive letters", ex, false, false);
                    // If formatting fails, only the first drive is shown, or "NA" when the list is
                    // empty.
                    drives = this.ProjectData.DiskToScan.Count > 0 ? this.ProjectData.DiskToScan[0] : "NA";
                }

                imageDetailsSummary.AddSummaryItem(Properties.Resources.c_SiSummary_DiskDetailsDisk, drives);
            }
            else
            {
                imageDetailsSummary.Header = Properties.Resources.c_SiSummary_ImageDetailsGroupHeader;
                imageDetailsSummary.AddSummaryItem(Properties.Resources.c_ScanSummary_OS, this.ProjectData.ScanDetails.OS);
                imageDetailsSummary.AddSummaryItem(Properties.Resources.c_SiSummary_ImageDetailsImageType, this.ProjectData.ImageType.GetDisplayString());
                imageDetailsSummary.AddSummaryItem(Properties.Resources.c_SiSummary_ImageDetailsFile, this.FormatFileString(this.ProjectData.ImageFileLocation));

                // and if we have one a summary pf the disk information we found
                if (this.ProjectData.DiskInformation != null && this.ProjectData.DiskInformation.Partitions != null && this.ProjectData.DiskInformation.Partitions.Any() && !this.ProjectData.IsMonolithic && !this.ProjectData.MonolithicOverride)
                {
                    partitionDetailsSummary = new Summary { Header = Properties.Resources.c_ScanSummary_PartitionGroupHeader };
                    partitionDetailsSummary.AddSummaryItem(Properties.Resources.c_ScanSummary_PartitionFormat, this.ProjectData.DiskInformation.Format);

                    // The GPT flag is passed to each partition's formatting so that partition
                    // details can depend on the disk format.
                    bool isGpt = this.ProjectData.DiskInformation.Format == DiskFormat.Gpt;

                    this.ProjectData.DiskInformation.Partitions.ForEach(p => partitionDetailsSummary.AddSummaryItem(this.FromatPartitionHeader(p.Id), this.FormatPartitionDetails(p, isGpt)));
                }
            }

            Summary sataModeSummary = null;
            // The SATA mode group is shown only for non-monolithic projects without the monolithic
            // override.
            if (!this.ProjectData.IsMonolithic && !this.ProjectData.MonolithicOverride)
            {
                sataModeSummary = new Summary { Header = Properties.Resources.c_ScanSummary_SataModeGroupHeader };
                sataModeSummary.AddSummaryItem(Properties.Resources.c_ScanSummary_SataModeText, this.ProjectData.SataMode);
            }

            // Display order is project, image or disk details, file counts, then the optional SATA
            // mode and partition groups.
            summaryItemList.Add(summary);
            summaryItemList.Add(imageDetailsSummary);
            summaryItemList.Add(scanSummary);
            if (sataModeSummary != null)
            {
                summaryItemList.Add(sataModeSummary);
            }

            if (partitionDetailsSummary != null)
            {
                summaryItemList.Add(partitionDetailsSummary);
            }

            return summaryItemList;
        }

        /// <summary>
        /// Resets the underlying class' values to it's start-up state
        /// </summary>
        public override void Reset()
        {
            // The display flag is reset and a running timer stopped. The pause flag keeps its
            // state.
            _displaySummary = false;
            dispatcherTimer.Stop();
        }

        /// <summary>
        /// Stops the pause timer when the page is left
        /// </summary>
        public override void Deactivate()
        {
            dispatcherTimer.Stop();
        }

        /// <summary>
        /// Gets a value indicating whether the scan summary page should be displayed to the use
        /// </summary>
        /// <remarks>
        /// The scan summary page is not a normally displayed page, rather, it is set for display (this property) when
        /// 1. the scanning completes
        /// 2. the cancel button is pressed during the scan and upload phase.
        /// The property resets back to false when the upload starts, invisible to the upload page. This action causes the
        /// summary to be skipped when navigating back through the screens.
        /// </remarks>
        public override bool RequiresDisplay
        {
            get
            {
                // While the summary is not flagged for display, the summary is rebuilt and logged
                // on every read of this property. The getter has side effects, so the number of
                // reads matters.
                if (!_displaySummary)
                {
                    this.CreateSummary();
                    this.LogSummaryData();
                }
                else if (_pauseSummary)
                {
                    // This is reached only when the summary is already flagged for display and
                    // pausing is enabled. Every read of RequiresDisplay in that state calls
                    // StartPauseTimer again and restarts the timer.
                    StartPauseTimer();
                }
                return _displaySummary;
            }
        }

        #region Properties
        /// <summary>
        /// Gets the next button text to be displayed.
        /// </summary>
        public override string NextButtonText
        {
            get
            {
                return Resources.c_Workflow_Upload;
            }
        }
        #endregion
        private void StartPauseTimer()
        {
            int scanSummaryTimeoutMinutes = Client.Properties.Settings.Default.ScanSummaryPauseMinutes;

            // The pause is a whole number of minutes taken from settings. A setting of 5 gives a
            // five-minute interval before the job is cancelled.
            dispatcherTimer.Interval = new TimeSpan(0, scanSummaryTimeoutMinutes, 0);
            dispatcherTimer.Start();
        }
        private void ExeTimedEvent(object sender, EventArgs e)
        {
            // The timer is stopped before cancelling so the tick does not repeat every interval
            // after the work has already been reported as cancelled.
            dispatcherTimer.Stop();
            this.OnWorkCompleted(WorkState.Cancelled);

        }
    }
}
