/*
 * Tracks accepted client connections and gives each one reads and writes with deadlines. Each
 * OpenedConnection pairs a socket with a pooled SocketAwaitable and three deadlines. One is for a
 * pending read and one for a pending send. The third is an overall connection deadline that each
 * completed operation pushes forward by ConnectionTimeoutTimeSpan. ConnectionShouldBeClosed
 * compares these deadlines with the current time, and a maintenance timer runs every second after
 * an initial 2 s. Stop halts that timer, closes all sockets, waits up to 30 s for the connection
 * map to empty, then disposes the awaitable pool.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;


namespace RALROVO.Core.Networking.Tcp.Server
{
    internal partial class TcpAsyncServerWorker : IDisposable
    {
        /// <summary>
        /// One client connection. Its deadlines are read and written under DataManipSyncLock. Its
        /// single read buffer and single awaitable allow one operation at a time.
        /// </summary>
        private class OpenedConnection : IDataCommunicator
        {
            /// <summary>
            /// Guards the deadline fields between the I/O code and whoever checks them.
            /// </summary>
            public object DataManipSyncLock = new object();

            public const int BufferSize = 2048;
            private byte[] m_ReadBuffer = new byte[BufferSize];

            public Socket Socket;
            public SocketAwaitable Awaitable;

            public TimeSpan ConnectionTimeoutTimeSpan;
            /// <summary>
            /// Non-null only while a read is in progress. It holds the UTC time after which the
            /// read counts as overdue.
            /// </summary>
            public DateTime? ReadTimeout;
            public DateTime? SendTimeout;
            /// <summary>
            /// Overall UTC deadline. During I/O it equals the operation deadline; after a
            /// successful operation it is set to now plus ConnectionTimeoutTimeSpan.
            /// </summary>
            public DateTime ConnectionTimeout;

            public ITcpServerDriver Driver;



            /// <summary>
            /// With exact false, the method returns after the first receive, whatever the byte
            /// count. With exact true, it keeps receiving until count bytes have been written to
            /// stream.
            /// </summary>
            private async Task Read(Stream stream, int count, bool exact, TimeSpan timeout)
            {
                // Both deadlines are set before receiving, so a stalled read can be caught while
                // it is awaited.
                DateTime expirationTime = DateTime.UtcNow.Add(timeout);
                lock (this.DataManipSyncLock)
                {
                    this.ConnectionTimeout = expirationTime;
                    this.ReadTimeout = expirationTime;
                }
                try
                {
                    do
                    {
                        // Requesting at most the remaining count means an exact read never takes
                        // bytes beyond the requested amount. For example, count 5000 asks for
                        // 2048, 2048 and then 904, if each receive fills its buffer.
                        this.Awaitable.m_EventArgs.SetBuffer(
                            m_ReadBuffer,
                            0,
                            Math.Min(BufferSize, count));
                        await this.Socket.ReceiveAsync(this.Awaitable);
                        int bytesRead = this.Awaitable.m_EventArgs.BytesTransferred;
                        // A zero-byte receive is raised as ConnectionAborted, so callers see it as
                        // an error rather than an empty read.
                        if (bytesRead == 0)
                        {
                            // This means the client closed the connection
                            throw new SocketException((int)SocketError.ConnectionAborted);
                        }
                        stream.Write(m_ReadBuffer, 0, bytesRead);
                        if (!exact)
                            break;
                        count -= bytesRead;
                    }
                    while (count > 0);
                }
                finally
                {
                    // Detaches the buffer from the shared event args whether or not the receive
                    // succeeded.
                    this.Awaitable.m_EventArgs.SetBuffer(null, 0, 0);
                }
                // Reached only on success. If an exception escaped, the deadlines set at the start
                // stay in place.
                lock (this.DataManipSyncLock)
                {
                    this.ConnectionTimeout = DateTime.UtcNow.Add(this.ConnectionTimeoutTimeSpan);
                    this.ReadTimeout = null;
                }
            }

            public async Task Read(Stream stream, int count, TimeSpan timeout)
            {
                await Read(stream, count, false, timeout);
            }

            public async Task ReadExactCount(Stream stream, int count, TimeSpan timeout)
            {
                await Read(stream, count, true, timeout);
            }

            /// <summary>
            /// Loops until all count bytes from offset have been sent, since one send may transfer
            /// fewer. For example, 3000 bytes with a first send of 1000 sends the remaining 2000
            /// starting at offset+1000.
            /// </summary>
            public async Task Write(byte[] buffer, int offset, int count, TimeSpan timeout)
            {
                int bytesSended = 0;
                DateTime expirationTime = DateTime.UtcNow.Add(timeout);
                lock (this.DataManipSyncLock)
                {
                    this.ConnectionTimeout = expirationTime;
                    this.SendTimeout = expirationTime;
                }
                try
                {
                    do
                    {
                        this.Awaitable.m_EventArgs.SetBuffer(
                            buffer,
                            offset + bytesSended,
                            count - bytesSended);
                        await this.Socket.SendAsync(this.Awaitable);
                        bytesSended += this.Awaitable.m_EventArgs.BytesTransferred;
                    }
                    while (bytesSended < count);
                }
                finally
                {
                    this.Awaitable.m_EventArgs.SetBuffer(null, 0, 0);
                }
                lock (this.DataManipSyncLock)
                {
                    // Success pushes the connection deadline forward and clears the send deadline.
                    // On an exception, both keep the values set above.
                    this.ConnectionTimeout = DateTime.UtcNow.Add(this.ConnectionTimeoutTimeSpan);
                    this.SendTimeout = null;
                }
            }
        }

        private SocketAwaitablePool m_SocketAwaitablePool;
        /// <summary>
        /// Keyed by socket, and read and written under its own lock.
        /// </summary>
        private Dictionary<Socket, OpenedConnection> m_Connections_ReqOwnLock;
        private Timer m_MaintenanceTimer;

        private volatile bool m_MaintenanceRunning;
        private volatile bool m_Stopping;


        private object m_MaintenanceTimeLock = new object();

        private Logging.RalrovoTraceSource m_TraceSource;
        private Microsoft.Extensions.Logging.ILogger m_Logger;


        public int ClientCount
        {
            get
            {
                lock (m_Connections_ReqOwnLock)
                {
                    return m_Connections_ReqOwnLock.Count;
                }
            }
        }


        [Obsolete("Use constructor with loggerFactory")]
        public TcpAsyncServerWorker(Logging.RalrovoTraceSource traceSource)
        {
            m_TraceSource = traceSource;
            m_Connections_ReqOwnLock = new Dictionary<Socket, OpenedConnection>();
            m_SocketAwaitablePool = new SocketAwaitablePool(traceSource, 20);

            m_MaintenanceRunning = false;
            m_Stopping = false;

            // First maintenance pass after 2 s, then every 1 s.
            m_MaintenanceTimer = new Timer(ExecuteMaintenance, null, 2000, 1000);
        }

        /// <summary>
        /// True when a set read or send deadline, or the connection deadline, is in the past. For
        /// example, ReadTimeout 10:00:05 with now 10:00:06 closes the connection even if the
        /// connection deadline is later.
        /// </summary>
        private bool ConnectionShouldBeClosed(DateTime utcNow, OpenedConnection connection)
        {
            bool closeConnection = (connection.ReadTimeout.HasValue && utcNow > connection.ReadTimeout.Value);
            if (!closeConnection)
                closeConnection = (connection.SendTimeout.HasValue && utcNow > connection.SendTimeout.Value);
            if (!closeConnection)
                closeConnection = (utcNow > connection.ConnectionTimeout);
            return closeConnection;
        }


        internal void Stop()
        {
            this.m_Stopping = true;

            // first stop timer and wait for its pending execution to finish
            using (AutoResetEvent autoResetEvent = new AutoResetEvent(false))
            {
                // The handle is signalled once pending callbacks have finished. Waiting here keeps
                // maintenance from running while connections are being closed.
                if (m_MaintenanceTimer.Dispose(autoResetEvent))
                    autoResetEvent.WaitOne();
            }

            // then we can close everything
            lock (m_Connections_ReqOwnLock)
            {
                // first close every socket
                foreach (OpenedConnection item in m_Connections_ReqOwnLock.Values)
                {
                    CloseSocket(item.Socket);
                }
            }

            // then wait until all connections are gracefully closed
            DateTime terminalWaiting = DateTime.UtcNow.Add(TimeSpan.FromSeconds(30));
            // Polls every 100 ms, reading the count under the lock each time, and gives up after
            // 30 s.
            while (DateTime.UtcNow < terminalWaiting)
            {
                int count;
                lock (m_Connections_ReqOwnLock)
                {
                    count = m_Connections_ReqOwnLock.Count;
                }
                if (count == 0)
                {
                    break;
                }
                Thread.Sleep(100);
            }

            // at the end (even if not all sockets have been closed) close the awaitable pool
            m_SocketAwaitablePool.Dispose();
        }

        private void CloseSocket(Socket socket)
        {
            if (socket != null)
            {
                try
                {
                    // Close errors are ignored so one bad socket does not stop the shutdown loop.
                    socket.Close();
                }
                catch
                {
                }
            }
        }

        private void ReturnAsyncEventArgsToPool(OpenedConnection conn)
        {
            // A null connection is ignored.
            if (conn != null)
            {
                m_SocketAwaitablePool.ReturnSocketAwaitableToPool(conn.Awaitable);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose runs the full Stop, including its wait of up to 30 s.
                Stop();
            }
        }
    }
}
