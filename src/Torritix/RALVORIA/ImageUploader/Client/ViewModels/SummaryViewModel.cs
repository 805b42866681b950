/*
 * Base view model for summary pages. On activation it asks the virtual CreateSummaryItemList for
 * groups and keeps them. It then raises a change for SummaryItems, logs every header and row, and
 * only then runs the base activation. It also provides formatting helpers that subclasses share:
 * file names, culture-aware numbers, megabyte sizes, and partition headers and lines.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.Core.Workflow;
using Torritix.RALVORIA.ImageUploader.Library.Utility;
using System.IO;
using Torritix.RALVORIA.ImageUploader.Client.Properties;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Settings;

namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
	public class SummaryViewModel : PageViewModelBase
	{
		#region Members
		/// <summary>
		/// Starts empty so that SummaryItems and LogSummaryData work before the first activation;
		/// CreateSummary replaces the whole list.
		/// </summary>
		private List<Summary> _summaryItems = new List<Summary>();

		#endregion
		#region Constructors
		public SummaryViewModel()
		{

		}
		#endregion

		#region Overrides
		/// <summary>
		/// The list is rebuilt before the change notification so that bindings read the new groups;
		/// base.Activate runs last.
		/// </summary>
		public override void Activate()
		{
			InternalLogger.LogInfo("SummaryViewModel","Activating Summary");
            CreateSummary();

			OnPropertyChanged("SummaryItems");

			//Log the Summary that we created
			LogSummaryData();

			base.Activate();

			InternalLogger.LogInfo("SummaryViewModel", "Activating Complete");
		}
		#endregion

		#region Virtual Methods

		//Virtual method to allow for inherited classes to override the summary setup.  This will produce 
		//all the Summary and Sub-Summaries which will be used to display the UI.
		protected virtual List<Summary> CreateSummaryItemList()
		{
			// The base returns no groups, so the page shows nothing unless a subclass overrides
			// this.
			return new List<Summary>();
		}

		#endregion
		#region Properties

		public bool DisplayImageFriendlyName
		{
			get
			{
				// A new gateway is created on every read, so a changed setting is picked up on the
				// next access.
				ISettingsGateway instance = new SettingsGateway();
				return instance.GetSettings<bool>("DisplayImageFriendlyName");
			}
		}

		public ReadOnlyCollection<Summary> SummaryItems
		{
			get
			{
				// Each get wraps the current list afresh, so callers can read it but cannot add to
				// it.
				return new ReadOnlyCollection<Summary>(_summaryItems);
			}
		}

		/// <summary>
		/// A summary page is always shown, and it has no work step of its own.
		/// </summary>
		public override bool RequiresDisplay
		{
			get
			{
				return true;
			}
		}

		public override bool RequiresWork
		{
			get
			{
				return false;
			}
		}
		#endregion
		#region Methods
        protected void CreateSummary()
		{
			_summaryItems = CreateSummaryItemList();
		}

		protected string FormatFileString(string file)
		{
			return Path.GetFileName(file);
		}

		protected void LogSummaryData()
        {
            foreach (var summary in _summaryItems)
            {
                // Logs the header, then each key and value on its own line prefixed with "---".
                InternalLogger.LogInfo("SummaryViewModel", summary.Header);

                foreach (var item in summary.SummaryItems)
                {
                    InternalLogger.LogInfo("SummaryViewModel", "---{0}: {1}", item.Key, item.Value);
                }
            }
        }

		protected string FormatNumberAsString(Object number, bool includeDecimal)
        {
			// "N0" rounds to a whole number with group separators, so 1234567 gives "1,234,567"
			// under en-US; "N" keeps the culture's default decimals.
			return string.Format(MainApplication.CultureManager.CurrentCulture, includeDecimal ? "{0:N}" : "{0:N0}", number);
        }

		protected string FormatBytesAsString(long bytes)
        {
	        // Uses binary megabytes: 1,572,864 bytes is 1.5, which shows as "1.50 MB" under en-US.
	        float fileSizeInMegabytes = bytes / (1024f * 1024f);
            return string.Format("{0} {1}", FormatNumberAsString(fileSizeInMegabytes, true), "MB");
        }

		protected string FromatPartitionHeader(int id)
		{
			return string.Format(Resources.c_ScanSummary_Partition, id);
		}

		protected string FormatPartitionDetails(PartitionInformation partitionInformation, bool isGpt)
		{
			//Build the partition information line
			StringBuilder partitionInfo = new StringBuilder();

            // If the partition is lazy filling then the size will be -1, replace the size with an *
            string size = partitionInformation.Size.Equals(-1d) ? "*" : string.Format("{0} {1}", partitionInformation.Size, partitionInformation.SizeUnit);
			// The line always starts with size, file system and function; a size of -1 shows as
			// "*".
			partitionInfo.AppendFormat("{0}, {1}, {2}", size, partitionInformation.FileSystem, partitionInformation.Function);

			// The partition type is added only for non-GPT disks.
			if (!isGpt)
			{
				AppendItem(partitionInfo, Convert.ToString(partitionInformation.Type));
			}

			AppendItem(partitionInfo, partitionInformation.DriveLetter);
			// Labels starting with "IU_" become empty, and AppendItem then adds nothing for them.
			AppendItem(partitionInfo, partitionInformation.Label.StartsWith("IU_") ? string.Empty : partitionInformation.Label);

		    return partitionInfo.ToString();
		}

		protected void AppendItem(StringBuilder sb, string value)
		{
			// Null or empty values are skipped, so the line never gets an empty ", " entry.
			if (!string.IsNullOrEmpty(value))
			{
				sb.AppendFormat(", {0}", value);
			}
		}
		#endregion
	}
}
