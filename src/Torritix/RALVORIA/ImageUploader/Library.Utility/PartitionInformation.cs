using Torritix.RALVORIA.ImageUploader.Client;

namespace Torritix.RALVORIA.ImageUploader.Library.Utility
{
    /// <summary>
    /// One partition of the disk an image is laid out on, and the WIM image applied to it.
    /// </summary>
    public class PartitionInformation
    {
        private double? _sizeMb;

        public PartitionInformation()
        {
        }

        public PartitionInformation(int wimImageId, string wimImageName)
        {
            WimImageId = wimImageId;
            WimImageName = wimImageName;
        }

        public int Id { get; set; }

        /// <summary>
        /// Size in SizeUnit; -1 fills the rest of the disk.
        /// </summary>
        public double Size { get; set; }

        /// <summary>
        /// Size in MB on the VHD; until it is set, Size in MB.
        /// </summary>
        public double SizeMb
        {
            get { return _sizeMb ?? (SizeUnit == PartitionSizeUnit.GB ? Size * 1024 : Size); }
            set { _sizeMb = value; }
        }

        public PartitionSizeUnit SizeUnit { get; set; }

        public PartitionIfSizeChanges IfSizeChanges { get; set; }

        public PartitionFileSystem FileSystem { get; set; }

        public PartitionType Type { get; set; }

        public PartitionFunction Function { get; set; }

        /// <summary>
        /// Drive letter without the colon.
        /// </summary>
        public string DriveLetter { get; set; }

        public string Label { get; set; }

        public string Key { get; set; }

        public string WimImageName { get; set; }

        public string WimImageDescription { get; set; }

        public int WimImageId { get; set; }

        public bool IsBootable { get; set; }
    }
}
