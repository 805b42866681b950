using System;
using System.IO;
using System.Linq;
using Torritix.RALVORIA.ImageUploader.Library.Utility;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Common
{
    /// <summary>
    /// Partition rules that depend on the partition's function, and the ESP check of a WIM image.
    /// </summary>
    public static class PartitionHelper
    {
        // Any of these in an image marks it as the EFI system partition.
        private static readonly string[] _efiBootFiles = { @"EFI\Boot\bootx64.efi", @"EFI\Boot\bootia32.efi", @"EFI\Microsoft\Boot\bootmgfw.efi" };

        /// <summary>
        /// True when the image holds EFI boot files, false when not, null when the WIM cannot be read.
        /// </summary>
        public static bool? IsEspPartition(string wimFile, int imageIndex)
        {
            var tempPath = CreateTempFolder();
            try
            {
                var wimAccessor = new Utility(wimFile, tempPath, "", null).WimAccessor;
                return _efiBootFiles.Any(f => wimAccessor.TryExtractFile(imageIndex, tempPath, f, Path.Combine(tempPath, Path.GetFileName(f))));
            }
            catch (Exception ex)
            {
                Logging.InternalLogger.LogError("PartitionHelper.IsEspPartition", "Could not read the WIM " + wimFile, ex);
                return null;
            }
            finally
            {
                try { Directory.Delete(tempPath, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// A new folder for the imaging API's temporary files.
        /// </summary>
        internal static string CreateTempFolder()
        {
            var tempPath = Path.Combine(Path.GetTempPath(), "IU_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempPath);
            return tempPath;
        }

        /// <summary>
        /// The OS partition takes the added space, data partitions grow in proportion, the rest
        /// keep their size.
        /// </summary>
        public static PartitionIfSizeChanges GetSizeChange(PartitionFunction function)
        {
            switch (function)
            {
                case PartitionFunction.Select:
                    return PartitionIfSizeChanges.Select;
                case PartitionFunction.OS:
                    return PartitionIfSizeChanges.Add_Space_To_The_Partition;
                case PartitionFunction.Data:
                    return PartitionIfSizeChanges.Adjust_Partition_Size_Proportionally;
                default:
                    return PartitionIfSizeChanges.Keep_Partition_Size_The_Same;
            }
        }

        /// <summary>
        /// ESP and utility partitions are FAT32, the others NTFS.
        /// </summary>
        public static PartitionFileSystem GetFileSystem(PartitionFunction function)
        {
            switch (function)
            {
                case PartitionFunction.Select:
                    return PartitionFileSystem.Select;
                case PartitionFunction.ESP:
                case PartitionFunction.Utility:
                    return PartitionFileSystem.FAT32;
                default:
                    return PartitionFileSystem.NTFS;
            }
        }

        /// <summary>
        /// ESP, system and recovery partitions are sized in MB; the others keep the unit chosen
        /// (GB when none is).
        /// </summary>
        public static PartitionSizeUnit GetSizeUnit(PartitionFunction function, PartitionSizeUnit current)
        {
            switch (function)
            {
                case PartitionFunction.ESP:
                case PartitionFunction.SYSTEM:
                case PartitionFunction.RECOVERY:
                    return PartitionSizeUnit.MB;
                default:
                    return current == PartitionSizeUnit.Select ? PartitionSizeUnit.GB : current;
            }
        }
    }
}
