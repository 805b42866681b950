/*
 * Describes one project entry from the server in ProjectDetail, with the customer's culture held
 * in a nested Customer. The constructor creates the Customer and its setter is private, so
 * Customer is never null and callers set Customer.Culture in place.
 */
using System;
using Torritix.RALVORIA.ImageUploader.Services.Core.Model;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Models
{
    /// <summary>
    /// An SI project or CTM component the user may upload to, as the server lists it.
    /// </summary>
    public class ProjectDetail
    {
        public ProjectDetail()
        {
            Customer = new Customer();
        }

        public string SINumber { get; set; }
        public string ProjectName { get; set; }
        public string ImageFriendlyName { get; set; }
        public string GptRegionId { get; set; }
        public string GptCountryCode { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// Guid.Empty until assigned.
        /// </summary>
        public Guid componentID { get; set; }
        public string orderNumber { get; set; }
        public Customer Customer { get; private set; }
        public bool NonImageUpload { get; set; }
        public bool IncludeXmlFile { get; set; }
        public int StandardImagingTier { get; set; }
        public ProjectSourceTypeID ProjectSourceTypeID { get; set; }
        public ExportComplianceStatus ExportComplianceStatus { get; set; }
    }

    public class Customer
    {
        public string Culture { get; set; }
    }
}
