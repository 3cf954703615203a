/*
 * A channel section that adds no fields of its own. The constructor fixes the section marker and
 * channel id, and ReadContent and WriteContent only pass through to ChannelSection.
 */
using System;
using System.IO;
using RALROVO.Core.Persistence;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Channels
{
	public class MqttChannelSection : ChannelSection
	{
		public MqttChannelSection(SharkExecutableImage image, UInt64 sectionCustomDataLikeVersion, UInt32 channelId)
			: base(image, sectionCustomDataLikeVersion, 0x444D5154u, channelId)
		{
		}

		public override void ReadContent(BinaryReader br, UInt32 sectionLength, bool strippedImage)
		{
			base.ReadContent(br, sectionLength, strippedImage);
		}

		protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
		{
			base.WriteContent(bw, uidMapper);
		}
	}
}
