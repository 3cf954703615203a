/*
 * Derives 32-bit hardware channel ids for channels that use the internal bus link protocol on the
 * LinuxIcio205 controller platform. Match accepts a channel only when its protocol matches and its
 * nearest "controller" ancestor resolves to that platform. ChannelId hashes the channel's name
 * with an FNV-1 hash, and gives a device its parent channel's hash, so both share one id. Every
 * other case yields 0.
 */
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	class SerialChannelIdGenerator : IHwChannelIdGenerator
	{
		public override bool Match(Item channel)
		{
			if (channel != null)
			{
				var channelProtocol = ChannelProperties.LinkProtocol.Get(channel);
				// Protocols are matched by Name, not by reference.
				if (channelProtocol != null && channelProtocol.Name == UPLCInternalBusLinkProtocol.Key.Name)
				{
					var controller = channel.ParentsAndSelfFirstOrDefault("controller");
					if (controller != null)
					{
						return PlatformsManager.Current.Get(controller) == CaldelioPlatform.LinuxIcio205_Platform;
					}
				}
			}
			
			return false;
		}
		
		public override uint ChannelId(Item channelOrDevice)
		{
			IControllerPlatform platform = null;
			// Without a controller ancestor, platform stays null, so the platform check below
			// fails and 0 is returned.
			var controller = channelOrDevice.ParentsAndSelfFirstOrDefault("controller");
			if (controller != null)
			{
				platform = PlatformsManager.Current.Get(controller);
			}

			var ret = (uint)0;
			if (channelOrDevice != null && platform == CaldelioPlatform.LinuxIcio205_Platform)
			{
				if (channelOrDevice.IsItem("device") && channelOrDevice.Parent != null)
				{
					// A device whose parent uses another protocol keeps 0.
					if (ChannelProperties.LinkProtocol.Get(channelOrDevice.Parent)?.Name == UPLCInternalBusLinkProtocol.Key.Name)
					{
						ret = RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.Parent.GetName());
					}
				}
				else if (channelOrDevice.IsItem("channel"))
				{
					// This branch does not check the channel's own protocol.
					ret = RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.GetName());
				}
			}

			return ret;
		}
	}
}
