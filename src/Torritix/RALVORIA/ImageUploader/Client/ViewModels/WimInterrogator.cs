/*
 * Reads setup details out of a WIM by extracting known XML files from its images into the temp
 * directory, parsing them and deleting the temporary copies. GetPartitionDetails is the main path:
 * it scans the images for an EFI boot file to choose GPT or MBR, parses the partition XML from the
 * first image that has it, reads the SATA mode from that same image's BIOS XML, and then collects
 * system summary XML files. Results are kept in instance state read through ImageType, SataMode
 * and SystemSummaryFileContents, so those are filled in only after GetPartitionDetails runs.
 * ExtractWimFile separately copies one file out of the first image holding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Torritix.RALVORIA.ImageUploader.Client.Core.Common;
using Torritix.RALVORIA.ImageUploader.Client.Core.ExceptionHandling;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.Core.Repository;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Library.Utility;


namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    public class WimInterrogator
    {

        /// <summary>
        /// Path of the WIM being read; it builds the accessor and is also passed directly to
        /// PartitionHelper in GetEspPartition.
        /// </summary>
        private readonly string _wimFileName;

        /// <summary>
        /// Directory inside each WIM image where the partition and BIOS XML files are looked up; it
        /// is a path within the image, not on the local disk.
        /// </summary>
        private readonly string _wizardWimLogDirPath = @"\Windows\Panther\DTRI\Logs";
        private readonly string _partitionInfoXml = "PARTITION_Info.XML";
        private readonly string _biosXmlFile = "BIOS_Info.XML";
        /// <summary>
        /// Root of the image: combined with a file name it gives an in-image path such as
        /// \System_Summary.xml.
        /// </summary>
        private readonly string _systemSummaryXmlPath = @"\";
        private readonly string _systemSummaryXmlFile = "System_Summary.xml";
        private readonly string _systemSummary_enXmlFile = "System_Summary_en.xml";
        /// <summary>
        /// Evaluated once per instance; each extracted file is written here under its bare file
        /// name and removed again after use.
        /// </summary>
        private readonly string _tempPath = Path.GetTempPath();

        /// <summary>
        /// Starts as the constructor's value and is switched to ImageType.Partition once a
        /// partition XML has been parsed.
        /// </summary>
        private ImageType _imageType;
        /// <summary>
        /// Stays null unless the BIOS XML yields a mode that matches an entry known to
        /// SataRepository.
        /// </summary>
        private string _sataMode;
        /// <summary>
        /// Appended to by GetPartitionDetails and SaveSystemSummaryXml and never cleared in this
        /// class, so calling GetPartitionDetails twice adds the same files again.
        /// </summary>
        private List<ProjectInfoFile> _systemSummaryFileContents = new List<ProjectInfoFile>();
        private IWimAccessor _wimAccessor;

        public List<ProjectInfoFile> SystemSummaryFileContents
        {
            get { return _systemSummaryFileContents; }
        }

        public ImageType ImageType
        {
            get { return _imageType; }
        }

        public string SataMode
        {
            get { return _sataMode; }
        }

        /// <summary>
        /// When this class is used for operations that have nothing to do with
        /// wim validation, this initializes the first image as the default image 
        /// to be used for all future operations. This is a bad level of abstraction
        /// for this and future healtcheck for PE should be added to wim path instead.
        /// </summary>
        private IWimAccessor WimAccessor
        {
            // Built on first use and then reused, so every image is read through one accessor over
            // _wimFileName.
            get
            {
                if (_wimAccessor == null)
                {
                    var wimUtility = new Torritix.RALVORIA.ImageUploader.Library.Utility.Utility(_wimFileName, _tempPath, string.Empty, null);
                    _wimAccessor = wimUtility.WimAccessor;
                }

                return _wimAccessor;
            }
        }

        /// <summary>
        ///     Creates a new instance of the
        ///     <see cref="Torritix.RALVORIA.ImageUploader.Client.ViewModels.WimInterrogator" />
        ///     class.
        /// </summary>
        public WimInterrogator(string wimFileName, ImageType imageType)
        {
            _wimFileName = wimFileName;
            _imageType = imageType;
        }

        /// <summary>
        /// Returns an empty DiskInformation on any exception or on an unsupported wizard WIM;
        /// otherwise Format is GPT when an ESP image exists and MBR if not, and Partitions stays
        /// null when no image contains the partition XML.
        /// </summary>
        public DiskInformation GetPartitionDetails()
        {
            InternalLogger.LogDebug("WimInterrogator.GetPartitionDetails", "Getting partition details if available.");

            var diskInformation = new DiskInformation();
            List<PartitionInformation> paritions = null;

            try
            {
                var wimPartitionInfoFile  = Path.Combine(_wizardWimLogDirPath, _partitionInfoXml);
                var tempPartitionInfoFile = Path.Combine(_tempPath,            _partitionInfoXml);

                // Best effort deletion of the file if it exists beforehand
                if (File.Exists(tempPartitionInfoFile))
                {
                    File.SetAttributes(tempPartitionInfoFile, FileAttributes.Normal);
                    File.Delete(tempPartitionInfoFile);
                }

                // MBR is the default; GetEspPartition returns a 1-based image index or -1, so any
                // positive value means an ESP was found.
                diskInformation.Format = DiskFormat.Mbr;
                var espPartitionIndex = GetEspPartition();
                if (espPartitionIndex > 0)
                {
                    diskInformation.Format = DiskFormat.Gpt;
                    InternalLogger.LogInfo("WimInterrogator.GetPartitionDetails", "ESP partition found.  Setting disk type to GPT");
                }

                // Image indices are 1-based. The first image from which the partition XML extracts
                // wins, and later images are not inspected.
                for (int i = 1; i<=WimAccessor.ImageCount; i++)
                {
                    if (WimAccessor.TryExtractFile(i, _tempPath, wimPartitionInfoFile, tempPartitionInfoFile))
                    {
                        InternalLogger.LogDebug("WimInterrogator.GetPartitionDetails", "Parition details found in WIM.");
                        try
                        {
                            // Parse errors other than UnsupportedWizardWimException still run the
                            // finally block and then reach the outer catch, which also returns an
                            // empty result.
                            paritions = PartitionXmlParser.ParsePartitionDetails(tempPartitionInfoFile, espPartitionIndex);
                            InternalLogger.LogInfo("WimInterrogator.GetPartitionDetails", "Partitions found: {0}", paritions.Count);

                            // Look for other miscellaneous files
                            _imageType = ImageType.Partition;
                            // The raw partition XML is read after parsing but before the finally
                            // block deletes the temp copy, so it joins the summary files.
                            _systemSummaryFileContents.Add(new ProjectInfoFile{ FileName = _partitionInfoXml, Content = File.ReadAllText(tempPartitionInfoFile)});
                            // The BIOS XML is read from the same image that held the partition
                            // XML.
                            GetSataMode(i);

                            break;
                        }
                        catch (UnsupportedWizardWimException ex)
                        {
                            InternalLogger.LogWarning("WimInterrogator.GetPartitionDetails", "Unsupported Wizard WIM found. " + ex.Message);
                            // The finally block still deletes the temp copy before this empty
                            // result is returned.
                            return new DiskInformation();
                        }
                        finally
                        {
                            TryDeleteFile(tempPartitionInfoFile);
                        }
                    }
                }
                
                // Also true when the constructor was given ImageType.Partition, in which case
                // summary files are looked up even if no partition XML was found. They are read
                // from the last image, whose index equals ImageCount.
                if (_imageType == ImageType.Partition)
                {
                    // need look at WIM imager info to determine if the files are there
                    GetSystemSummaryXml(WimAccessor.ImageCount);
                }

                diskInformation.Partitions = paritions;
            }
            catch (Exception ex)
            {
                InternalLogger.LogError("WimInterrogator.GetPartitionDetails", 1011, "Could not check the WIM for partition details", ex);
                return new DiskInformation();
            }

            return diskInformation;
        }

        /// <summary>
        /// Returns the first image index for which IsEspPartition reports true, treating a null
        /// answer as false. Example: with three images where only image 2 has the EFI boot file,
        /// images 1 and 2 are checked, image 3 is passed over by the flag, and 2 is returned; with
        /// no match the result is -1.
        /// </summary>
        private int GetEspPartition()
        {
            int espPartitionIndex = -1; 
            bool espPartitionFound = false;

            for (int i = 1; i <= WimAccessor.ImageCount; i++)
            {
                if (!espPartitionFound)
                {
                    var espNullable = PartitionHelper.IsEspPartition(_wimFileName, i);
                    espPartitionFound = espNullable != null && espNullable.Value;

                    if (espPartitionFound)
                    {
                        InternalLogger.LogDebug("WimInterrogator.GetPartitionDetails", "Found EFI boot file on WIM Image Id {0}", i);
                        espPartitionIndex = i;
                    }
                }
            }
            return espPartitionIndex;
        }

        /// <summary>
        /// Sets _sataMode from the given image's BIOS XML. A missing file, an unknown mode or a
        /// parse error only logs and leaves _sataMode unchanged.
        /// </summary>
        private void GetSataMode(int wimImageId)
        {
            var biosXmlFilePath = Path.Combine(_wizardWimLogDirPath, _biosXmlFile);
            var tempBiosXmlFile = Path.Combine(_tempPath, _biosXmlFile);

            if (WimAccessor.TryExtractFile(wimImageId, _tempPath, biosXmlFilePath, tempBiosXmlFile))
            {
                try
                {
                    InternalLogger.LogDebug("WimInterrogator.GetSataMode", "BIOS details found in WIM.");
                    var sataModeFound = PartitionXmlParser.GetSataModeFromBiosXml(tempBiosXmlFile);
                    InternalLogger.LogInfo("WimInterrogator.GetSataMode", "Discovered Sata Mode: {0}", sataModeFound);

                    var repository = new SataRepository();
                    // Matching ignores case and keeps the repository's spelling: a file value of
                    // ahci against a repository entry AHCI stores AHCI.
                    var sataModesfromFile = repository.GetAllSataType().Where(t => t.ToLowerInvariant() == sataModeFound.ToLowerInvariant());
                    if (sataModesfromFile.Any())
                    {
                        _sataMode = sataModesfromFile.FirstOrDefault();
                        InternalLogger.LogInfo("WimInterrogator.GetSataMode", "Matched known Sata Mode: {0}", _sataMode);
                    }
                    else
                    {
                        InternalLogger.LogWarning("WimInterrogator.GetSataMode", "Unknown or unsupported Sata Mode.");
                    }
                }
                catch (Exception ex)
                {
                    InternalLogger.LogError("WimInterrogator.GetSataMode", 1012, "Could not get the Sata mode from the BIOS xml file. ", ex);
                }
                finally
                {
                    TryDeleteFile(tempBiosXmlFile);
                }
            }
            else
            {
                InternalLogger.LogWarning("WimInterrogator.GetSataMode", "BIOS xml file not found so cannot auto detect SATA mode.");
            }
        }

        /// <summary>
        /// Copies the named file from the first image that contains it to tmpPath followed by the
        /// in-image path, and returns that image's 1-based index, or -1 when no image has it or an
        /// error occurs before one is found.
        /// </summary>
        public int ExtractWimFile(string tmpPath, string wimDirPath, string fileName)
        {
            var wimFilePath = Path.Combine(wimDirPath, fileName);
            var tempFile = Path.Combine(tmpPath, fileName);
            var imageFromWim = -1;

            InternalLogger.LogDebug("WimInterrogator.extractWimFile", "Extracting File if available.");
            try
            {
                for (int i = 1; i<=WimAccessor.ImageCount; i++)
                {
                    if (WimAccessor.TryExtractFile(i, tmpPath, wimFilePath, tempFile))
                    {
                        imageFromWim = i;
                        InternalLogger.LogDebug("WimInterrogator.extractWimFile", "File found saving in temp.");
                        // Plain concatenation keeps tmpPath in front of an in-image path that
                        // starts with a backslash, which Path.Combine would discard. If creating
                        // the folder or copying fails, the error is logged and the index already
                        // stored is still returned.
                        Directory.CreateDirectory(tmpPath + wimDirPath);
                        File.Copy(tempFile, tmpPath + wimFilePath, true);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                InternalLogger.LogError("WimInterrogator.extractWimFile", "Could not extract file from wim", ex);
            }
            finally
            {
                // Only the flat temp copy is removed; the copy under the mirrored folder stays for
                // the caller.
                TryDeleteFile(tempFile);
            }
            return imageFromWim;
        }

        /// <summary>
        /// Looks for both the English and the plain summary file at the image root; each one found
        /// is added, so the list gains zero, one or two entries, English first.
        /// </summary>
        private void GetSystemSummaryXml(int wimImageId)
        {
            var foundSystemSummaryXml = false;
            var systemSummaryFile = Path.Combine(_systemSummaryXmlPath, _systemSummary_enXmlFile);
            var systemSummaryTempFile = Path.Combine(_tempPath, _systemSummary_enXmlFile);

            // Try System_Summary_en file
            if (WimAccessor.TryExtractFile(wimImageId, _tempPath, systemSummaryFile, systemSummaryTempFile))
            {
                foundSystemSummaryXml = true;
                SaveSystemSummaryXml(wimImageId, systemSummaryTempFile, _systemSummary_enXmlFile);
            }

            // Try System_Summary file
            systemSummaryFile = Path.Combine(_systemSummaryXmlPath, _systemSummaryXmlFile);
            systemSummaryTempFile = Path.Combine(_tempPath, _systemSummaryXmlFile);

            if (WimAccessor.TryExtractFile(wimImageId, _tempPath, systemSummaryFile, systemSummaryTempFile))
            {
                foundSystemSummaryXml = true;
                SaveSystemSummaryXml(wimImageId, systemSummaryTempFile, _systemSummaryXmlFile);
            }
           

            if (!foundSystemSummaryXml)
            {
              InternalLogger.LogWarning("WimInterrogator.GetSystemSummaryXml", "System Summary details not found on WIM index {0}", wimImageId);  
            }
        }

        /// <summary>
        /// Reads the extracted file into a new ProjectInfoFile and logs its content; read errors
        /// are logged and add nothing, and the temp file is deleted either way.
        /// </summary>
        private void SaveSystemSummaryXml(int wimImageId, string summaryOutputFile, string fileName)
        {
            try
            {
                InternalLogger.LogDebug("WimInterrogator.GetSystemSummaryXml", "System Summary details found in WIM at index {0}.", wimImageId);
                using (StreamReader sr = File.OpenText(summaryOutputFile))
                {
                    var fileInfo = new ProjectInfoFile
                    {
                        FileName = fileName,
                        Content = sr.ReadToEnd()
                    };
                    _systemSummaryFileContents.Add(fileInfo);
                }
                // Last() is the entry just added, since the add is reached only when reading
                // succeeded.
                InternalLogger.LogInfoDetail("WimInterrogator", String.Format("System Summary details found in WIM at index {0}.", wimImageId), _systemSummaryFileContents.Last().Content); 
            }
            catch (Exception ex)
            {
                InternalLogger.LogError("WimInterrogator.GetSystemSummaryXml", 1027, "Could not get the System Summary xml file from the WIM. ", ex);
            }
            finally
            {
                TryDeleteFile(summaryOutputFile);
            }
        }

        /// <summary>
        /// Failures are logged and never thrown, so cleanup does not change the caller's result.
        /// SetAttributes replaces the whole attribute set, which clears ReadOnly before Delete.
        /// </summary>
        private void TryDeleteFile(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    File.SetAttributes(fileName, FileAttributes.Archive);
                    File.Delete(fileName);
                }
            }
            catch (Exception ex)
            {
                InternalLogger.LogError("TryDeleteFile", 1013, "Could not delete file " + fileName + ".", ex);
            }
        }
    }
}
