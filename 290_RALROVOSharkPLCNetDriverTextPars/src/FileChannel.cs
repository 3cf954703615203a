using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.TextParser;

/// <summary>
/// Both identifiers are fixed at construction; the private setters are never used inside this
/// class.
/// </summary>
public class FileChannel (uint channelId, uint parentChannelId) : INetChannel
{
    /// <summary>
    /// The ID of this channel assigned by SharkSuite. Part of an agent address in the agent map.
    /// </summary>
    public uint ChannelId { get; private set; } = channelId;

    /// <summary>
    /// The ID of the parent channel for this channel assigned by SharkSuite, or 0 if there's no parent.
    /// </summary>
    public uint ParentChannelId { get; private set; } = parentChannelId;
}
