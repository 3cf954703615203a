/*
 * Plain-socket connection that moves bytes through a pooled SocketAwaitable rather than a stream.
 * Reads fill the inherited read buffer one chunk at a time through the ReceiveAsync extension and
 * copy each chunk into the caller's stream. Writes point the event args at the caller's buffer and
 * resend from wherever the unsent part begins. Both paths clear the event-args buffer in finally,
 * and the base class Read and Write set the deadlines around each call.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace RALROVO.Core.Networking.Tcp.Server
{
    /// <summary>
    /// Connection attributes
    /// </summary>
    [Obsolete("Prestat pouzivat a vyuzivat SocketStream.")]
    class TcpAsyncConnection : TcpConnection, IDataCommunicator
    {
        /// <summary>
        /// Lent from the worker's pool. ReadData and WriteData both reassign its event-args buffer,
        /// so they must not run at the same time on one connection.
        /// </summary>
        public SocketAwaitable Awaitable { get; private set; }
        public TcpAsyncConnection(TcpWorkerInitialization initParams, object dataManipSyncLock, Socket socket, SocketAwaitable awaitable)
            : base(initParams, dataManipSyncLock, socket)
        {
            Awaitable = awaitable;
            // Captured once here. It stays null if the socket or its RemoteEndPoint is null.
            RemoteEndPointDescription = socket?.RemoteEndPoint?.ToString();
        }

        #region ICommunicator methods

        /// <summary>
        /// Executes the communication through the driver.
        /// </summary>
        public async override Task Communicate()
        {
            await Driver.ExecuteCommunication(this);
        }

        public string RemoteEndPointDescription { get; private set; }

        public Boolean IsSsl { get { return false; } }

        #endregion

        /// <summary>
        /// Custom ReadData method implemented for Socket with TcpServerWorker
        /// </summary>
        protected async override Task ReadData(Stream stream, Int32 count, Boolean exact)
        {
            try
            {
                do
                {
                    // Each receive asks for at most BufferSize bytes. With exact and full
                    // receives, a count of 5000 requests 2048, then 2048, then 904.
                    Awaitable.m_EventArgs.SetBuffer(this.m_ReadBuffer, 0, Math.Min(BufferSize, count));

                    await Socket.ReceiveAsync(Awaitable);

                    Int32 readCount = Awaitable.m_EventArgs.BytesTransferred;
                    // Zero bytes transferred means the peer closed, and it is raised as a
                    // SocketException so callers see a failure rather than a short read.
                    if (readCount == 0)
                        throw new SocketException(10053);

                    stream.Write(this.m_ReadBuffer, 0, readCount);
                    // Without exact, one successful receive ends the call, so fewer than count
                    // bytes may reach the stream.
                    if (!exact) break;

                    count -= readCount;
                } while (count > 0);
            }
            finally
            {
                //Nastaveni bufferu na verzi bez bufferu
                Awaitable.m_EventArgs.SetBuffer(null, 0, 0);
            }
        }

        /// <summary>
        /// Custom WriteData method implemented for Socket with TcpServerWorker
        /// </summary>
        protected override async Task WriteData(Byte[] buffer, Int32 offset, Int32 count)
        {

            try
            {
                Int32 result = 0;
                do
                {
                    // Offset and length move by the bytes already sent, so a send of 300 out of
                    // 1000 bytes is followed by one at offset+300 with length 700.
                    Awaitable.m_EventArgs.SetBuffer(buffer, offset + result, count - result);
                    await Socket.SendAsync(Awaitable);

                    result += Awaitable.m_EventArgs.BytesTransferred;
                } while (result < count);
            }
            finally
            {
                //Nastaveni bufferu na verzi bez bufferu
                Awaitable.m_EventArgs.SetBuffer(null, 0, 0);
            }
        }
    }
}
