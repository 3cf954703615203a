/*
 * Recognises channels whose link protocol is the file link protocol and derives a numeric id by
 * hashing a name: a channel hashes its own name, and a device hashes its parent's name when that
 * parent uses the file link.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	internal class FileChannelIdGenerator : IHwChannelIdGenerator
	{
		public override bool Match(Item channel)
		{
			if (channel != null)
			{
				var protocol = ChannelProperties.LinkProtocol.Get(channel);
				if (protocol != null)
					return protocol.Name == FileLinkProtocol.Key.Name;
			}
			return false;
		}


		public override uint ChannelId(Item channelOrDevice)
		{
			var id = 0u;

			if (channelOrDevice != null)
			{
				if (channelOrDevice.IsItem("device") && channelOrDevice.Parent != null)
				{
					// Protocols are compared by Name, not by reference; any other input leaves the
					// id at 0.
					if (ChannelProperties.LinkProtocol.Get(channelOrDevice.Parent)?.Name == FileLinkProtocol.Key.Name)
						id = RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.Parent.GetName());
				}
				else if (channelOrDevice.IsItem("channel"))
				{
					id = RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.GetName());
				}
			}
			
			return id;
		}

	}	
}
