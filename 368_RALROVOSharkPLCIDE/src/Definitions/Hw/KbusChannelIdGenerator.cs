/*
 * Recognizes channels whose link protocol is the K-bus link protocol, and derives a 32-bit channel
 * id by hashing a channel name through GetStringFNV1Hash32. A device resolves to its parent
 * channel's id. Protocols are compared by Name, not by reference.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage.Kbus;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Kbus.Resources;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
  internal class KbusChannelIdGenerator : IHwChannelIdGenerator
  {
    public override bool Match(Item channel)
    {
      if (channel != null)
      {
        Protocol pr = ChannelProperties.LinkProtocol.Get(channel);

        // A channel with no link protocol yields false instead of a name comparison.
        if (pr != null)
          return pr.Name == KbusLinkProtocol.Key.Name;
      }

      return false;
    }

    public override uint ChannelId(Item channelOrDevice)
    {
      // 0 is returned for null, for items that are neither device nor channel, and for devices
      // whose parent lacks the K-bus link protocol.
      uint channelId = 0;

      if (channelOrDevice != null)
      {
        // All devices under one channel hash that channel's name and so share its id. The channel
        // branch below checks no protocol.
        if (channelOrDevice.IsItem("device") && channelOrDevice.Parent != null)
        {
          if (ChannelProperties.LinkProtocol.Get(channelOrDevice.Parent)?.Name == KbusLinkProtocol.Key.Name)
            channelId = Tasks.RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.Parent.GetName());
        }
        else if (channelOrDevice.IsItem("channel"))
          channelId = Tasks.RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.GetName());
      }

      return channelId;
    }
  }
}
