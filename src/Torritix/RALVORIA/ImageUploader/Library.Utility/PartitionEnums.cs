namespace Torritix.RALVORIA.ImageUploader.Client
{
    // The client spells several of these values in more than one way; the aliases give each
    // spelling the value it means. The first name of a value is the one written to XML and, while
    // an enum has at most 16 names, the one ToString gives.

    /// <summary>
    /// Partition table of a disk.
    /// </summary>
    public enum DiskFormat
    {
        MBR,
        GPT,
        Mbr = MBR,
        Gpt = GPT
    }

    /// <summary>
    /// What a partition holds. Select is the placeholder of an unchosen function.
    /// </summary>
    public enum PartitionFunction
    {
        Select,
        OS,
        Data,
        ESP,
        SYSTEM,
        RECOVERY,
        Utility,
        UNDEFINED = Select,
        Wim = OS,
        WimBoot = OS,
        DATA = Data,
        Esp = ESP,
        EFI = ESP,
        SystemReserved = SYSTEM,
        RecoveryEnvironment = RECOVERY,
        NonWimBootable = Utility
    }

    /// <summary>
    /// Unit of PartitionInformation.Size.
    /// </summary>
    public enum PartitionSizeUnit
    {
        Select,
        MB,
        GB,
        Percent,
        PERCENT = Percent
    }

    /// <summary>
    /// What happens to a partition when the target disk is larger than the source.
    /// </summary>
    public enum PartitionIfSizeChanges
    {
        Select,
        Add_Space_To_The_Partition,
        Adjust_Partition_Size_Proportionally,
        Keep_Partition_Size_The_Same,
        DISALLOW = Select,
        ADDSPACE = Add_Space_To_The_Partition,
        FillDrive = Add_Space_To_The_Partition
    }

    public enum PartitionFileSystem
    {
        Select,
        NTFS,
        FAT,
        FAT16,
        FAT32,
        NOTSELECTED = Select
    }

    public enum PartitionType
    {
        Select,
        Primary,
        Logical,
        Bootable,
        PRIMARY = Primary,
        LOGICAL = Logical
    }
}
