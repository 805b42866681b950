/*
 * Builds the summary groups shown once an upload has finished, all read from the shared
 * ProjectData. The groups are the project identifiers, a details group, the scan and upload
 * durations, and the file counts and sizes; the details group's header and rows depend on the kind
 * of image. The base SummaryViewModel calls CreateSummaryItemList during Activate, keeps the
 * returned list and logs it. The number, byte and file-name helpers used here come from that base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Client.Helpers;
using Torritix.RALVORIA.ImageUploader.Client.Properties;
using System.Windows;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Settings;
using Torritix.RALVORIA.ImageUploader.Client.Core.Workflow;

namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
	public class CompleteViewModel : SummaryViewModel
	{
		#region Members
        #endregion
		#region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public CompleteViewModel()
        {

        }

		#endregion
		#region Overrides

		/// <summary>
		/// Creates the summary groups shown once the upload is complete.
		/// </summary>
		protected override List<Summary> CreateSummaryItemList()
		{
			//Create the Si Details Summary
			var siSummary = new Summary
			{
				Header= Resources.c_SiSummary_ProjectGroupHeader
			};

		    // The project group holds the SI number and the project name, taken unchanged from
		    // ProjectDetail.
		    siSummary.AddSummaryItem(Resources.c_SiSummary_SiNumber, ProjectData.ProjectDetail.SINumber);
			siSummary.AddSummaryItem(Resources.c_SiSummary_ProjectName, ProjectData.ProjectDetail.ProjectName);

            //Create the Scan Summary
			var scanSummary = new Summary
		        {
					Header = Resources.c_ScanSummary_SummaryGroupHeader
		        };

			// Both durations go through FormatTimeSpan, so a scan longer than a day still reads as
			// a total number of hours.
			scanSummary.AddSummaryItem(Resources.c_ScanSummary_ScanTime, FormatTimeSpan(ProjectData.ScanDetails.ScanTime));
			scanSummary.AddSummaryItem(Resources.c_ScanSummary_UploadTime, FormatTimeSpan(ProjectData.ScanDetails.UploadTime));

		    // Created without a header; each of the three branches below sets one, so the group
		    // always ends up with a header.
		    var siDetails = new Summary();

			// The friendly-name row goes first in the details group, and only when the setting is
			// on; the property reads the setting afresh on each access.
			if (DisplayImageFriendlyName)
			{
				siDetails.AddSummaryItem(Resources.c_ImageSelectionPage_ImageFriendlyName, ProjectData.ProjectDetail.ImageFriendlyName);
			}

            // IsMonolithic is tested before ImageType, so a monolithic project takes this branch
            // whatever its image type.
            if (ProjectData.IsMonolithic)
            {
                // Front loaded images do not create a src file, so omit these details
                const int displayCount = 3;
                StringBuilder srcString = new StringBuilder();
                // Lists at most the first three names, one per line. For five files that gives
                // three names and then a "..." line.
                List<ProjectSourceFile> displaySrcFiles = ProjectData.ProjectSourceFile.Take(displayCount).ToList();
                foreach (var file in displaySrcFiles)
                {
                    // FormatFileString keeps only the file name, dropping the directory.
                    srcString.AppendFormat("{0}{1}", FormatFileString(file.FileName), Environment.NewLine);
                }

                // display ellipsis of additional image files
                if (ProjectData.ProjectSourceFile.Count > displayCount)
                {
                    // The ellipsis appears only above three files; exactly three files show all
                    // three names with no ellipsis.
                    srcString.AppendFormat("...{0}", Environment.NewLine);
                }

                siDetails.Header = Resources.c_SiSummary_MonolithicGroupHeader;
                siDetails.AddSummaryItem(Resources.c_SiSummary_MonolithicFiles, srcString.ToString());
            }
            else if (ProjectData.ImageType == ImageType.Figui)
            {
                siDetails.Header = Resources.c_SiSummary_DiskDetailsGroupHeader;
                siDetails.AddSummaryItem(Resources.c_ScanSummary_OS, ProjectData.ScanDetails.OS);

                // Joins the drive letters with ", ", so a list of C and D becomes "C, D".
                var diskLetter = string.Empty;
                try
                {
                    foreach (string s in ProjectData.DiskToScan)
                        diskLetter = string.IsNullOrEmpty(diskLetter) ? diskLetter + s : diskLetter + ", " + s;
                }
                catch (Exception exc)
                {
                    // If joining fails, the row falls back to the first drive alone, or "NA" when
                    // the list is empty.
                    InternalLogger.LogError("SiSummaryViewModel", 1023, "Error formatting drive letters", exc);
                    diskLetter = ProjectData.DiskToScan.Count > 0 ? ProjectData.DiskToScan[0] : "NA";
                }

                siDetails.AddSummaryItem(Resources.c_SiSummary_DiskDetailsDisk, diskLetter);
			}
			else
			{
				// Any other image type shows the OS, the display string of the type and the image
				// file's name.
				siDetails.Header = Resources.c_SiSummary_ImageDetailsGroupHeader;
				siDetails.AddSummaryItem(Resources.c_ScanSummary_OS, ProjectData.ScanDetails.OS);
				siDetails.AddSummaryItem(Resources.c_SiSummary_ImageDetailsImageType, ProjectData.ImageType.GetDisplayString());
                siDetails.AddSummaryItem(Resources.c_SiSummary_ImageDetailsFile, FormatFileString(ProjectData.ImageFileLocation));
			}

            //Create the File Details Summmary
		    var fileDetailsSummary = new Summary
		        {
					Header = Resources.c_ScanSummary_FileDetailsGroupHeader
		        };

		    // Counts are shown as whole numbers and sizes as megabytes with decimals; "scanned"
		    // uses the total figures and "to upload" uses the delta figures.
		    fileDetailsSummary.AddSummaryItem(Resources.c_ScanSummary_FilesScanned, FormatNumberAsString(this.ProjectData.ScanDetails.TotalFileCount, false));
            fileDetailsSummary.AddSummaryItem(Resources.c_ScanSummary_TotalSize, FormatBytesAsString(ProjectData.ScanDetails.TotalFileSize));
			fileDetailsSummary.AddSummaryItem(Resources.c_ScanSummary_FilesToUpload, FormatNumberAsString(ProjectData.ScanDetails.DeltaFileCount, false));
			fileDetailsSummary.AddSummaryItem(Resources.c_ScanSummary_Size, FormatBytesAsString(ProjectData.ScanDetails.DeltaFileSize));
		 
			// The list order is the display order: project, details, times, then file details.
			return new List<Summary> {siSummary, siDetails, scanSummary, fileDetailsSummary};
	    }

	    /// <summary>
	    /// The cast truncates to whole hours, and minutes and seconds come from the span itself, so
	    /// 90 minutes shows as 01:30:00.
	    /// </summary>
	    private string FormatTimeSpan(TimeSpan timeSpan)
	    {
			// Hours are at least two digits and include the days, so a span of 1 day 2 hours
			// shows as 26:00:00.
			return ((int)timeSpan.TotalHours).ToString("00") + timeSpan.ToString("\\:mm\\:ss");
	    }
		#endregion
	}
}
