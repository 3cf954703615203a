/*
 * NetworkStream whose async read and write go through SocketAwaitable objects and socket extension
 * calls that take a timeout. One awaitable is reused for reads and one for writes, so at most one
 * read and one write can be in flight at a time. A transfer of zero bytes is treated as a lost
 * connection and raised as a SocketException. Writes loop until the whole requested range has been
 * sent.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.Networking
{
    using RALROVO.Core.Networking.Tcp.Server;

    public class AdvancedNetworkStream : NetworkStream
    {
        private const int BufferSize = 2048;
        private SocketAwaitable m_Awaitable;
        private SocketAwaitable m_WriteAwaitable;

        public AdvancedNetworkStream(Socket socket)
            : base(socket)
        {
            m_Awaitable = new SocketAwaitable();
            m_WriteAwaitable = new SocketAwaitable();
        }

        private TimeSpan m_ConnectTimeout = TimeSpan.FromSeconds(60);

        private TimeSpan m_ReadTimeout = TimeSpan.FromSeconds(60);

        private TimeSpan m_WriteTimeout = TimeSpan.FromSeconds(60);

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            // Points the reused event args at the caller's buffer range so the received bytes land
            // directly in it.
            m_Awaitable.m_EventArgs.SetBuffer(buffer, offset, count);
            await Socket.ReceiveAsync(m_Awaitable, m_ReadTimeout);
            var m = m_Awaitable.m_EventArgs.BytesTransferred;

            // Zero bytes means the peer closed the connection, which is reported as
            // ConnectionAborted instead of the usual stream end-of-data result of 0.
            if (m == 0)
                throw new SocketException((int)SocketError.ConnectionAborted);

            return m;
        }

        public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            var totalSent = 0;
            do
            {
                // Each pass sends what is left. For example, with count 5000, if 2048 bytes go out
                // first, the next pass starts at offset+2048 with 2952 bytes.
                m_WriteAwaitable.m_EventArgs.SetBuffer(buffer, offset + totalSent, count - totalSent);
                await Socket.SendAsync(m_WriteAwaitable, m_WriteTimeout);
                var send = m_WriteAwaitable.m_EventArgs.BytesTransferred;

                if (send == 0)
                    throw new SocketException((int)SocketError.ConnectionAborted);

                totalSent += send;
            } while (totalSent < count);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The event args are released only on explicit disposal, after the base stream has
            // closed.
            if (disposing)
            {
                m_Awaitable.Dispose();
                m_WriteAwaitable.Dispose();
            }
        }
    }
}
