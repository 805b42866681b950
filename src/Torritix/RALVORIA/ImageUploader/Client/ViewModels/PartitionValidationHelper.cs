/*
 * Validates the partition layout a user enters: single entered values such as size, label,
 * function and file system, and whole lists of PartitionInfoViewModel entries. Each public method
 * returns true when its rules pass; otherwise it returns false and hands back a resource text
 * through the out parameter. The GPT flag is fixed at construction and switches rules on or off:
 * the bootable and logical-partition rules apply only to MBR, and the ESP partition check applies
 * only to GPT. No method changes shared state, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Torritix.RALVORIA.ImageUploader.Client.Properties;

namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
	public class PartitionValidationHelper
	{

		#region Constructors

		public PartitionValidationHelper(bool isGptPartitioning)
		{
			_isGptPartitioning = isGptPartitioning;
		}

		#endregion

		#region Properties
		/// <summary>
		/// A new list is built on every read, so changes made by a caller are not kept. Sizes are
		/// compared as exact strings, so "260" passes but "260.0" does not.
		/// </summary>
		public static List<string> ValidEspSizes { get { return new List<string>() { "260", "500" }; } }

		#endregion

		#region Public methods
		/// <summary>
		/// Set once in the constructor: true means GPT partitioning, false means MBR.
		/// </summary>
		private readonly bool _isGptPartitioning;

		public bool ValidateSizeValue(String sizeText, int size, out string message)
		{
			message = string.Empty;

			// Matches any character other than a digit or a dot. "*" and "-1" are let through as
			// they are. Example: "12a" matches on 'a' and gets the invalid-entry text, while "0"
			// passes the text check and then fails size < 1.
			Regex regex = new Regex("[^0-9\\.]");
			Match match = regex.Match(sizeText);

			if (sizeText != "*" && sizeText != "-1" && match.Success)
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_InvalidSizeEntry;
			}
			else if (size < 1 && size != -1)
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_SizeGreaterThanZero;
			}

			return string.IsNullOrEmpty(message);
		}

		public bool CheckSizeAndGrowthCombination(String sizeText, int size, PartitionIfSizeChanges sizeChange, out string message)
		{
			message = string.Empty;

			// A size of "*" or -1 is accepted only together with ADDSPACE. The inner if has no
			// braces and belongs to this outer if.
			if (sizeText == "*" || size == -1)
                if (sizeChange != PartitionIfSizeChanges.ADDSPACE)
                {
                    message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_RODWithAddSpaceReq;
                }

			return string.IsNullOrEmpty(message);

		}

		public bool ValidateSize(int size, int originalSize, string sizeUnit, string fileSystem, out string message)
		{
			message = string.Empty;

			// GB is turned into MB by multiplying by 1024; any other unit, PERCENT included, is
			// taken as it stands. Example: 5 GB gives 5120.
			int sizeMB = (sizeUnit.Equals("GB") ? size * 1024 : size);

            // Percentage sizes and -1 skip the check against the source size, because they are not
            // megabyte values.
            if (sizeMB < originalSize && size != -1 && sizeUnit != PartitionSizeUnit.PERCENT.ToString())
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_SizeLessThanSource;
			}

            // These are separate ifs, so a later failing check overwrites an earlier message and
            // the last failure is the one returned. Example: FAT at 20000 GB gives 20,480,000 MB,
            // which fails both this check and the next, so the file-system-limit text wins. Only
            // the exact string "FAT" is capped here.
            if (fileSystem.Equals("FAT") && sizeMB > 4096)
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_SizeTooBigForFatPartition;
			}

			if (sizeMB > 16777216)
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_SizeExceedsFileSystemLimit;
			}

			return string.IsNullOrEmpty(message);
		}

		public bool ValidateEspSizeSelected(string selectedSize, out string message)
		{
			message = string.Empty;

			if (!ValidEspSizes.Contains(selectedSize))
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_EspValidSizeSelected;
			}

			return string.IsNullOrEmpty(message);
		}

        public bool VerifySizeTypes(List<PartitionInfoViewModel> partitions, out string message)
        {
            message = string.Empty;

            // Only OS and DATA partitions are counted, and they must all use one size unit. An
            // empty list yields no units and passes.
            IEnumerable<string> uniqueSizeTypes = partitions.Where(p => IsDataPartition(p.Function)).Select(p => p.SizeUnit).Distinct();

            if (uniqueSizeTypes.Count() > 1)
            {
                message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_InvalidSizeUnitSelected;

            }

            return string.IsNullOrEmpty(message);
        }

        public bool CheckPartitionSelectedType(string fileSystem, out string message)
        {
            // Enum.Parse is case-sensitive and throws ArgumentException for a name that is not in
            // PartitionFileSystem.
            return CheckPartitionSelectedType((PartitionFileSystem)Enum.Parse(typeof(PartitionFileSystem), fileSystem), out message);
        }

        public bool CheckPartitionSelectedType(PartitionFileSystem fileSystem, out string message)
        {
            message = string.Empty;

            if (fileSystem == PartitionFileSystem.NOTSELECTED)
            {
                message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_InvalidPartitionTypeSelected;
            }
            return string.IsNullOrEmpty(message);
        }

		public bool VerifyPartitionTypes(List<PartitionInfoViewModel> partitions, out string message)
		{
			message = string.Empty;

            // The else-if chain reports only the first rule that fails. Order here is judged by
            // the Index property, not by position in the list: once a logical partition appears,
            // no primary may have a higher Index.
            PartitionInfoViewModel firstLogicalPartition = partitions.FirstOrDefault(p => p.Type == PartitionType.LOGICAL.ToString());
            if (firstLogicalPartition != null && partitions.Any(p => p.Type == PartitionType.PRIMARY.ToString() && p.Index > firstLogicalPartition.Index))
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_PrimaryPartitionAfterLogical;

			}
            //Only 4 active PRIMARY or bootable partition allowed
            else if (partitions.Count(p => p.Type == PartitionType.PRIMARY.ToString() || p.IsBootable) > 4)
			{
				// The count uses OR, so a bootable logical partition also counts toward the four,
				// while a partition that is both primary and bootable counts once.
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_ExceededActivePartitionLimit;
			}
            else if (partitions.Count() > 7)
            {
                // This limit covers every entry in the list, whatever its type.
                message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_ExceededPartitionLimit;
            }
			// Adjacent LOGICAL partitions share one extended partition, so each run of them counts once.
			else if (partitions.Where((p, i) => p.Type.Equals(PartitionType.LOGICAL.ToString()) && (i == 0 || !partitions[i - 1].Type.Equals(PartitionType.LOGICAL.ToString()))).Count() > 1)
			{
				// This check goes by position in the list. Example: types P, L, L, P, L start runs
				// at positions 1 and 4, giving a count of 2, so it fails.
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_OnlyOneExtendedPartitionAllowed;
			}

			return string.IsNullOrEmpty(message);
		}

		public bool VerifyBootableIsValidPartitionType(PartitionInfoViewModel partitionInfo, out string message)
		{
			message = string.Empty;

			//GPT doesn't have parition types
			if (_isGptPartitioning == false && partitionInfo.IsBootable &&
				partitionInfo.Type.Equals(PartitionType.LOGICAL.ToString()))
			{
				// On GPT this rule is skipped, so a bootable logical partition passes there.
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_BootableNotLogical;
			}

			return string.IsNullOrEmpty(message);
		}

		public bool VerifySingleBootablePartition(List<PartitionInfoViewModel> partitions, out string message)
		{
			message = string.Empty;

			//GPT doesn't have the concept of a bootable flag
			if (_isGptPartitioning == false)
			{
				// On MBR exactly one partition must be bootable, and an empty list gets the
				// no-bootable text. On GPT this check always passes.
				List<PartitionInfoViewModel> bootablePartitions = partitions.Where(p => p.IsBootable).ToList();

				int bootablePartitionCount = bootablePartitions.Count();

				if (bootablePartitionCount < 1)
				{
					message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_NoPartitionBootable;
				}
				else if (bootablePartitionCount > 1)
				{
					message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_MoreThanOneBootable;
				}
			}

			return string.IsNullOrEmpty(message);
		}

		public bool CheckLabelLength(string fileSystem, string label, out string message)
		{
			message = string.Empty;

			// Rejects * ? / \ | . , ; : + = [ ] < > and the double quote. The character check runs
			// before the length checks, and file systems other than FAT* and NTFS get only this
			// check.
			Regex regex = new Regex("\\*|\\?|\\/|\\\\|\\||\\.|,|;|:|\\+|=|\\[|\\]|<|>|\\\"");
			Match match = regex.Match(label);

			if (match.Success)
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_InvalidCharactersInLabel;
			}
			else if (fileSystem.StartsWith("FAT") && label.Length > 11)
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_FatLabelTooLong;
			}
            else if (fileSystem.Equals(PartitionFileSystem.NTFS.ToString()) && label.Length > 32)
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_NTFSLabelTooLong;
			}

			return string.IsNullOrEmpty(message);
		}

		public bool VerifyLabelValueIsUnique(List<PartitionInfoViewModel> partitions, out string message)
		{
			message = string.Empty;
			// Blank and whitespace-only labels are left out, but grouping uses the untrimmed label
			// and is case-sensitive. So "Data", "Data " and "data" are not treated as duplicates.
			bool duplicates = partitions.Where(p => p.Label.Trim() != string.Empty).GroupBy(p => p.Label).Any(p => p.Count() > 1);
			if (duplicates)
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_LabelHasDuplicateValues;
			}

			return string.IsNullOrEmpty(message);
		}

		public bool VerifyOnlyOnePartitionFill(List<PartitionInfoViewModel> partitions, out string message)
		{
			message = string.Empty;

			//Can only have one fill drive
			if (partitions.Count(p => p.FillDrive) > 1)
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_OnlyOneFillDrive;
			}

			return string.IsNullOrEmpty(message);
		}


		public bool VerifySizeTotal(List<PartitionInfoViewModel> partitions, out string message)
		{
			message = string.Empty;

			// Aggregate has no seed, so this needs at least one partition and throws
			// InvalidOperationException on an empty list. Percentage sizes are added as raw
			// numbers here.
			decimal total = partitions.Select(p => CalculateSizeInMegabytes(p.SizeMBAsNumber, p.SizeUnit)).Aggregate((inVal, outVal) => outVal += inVal);

			//65536GB is the limit - see TWR11005911
			if (total >= 67108864)
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_TotalDrivesExceedSizeLimit;
			}

			return string.IsNullOrEmpty(message);
		}

		public bool VerifyPercentages(List<PartitionInfoViewModel> partitions, out string message)
		{
			message = string.Empty;

            if (partitions.Any(p => p.SizeUnit == PartitionSizeUnit.PERCENT.ToString()))
			{
				//Every partition has to consume a least 1 percentage, so this maths should fail before the individual < 100% checks, 
				//But I'll kick off only of 1 or more is set to a percentage as a first
				int total = partitions.Where(p => p.SizeUnit == PartitionSizeUnit.PERCENT.ToString()).Select(p => p.SizeMBAsNumber).Aggregate((inVal, outVal) => outVal += inVal);

				if (total > 100)
				{
					message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_TotalPercentageExceedsLimit;
				}
				else if (total == 100)
				{
					// A total of exactly 100 passes unless some partition is marked FillDrive.
					// Example: 60 + 40 with a fill drive fails.
					if (partitions.Exists(p => p.FillDrive))
					{
						message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_TotalpercentageExceedsLimitWithFillDrive;
					}
				}
			}

			return string.IsNullOrEmpty(message);
		}

		public bool VerifyOneOsDrive(List<PartitionInfoViewModel> partitions, out string message)
		{
			message = string.Empty;

			// Exactly one OS partition is required. On MBR, it fails only when the OS partition is
			// neither primary nor bootable.
			if (partitions.Count(p => p.Function.Equals(PartitionFunction.OS.ToString())) < 1)
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_MinimumOneOsPartition;
			}
			else if (partitions.Count(p => p.Function.Equals(PartitionFunction.OS.ToString())) > 1)
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_OnlyOneOsPartition;
			}
			else if (_isGptPartitioning == false)
			{
				if (partitions.Exists(p =>
							p.Function.Equals(PartitionFunction.OS.ToString()) &&
							!p.Type.Equals(PartitionType.PRIMARY.ToString()) &&
							!p.IsBootable))
				{
					message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_OsPartitionMarkedAsPrimary;
				}
			}

			return string.IsNullOrEmpty(message);
		}

		public bool VerifyDriveSizeChangeSelection(string sizeChangeOption, out string message)
		{
			message = string.Empty;
			// Only DISALLOW is rejected; any other string passes.
			if (sizeChangeOption.Equals(PartitionIfSizeChanges.DISALLOW.ToString()))
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_InvalidDriveSizeGrowthSelection;
			}
			return string.IsNullOrEmpty(message);
		}

		public bool VerifyDriveFunctionSelection(string function, out string message)
		{
			message = string.Empty;
			// UNDEFINED is always rejected. SYSTEM is rejected only on GPT and ESP only on MBR.
			if (function.Equals(PartitionFunction.UNDEFINED.ToString()))
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_InvalidPartitionFunctionSelected;
			}
			else if (_isGptPartitioning && function.Equals(PartitionFunction.SYSTEM.ToString()))
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_SystemInvalidWithGptPartition;
			}
			else if(_isGptPartitioning == false && function.Equals(PartitionFunction.ESP.ToString()))
			{
				message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_EspInvalidWithMbrPartition;
			}

			return string.IsNullOrEmpty(message);
		}

		public bool VerifySelectedIndexIsEspPartition(string wimFileName, int partitionId, out string message)
		{
			message = string.Empty;
			if (_isGptPartitioning)
			{
				// A null result counts as "not an ESP". On MBR this check is skipped and always
				// passes.
				bool? isEsp = Core.Common.PartitionHelper.IsEspPartition(wimFileName, partitionId);
				if (!(isEsp.HasValue && isEsp.Value))
				{
					message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_InvalidEspPartition;
				}
			}

			return string.IsNullOrEmpty(message);
		}

		public bool VerifyPartitionOrder(List<PartitionInfoViewModel> partitions, out string message)
		{
			message = string.Empty;

            // FindIndex returns the first match by list position. If there is no OS partition, the
            // check passes. A function that is missing gives -1, which never exceeds an OS index
            // of 0 or more.
            int osDriveIndex = partitions.FindIndex(p => p.Function == PartitionFunction.OS.ToString());

            if (osDriveIndex > -1)
            {
                // Only the first ESP, RECOVERY or SYSTEM entry is compared, and the first rule
                // that fails is reported.
                if (partitions.FindIndex(p => p.Function == PartitionFunction.ESP.ToString()) > osDriveIndex)
                {
                    message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_EspPartitionBeforeOS;
                }

                else if (partitions.FindIndex(p => p.Function == PartitionFunction.RECOVERY.ToString()) > osDriveIndex)
                {
                    message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_RecoveryPartitionBeforeOS;
                }

                else if (partitions.FindIndex(p => p.Function == PartitionFunction.SYSTEM.ToString()) > osDriveIndex)
                {
                    message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_SystemPartitionBeforeOS;
                }
            }
			return string.IsNullOrEmpty(message);
		}

		public bool VerifyEspPartitionFirst(List<PartitionInfoViewModel> partitions, out string message)
		{
			message = string.Empty;

			int espDriveIndex = partitions.FindIndex(p => p.Function == PartitionFunction.ESP.ToString());

            // If an ESP partition is present, it must be at position 0. A list without one passes.
            if (espDriveIndex > -1 && espDriveIndex != 0)
            {
                message = Torritix.RALVORIA.ImageUploader.Client.Properties.Resources.c_PartitionValidation_EspPartitionFirst;
            }

			return string.IsNullOrEmpty(message);
		}

		#endregion
		private decimal CalculateSizeInMegabytes(int size, string sizeUnit)
		{
			// Converts GB to MB by multiplying by 1024, as ValidateSize does. Any other unit,
			// percent included, is returned unchanged.
			return sizeUnit.Equals("GB") ? size*1024 : size;
		}

		private bool IsSystemPartition(string function)
		{
			return function.Equals(PartitionFunction.ESP.ToString()) || function.Equals(PartitionFunction.SYSTEM.ToString());
		}

		private bool IsDataPartition(string function)
		{
			// Used by VerifySizeTypes to decide which partitions must share a size unit.
			return function.Equals(PartitionFunction.OS.ToString()) || function.Equals(PartitionFunction.DATA.ToString());
		}
	}
}
