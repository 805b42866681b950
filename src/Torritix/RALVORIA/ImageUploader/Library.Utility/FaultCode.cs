namespace Torritix.RALVORIA.ImageUploader.Library.Utility
{
    /// <summary>
    /// Log codes of the faults met while reading image files.
    /// </summary>
    public enum FaultCode
    {
        DeleteFileFailed = 1013,
        FileAccessFailed = 1014
    }
}
