/*
 * Replaces NetworkStream's asynchronous read and write with awaits on one reusable
 * SocketAwaitable. Each call goes through the SocketExtensions ReceiveAsync or SendAsync overload
 * with a 60-second timeout. Each call points the awaitable's SocketAsyncEventArgs at the caller's
 * buffer, awaits the socket operation, then reads BytesTransferred.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Networking.Tcp.Server;

namespace RALROVO.Core.Networking
{
    /// <summary>
    /// Performance increased quite much.
    /// From 726,000 ops in normal method, to 1,298,000 ops in async. (test by https://codereview.stackexchange.com/a/191261)
    /// </summary>
    public class AdvancedNetworkStream : NetworkStream
    {
        const int BufferSize = 2048;

        /// <summary>
        /// ReadAsync and WriteAsync share this awaitable, so a read and a write on the same stream
        /// must not be in flight at once: both set the same event args buffer.
        /// </summary>
        SocketAwaitable m_Awaitable;

        TimeSpan m_ConnectTimeout = TimeSpan.FromSeconds(60);
        TimeSpan m_ReadTimeout = TimeSpan.FromSeconds(60);
        TimeSpan m_WriteTimeout = TimeSpan.FromSeconds(60);

        public AdvancedNetworkStream(Socket socket)
            : base(socket)
        {
            m_Awaitable = new SocketAwaitable();
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            m_Awaitable.m_EventArgs.SetBuffer(buffer, offset, count);

            await Socket.ReceiveAsync(m_Awaitable, m_ReadTimeout);

            var transferred = m_Awaitable.m_EventArgs.BytesTransferred;

            // A zero-byte receive is raised as ConnectionAborted instead of being returned as 0,
            // so callers see a closed peer as a SocketException.
            if (transferred == 0)
                throw new SocketException((int)SocketError.ConnectionAborted); // SocketException s NativeErrorCode 10053

            return transferred;
        }

        public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            m_Awaitable.m_EventArgs.SetBuffer(buffer, offset, count);

            var totalSent = 0;
            bool done;

            do
            {                
                await Socket.SendAsync(m_Awaitable, m_WriteTimeout);

                var sent = m_Awaitable.m_EventArgs.BytesTransferred;                

                if (sent == 0)
                    // this means socket was closed (ECONNRESET) or something wrong happened
                    throw new SocketException((int)SocketError.ConnectionAborted); // SocketException s NativeErrorCode 10053                

                totalSent += sent;

                done = totalSent >= count;

                // After a partial send the event args are pointed at the unsent tail of the same
                // buffer; for count 5000 with 2048 sent, this gives SetBuffer(offset + 2048,
                // 2952).
                if (!done)
                    m_Awaitable.m_EventArgs.SetBuffer(offset + totalSent, count - totalSent);

            } while (!done);
        }

        /// <summary>
        /// The base stream is disposed first; the awaitable and its event args are released only on
        /// explicit disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                m_Awaitable.Dispose();
            }
        }
    }
}
