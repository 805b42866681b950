using System;
using System.Collections.Generic;
using Torritix.RALVORIA.ImageUploader.Library.Utility.WimApi;

namespace Torritix.RALVORIA.ImageUploader.Library.Utility
{
    /// <summary>
    /// Receives the WIM_MSG_* messages of an apply; returning 0 lets it go on.
    /// </summary>
    public delegate int WimMessageCallback(int messageId, int wParam, int lParam, IntPtr userData);

    /// <summary>
    /// Reads and applies the images of a WIM file (or of the first part of a split WIM).
    /// </summary>
    public interface IWimAccessor
    {
        /// <summary>
        /// Number of images; images are numbered from 1.
        /// </summary>
        int ImageCount { get; }

        /// <summary>
        /// Number of parts of a split WIM; 1 for a plain WIM.
        /// </summary>
        int TotalParts { get; }

        IEnumerable<ImageInfo> Images { get; }

        void GetImages(string tempPath);

        bool TryExtractFile(int imageIndex, string tempPath, string pathInImage, string destinationFile);

        void ApplyImage(string targetDrive, int imageIndex, string tempPath, WimMessageCallback callback);
    }
}
