using Android.Content;

namespace FileTransfer
{
    /// <summary>
    /// Turns a picked file's Uri into its path
    /// </summary>
    public static class GetPath
    {
        /// <summary>
        /// The path of a file Uri; null for any other Uri
        /// </summary>
        public static string getPath(Context context, Android.Net.Uri uri)
        {
            return uri.Scheme == "file" ? uri.Path : null;
        }
    }
}
