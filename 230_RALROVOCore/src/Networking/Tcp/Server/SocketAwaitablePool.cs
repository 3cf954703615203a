/*
 * Keeps idle SocketAwaitable instances on a locked stack for reuse. GetSocketAwaitableFromPool
 * pops one if any are available and otherwise creates a new one. Dispose disposes the instances
 * still on the stack.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Networking.Tcp.Server
{
    internal class SocketAwaitablePool : IDisposable
    {
        private Microsoft.Extensions.Logging.ILogger m_Logger;
        private Logging.RalrovoTraceSource m_TraceSource;

        private Stack<SocketAwaitable> m_SocketAwaitablePool;

        [Obsolete("Use constructor with loggerFactory")]
        public SocketAwaitablePool(Logging.RalrovoTraceSource traceSource, int initialCapacity)
        {
            m_TraceSource = traceSource;
            // initialCapacity only presizes the stack; no instances are created up front.
            m_SocketAwaitablePool = new Stack<SocketAwaitable>(initialCapacity);
        }

        internal SocketAwaitable GetSocketAwaitableFromPool()
        {
            lock (m_SocketAwaitablePool)
            {
                if (m_SocketAwaitablePool.Count > 0)
                {
                    return m_SocketAwaitablePool.Pop();
                }
                return new SocketAwaitable();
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
                lock (m_SocketAwaitablePool)
                {
                    // Each item is disposed in its own try, so one failure does not stop the rest.
                    // Instances handed out and not on the stack are not touched.
                    foreach (var item in m_SocketAwaitablePool)
                    {
                        try
                        {
                            item.Dispose();
                        }
                        catch
                        {
                        }
                    }
                    m_SocketAwaitablePool.Clear();
                }
            }
        }
    }
}
