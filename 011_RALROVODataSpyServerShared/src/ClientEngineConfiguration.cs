/*
 * Holds the client engine configuration that SetClientEngineConfigurationInputMessage carries: TCP
 * servers, UDP servers and the tunnel endpoint. Each server has a channel id and channel
 * credentials.
 */
using System.Net;
using System.Text.Json.Serialization;

namespace RALROVO.DataSpy.Server.Shared
{

    public abstract class Server
    {
        [JsonPropertyName("channelId")]
        public string ChannelId { get; set; }

        [JsonPropertyName("credentials")]
        public ChannelCredentials Credentials { get; set; }
    }

    public class TcpServer : Server
    {
        [JsonPropertyName("endpoint")]
        public ClientEndpointConfiguration Endpoint { get; set; }
    }

    public class UdpServer : Server
    {
        private UdpEndpointConfiguration m_RemoteGatewayEndpoint;

        [JsonIgnore]
        public IPEndPoint? RemoteGatewayEndpointParsed { get; private set; }

        /// <summary>
        /// Setting this property also refreshes RemoteGatewayEndpointParsed, so both values stay in
        /// step during deserialization.
        /// </summary>
        [JsonPropertyName("remoteGatewayEndpoint")]
        public UdpEndpointConfiguration RemoteGatewayEndpoint
        {
            get => m_RemoteGatewayEndpoint;
            set
            {
                m_RemoteGatewayEndpoint = value;
                if (value != null)
                {
                    // IPAddress.Parse accepts only literal IP addresses, so a host name such as
                    // "localhost" throws FormatException. Port is cast to int, and IPEndPoint
                    // rejects any value above 65535.
                    RemoteGatewayEndpointParsed = new IPEndPoint(IPAddress.Parse(value.Host), (int)value.Port);
                }
                else
                {
                    RemoteGatewayEndpointParsed = null;
                }
            }
        }


        [JsonPropertyName("defaultRemoteEndpoint")]
        public UdpEndpointConfiguration DefaultRemoteEndpoint { get; set; }
    }

    public class ClientEngineConfiguration
    {
        [JsonPropertyName("tcpServers")]
        public TcpServer[] TcpServers { get; set; }

        [JsonPropertyName("udpServers")]
        public UdpServer[] UdpServers { get; set; }

        /// <summary>
        /// The JSON key "tunnelServer" maps to DsServerEndpoint.
        /// </summary>
        [JsonPropertyName("tunnelServer")]
        public ClientEndpointConfiguration DsServerEndpoint { get; set; }
    }
}
