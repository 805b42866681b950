using System;
using System.Runtime.InteropServices;

namespace Torritix.RALVORIA.ImageUploader.Library.Utility.WimApi
{
    /// <summary>
    /// The Windows imaging API (wimgapi.dll) functions the WIM accessor uses.
    /// </summary>
    internal static class NativeMethods
    {
        internal const uint WIM_GENERIC_READ = 0x80000000;
        internal const uint WIM_OPEN_EXISTING = 3;
        internal const uint WIM_REFERENCE_APPEND = 0x00010000;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate uint MessageCallback(uint messageId, IntPtr wParam, IntPtr lParam, IntPtr userData);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct WIM_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string WimPath;
            public Guid Guid;
            public uint ImageCount;
            public uint CompressionType;
            public ushort PartNumber;
            public ushort TotalParts;
            public uint BootIndex;
            public uint WimAttributes;
            public uint WimFlagsAndAttr;
        }

        [DllImport("wimgapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr WIMCreateFile(string wimPath, uint desiredAccess, uint creationDisposition,
            uint flagsAndAttributes, uint compressionType, out uint creationResult);

        [DllImport("wimgapi.dll", SetLastError = true)]
        internal static extern bool WIMCloseHandle(IntPtr handle);

        [DllImport("wimgapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool WIMSetTemporaryPath(IntPtr wimHandle, string path);

        [DllImport("wimgapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool WIMSetReferenceFile(IntPtr wimHandle, string path, uint flags);

        [DllImport("wimgapi.dll", SetLastError = true)]
        internal static extern bool WIMGetAttributes(IntPtr wimHandle, out WIM_INFO wimInfo, uint wimInfoSize);

        [DllImport("wimgapi.dll", SetLastError = true)]
        internal static extern bool WIMGetImageInformation(IntPtr handle, out IntPtr imageInfo, out uint imageInfoSize);

        [DllImport("wimgapi.dll", SetLastError = true)]
        internal static extern IntPtr WIMLoadImage(IntPtr wimHandle, uint imageIndex);

        [DllImport("wimgapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool WIMApplyImage(IntPtr imageHandle, string path, uint applyFlags);

        [DllImport("wimgapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool WIMExtractImagePath(IntPtr imageHandle, string imagePath, string destinationPath, uint extractFlags);

        [DllImport("wimgapi.dll", SetLastError = true)]
        internal static extern uint WIMRegisterMessageCallback(IntPtr wimHandle, MessageCallback callback, IntPtr userData);

        [DllImport("wimgapi.dll", SetLastError = true)]
        internal static extern bool WIMUnregisterMessageCallback(IntPtr wimHandle, MessageCallback callback);

        [DllImport("kernel32.dll")]
        internal static extern IntPtr LocalFree(IntPtr memory);
    }
}
