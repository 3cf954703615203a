/*
 * Abstract base for a server connection that tracks deadlines while subclasses do the actual byte
 * transfer. Read, ReadExactCount and Write first set ConnectionTimeout to now plus the caller's
 * timeout and mark the operation's own deadline. They then await ReadData or WriteData, restore
 * ConnectionTimeout to now plus the configured idle span, and clear the mark. These updates happen
 * under DataManipSyncLock, the object handed in by the creating worker, and IsTimeouted compares
 * the stored deadlines with a time the caller supplies.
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
    abstract class TcpConnection
    {
        #region Properties
        /// <summary>
        /// Indicates Read timeout for the communication.
        /// </summary>
        private DateTime? ReadTimeout;
        /// <summary>
        /// Indicates Send timeout for the communication.
        /// </summary>
        private DateTime? SendTimeout;

        /// <summary>
        /// ConnectionTimeout for TcpServerWorker validation.
        /// </summary>
        protected DateTime ConnectionTimeout = DateTime.MinValue;

        /// <summary>
        /// ConnectionTimeout for TcpServerWorker validation.
        /// </summary>
        protected TimeSpan ConnectionTimeoutTimeSpan;

        /// <summary>
        /// Worker buffer
        /// </summary>
        protected const Int32 BufferSize = 2048; //=2KB

        /// <summary>
        /// Staging area reused by every ReadData call of this connection, so at most BufferSize
        /// bytes move per receive.
        /// </summary>
        protected Byte[] m_ReadBuffer = new Byte[TcpConnection.BufferSize];

        /// <summary>
        /// Connection data manipulation synchronizer
        /// </summary>
        protected object DataManipSyncLock;

        /// <summary>
        /// Worker driver which is controlling the behon of this connection.
        /// </summary>
        public ITcpServerDriver Driver;

        #endregion

        /// <summary>
        /// Socket of connection
        /// </summary>
        public Socket Socket { get; }
        public TcpConnection(TcpWorkerInitialization initParams, object dataManipSyncLock, Socket socket)
        {
            this.Driver = initParams.Driver;
            this.ConnectionTimeoutTimeSpan = initParams.Timeout;
            // The first deadline counts from construction, so a connection that never reads or
            // writes reports IsTimeouted true once initParams.Timeout has passed.
            this.ConnectionTimeout = DateTime.UtcNow.Add(initParams.Timeout);
            this.DataManipSyncLock = dataManipSyncLock;
            this.Socket = socket;
        }

        #region Public methods

        public async Task Read(Stream stream, Int32 count, TimeSpan timeout)
        {
            await Read(stream, count, false, timeout);
        }

        public async Task ReadExactCount(Stream stream, Int32 count, TimeSpan timeout)
        {
            await Read(stream, count, true, timeout);
        }

        private async Task Read(Stream stream, Int32 count, Boolean exact, TimeSpan timeout)
        {
            // While the read is pending, the per-call timeout replaces the idle deadline. A
            // 10-second timeout makes both ConnectionTimeout and ReadTimeout now plus 10 seconds.
            lock (DataManipSyncLock)
            {
                this.ConnectionTimeout = DateTime.UtcNow.Add(timeout);
                this.ReadTimeout = this.ConnectionTimeout;
            }

            await ReadData(stream, count, exact);

            // Reached only when ReadData completes. If it throws, ReadTimeout keeps its value, and
            // IsTimeouted reports true once that time passes.
            lock (DataManipSyncLock)
            {
                this.ConnectionTimeout = DateTime.UtcNow.Add(this.ConnectionTimeoutTimeSpan);
                this.ReadTimeout = null;
            }
        }

        /// <summary>
        /// Implementations copy received bytes into stream. With exact they keep reading until all
        /// count bytes have arrived, and otherwise one chunk is enough.
        /// </summary>
        protected abstract Task ReadData(Stream stream, Int32 count, Boolean exact);

        public async Task Write(Byte[] buffer, Int32 offset, Int32 count, TimeSpan timeout)
        {
            // As with Read, the send deadline covers only the pending write and is cleared, and
            // the idle deadline restored, only if WriteData completes.
            lock (DataManipSyncLock)
            {
                this.ConnectionTimeout = DateTime.UtcNow.Add(timeout);
                SendTimeout = this.ConnectionTimeout;
            }

            await WriteData(buffer, offset, count);

            lock (DataManipSyncLock)
            {
                this.ConnectionTimeout = DateTime.UtcNow.Add(this.ConnectionTimeoutTimeSpan);
                SendTimeout = null;
            }
        }

        protected abstract Task WriteData(Byte[] buffer, Int32 offset, Int32 count);
        #endregion

        /// <summary>
        /// Runs the connection's whole exchange, and each subclass passes this connection to
        /// Driver.
        /// </summary>
        public abstract Task Communicate();

        /// <summary>
        /// Indicates whether the connection is timeouted
        /// </summary>
        public Boolean IsTimeouted(DateTime utcNow)
        {
            // The checks run in order: read deadline, send deadline, then idle deadline, and any
            // one that has passed is enough. The comparisons are strict, so a deadline equal to
            // utcNow has not yet timed out.
            Boolean isTimeouted = (this.ReadTimeout.HasValue && utcNow > this.ReadTimeout.Value);

            if (!isTimeouted)
                isTimeouted = this.SendTimeout.HasValue && utcNow > this.SendTimeout.Value;

            if (!isTimeouted)
                isTimeouted = utcNow > this.ConnectionTimeout;

            return isTimeouted;
        }

        /// <summary>
        /// Closes the socket.
        /// </summary>
        public void CloseSocket()
        {
            if (this.Socket != null)
            {
                try
                {
                    // Close errors are swallowed so that removing the connection can continue.
                    this.Socket.Close();
                }
                catch { }
            }
        }

    }
}
