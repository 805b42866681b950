using System.Configuration;
using Torritix.RALVORIA.ImageUploader.Client.Core.Configuration;

namespace Torritix.RALVORIA.ImageUploader.Library.Gateway.Service_Proxy
{
    /// <summary>
    /// Addresses of the upload web services.
    /// </summary>
    public static class URLs
    {
        /// <summary>
        /// XML namespace of the service contracts.
        /// </summary>
        public const string ContractNamespace = "urn:Torritix.RALVORIA.ImageUploader.Services";

        /// <summary>
        /// Base address of the services: appSettings "ServiceUrl", else the local upload service.
        /// </summary>
        public static string ServiceUrl { get; set; } = ServiceAddress.Url;

        /// <summary>
        /// The user guide: appSettings "HelpDocumentationURL", else the services' help page.
        /// </summary>
        public static string HelpDocumentationURL
        {
            get { return ConfigurationManager.AppSettings["HelpDocumentationURL"] ?? ServiceUrl + "help"; }
        }
    }
}
