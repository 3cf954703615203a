/*
 * Computes numeric ids for channels and devices that use PlatformIO-style links. Match accepts a
 * channel whose link protocol Name is OneWire, I2C, GPIO or SPI. ChannelId hashes a channel's name
 * with the FNV-1 32-bit helper. A device under a matching channel gets its parent channel's id, so
 * every device on one channel shares one id. Anything else yields 0.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    internal class PlatformIOChannelIdGenerator : IHwChannelIdGenerator
    {
        public override Boolean Match(Item channel)
        {
            if (channel != null)
            {
                Protocol linkProtocol = ChannelProperties.LinkProtocol.Get(channel);
                // Compares by Name rather than by object, so any Protocol instance reporting one
                // of these four names matches.
                if (linkProtocol != null)
                    return linkProtocol.Name == OneWireLinkProtocol.Key.Name
                        || linkProtocol.Name == I2CLinkProtocol.Key.Name
                        || linkProtocol.Name == GPIOLinkProtocol.Key.Name
                        || linkProtocol.Name == SPILinkProtocol.Key.Name;
            }

            // Null channels and channels without a link protocol fall through to false.
            return false;
        }

        public override UInt32 ChannelId(Item channelOrDevice)
        {
            // 0 is the result for null input, for non-matching parents and for items that are
            // neither device nor channel.
            UInt32 channelId = 0;
            if (channelOrDevice != null)
            {
                // A device whose parent is a matching channel gets that channel's hash. For
                // example, a device under channel "Ch1" with an I2C link gets hash("Ch1"). If the
                // parent is not an Item, the as cast gives null and Match returns false.
                if (channelOrDevice.IsItem("device") && channelOrDevice.Parent != null)
                {
                    if (this.Match(channelOrDevice.Parent as Item))
                        channelId = Tasks.RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.Parent.GetName());
                }
                else if (channelOrDevice.IsItem("channel"))
                { 
                    // Channels are hashed without calling Match, so any channel item gets a
                    // name-based id whatever its link protocol.
                    channelId = Tasks.RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.GetName());
                }
            }
            return channelId;

        }
    }
}
