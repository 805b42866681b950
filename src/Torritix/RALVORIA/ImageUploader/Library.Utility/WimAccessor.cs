using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Torritix.RALVORIA.ImageUploader.Library.Utility.WimApi;

namespace Torritix.RALVORIA.ImageUploader.Library.Utility
{
    /// <summary>
    /// IWimAccessor over the Windows imaging API. Each call opens the WIM and closes it again.
    /// </summary>
    public class WimAccessor : IWimAccessor
    {
        private readonly string _wimFile;
        /// <summary>
        /// Stays empty until ReadImages replaces it.
        /// </summary>
        private List<ImageInfo> _images = new List<ImageInfo>();

        /// <exception cref="AccessDeviceException">The file is not a readable WIM.</exception>
        public WimAccessor(string wimFile, string tempPath)
        {
            _wimFile = wimFile;
            // The WIM is opened once here to read its count, parts and images, then closed again.
            Use(tempPath, handle =>
            {
                NativeMethods.WIM_INFO info;
                if (!NativeMethods.WIMGetAttributes(handle, out info, (uint)Marshal.SizeOf(typeof(NativeMethods.WIM_INFO))))
                    throw new AccessDeviceException("Could not read the WIM attributes of " + _wimFile, new Win32Exception());
                ImageCount = (int)info.ImageCount;
                TotalParts = info.TotalParts;
                ReadImages(handle);
            });
        }

        public int ImageCount { get; private set; }

        public int TotalParts { get; private set; }

        public IEnumerable<ImageInfo> Images
        {
            get { return _images; }
        }

        public void GetImages(string tempPath)
        {
            Use(tempPath, ReadImages);
        }

        public bool TryExtractFile(int imageIndex, string tempPath, string pathInImage, string destinationFile)
        {
            bool extracted = false;
            Use(tempPath, handle =>
            {
                // Images are numbered from 1. An image that does not load gives false rather than
                // an exception.
                IntPtr image = NativeMethods.WIMLoadImage(handle, (uint)imageIndex);
                if (image == IntPtr.Zero) return;
                try
                {
                    extracted = NativeMethods.WIMExtractImagePath(image, pathInImage, destinationFile, 0);
                }
                finally
                {
                    NativeMethods.WIMCloseHandle(image);
                }
            });
            return extracted;
        }

        public void ApplyImage(string targetDrive, int imageIndex, string tempPath, WimMessageCallback callback)
        {
            // wimgapi passes pointer-sized WPARAM/LPARAM; the client's callback takes them as int.
            NativeMethods.MessageCallback nativeCallback =
                (id, wParam, lParam, data) => (uint)callback((int)id, (int)wParam.ToInt64(), (int)lParam.ToInt64(), data);
            Use(tempPath, handle =>
            {
                // uint.MaxValue is the API's failure value for registration.
                if (NativeMethods.WIMRegisterMessageCallback(handle, nativeCallback, IntPtr.Zero) == uint.MaxValue)
                    throw new Win32Exception();
                IntPtr image = NativeMethods.WIMLoadImage(handle, (uint)imageIndex);
                try
                {
                    // "E:\" and "E:" both become "E:\".
                    if (image == IntPtr.Zero || !NativeMethods.WIMApplyImage(image, targetDrive.TrimEnd('\\') + "\\", 0))
                        throw new Win32Exception();
                }
                finally
                {
                    if (image != IntPtr.Zero) NativeMethods.WIMCloseHandle(image);
                    // Unregistered before Use closes the WIM handle.
                    NativeMethods.WIMUnregisterMessageCallback(handle, nativeCallback);
                }
            });
            // Keeps nativeCallback reachable until the native calls have returned.
            GC.KeepAlive(nativeCallback);
        }

        private void Use(string tempPath, Action<IntPtr> action)
        {
            uint creationResult;
            IntPtr handle = NativeMethods.WIMCreateFile(_wimFile, NativeMethods.WIM_GENERIC_READ, NativeMethods.WIM_OPEN_EXISTING, 0, 0, out creationResult);
            if (handle == IntPtr.Zero)
                throw new AccessDeviceException("Could not open the WIM " + _wimFile, new Win32Exception());
            try
            {
                // An empty tempPath leaves the API's default temp folder.
                if (!string.IsNullOrEmpty(tempPath) && !NativeMethods.WIMSetTemporaryPath(handle, tempPath))
                    throw new Win32Exception();
                // The images of a split WIM span its parts: a.swm, a2.swm, a3.swm ...
                if (string.Equals(Path.GetExtension(_wimFile), ".swm", StringComparison.OrdinalIgnoreCase))
                {
                    // For a.swm the pattern is a*.swm in the same folder, which takes in a2.swm,
                    // a3.swm and so on.
                    string parts = Path.Combine(Path.GetDirectoryName(_wimFile), Path.GetFileNameWithoutExtension(_wimFile) + "*.swm");
                    if (!NativeMethods.WIMSetReferenceFile(handle, parts, NativeMethods.WIM_REFERENCE_APPEND))
                        throw new Win32Exception();
                }
                action(handle);
            }
            finally
            {
                NativeMethods.WIMCloseHandle(handle);
            }
        }

        /// <summary>
        /// Reads the images from the WIM's XML information (IMAGE elements with NAME, FILECOUNT and
        /// TOTALBYTES).
        /// </summary>
        private void ReadImages(IntPtr handle)
        {
            IntPtr buffer;
            uint size;
            if (!NativeMethods.WIMGetImageInformation(handle, out buffer, out size))
                throw new Win32Exception();
            string xml;
            try
            {
                // size is in bytes, so halving it gives the UTF-16 character count. A leading byte
                // order mark would make XDocument.Parse fail, so it is removed.
                xml = Marshal.PtrToStringUni(buffer, (int)size / 2).TrimStart('\uFEFF');
            }
            finally
            {
                // The API allocates the buffer, and LocalFree releases it.
                NativeMethods.LocalFree(buffer);
            }
            // A missing FILECOUNT or TOTALBYTES gives 0, but an IMAGE without INDEX throws on the
            // int cast.
            _images = XDocument.Parse(xml).Root.Elements("IMAGE").Select(image => new ImageInfo(
                (int)image.Attribute("INDEX"),
                (string)image.Element("NAME"),
                (long?)image.Element("FILECOUNT") ?? 0,
                (long?)image.Element("TOTALBYTES") ?? 0)).ToList();
        }
    }
}
