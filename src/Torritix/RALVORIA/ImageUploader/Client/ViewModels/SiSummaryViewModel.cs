/*
 * Builds the summary groups shown before a scan starts. The first is a project group. The second
 * is an image group whose header and rows depend on whether the job is monolithic, a disk scan or
 * an image file. A third, partition group is added for image files that carry partition data. The
 * override returns the groups in that order. The page also refuses back navigation when
 * MonolithicOverride is set and labels its Next button as the scan action.
 */
namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Collections.Generic;

    using Core.Logging;
    using Core.Models;
    using Library.Utility;
    using Helpers;
    using Torritix.RALVORIA.ImageUploader.Library.Gateway;
    using ClientResources = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources;


    public class SiSummaryViewModel : SummaryViewModel
    {

        public SiSummaryViewModel()
        {
        }

        protected override List<Summary> CreateSummaryItemList()
        {
            InternalLogger.LogInfo("SiSummaryViewModel", "Creating Summary.");

            List<Summary> summaryItems = new List<Summary>();            
            // Project rows are the SI number and the project name; empty values show as NA through
            // SummaryItem.
            Summary projectGroupSummary = new Summary { Header = ClientResources.c_SiSummary_ProjectGroupHeader };

            // Project Section
            projectGroupSummary.AddSummaryItem(ClientResources.c_SiSummary_SiNumber, ProjectData.ProjectDetail.SINumber);
            projectGroupSummary.AddSummaryItem(ClientResources.c_SiSummary_ProjectName, ProjectData.ProjectDetail.ProjectName);
            // Image Section
            Summary partitionDetailsSummary = null;
            Summary imageGroupSummary = new Summary();

            // The friendly-name row appears only when the inherited DisplayImageFriendlyName flag
            // is set.
            if (DisplayImageFriendlyName)
            {
                imageGroupSummary.AddSummaryItem(ClientResources.c_ImageSelectionPage_ImageFriendlyName, ProjectData.ProjectDetail.ImageFriendlyName);
            }

            if (ProjectData.IsMonolithic)
            {
                // Only the first three file names are shown, one per line, and more files add a
                // "..." line. Five files show three names and the ellipsis; exactly three show no
                // ellipsis. The log below still lists every path.
                int maxCount = 3;
                var builder = new StringBuilder();
                List<ProjectSourceFile> fileSubList = ProjectData.ProjectSourceFile.Take(maxCount).ToList();
                foreach (var file in fileSubList)
                {
                    builder.AppendFormat("{0}{1}", FormatFileString(file.FileName), Environment.NewLine);
                }

                if (ProjectData.ProjectSourceFile.Count > maxCount)
                {
                    builder.AppendFormat("...{0}", Environment.NewLine);
                }

                imageGroupSummary.Header = ClientResources.c_SiSummary_MonolithicGroupHeader;
                imageGroupSummary.AddSummaryItem(ClientResources.c_SiSummary_MonolithicFiles, builder.ToString());


                InternalLogger.LogInfo("SiSummaryViewModel", "Monolithic Files To Upload:");
                foreach (var file in ProjectData.ProjectSourceFile)
                {
                    InternalLogger.LogInfo("SiSummaryViewModel", "---File: {0}", file.FilePath);
                }
            }
            else if (ProjectData.ImageType == ImageType.DiskScan)
            {
                imageGroupSummary.Header = ClientResources.c_SiSummary_DiskDetailsGroupHeader;
                var driveLetters = string.Empty;
                try
                {
                    foreach (var driveLetter in ProjectData.DiskToScan)
                    {
                        // Drive letters are joined with ", ", so C and D give "C, D"; if joining
                        // throws, the first drive or NA is shown instead.
                        driveLetters = string.IsNullOrEmpty(driveLetters) ? driveLetters + driveLetter : driveLetters + ", " + driveLetter;
                    }
                }
                catch (Exception ex)
                {
                    InternalLogger.LogError("SiSummaryViewModel", (int)HybirErrorCodes.InvalidOperation, "Error formatting drive letters", ex);
                    driveLetters = ProjectData.DiskToScan.Count > 0 ? ProjectData.DiskToScan[0] : "NA";
                }

                imageGroupSummary.AddSummaryItem(ClientResources.c_SiSummary_DiskDetailsDisk, driveLetters);
            }
            else
            {
                imageGroupSummary.Header = ClientResources.c_SiSummary_ImageDetailsGroupHeader;
                imageGroupSummary.AddSummaryItem(ClientResources.c_SiSummary_ImageDetailsImageType, ProjectData.ImageType.GetDisplayString());
                imageGroupSummary.AddSummaryItem(ClientResources.c_SiSummary_ImageDetailsFile, FormatFileString(ProjectData.ImageFileLocation));
                // A partition group is added only for image files whose disk information has at
                // least one partition, and only when MonolithicOverride is not set.
                if (ProjectData.DiskInformation != null && ProjectData.DiskInformation.Partitions != null && ProjectData.DiskInformation.Partitions.Any() && !ProjectData.IsMonolithic && !ProjectData.MonolithicOverride)
                {
                    partitionDetailsSummary = new Summary() { Header = ClientResources.c_ScanSummary_PartitionGroupHeader };
                    partitionDetailsSummary.AddSummaryItem(ClientResources.c_ScanSummary_PartitionFormat, ProjectData.DiskInformation.Format);
                    // isGpt comes from the disk format and goes to FormatPartitionDetails for each
                    // partition, giving one row per partition in list order.
                    bool isGpt = ProjectData.DiskInformation.Format == DiskFormat.GPT;
                    ProjectData.DiskInformation.Partitions.ForEach(p => partitionDetailsSummary.AddSummaryItem(FromatPartitionHeader(p.Id), FormatPartitionDetails(p, isGpt)));

                    // Add partition information to log file
                    if (ProjectData.DiskInformation != null)
                    {
                        try
                        {
                            // If writing the partition details to the log throws, the error is
                            // logged and the summary is still returned.
                            InternalLogger.LogInfoDetail("PartitionData", "Partition details", ProjectData.DiskInformation.DiskInformationToXmlString());
                        }
                        catch (Exception ex)
                        {
                            InternalLogger.LogError("SiSummaryViewModel", (int)HybirErrorCodes.CantGetDiskInfo, "Could not get partition information; {0}", ex.Message);
                        }
                    }
                }
            }

            summaryItems.Add(projectGroupSummary);
            summaryItems.Add(imageGroupSummary);

            if (partitionDetailsSummary != null)
            {
                summaryItems.Add(partitionDetailsSummary);
            }
            return summaryItems;
        }
        public override bool CanMoveBack
        {
            get
            {
                // With MonolithicOverride set, back navigation is refused; otherwise the base
                // decides. The setter always passes to the base.
                if (ProjectData.MonolithicOverride)
                {
                    return false;
                }

                return base.CanMoveBack;
            }
            set
            {
                base.CanMoveBack = value;
            }
        }

        public override string NextButtonText
        {
            get
            {
                return ClientResources.c_Workflow_Scan;
            }
        }
    }
}
