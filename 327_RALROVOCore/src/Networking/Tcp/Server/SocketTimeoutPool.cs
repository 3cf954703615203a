using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace RALROVO.Core.Networking.Tcp.Server
{
    /// <summary>
    /// Socket timeout pool.
    /// </summary>
    [Obsolete("Prestat pouzivat a vyuzivat SocketStream.")]
    class SocketTimeoutPool
    {
        /// <summary>
        /// This structure is used to associate a socket and its expiration date.
        /// </summary>
        struct SocketInfo
        {
            /// <summary>
            /// The socket
            /// </summary>
            public Socket Socket;

            /// <summary>
            /// Expiration value.
            /// </summary>
            public DateTime Expiration;
        }

        /// <summary>
        /// Socket list.
        /// </summary>
        private List<SocketInfo> m_WaitingSockets;

        /// <summary>
        /// A one-shot timer that is rearmed after each run, so sweeps never overlap.
        /// </summary>
        private Timer m_Timer;

        /// <summary>
        /// Constructor
        /// </summary>
        public SocketTimeoutPool()
        {
            m_WaitingSockets = new List<SocketInfo>(20);
            // The first sweep runs 5 s after construction; later sweeps run every 1 s via
            // ExecuteCleaning.
            m_Timer = new Timer(new TimerCallback(ExecuteCleaning), null, 5000, Timeout.Infinite);

        }

        /// <summary>
        /// Execute the cleaning of expired sockets.
        /// </summary>
        /// <param name="state"></param>
        private void ExecuteCleaning(Object state)
        {
            // Sweeps the waiting sockets and closes those whose deadline has passed.
            try
            {
                DateTime utcNow = DateTime.UtcNow;
                RemoveExpiredSockets(utcNow);
            }
            finally
            {
                // Rearmed in finally, so an exception in a sweep does not stop later sweeps.
                m_Timer.Change(1000, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Registers a socket for a timeout operation
        /// </summary>
        /// <param name="socket"></param>
        /// <param name="expiration"></param>
        public void RegisterSocketTimeout(Socket socket, DateTime expiration)
        {
            // Registers or updates a socket's deadline. Each socket has at most one entry, and a
            // repeat registration replaces the old deadline. A null socket is ignored.
            if (socket != null)
            {
                lock (m_WaitingSockets)
                {
                    Boolean isFound = false;
                    for (Int32 i = 0; i < m_WaitingSockets.Count; i++)
                    {
                        if (socket == m_WaitingSockets[i].Socket)
                        {
                            isFound = true;
                            // SocketInfo is a struct, so the list element is replaced as a whole
                            // rather than modified in place.
                            m_WaitingSockets[i] = new SocketInfo() { Socket = socket, Expiration = expiration };
                            break;
                        }
                    }

                    if (!isFound)
                        m_WaitingSockets.Add(new SocketInfo() { Socket = socket, Expiration = expiration });
                }
            }
        }

        /// <summary>
        /// Deletes expired sockets. UtcNow has to be filled for optimization.
        /// </summary>
        /// <param name="utcNow"></param>
        public void RemoveExpiredSockets(DateTime utcNow)
        {
            // Expiration is inclusive: a deadline equal to utcNow counts as expired.
            lock (m_WaitingSockets)
            {
                for (Int32 i = 0; i < m_WaitingSockets.Count; i++)
                {
                    if (m_WaitingSockets[i].Expiration <= utcNow)
                    {
                        Socket expiredSocket = m_WaitingSockets[i].Socket;
                        try
                        {
                            // Close errors are swallowed so one broken socket does not stop the
                            // sweep.
                            expiredSocket.Close();
                        }
                        catch { }

                        m_WaitingSockets.RemoveAt(i);
                        // Step back after RemoveAt so the element that moved into slot i is not
                        // skipped.
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the socket from the pool of waiting.
        /// </summary>
        /// <param name="socket"></param>
        public void RemoveSocket(Socket socket)
        {
            // Removes every entry for the socket, so the loop keeps scanning after a match. An
            // unknown socket does nothing.
            lock (m_WaitingSockets)
            {
                for (Int32 i = 0; i < m_WaitingSockets.Count; i++)
                {
                    if (m_WaitingSockets[i].Socket == socket)
                    {
                        m_WaitingSockets.RemoveAt(i);
                        // Step back after RemoveAt so the element that moved into slot i is not
                        // skipped.
                        i--;
                    }
                }
            }
        }
    }
}
