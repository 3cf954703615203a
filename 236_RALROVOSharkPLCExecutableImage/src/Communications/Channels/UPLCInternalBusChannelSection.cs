/*
 * A direct channel section whose constructor fixes its marker and which writes no channel-specific
 * data.
 */
using System.IO;
using RALROVO.Core.Persistence;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Channels
{
	public class UPLCInternalBusChannelSection : DirectChannelSection
	{
		public UPLCInternalBusChannelSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, uint channelId)
			: base(image, sectionCustomDataLikeVersion, 0x43495442u, channelId)
		{
		}

		/// <summary>
		/// Writes nothing, so this channel adds no bytes after the direct-channel data.
		/// </summary>
		protected override void WriteChannelSpecificData(BinaryWriter bw, UidMapper uidMapper)
		{
		}
	}
}
