using System.Collections.Generic;

namespace Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Responses
{
    /// <summary>
    /// Answer to a PetDIARequest; the client reads the first event.
    /// </summary>
    public class DIAvalidationResponse
    {
        public List<DIAEvent> events { get; set; }

        public string recommendedVersion { get; set; }

        public string detectedVersion { get; set; }

        public string minSupportedVersion { get; set; }
    }
}
