/*
 * TLS connection that wraps the accepted socket in an SslStream for as long as Communicate runs.
 * Communicate performs the server handshake with the certificate supplied by the worker and then
 * hands control to the driver, which reads and writes through the overridden ReadData and
 * WriteData. Those methods use m_SslStream, so they work only while Communicate is running.
 * Disposing the SslStream does not close the socket, because the NetworkStream is created without
 * owning it.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace RALROVO.Core.Networking.Tcp.Server
{
    /// <summary>
    /// Connection attributes
    /// </summary>
    [Obsolete("Prestat pouzivat a vyuzivat SocketStream.")]
    class TcpAsyncSslConnection : TcpConnection, IDataCommunicator
    {
        #region Attributes
        private X509Certificate2 m_ServerCert;
        private SslStream m_SslStream;
        #endregion

        public TcpAsyncSslConnection(TcpWorkerInitialization initParams, object dataManipSyncLock, Socket socket, X509Certificate2 serverCert)
            : base(initParams, dataManipSyncLock, socket)
        {
            m_ServerCert = serverCert;
            RemoteEndPointDescription = socket?.RemoteEndPoint?.ToString();
        }

        #region ICommunicator methods
        /// <summary>
        /// Executes the ssl communication through the driver.
        /// </summary>
        public async override Task Communicate()
        {
            using (m_SslStream = new SslStream(new NetworkStream(this.Socket, false), false))
            {
                // Int32.MaxValue read and write timeouts leave expiry to the ConnectionTimeout
                // deadlines kept in the base class.
                m_SslStream.WriteTimeout = Int32.MaxValue;
                m_SslStream.ReadTimeout = Int32.MaxValue;

                await InitConnection();

                await Driver.ExecuteCommunication(this);
            }
        }

        /// <summary>
        /// Inits ssl connection
        /// </summary>
        private async Task InitConnection()
        {
            // The deadline moves forward before the handshake so the handshake gets a full
            // ConnectionTimeoutTimeSpan. It moves again afterwards so the driver starts with a
            // fresh one, and both updates take the shared lock.
            lock (this.DataManipSyncLock)
            {
                this.ConnectionTimeout = DateTime.UtcNow.Add(this.ConnectionTimeoutTimeSpan);
            }

            // Throws if authentication fails, which ends Communicate and disposes the stream.
            await m_SslStream.AuthenticateAsServerAsync(m_ServerCert);

            lock (this.DataManipSyncLock)
            {
                this.ConnectionTimeout = DateTime.UtcNow.Add(this.ConnectionTimeoutTimeSpan);
            }
        }


        public string RemoteEndPointDescription { get; private set; }

        public Boolean IsSsl { get { return true; } }

        #endregion

        /// <summary>
        /// Custom ReadData method implemented for SslStream with TcpAsyncSslServerWorker
        /// </summary>
        protected async override Task ReadData(Stream stream, Int32 count, Boolean exact)
        {
            do
            {
                // ReadAsync may return fewer bytes than requested. With exact, the loop keeps
                // reading until count reaches zero.
                int readCount = await m_SslStream.ReadAsync(this.m_ReadBuffer, 0, Math.Min(BufferSize, count));
                // A zero-byte read marks the end of the stream and is raised as a SocketException.
                if (readCount == 0)
                    throw new SocketException(10053);

                stream.Write(this.m_ReadBuffer, 0, readCount);
                if (!exact) break;

                count -= readCount;
            } while (count > 0);
        }

        /// <summary>
        /// Custom WriteData method implemented for SslStream with TcpAsyncSslServerWorker
        /// </summary>
        protected async override Task WriteData(Byte[] buffer, Int32 offset, Int32 count)
        {
            // One call is enough here because a Stream write sends the whole range, so no resend
            // loop is needed as in the plain-socket connection.
            await m_SslStream.WriteAsync(buffer, offset, count);
        }
    }
}
