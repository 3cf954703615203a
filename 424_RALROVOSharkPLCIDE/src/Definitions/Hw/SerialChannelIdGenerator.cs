/*
 * Recognises serial-line channels and derives a channel ID by hashing a channel's name with
 * RealTimeChannelDeployHelper.GetStringFNV1Hash32. A device under a serial channel gets the same
 * ID as that channel.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Data;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    class SerialChannelIdGenerator : IHwChannelIdGenerator
    {
        /// <summary>
        /// Protocols are compared by Name, not by reference, and a null channel or missing protocol
        /// returns false.
        /// </summary>
        public override bool Match(Item channel)
        {
            if (channel != null)
            {
                Protocol protocol = ChannelProperties.LinkProtocol.Get(channel);
                if (protocol != null)
                {
                    return protocol.Name == SerialLineLinkProtocol.Key.Name;
                }
            }
            return false;
        }

        public override uint ChannelId(Item channelOrDevice)
        {
            uint channelId = 0;

            if (channelOrDevice != null)
            {
                // A device gets its parent channel's hash only when that parent is serial.
                // Otherwise, and for items that are neither device nor channel, the result stays
                // 0. A channel is hashed without its protocol being checked.
                if (channelOrDevice.IsItem("device") && channelOrDevice.Parent != null)
                {
                    if (ChannelProperties.LinkProtocol.Get(channelOrDevice.Parent)?.Name == SerialLineLinkProtocol.Key.Name)
                    {
                        channelId = RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.Parent.GetName());
                    }
                }
                else if (channelOrDevice.IsItem("channel"))
                {
                    channelId = RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.GetName());
                }
            }

            return channelId;
        }
    }
}
