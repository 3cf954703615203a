/*
 * Produces 32-bit channel ids for the channel-id generator interface, for channels whose link
 * protocol is TCP and whose communication protocol is SSCP. Match picks out such channels.
 * ChannelId hashes a text key with FNV-1, so the same names and endpoint settings always give the
 * same id.
 */
using System.Net;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    internal class SscpTcpChannelIdGenerator : IHwChannelIdGenerator
    {
        public override int Priority => 10;

        /// <summary>
        /// The result is true only when both protocol properties are set and their names equal the
        /// TCP and SSCP keys. A null channel or a missing property gives false.
        /// </summary>
        public override bool Match(Item channel)
        {
            if (channel is null) return false;

            var linkProtocol = ChannelProperties.LinkProtocol.Get(channel);
            var communicationProtocol = ChannelProperties.CommunicationProtocol.Get(channel);

            return linkProtocol is not null && linkProtocol.Name == TcpLinkProtocol.Key.Name &&
                communicationProtocol is not null && communicationProtocol.Name == SscpProtocol.Key.Name;
        }

        /// <summary>
        /// The result stays 0 in several cases: null input, a device whose parent is missing or not
        /// TCP, an endpoint that cannot be resolved or is not an SscpDnsEndPoint, or an item that
        /// is neither a device nor a channel.
        /// </summary>
        public override uint ChannelId(Item channelOrDevice)
        {
            uint id = 0;

            if (channelOrDevice is not null)
            {
                // A device has no link protocol of its own, so the TCP check reads it from the
                // parent channel.
                if (channelOrDevice.IsItem("device") && channelOrDevice.Parent != null)
                {
                    var linkProtocol = ChannelProperties.LinkProtocol.Get(channelOrDevice.Parent);

                    // This line checks linkProtocol for null before reading its name, as Match does.
                    if (linkProtocol is not null && linkProtocol.Name == TcpLinkProtocol.Key.Name)
                    {
                        if (SetupImage.SscpDeploy.GetEndpointForSscpDevice(channelOrDevice, true, out EndPoint endPoint, out _, out _) &&
                            endPoint is SscpDnsEndPoint dnsEndPoint)
                        {
                            // Example: parent "Ch1", host "plc", port 502, SSL on and no proxy
                            // give the key "Ch1_plc:502_S". Devices that differ in channel, host,
                            // port, SSL or proxy therefore hash different keys.
                            var endpointKey = $"{channelOrDevice.Parent.GetName()}_{dnsEndPoint.Host}:{dnsEndPoint.Port}{(dnsEndPoint.UseSsl ? "_S" : string.Empty)}{(string.IsNullOrEmpty(dnsEndPoint.ProxyId) ? string.Empty : "_" + dnsEndPoint.ProxyId)}";
                            id = RealTimeChannelDeployHelper.GetStringFNV1Hash32(endpointKey);
                        }
                    }
                }
                else if (channelOrDevice.IsItem("channel"))
                {
                    // A channel's id depends only on its name, so renaming the channel changes the
                    // id.
                    id = RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.GetName());
                }
            }

            return id;
        }
    }
}
