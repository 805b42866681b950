using System;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Library.Gateway;
using Torritix.RALVORIA.ImageUploader.Library.Gateway.Service_Proxy;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.GeoLocation
{
    /// <summary>
    /// Asks the services where the client is and whether uploads are allowed from there.
    /// </summary>
    public class GeoLocationGateway : IDisposable
    {
        /// <summary>
        /// One channel for the gateway's life; dispose the gateway to close it.
        /// </summary>
        private readonly ServiceChannel<IGeoLocationService> _service = new ServiceChannel<IGeoLocationService>("GeoLocationService");

        public Location GetLocation()
        {
            return _service.Call(s => s.GetLocation());
        }

        public bool ValidateLocation(Location location)
        {
            // Service faults throw instead of returning false.
            return _service.Call(s => s.ValidateLocation(location));
        }

        public void Dispose()
        {
            _service.Dispose();
        }
    }
}
