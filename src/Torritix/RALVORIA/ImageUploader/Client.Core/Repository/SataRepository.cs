using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Torritix.RALVORIA.ImageUploader.Client.Core.Common;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Repository
{
    public class SataRepository : IRepository<SataMapping>
    {
        private const string _biosXmlFile = @"Windows\Panther\DTRI\Logs\BIOS_Info.XML";

        public List<SataMapping> GetAll()
        {
            return DataFile.Load("SataModes.xml").Root.Elements("SataMode")
                .Select(e => new SataMapping { Mode = (string)e.Attribute("Mode") })
                .ToList();
        }

        public List<string> GetAllSataType()
        {
            return GetAll().Select(m => m.Mode).ToList();
        }

        /// <summary>
        /// The known modes named by the BIOS files on the volumes of the given disk (the scanned
        /// image's VHD). Empty when none is found.
        /// </summary>
        public List<string> GetSataMode(int diskNumber)
        {
            var known = GetAllSataType();
            return DriveInfo.GetDrives()
                .Where(d => d.IsReady && DiskNumberOf(d.Name) == diskNumber)
                .Select(d => Path.Combine(d.RootDirectory.FullName, _biosXmlFile))
                .Where(File.Exists)
                .Select(PartitionXmlParser.GetSataModeFromBiosXml)
                .Select(found => known.FirstOrDefault(k => string.Equals(k, found, StringComparison.OrdinalIgnoreCase)))
                .Where(m => m != null)
                .Distinct()
                .ToList();
        }

        #region Disk number of a volume (Windows)

        private const uint IOCTL_STORAGE_GET_DEVICE_NUMBER = 0x2D1080;

        [StructLayout(LayoutKind.Sequential)]
        private struct StorageDeviceNumber
        {
            public int DeviceType;
            public int DeviceNumber;
            public int PartitionNumber;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern SafeFileHandle CreateFile(string fileName, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint code, IntPtr inBuffer, int inSize, out StorageDeviceNumber outBuffer, int outSize, out int returned, IntPtr overlapped);

        // -1 when the volume's disk is not known (not Windows, or no device number).
        private static int DiskNumberOf(string driveRoot)
        {
            if (!OperatingSystem.IsWindows())
                return -1;
            // share read|write, open existing
            using (var handle = CreateFile(@"\\.\" + driveRoot.TrimEnd('\\'), 0, 3, IntPtr.Zero, 3, 0, IntPtr.Zero))
            {
                StorageDeviceNumber number;
                int returned;
                if (handle.IsInvalid || !DeviceIoControl(handle, IOCTL_STORAGE_GET_DEVICE_NUMBER, IntPtr.Zero, 0, out number, Marshal.SizeOf<StorageDeviceNumber>(), out returned, IntPtr.Zero))
                    return -1;
                return number.DeviceNumber;
            }
        }

        #endregion
    }
}
