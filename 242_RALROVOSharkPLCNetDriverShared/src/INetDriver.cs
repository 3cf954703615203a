/*
 * Contract for a driver that is bound to a channel and can be stopped. Group reads and writes take
 * device and group IDs, a protocol version and a caller buffer, and return a frame.
 */
using System;
using System.Threading.Tasks;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.Shared
{
    public interface INetDriver
    {
        void SetChannel(INetChannel channel);
        uint ChannelId { get; }
        Task Stop();

        ValueTask<CommunicationFrame> ReadGroup(uint deviceId, uint groupId, byte protocolVersion, Memory<byte> buffer);
        ValueTask<CommunicationFrame> WriteGroup(uint deviceId, uint groupId, byte protocolVersion, Memory<byte> buffer, int valueOffset);
    }
}
