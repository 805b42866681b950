using System.Configuration;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Configuration
{
    /// <summary>
    /// Base address of the upload web services, ending in "/": appSettings "ServiceUrl", else the
    /// local upload service.
    /// </summary>
    public static class ServiceAddress
    {
        public static string Url
        {
            get { return (ConfigurationManager.AppSettings["ServiceUrl"] ?? "http://127.0.0.1:5088/").TrimEnd('/') + "/"; }
        }
    }
}
