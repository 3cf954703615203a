/*
 * Handles frames on a Data channel. Read and write requests are decoded from the frame payload and
 * forwarded to the server, and any other function gets an invalid-function reply. Replies are
 * built in the buffer supplied by CommunicationChannel, which is sized to the negotiated packet
 * length.
 */
using RALROVO.SharkPLC.NetDriver.Shared;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.NetDriver.Engine
{
    internal class DataResponder : Responder
    {
        public DataResponder(INetDriverServer server, ILogger logger, byte protocolVersion, uint maxPacketSize)
            : base(server, logger, protocolVersion, maxPacketSize) { }

        internal override ValueTask<CommunicationFrame> RespondToFrame(CommunicationFrame frame, System.Memory<byte> buffer)
        {
            switch (frame.Function)
            {
                case Function.ReadData   : return RespondToReadGroup (frame, buffer);
                case Function.WriteData  : return RespondToWriteGroup(frame, buffer);
                default:
                    return new ValueTask<CommunicationFrame>(CommunicationFrame.CreateInvalidFunction(buffer));
            }
        }

        private ValueTask<CommunicationFrame> RespondToReadGroup(CommunicationFrame frame, System.Memory<byte> buffer)
        {
            // The payload starts with three 32-bit ids, read with FastBitConverter.ReadHiLoUInt32
            // at byte offsets 0, 4 and 8: channel, device and group.
            var pl               = frame.Payload;
            var channelId        = FastBitConverter.ReadHiLoUInt32(pl[0..], out _);
            var deviceId         = FastBitConverter.ReadHiLoUInt32(pl[4..], out _);
            var groupId          = FastBitConverter.ReadHiLoUInt32(pl[8..], out _);
            return m_Server.ReadGroup(
              channelId         , deviceId         , groupId,
              m_ProtocolVersion , buffer);
        }

        private ValueTask<CommunicationFrame> RespondToWriteGroup(CommunicationFrame frame, System.Memory<byte> buffer)
        {
            var pl               = frame.Payload;
            var channelId        = FastBitConverter.ReadHiLoUInt32(pl[0..], out _);
            var deviceId         = FastBitConverter.ReadHiLoUInt32(pl[4..], out _);
            var groupId          = FastBitConverter.ReadHiLoUInt32(pl[8..], out _);
            // Uses the same id layout as reads, and passes the fixed value offset 18 to the
            // server's WriteGroup.
            return m_Server.WriteGroup(
              channelId         , deviceId         , groupId,
              m_ProtocolVersion , buffer           , 18);
        }

    }
}
