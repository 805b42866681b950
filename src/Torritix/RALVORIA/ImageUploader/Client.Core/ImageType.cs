namespace Torritix.RALVORIA.ImageUploader.Client
{
    /// <summary>
    /// Kind of image being uploaded. The client spells several kinds in more than one way; the
    /// aliases below give those spellings one value.
    /// </summary>
    public enum ImageType
    {
        Monolithic,
        HYBIRMONOLITHIC = Monolithic,
        WIM,
        SingleWim = WIM,
        SplitWIM,
        SWM = SplitWIM,
        MultipleWims = SplitWIM,
        WIMBoot,
        Partition,
        ImageAssist = Partition,
        WizardWim = Partition,
        Ghost,
        GHOST = Ghost,
        GHO = Ghost,
        PhysicalDisk,
        DiskScan = PhysicalDisk,
        DiskToDisk = PhysicalDisk,
        Disk = PhysicalDisk,
        Figui = PhysicalDisk,
        ISO,
        ISOImage = ISO,
        DiskImage,
        IniImageOsValue,
        CCUpload,
        Dd,
        Clonezilla
    }
}
