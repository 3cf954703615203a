/*
 * Abstract base for the per-channel frame handlers. It holds the server, the logger, the
 * negotiated protocol version and the packet size. Subclasses implement RespondToFrame to turn one
 * request frame into one reply built in the given buffer, and MaxPacketLen sizes the buffer
 * CommunicationChannel allocates for the loop.
 */
using RALROVO.SharkPLC.NetDriver.Shared;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace RALROVO.SharkPLC.NetDriver.Engine
{
    internal abstract class Responder
    {
        protected readonly INetDriverServer m_Server;
        protected readonly ILogger          m_Logger;
        protected readonly byte             m_ProtocolVersion;
        protected readonly uint             m_MaxPacketSize;

        internal abstract ValueTask<CommunicationFrame> RespondToFrame(CommunicationFrame frame, System.Memory<byte> buffer);

        public Responder(INetDriverServer server, ILogger logger, byte protocolVersion, uint maxPacketSize)
        {
            m_Server          = server;
            m_Logger          = logger;
            m_ProtocolVersion = protocolVersion;
            m_MaxPacketSize   = maxPacketSize;
        }

        public uint MaxPacketLen { get { return m_MaxPacketSize; } }

    }
}
