using System;
using System.Reflection;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Library.Gateway;
using Torritix.RALVORIA.ImageUploader.Library.Gateway.Service_Proxy;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Download
{
    /// <summary>
    /// Checks the running client's version against the one the services hand out.
    /// </summary>
    public class ClientDownloadGateway : IDisposable
    {
        private readonly ServiceChannel<IClientDownloadService> _service = new ServiceChannel<IClientDownloadService>("ClientDownloadService");

        public ApplicationVersion ClientIsCurrent(string regionCode)
        {
            // Four-part version of the entry assembly, e.g. 1.2.0.0. GetEntryAssembly is null
            // under an unmanaged host, making this throw.
            string clientVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
            return _service.Call(s => s.ClientIsCurrent(clientVersion, regionCode));
        }

        public void Dispose()
        {
            _service.Dispose();
        }
    }
}
