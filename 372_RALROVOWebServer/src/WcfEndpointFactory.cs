using System.ServiceModel;
using System.ServiceModel.Channels;

namespace RALROVO.Core.RemoteAccess
{
    /// <summary>
    /// Channel factory for a service contract: a named endpoint from the configuration when given,
    /// else binary-encoded HTTP (HTTPS when ssl), gzip-compressed when gzip.
    /// </summary>
    public static class WcfEndpointFactory
    {
        public static ChannelFactory<T> CreateChannelFactory<T>(string endpoint, bool gzip, bool ssl)
        {
            if(!string.IsNullOrEmpty(endpoint))
                return new ChannelFactory<T>(endpoint);

            var encoding = new BinaryMessageEncodingBindingElement();
            if(gzip)
                encoding.CompressionFormat = CompressionFormat.GZip;
            var transport = ssl ? new HttpsTransportBindingElement() : new HttpTransportBindingElement();
            transport.MaxReceivedMessageSize = int.MaxValue;
            return new ChannelFactory<T>(new CustomBinding(encoding, transport));
        }
    }
}
