/*
 * Serializes writes to one shared stream so that frames from concurrent callers never interleave.
 * DataReceived is called by UDP endpoints for each datagram. It writes a transmission header built
 * by DataSpyProtocolParser, followed by the raw datagram bytes. Write sends bytes that are already
 * framed. Both methods hold the same one-slot semaphore for their whole write.
 */
using System;
using System.Net;
using System.IO;

using System.Threading.Tasks;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace RALROVO.DataSpy.Server.Shared
{
    public class SynchronizedTcpSender : IUdpLocalPointReceiverClient, IDisposable
    {
        private readonly SemaphoreSlim m_Semaphore;
        private readonly Stream m_Stream;
        private readonly ILogger m_Logger;

        /// <summary>
        /// This buffer is reused by every DataReceived call, which works only because the semaphore
        /// admits one writer at a time. The header produced must fit within these 128 bytes.
        /// </summary>
        private readonly Memory<byte> m_HeaderBuffer = new byte[128];

        public SynchronizedTcpSender(Stream stream, ILogger logger)
        {
            m_Stream = stream;
            m_Logger = logger;
            m_Semaphore = new SemaphoreSlim(initialCount: 1, maxCount: 1);
        }

        public async ValueTask DataReceived(Memory<byte> buffer, EndPoint sourceEndPoint, EndPoint destinationEndPoint, UdpTransmissionPacket.SendModeType sendMode)
        {
            await m_Semaphore.WaitAsync();
            try
            {
                int packetBodyLength = 0;
                Span<byte> headerSpan = m_HeaderBuffer.Span;

                UdpTransmissionPacket packet = UdpTransmissionPacket.CreateDataPacket(buffer, sourceEndPoint, destinationEndPoint, sendMode);
                int headerLen = DataSpyProtocolParser.CreateUdpTransmissionHeader((byte)packetBodyLength, headerSpan, packet);
                Memory<byte> headerData = m_HeaderBuffer.Slice(0, headerLen);

                // Header and body go out as two separate writes. Holding the semaphore across both
                // keeps another caller's bytes from landing between them.
                await m_Stream.WriteAsync(m_HeaderBuffer.Slice(0, headerLen));
                await m_Stream.WriteAsync(buffer);
            }
            finally
            {
                m_Semaphore.Release();
            }
        }

        /// <summary>
        /// Shares the semaphore with DataReceived, so pre-framed data waits for any header-and-body
        /// pair in progress.
        /// </summary>
        public async ValueTask Write(ReadOnlyMemory<byte> buffer)
        {
            await m_Semaphore.WaitAsync();
            try
            {
                await m_Stream.WriteAsync(buffer);
            }
            finally
            {
                m_Semaphore.Release();
            }
        }

        /// <summary>
        /// Only the semaphore is disposed; the stream is left for its owner to close.
        /// </summary>
        public void Dispose()
        {
            m_Semaphore.Dispose();
        }


    }
}
