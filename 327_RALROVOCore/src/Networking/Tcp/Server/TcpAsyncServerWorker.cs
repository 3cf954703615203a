/*
 * Server worker that gives each plain-socket connection a SocketAwaitable from a pool created with
 * capacity 20. The pool makes a new awaitable when it is empty, takes the awaitable back when the
 * connection is removed, and is disposed once the worker has stopped.
 */
using RALROVO.Core.Logging;
using System;
using System.Net.Sockets;

namespace RALROVO.Core.Networking.Tcp.Server
{
    /// <summary>
    /// TCP worker non ssl for Async connections.
    /// </summary>
    [Obsolete("Prestat pouzivat a vyuzivat SocketStream.")]
    class TcpAsyncServerWorker : TcpServerWorker<TcpAsyncConnection>
    {
        #region Attributes
        /// <summary>
        /// SocketAwaitablePool for connection pooling.
        /// </summary>
        private SocketAwaitablePool m_SocketAwaitablePool;
        #endregion

        [Obsolete("Use constructor with loggerFactory")]
        public TcpAsyncServerWorker(RalrovoTraceSource traceSource)
            : base(traceSource)
        {
            m_SocketAwaitablePool = new SocketAwaitablePool(traceSource, 20);
        }

        protected override TcpAsyncConnection CreateNewConnection(TcpWorkerInitialization initParams, Socket socket)
        {
            // m_Connections_ReqOwnLock becomes the connection's DataManipSyncLock and is shared by
            // every connection this worker creates.
            return new TcpAsyncConnection(initParams, m_Connections_ReqOwnLock, socket, m_SocketAwaitablePool.GetSocketAwaitableFromPool());
        }

        protected override void RemoveConnection(TcpAsyncConnection connection)
        {
            if (connection != null)
            {
                try
                {
                    connection.CloseSocket();
                }
                finally
                {
                    // This runs in finally, so the awaitable goes back to the pool even if closing
                    // the socket throws.
                    m_SocketAwaitablePool.ReturnSocketAwaitableToPool(connection.Awaitable);
                }
            }
        }
        protected override void PostStopAction()
        {
            m_SocketAwaitablePool.Dispose();
        }
    }
}
