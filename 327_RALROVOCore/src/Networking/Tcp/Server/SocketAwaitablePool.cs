using RALROVO.Core.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;

namespace RALROVO.Core.Networking.Tcp.Server
{
    /// <summary>
    /// Pool where the awaitable are stored.
    /// </summary>
    [Obsolete("Prestat pouzivat a vyuzivat SocketStream.")]
    class SocketAwaitablePool : IDisposable
    {
        /// <summary>
        /// Event logger.
        /// </summary>
        private ILogger m_Logger;

        /// <summary>
        /// Event log trace source.
        /// </summary>
        private RalrovoTraceSource m_TraceSource;
        /// <summary>
        /// Object pool for the awaitable.
        /// </summary>
        private Stack<SocketAwaitable> m_SocketAwaitablePool;

        /// <summary>
        /// Creates an empty stack. initialCapacity only presizes it; awaitables are created on
        /// demand in GetSocketAwaitableFromPool.
        /// </summary>
        [Obsolete("Use constructor with loggerFactory")]
        public SocketAwaitablePool(RalrovoTraceSource traceSource, Int32 initialCapacity)
        {
            m_TraceSource = traceSource;
            m_SocketAwaitablePool = new Stack<SocketAwaitable>(initialCapacity);
        }

        /// <summary>
        /// Returns the socket back to the pool
        /// </summary>
        /// <param name="socketAwaitable"></param>
        internal void ReturnSocketAwaitableToPool(SocketAwaitable socketAwaitable)
        {
            // Returning an awaitable to the pool never throws; failures are only logged.
            try
            {
                // A null awaitable is ignored instead of being pushed into the pool.
                if (socketAwaitable != null)
                {
                    //Nastaveni bufferu na verzi bez bufferu
                    socketAwaitable.m_EventArgs.SetBuffer(null, 0, 0);
                    // The stack is shared by all connections of the worker, so every push and pop
                    // happens under a lock on it.
                    lock (m_SocketAwaitablePool)
                    {
                        m_SocketAwaitablePool.Push(socketAwaitable);
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger?.LogError("Problem with returning SocketAwaitable to the pool: {0}", ex.ToString());
                if (m_TraceSource != null)
                    RalrovoTraceSource.TraceEvent(m_TraceSource, TraceEventType.Error, 0, "Problem with returning SocketAwaitable to the pool: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Gets a free awaitable from the pool
        /// </summary>
        /// <returns></returns>
        internal SocketAwaitable GetSocketAwaitableFromPool()
        {
            // Gets a free awaitable. It never returns null: when the pool is empty, a new instance
            // is created outside the lock.
            SocketAwaitable result = null;
            lock (m_SocketAwaitablePool)
            {
                if (m_SocketAwaitablePool.Count > 0)
                    result = m_SocketAwaitablePool.Pop();
            }

            if (result == null)
                result = new SocketAwaitable();

            return result;
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Disposes the connection and releases all resources 
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            // Disposes every pooled awaitable. One that throws does not stop disposal of the rest.
            if (disposing)
            {
                lock (m_SocketAwaitablePool)
                {
                    foreach (SocketAwaitable item in m_SocketAwaitablePool)
                    {
                        try
                        {
                            item.Dispose();
                        }
                        catch { }
                    }
                    // After Clear the pool is empty but still usable; a later Get simply creates
                    // new instances.
                    m_SocketAwaitablePool.Clear();
                }
            }
        }

        #endregion
    }
}
