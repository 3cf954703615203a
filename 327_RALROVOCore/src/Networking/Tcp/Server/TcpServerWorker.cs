/*
 * Generic base for the workers that drive accepted connections. It keeps a socket-to-connection
 * dictionary under a lock and runs each connection's `Communicate` on a thread-pool task. When
 * that task ends, the connection is removed from the dictionary and from the subclass. A timer
 * runs maintenance every second: closing timed-out connections, then a subclass hook. `Stop` halts
 * the timer, closes every socket and waits up to 30 s for the connections to drain before running
 * a post-stop hook.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Logging;
using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Networking.Tcp.Server
{

    [Obsolete("Prestat pouzivat a vyuzivat SocketStream.")]
    internal abstract class TcpServerWorker<TcpConn> : ITcpServerWorker<TcpConn>
        where TcpConn : TcpConnection
    {
        protected RalrovoTraceSource m_TraceSource = null;
        protected ILogger m_Logger = null;
        
        protected bool m_Stopping;
        /// <summary>
        /// Guards only the check-and-set of `m_MaintenanceRunning`, not the maintenance work
        /// itself.
        /// </summary>
        protected object m_MaintenanceTimeLock = new object();
        protected System.Threading.Timer m_MaintenanceTimer = null;
        protected volatile bool m_MaintenanceRunning;
        /// <summary>
        /// Every access, reads included, locks on the dictionary object itself.
        /// </summary>
        protected Dictionary<Socket, TcpConn> m_Connections_ReqOwnLock = null;

        protected abstract TcpConn CreateNewConnection(TcpWorkerInitialization initParams, Socket socket);
        protected abstract void RemoveConnection(TcpConn connection);

        public int ClientCount
        {
            get
            {
                // Taken under the lock because connection tasks add and remove entries
                // concurrently.
                lock (m_Connections_ReqOwnLock)
                {
                    return m_Connections_ReqOwnLock.Count;
                }
            }
        }

        [Obsolete("Use constructor with logger")]
        public TcpServerWorker( RalrovoTraceSource traceSource )
        {
            m_TraceSource = traceSource;
            m_Stopping = false;

            // 2 s after start, maintenance every 1 s
            m_MaintenanceTimer = new System.Threading.Timer(this.ExecuteMaintenance, null, 2000, 1000);
            m_Connections_ReqOwnLock = new Dictionary<Socket, TcpConn>();
        }

        public TcpServerWorker( ILogger<TcpServerWorker<TcpConn>> logger )
        {
            m_Logger = logger;
            m_Stopping = false;

            // 2 s after start, maintenance every 1 s
            m_MaintenanceTimer = new System.Threading.Timer(this.ExecuteMaintenance, null, 2000, 1000);
            m_Connections_ReqOwnLock = new Dictionary<Socket, TcpConn>();
        }

        /// <summary>
        /// Timer callbacks can overlap on the thread pool when a run takes longer than 1 s; a tick
        /// that finds a run still in progress returns immediately. The flag is reset in `finally`,
        /// so an exception does not block later ticks.
        /// </summary>
        void ExecuteMaintenance(object state)
        {
            lock (m_MaintenanceTimeLock)
            {
                if (!m_MaintenanceRunning)
                    m_MaintenanceRunning = true;
                else
                    return;
            }
            try
            {
                CloseTimeoutedConnections();
                // Runs after the timeout sweep on every tick; exceptions from either call are
                // logged, and the timer keeps running.
                CustomMaintenanceAction();
            }
            catch (Exception e)
            {
                m_TraceSource?.TraceEvent(TraceEventType.Error, 0, "Error during the maintenance: {0}", e.ToString());
                m_Logger?.LogError("Error during the maintenance: {0}", e.ToString());
            }
            finally
            {
                m_MaintenanceRunning = false;
            }
        }

        protected virtual void CustomMaintenanceAction()
        {
        }

        public void Stop()
        {
            m_Stopping = true;

            // stop the maintenance timer
            using (var evt = new AutoResetEvent(false))
            {
                // `Timer.Dispose(WaitHandle)` signals the event once all queued callbacks have
                // completed. Waiting for it ensures no maintenance runs while connections are
                // being closed.
                if (m_MaintenanceTimer.Dispose(evt))
                    evt.WaitOne();
            }

            // close the socket and cause client driver thread to stop itself after cleanups
            lock (m_Connections_ReqOwnLock)
            {
                foreach (TcpConn conn in m_Connections_ReqOwnLock.Values)
                {
                    // Closing each socket makes its `Communicate` end, and cleanup then removes
                    // the entry, so `ClientCount` falls toward zero.
                    conn.CloseSocket();
                }
            }

            // after the socket was closed all threads should stop itself, so wait
            // max 30 seconds for all to finish
            DateTime end = System.DateTime.UtcNow.Add(TimeSpan.FromSeconds(30));
            // Polls every 100 ms; after 30 s it proceeds even if connections remain.
            while (DateTime.UtcNow < end)
            {
                if (this.ClientCount == 0)
                    break;
                System.Threading.Thread.Sleep(100);
            }

            // custom server-specific task in progress
            this.PostStopAction();
        }

        protected virtual void PostStopAction()
        {
        }

        /// <summary>
        /// Called by the listener for each accepted socket; throws for a null socket or sink. On
        /// success it returns right after starting the connection's task, without waiting for it.
        /// </summary>
        public void AddItem(Socket socket, ITcpSeverIntegrationSink integrationSink)
        {
            if (socket == null) throw new ArgumentNullException(nameof(socket));
            if (integrationSink == null) throw new ArgumentNullException(nameof(integrationSink));

            TcpConn connection = default(TcpConn);
            try
            {
                // The sink supplies per-connection initialization data before the subclass builds
                // the connection.
                TcpWorkerInitialization initParams = integrationSink.CreateWorker();
                connection = CreateNewConnection(initParams, socket);
                lock (m_Connections_ReqOwnLock)
                {
                    TcpConn alreadyPresent;
                    // When the same socket is registered again, the old connection's socket is
                    // closed and the entry is replaced by the new connection.
                    if (m_Connections_ReqOwnLock.TryGetValue(socket, out alreadyPresent))
                    {
                        m_TraceSource?.TraceEvent(TraceEventType.Critical, 0,
                            "The same socket is already present in the connection list. Investigation needed!!!");
                        m_Logger?.LogError("The same socket is already present in the connection list. Investigation needed!!!");
                        alreadyPresent.CloseSocket();
                    }
                    m_Connections_ReqOwnLock[socket] = connection;
                }

                // Fire-and-forget: the task's exceptions are handled inside
                // `ExecuteCommunication`.
                Task.Run(async () => await this.ExecuteCommunication(connection));
            }
            catch (System.Exception exception)
            {
                m_TraceSource?.TraceEvent(TraceEventType.Critical, 0,
                    "Cannot add new connection: {0}. Investigation needed!!!", exception.ToString());
                m_Logger?.LogError("Cannot add new connection: {0}. Investigation needed!!!", exception.ToString());
                // If creating the connection failed, `connection` is still null (`TcpConn` is a
                // class), and cleanup skips it.
                CleanUpConnection_MustBeCalledFromDriverLoopFinally_DoesNotThrow(connection);
            }
        }
        

        private async Task ExecuteCommunication(TcpConn connection)
        {
            try
            {
                // Exceptions from the communication loop are swallowed; the `finally` still
                // removes the connection.
                await connection.Communicate();
            }
            catch (Exception)
            {
            }
            finally
            {
                CleanUpConnection_MustBeCalledFromDriverLoopFinally_DoesNotThrow(connection);
            }
        }

        /// <summary>
        /// Safe to call for a connection already removed: the key is checked before removal, and
        /// the subclass `RemoveConnection` hook runs whenever the connection is non-null. Errors
        /// are logged and never rethrown.
        /// </summary>
        private void CleanUpConnection_MustBeCalledFromDriverLoopFinally_DoesNotThrow(TcpConn connection)
        {
            try
            {
                m_TraceSource?.TraceEvent(TraceEventType.Information, 0, "Cleaning up resources...");
                m_Logger?.LogTrace("Cleaning up resources...");
                if (connection != null)
                {
                    lock (m_Connections_ReqOwnLock)
                    {
                        if (m_Connections_ReqOwnLock.ContainsKey(connection.Socket))
                        {
                            m_Connections_ReqOwnLock.Remove(connection.Socket);
                        }
                    }
                    RemoveConnection(connection);
                }
            }
            catch (System.Exception exc)
            {
                m_TraceSource?.TraceEvent(TraceEventType.Critical, 0, 
                    "CleanUpConnection_DoesNotThrow: {0}", exc.ToString());
                m_Logger?.LogError("CleanUpConnection_DoesNotThrow: {0}", exc.ToString());
            }
        }

        /// <summary>
        /// Connections that are timed out at the same `now` are collected under the lock and closed
        /// after it is released, so the lock is held only for the scan. The list is allocated only
        /// when something needs closing. Their tasks then finish and clean up as usual.
        /// </summary>
        protected void CloseTimeoutedConnections()
        {
            DateTime now = DateTime.UtcNow;
            List<TcpConn> close = null;

            lock (m_Connections_ReqOwnLock)
            {
                foreach( var entry in m_Connections_ReqOwnLock )
                {
                    if (entry.Value.IsTimeouted(now))
                    {
                        if (close == null)
                            close = new List<TcpConn>();
                        close.Add(entry.Value);
                    }
                }
            }
            if (close != null)
            {
                foreach (var entry in close)
                {
                    entry.CloseSocket();
                }
            }
        }

        public void Dispose()
        {
            // Disposing is the same as `Stop`, including the wait of up to 30 s.
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Stop();
            }
        }
    }
}
