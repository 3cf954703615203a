/*
 * Maps endpoint type bytes to concrete TCP/UDP endpoint classes: IPv4 and DNS are advertised and
 * created, and any other value, including IPv6, throws. The result is cast with as, so requesting
 * a T that the endpoint does not derive from yields null instead of an exception.
 */
using RALROVO.SharkPLC.ExecutableImage.Communications;
using System;
using System.Collections.Generic;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public class TpcUdpEndpointCreator : IEndpointCreator
    {
        public IEnumerable<byte> AvailableTypes
        {
            get
            {
                return new byte[]
                {
                    (byte)TcpUdpEndPoint.EndPointType.IPv4,
                    (byte)TcpUdpEndPoint.EndPointType.DNS
                };
            }
        }

        public T CreateEndpoint<T>(ChannelSection channel, byte type, uint channelId) where T : ImagePartBase
        {
            switch ((TcpUdpEndPoint.EndPointType)type)
            {
                case TcpUdpEndPoint.EndPointType.IPv4:
                    return new TcpUdpIPEndPoint(channel, channelId) as T;
                case TcpUdpEndPoint.EndPointType.DNS:
                    return new TcpUdpDnsEndPoint(channel, channelId) as T;
                default:
                    throw new ArgumentException(string.Format("Invalid end point type: {0}", (int)type));
            }
        }
    }
}
