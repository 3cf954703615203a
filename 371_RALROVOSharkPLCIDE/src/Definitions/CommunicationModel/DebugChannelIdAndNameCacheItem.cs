/*
 * Pairs a debug channel's name with its numeric channel id.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
	public class DebugChannelIdAndNameCacheItem
	{
		public string Name { get; set; }
		public uint ChannelId { get; set; }
	}
}
