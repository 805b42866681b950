using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Torritix.RALVORIA.ImageUploader.Library.Utility
{
    /// <summary>
    /// Reads the Windows version from the SOFTWARE registry of the running system or of an
    /// offline Windows (a drive or folder holding Windows\System32\Config\SOFTWARE).
    /// </summary>
    public class RegistryAccessor
    {
        private const string CurrentVersionKey = @"Microsoft\Windows NT\CurrentVersion";
        private const int KEY_READ = 0x20019;
        private const int REG_PROCESS_APPKEY = 1;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegLoadAppKey(string file, out IntPtr key, int samDesired, int options, int reserved);

        /// <param name="driveOrFolder">A drive letter ("E", "E:" or "E:\") or a folder.</param>
        /// <returns>The product name, e.g. "Windows 10 Pro"; null when there is none.</returns>
        public string GetWindowsVersion(string driveOrFolder, bool isLiveSystem)
        {
            if (isLiveSystem)
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + CurrentVersionKey))
                    return ProductName(key);
            }

            string root = driveOrFolder.Length <= 2 ? driveOrFolder.TrimEnd(':') + @":\" : driveOrFolder;
            string hive = Path.Combine(root, @"Windows\System32\Config\SOFTWARE");
            if (!File.Exists(hive)) return null;

            IntPtr handle;
            int result = RegLoadAppKey(hive, out handle, KEY_READ, REG_PROCESS_APPKEY, 0);
            if (result != 0) throw new Win32Exception(result);
            using (var software = RegistryKey.FromHandle(new SafeRegistryHandle(handle, true)))
            using (var key = software.OpenSubKey(CurrentVersionKey))
                return ProductName(key);
        }

        private static string ProductName(RegistryKey key)
        {
            return key == null ? null : key.GetValue("ProductName") as string;
        }
    }
}
