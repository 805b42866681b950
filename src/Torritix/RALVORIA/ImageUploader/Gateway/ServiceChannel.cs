/*
 * Wraps a WCF channel to one service contract so callers get the client's own exception types
 * instead of raw WCF errors. The constructor builds a basic HTTP channel factory and creates one
 * channel from it. Call runs a delegate on that channel and maps faults and communication errors
 * to exceptions. Dispose closes the channel, then the factory, and falls back to Abort, so an
 * instance is meant to live in a using block.
 */
using System;
using System.ServiceModel;
using Torritix.RALVORIA.ImageUploader.Client.Core.ExceptionHandling;
using Torritix.RALVORIA.ImageUploader.Library.Gateway.Service_Proxy;

namespace Torritix.RALVORIA.ImageUploader.Library.Gateway
{
    /// <summary>
    /// A channel to one of the upload web services. Faults and communication errors come back as
    /// the exceptions the client catches.
    /// </summary>
    internal sealed class ServiceChannel<T> : IDisposable where T : class
    {
        private readonly ChannelFactory<T> _factory;
        private readonly T _channel;

        public ServiceChannel(string serviceName)
        {
            // WCF's default MaxReceivedMessageSize is 65536 bytes; int.MaxValue lets large replies
            // arrive without a quota fault.
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            _factory = new ChannelFactory<T>(binding, new EndpointAddress(URLs.ServiceUrl + serviceName + ".svc"));
            _channel = _factory.CreateChannel();
        }

        public TResult Call<TResult>(Func<T, TResult> call)
        {
            try
            {
                return call(_channel);
            }
            catch (FaultException ex)
            {
                // The server's fault code name picks the exception, and any other code becomes
                // WCFServiceException.
                switch (ex.Code.Name)
                {
                    case "InvalidSession":
                        throw new InvalidSessionException(ex.Message, ex);
                    case "InvalidClientAccess":
                        throw new InvalidClientAccessException(ex.Message, ex);
                    case "ProjectUpdate":
                        throw new ProjectUpdateException(ex.Message, ex);
                    case "InvalidOs":
                        throw new InvalidOsException(ex.Message, ex);
                    default:
                        throw new WCFServiceException(ex.Message, ex);
                }
            }
            catch (CommunicationException ex)
            {
                // FaultException derives from CommunicationException, so this catch has to stay
                // after the fault catch or the specific types above would never be thrown.
                throw new WCFServiceException(ex.Message, ex);
            }
            catch (TimeoutException ex)
            {
                throw new WCFServiceException(ex.Message, ex);
            }
        }

        public void Call(Action<T> call)
        {
            // The void overload returns a dummy value so it can reuse the generic overload and its
            // exception mapping.
            Call(channel => { call(channel); return true; });
        }

        public void Dispose()
        {
            // The channel is closed before the factory that created it.
            try
            {
                ((ICommunicationObject)_channel).Close();
                _factory.Close();
            }
            catch (Exception)
            {
                // A faulted channel or a lost server cannot close cleanly.
                ((ICommunicationObject)_channel).Abort();
                _factory.Abort();
            }
        }
    }
}
