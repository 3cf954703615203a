/*
 * Serves one accepted socket. A background task reads a first frame that must select the channel
 * type, answers it, then loops reading request frames and writing the responder's replies until
 * the stream fails or is closed. The chosen responder decides how frames are handled and how large
 * the working buffer is. After a valid handshake the channel registers its role with
 * CommunicationChannels, which may stop a channel it displaces. On exit a finally block removes
 * the channel from that registry and closes the stream. Start must run before Stop, because Stop
 * awaits the task that Start creates.
 */
using RALROVO.SharkPLC.NetDriver.Shared;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace RALROVO.SharkPLC.NetDriver.Engine
{
    internal class CommunicationChannel
    {
        private readonly INetDriverServer   m_Server;
        private readonly CommunicationChannels m_Channels;

        private readonly Socket        m_Socket;
        private readonly NetworkStream m_Stream;
        private readonly ILogger       m_Logger;

        private          Task          m_ExecutionTask;

        internal Socket Socket { get { return m_Socket; } }

        public CommunicationChannel(INetDriverServer server, ILoggerFactory loggerFactory, CommunicationChannels channels, Socket socket)
        {
            m_Server  = server;
            m_Logger  = loggerFactory?.CreateLogger<CommunicationChannel>();
            m_Channels= channels;
            m_Socket  = socket;
            // ownsSocket is true, so closing the stream also closes the socket.
            m_Stream  = new NetworkStream(socket, true);
        }

        public void Start()
        {
            m_ExecutionTask = Task.Run(() => ExecuteCommunication());
        }

        public async ValueTask Stop()
        {
            // Closing the stream makes the pending read in the loop fail, which ends the loop
            // through its catch block; the task is awaited only after that.
            try
            {
                m_Stream.Close();
            }
            catch {}
            await m_ExecutionTask;
        }

        private async Task ExecuteCommunication()
        {
            string channelId = string.Empty; 
            try
            {
                // The handshake frame is read into a 10 KiB buffer (10 * 1024 = 10240 bytes), and
                // this length also caps the packet size a client can negotiate.
                var firstFrameBytes  = new byte[10 * 1024];
                var firstFrameBuffer = new Memory<byte>(firstFrameBytes);
                var firstFrameTask   = FrameReader.ReadFrame(m_Stream, firstFrameBuffer);
                var firstFrame       = await firstFrameTask;
                var (responder, bufferFrame, newChannel)
                                     = CreateResponder(in firstFrame, firstFrameBuffer);
                // With no responder the length is 0, but the throw below stops the channel before
                // the loop is reached.
                var responseBytes    = new byte[responder?.MaxPacketLen ?? 0];
                firstFrameBuffer     = new Memory<byte>(responseBytes);
                // The handshake reply is written before the null check, so an error reply still
                // reaches the client before the channel closes.
                var frameWrite       = FrameReader.WriteFrame(m_Stream, ref bufferFrame);
                await frameWrite;
                if (responder == null)
                {
                    throw new ArgumentException("Invalid frame.");
                }
                channelId = newChannel.Value.ToString();
                // Registration happens only after a valid handshake; for Signaling or PortMonitor
                // it may stop the channel that held that role before.
                var assignChannelTask = m_Channels.AssignChannel(newChannel.Value, m_Socket, this);
                await assignChannelTask;
                var response = CommunicationFrame.CreateError(Function.Error, ErrorCode.NotEnoughDataOrDataCorrupt, firstFrameBuffer);
                // Every request and reply uses the same buffer, sized to the negotiated packet
                // length. The loop exits only through an exception, for example when the peer
                // disconnects or Stop closes the stream.
                while (true)
                {
                    var frameReadTask = FrameReader.ReadFrame(m_Stream, firstFrameBuffer);
                    var frameRead     = await frameReadTask;
                    var responseTask  = responder.RespondToFrame(frameRead, firstFrameBuffer);
                    response          = await responseTask;
                    var frameWriteTsk = FrameReader.WriteFrame(m_Stream, ref response);
                    await frameWriteTsk;
                }
            } 
            catch (Exception ex)
            {
                // Normal shutdown also ends here, so it is logged at information level; channelId
                // stays empty if the handshake never completed.
                m_Logger?.LogInformation($"Closing communication {channelId} channel: {ex}");
            }
            finally
            {
                try
                {
                    // Each cleanup step swallows its own errors, so the stream is still closed
                    // even if removal fails.
                    m_Channels.RemoveChannel(m_Socket);
                } 
                catch {}

                try
                {
                    m_Stream.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns the responder, the reply frame built in the given buffer, and the channel type.
        /// On any failure the responder and the type are null and the reply carries the error. Only
        /// version 0 with Signaling, Data or PortMonitor succeeds.
        /// </summary>
        private (Responder, CommunicationFrame, ChannelType?) CreateResponder(in CommunicationFrame frame, Memory<byte> bufferForResponseFrame)
        {
            if (frame.Function == Function.SetChannelType)
            {
                frame.ParseChannelType(out var version, out var maxPacketSize, out var channelType);
                // Caps the requested size at the buffer length: a request for 65536 against the
                // 10240-byte buffer gives 10240, while a request for 4096 stays 4096.
                maxPacketSize = (uint)Math.Min(maxPacketSize, bufferForResponseFrame.Length);
                var responder = version switch
                                {
                                    0 => channelType switch
                                                                {
                                                                    ChannelType.Signaling   => (Responder)new SignalingResponder(m_Server, m_Logger, version, maxPacketSize),
                                                                    ChannelType.Data        => new DataResponder       (m_Server, m_Logger, version, maxPacketSize),
                                                                    ChannelType.PortMonitor => new PortMonitorResponder(m_Server, m_Logger, version, maxPacketSize),
                                                                    _ => null,
                                                                },
                                    _ => null,
                                };
                // Version is checked first, so an unknown version gets the invalid-version reply
                // even when the channel type is also unknown.
                if (version != 0)
                {
                    return (null, CommunicationFrame.CreateInvalidVersion(bufferForResponseFrame), default);
                }
                else if (responder == null)
                {
                    return (null, CommunicationFrame.CreateError(Function.SetChannelType, ErrorCode.InvalidChannelType, bufferForResponseFrame), default);
                }
                else
                {
                    // The reply reports the capped size chosen
                    // for the responder.
                    return (responder, CommunicationFrame.CreateSetChannelTypeResponse(maxPacketSize, bufferForResponseFrame), channelType);
                }
            }
            else
            {
                // Any first frame other than SetChannelType is rejected.
                return (null, CommunicationFrame.CreateInvalidFunction(bufferForResponseFrame), default);
            }
        }
    }
}
