using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Android.Net;
using WcfService1;

namespace FileTransfer
{
    /// <summary>
    /// Helpers shared by the fragments
    /// </summary>
    public static class OtherMethods
    {
        /// <summary>
        /// MIME types by file extension, for opening downloaded files
        /// </summary>
        public static Dictionary<string, string> mimeTypes = new Dictionary<string, string>
        {
            { ".txt", "text/plain" },
            { ".html", "text/html" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".png", "image/png" },
            { ".gif", "image/gif" },
            { ".pdf", "application/pdf" },
            { ".zip", "application/zip" },
            { ".mp3", "audio/mpeg" },
            { ".mp4", "video/mp4" },
            { ".apk", "application/vnd.android.package-archive" },
        };

        public static bool IsOnline(ConnectivityManager manager)
        {
            NetworkInfo info = manager.ActiveNetworkInfo;
            return info != null && info.IsConnected;
        }

        /// <summary>
        /// MD5 of the stream as lower-case hex, the form the service gives
        /// </summary>
        public static string checkMD5(Stream stream)
        {
            return Convert.ToHexString(MD5.HashData(stream)).ToLowerInvariant();
        }

        /// <summary>
        /// Whether two file lists hold the same files (by id and name) in the same order
        /// </summary>
        public static bool CompareTwoStrangeLists(FileListModel[] first, FileListModel[] second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }
            return first.Length == second.Length && first.Zip(second, (a, b) => a.Id == b.Id && a.FileName == b.FileName).All(same => same);
        }
    }
}
