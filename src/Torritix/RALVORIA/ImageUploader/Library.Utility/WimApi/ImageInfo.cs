namespace Torritix.RALVORIA.ImageUploader.Library.Utility.WimApi
{
    /// <summary>
    /// One image of a WIM, as its XML information describes it.
    /// </summary>
    public class ImageInfo
    {
        public ImageInfo(int index, string name, long fileCount, long totalBytes)
        {
            Index = index;
            Name = name;
            FileCount = fileCount;
            TotalBytes = totalBytes;
        }

        /// <summary>
        /// 1-based image number.
        /// </summary>
        public int Index { get; private set; }

        public string Name { get; private set; }

        public long FileCount { get; private set; }

        public long TotalBytes { get; private set; }
    }
}
