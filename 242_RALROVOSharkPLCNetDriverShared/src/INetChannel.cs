/*
 * Identifies a channel by its own ID and its parent channel's ID.
 */
namespace RALROVO.SharkPLC.NetDriver.Shared
{
    public interface INetChannel
    {
        uint ChannelId { get; }
        uint ParentChannelId { get; }
    }
}
