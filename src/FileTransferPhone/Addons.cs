using System.Collections.Generic;
using Android.App;

namespace FileTransfer
{
    /// <summary>
    /// Contains auxiliary variables
    /// </summary>
    public static class Addons
    {
        /// <summary>
        /// List contextual which caontains willed files to send
        /// </summary>
        public static List<FileModel> files;
        /// <summary>
        /// Supported file size
        /// </summary>
        public const long FILELIMIT = 5242880;
        /// <summary>
        /// Is app listing files (background process)
        /// </summary>
        public static bool list = false;
        /// <summary>
        /// Shared static flag with no initializer, so it reads false until some code sets it.
        /// </summary>
        public static bool listText;
        /// <summary>
        /// Token from QR
        /// </summary>
        public static string Token;
        /// <summary>
        /// Key for file picker intent
        /// </summary>
        public static readonly int PickFileId = 1000;
        /// <summary>
        /// String with path to save files
        /// </summary>
        public static string savePath = "";
    }
}
