namespace Torritix.RALVORIA.ImageUploader.Client.Core.Models
{
    /// <summary>
    /// Where the client runs, as the geo-location service reports it.
    /// </summary>
    public class Location
    {
        public string RegionCode { get; set; }
        public string CountryCode { get; set; }
    }

    /// <summary>
    /// The server's answer to the client version check.
    /// </summary>
    public class ApplicationVersion
    {
        public string ClientVersion { get; set; }
        public string UploaderVersion { get; set; }
        public bool IsCurrent { get; set; }
        public string DownloadLocation { get; set; }
    }
}
