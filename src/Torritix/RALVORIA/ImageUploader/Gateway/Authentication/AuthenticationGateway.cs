using System;
using Torritix.RALVORIA.ImageUploader.Library.Gateway;
using Torritix.RALVORIA.ImageUploader.Library.Gateway.Service_Proxy;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Authentication
{
    /// <summary>
    /// Logs the user in to the upload web services and keeps the session they hand out.
    /// </summary>
    public class AuthenticationGateway : IDisposable
    {
        private readonly ServiceChannel<IAuthenticationService> _service = new ServiceChannel<IAuthenticationService>("AuthenticationService");

        /// <summary>
        /// The session of the logged-in user, sent with every project call.
        /// </summary>
        internal static string SessionId { get; private set; }

        public bool? AuthenticateUser(string userName, string password, string countryCode)
        {
            SessionId = _service.Call(s => s.AuthenticateUser(userName, password, countryCode));
            return SessionId != null;
        }

        public void SendHeartbeat()
        {
            _service.Call(s => s.SendHeartbeat(SessionId));
        }

        public void CloseSession()
        {
            _service.Call(s => s.CloseSession(SessionId));
            SessionId = null;
        }

        public void Dispose()
        {
            _service.Dispose();
        }
    }
}
