/*
 * Prepares a VHD by generating diskpart.exe scripts from a DiskInformation. The steps run in
 * order: create an expandable file of DiskSizeMB, attach it and read back its disk number, lay
 * out, format and letter each partition, and finally detach it. Each operation writes its lines to
 * a temporary script file, runs diskpart /s on it, and throws PrepareDeviceException on a non-zero
 * exit code. VhdDiskNumber is known only after AttachVhd, so PartitionVhd(true) must follow an
 * attach on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Torritix.RALVORIA.ImageUploader.Client;

namespace Torritix.RALVORIA.ImageUploader.Library.Utility
{
    /// <summary>
    /// Creates, attaches, partitions and detaches a VHD by running diskpart.exe scripts.
    /// </summary>
    public class DiskPart
    {
        private readonly string _vhdFile;
        private readonly DiskInformation _diskInformation;
        /// <summary>
        /// Letters handed out by GetNextDrive, kept because a letter in a script that has not run
        /// yet does not show in DriveInfo.
        /// </summary>
        private readonly List<string> _givenDrives = new List<string>();

        public DiskPart(string vhdFile, DiskInformation diskInformation)
        {
            _vhdFile = vhdFile;
            _diskInformation = diskInformation;
        }

        /// <summary>
        /// Folder the scripts are written to; the temp folder when empty.
        /// </summary>
        public string ScriptFilePath { get; set; }

        /// <summary>
        /// Disk number of the attached VHD.
        /// </summary>
        public int VhdDiskNumber { get; private set; }

        public bool IsAttached { get; private set; }

        /// <summary>
        /// A drive letter (without colon) that is neither in use nor given out before by this
        /// instance.
        /// </summary>
        public string GetNextDrive()
        {
            // Takes the first character of each root name, e.g. "C:\" gives "C".
            var used = DriveInfo.GetDrives().Select(d => d.Name.Substring(0, 1).ToUpperInvariant()).ToList();
            // Starts at D; e.g. with C, D and E in use, the first call returns F and the next G
            // even before G appears on the system.
            for (char letter = 'D'; letter <= 'Z'; letter++)
            {
                string drive = letter.ToString();
                if (!used.Contains(drive) && !_givenDrives.Contains(drive))
                {
                    _givenDrives.Add(drive);
                    return drive;
                }
            }
            throw new PrepareDeviceException("No free drive letter.");
        }

        public void CreateVhd()
        {
            // The maximum is in MB, so a DiskSizeMB of 40960 lets the file grow to 40 GB; the
            // invariant culture keeps the number free of group separators.
            RunScript(string.Format(CultureInfo.InvariantCulture, "create vdisk file=\"{0}\" maximum={1} type=expandable",
                _vhdFile, _diskInformation.DiskSizeMB));
        }

        public void AttachVhd()
        {
            RunScript(SelectVdisk, "attach vdisk");
            // Set as soon as the attach succeeds, before the disk number is parsed, so IsAttached
            // stays true if the parse step throws.
            IsAttached = true;
            // Takes the digits after "disk#" and a colon, e.g. "disk# : 2" gives 2.
            Match disk = Regex.Match(RunScript(SelectVdisk, "detail vdisk"), @"disk#\s*:\s*(\d+)", RegexOptions.IgnoreCase);
            if (!disk.Success)
                throw new PrepareDeviceException("diskpart did not report the disk number of " + _vhdFile);
            VhdDiskNumber = int.Parse(disk.Groups[1].Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Attaches an existing VHD and gives its largest volume the drive letter.
        /// </summary>
        /// <returns>false when the drive has not appeared within the timeout.</returns>
        public bool AttachVhd(int timeoutSeconds, string driveLetter)
        {
            AttachVhd();
            // detail disk lists "Volume ###  Ltr  Label  Fs  Type  Size  Status  Info" lines.
            var volumes = Regex.Matches(RunScript("select disk " + VhdDiskNumber, "detail disk"),
                @"^\s*Volume\s+(\d+)\s.*?\s(\d+)\s+(B|KB|MB|GB|TB)\s", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            // Sizes are compared in bytes by shifting 10 bits per unit step: 500 MB is 500 << 20
            // and 2 GB is 2 << 30, so the 2 GB volume comes first.
            Match largest = volumes.Cast<Match>()
                .OrderByDescending(v => long.Parse(v.Groups[2].Value) << (10 * Array.IndexOf(new[] { "B", "KB", "MB", "GB", "TB" }, v.Groups[3].Value.ToUpperInvariant())))
                .FirstOrDefault();
            if (largest == null)
                throw new PrepareDeviceException("The VHD " + _vhdFile + " has no volume.");
            // The letter goes to the largest volume only; any other volumes keep whatever letters
            // they have.
            RunScript("select volume " + largest.Groups[1].Value, "assign letter=" + driveLetter);

            // Polls every half second until the root folder appears, e.g. a timeout of 10 gives
            // about 20 checks; on timeout the assigned letter is left in place.
            DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
            while (!Directory.Exists(driveLetter + ":\\"))
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(500);
            }
            return true;
        }

        /// <summary>
        /// Lays out the partitions of the disk information on the VHD, formats them and gives
        /// each a drive letter (stored in its DriveLetter).
        /// </summary>
        /// <param name="partitionOnly">true when the VHD is already created and attached.</param>
        public void PartitionVhd(bool partitionOnly)
        {
            // With partitionOnly false, the VHD is created and attached here first, which sets
            // VhdDiskNumber.
            if (!partitionOnly)
            {
                CreateVhd();
                AttachVhd();
            }

            bool gpt = _diskInformation.Format == DiskFormat.GPT;
            // All partition commands are collected in one list so that diskpart runs once for the
            // whole layout.
            var script = new List<string> { "select disk " + VhdDiskNumber, gpt ? "convert gpt" : "convert mbr" };
            bool extended = false;
            foreach (PartitionInformation pi in _diskInformation.Partitions)
            {
                // SizeMb is cast to long because the size= value is in MB.
                long size = (long)pi.SizeMb;
                bool esp = pi.Function == PartitionFunction.ESP;
                // Only on GPT does an ESP become an efi partition; on MBR it is laid out by its
                // Type like any other partition, though it is still formatted fat32.
                if (gpt && esp)
                {
                    script.Add("create partition efi size=" + size);
                }
                else if (!gpt && pi.Type == PartitionType.Logical)
                {
                    // The extended partition is added once, before the first logical partition,
                    // and gets no size.
                    if (!extended) script.Add("create partition extended");
                    extended = true;
                    script.Add("create partition logical size=" + size);
                }
                else
                {
                    script.Add("create partition primary size=" + size);
                }

                // The label is quoted so that spaces in it survive the script.
                script.Add(string.Format("format quick fs={0} label=\"{1}\"", esp ? "fat32" : FileSystem(pi.FileSystem), pi.Label));
                // The active flag is set only on MBR disks.
                if (!gpt && pi.IsBootable) script.Add("active");
                // The letter is reserved before the script runs and stored in the partition so
                // callers can find the drive.
                pi.DriveLetter = GetNextDrive();
                script.Add("assign letter=" + pi.DriveLetter);
            }
            RunScript(script.ToArray());
        }

        public void DetachVhd(bool deleteFile)
        {
            // Detaches by file path, so it does not depend on VhdDiskNumber.
            RunScript(SelectVdisk, "detach vdisk");
            IsAttached = false;
            // RunScript throws on a failed detach, so the file is deleted only after the detach
            // succeeds.
            if (deleteFile) File.Delete(_vhdFile);
        }

        private string SelectVdisk
        {
            get { return string.Format("select vdisk file=\"{0}\"", _vhdFile); }
        }

        private static string FileSystem(PartitionFileSystem fileSystem)
        {
            switch (fileSystem)
            {
                case PartitionFileSystem.FAT:
                case PartitionFileSystem.FAT16:
                    // FAT and FAT16 both format as fat; any other value, NTFS included, formats as
                    // ntfs.
                    return "fat";
                case PartitionFileSystem.FAT32:
                    return "fat32";
                default:
                    return "ntfs";
            }
        }

        /// <summary>
        /// Runs the lines as a diskpart script and returns its output.
        /// </summary>
        private string RunScript(params string[] lines)
        {
            string folder = string.IsNullOrEmpty(ScriptFilePath) ? Path.GetTempPath() : ScriptFilePath;
            // A random name for each call keeps scripts from concurrent calls apart.
            string script = Path.Combine(folder, Path.GetRandomFileName() + ".txt");
            File.WriteAllLines(script, lines);
            try
            {
                var startInfo = new ProcessStartInfo("diskpart.exe", "/s \"" + script + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(startInfo))
                {
                    // The output is read to the end before WaitForExit, so a full output pipe
                    // cannot block diskpart while this call waits.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    // The exception carries the exit code, the script lines joined with "; " and
                    // diskpart's output.
                    if (process.ExitCode != 0)
                        throw new PrepareDeviceException(string.Format("diskpart failed ({0}) on [{1}]: {2}",
                            process.ExitCode, string.Join("; ", lines), output));
                    return output;
                }
            }
            finally
            {
                // Runs whether diskpart succeeded, failed or could not be started.
                File.Delete(script);
            }
        }
    }
}
