namespace Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Requests
{
    /// <summary>
    /// Asks the service to check the DIA version found in an image's system summary.
    /// </summary>
    public class PetDIARequest
    {
        public string SINumber { get; set; }

        public string Region { get; set; }

        /// <summary>
        /// Content of the image's System_Summary xml file.
        /// </summary>
        public string SystemSummary { get; set; }
    }
}
