/*
 * Closes registered sockets once their expiration time passes. A one-shot timer first runs after 5
 * s, and each pass re-arms it for 1 s after it ends, so passes never overlap.
 * RegisterSocketTimeout adds a socket's deadline, or updates it by reference. RemoveSocket forgets
 * a socket. RemoveExpiredSockets closes and drops every entry whose deadline is at or before the
 * given time. All list access is under the list's lock.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Extensions.Logging;


namespace RALROVO.Core.Networking.Tcp.Server
{
    internal class SocketTimeoutPool
    {
        private List<SocketInfo> m_WaitingSockets;
        private Timer m_Timer;



        public SocketTimeoutPool()
        {
            m_WaitingSockets = new List<SocketInfo>(20);
            m_Timer = new Timer(ExecuteCleaning, null, 5000, -1);
        }



        private void ExecuteCleaning(object state)
        {
            try
            {
                DateTime utcNow = DateTime.UtcNow;
                RemoveExpiredSockets(utcNow);
            }
            finally
            {
                // Re-armed in finally so cleaning continues even if a pass throws.
                m_Timer.Change(1000, -1);
            }
        }

        /// <summary>
        /// Null sockets are ignored. Deadlines are compared with DateTime.UtcNow, so expiration
        /// should be UTC.
        /// </summary>
        public void RegisterSocketTimeout(Socket socket, DateTime expiration)
        {
            if (socket != null)
            {
                lock (m_WaitingSockets)
                {
                    bool alreadyExists = false;
                    for (int i = 0; i < m_WaitingSockets.Count; i++)
                    {
                        if (object.ReferenceEquals(socket, m_WaitingSockets[i].Socket))
                        {
                            alreadyExists = true;
                            // SocketInfo is a struct, so the entry is replaced whole rather than
                            // edited in place in the list.
                            m_WaitingSockets[i] = new SocketInfo() { Socket = socket, Expiration = expiration };
                            break;
                        }
                    }
                    if (!alreadyExists)
                    {
                        m_WaitingSockets.Add(new SocketInfo() { Socket = socket, Expiration = expiration });
                    }
                }
            }
        }

        public void RemoveExpiredSockets(DateTime utcNow)
        {
            lock (m_WaitingSockets)
            {
                for (int i = 0; i < m_WaitingSockets.Count; i++)
                {
                    // Example: an entry expiring at 12:00:00 is closed by any pass at 12:00:00 or
                    // later.
                    if (m_WaitingSockets[i].Expiration <= utcNow)
                    {
                        Socket socket = m_WaitingSockets[i].Socket;
                        try
                        {
                            // Close errors are ignored so the entry is still removed.
                            socket.Close();
                        }
                        catch
                        {
                        }
                        m_WaitingSockets.RemoveAt(i);
                        // Keeps the index on the element shifted into slot i.
                        i--;
                    }
                }
            }
        }

        public void RemoveSocket(Socket socket)
        {
            lock (m_WaitingSockets)
            {
                for (int i = 0; i < m_WaitingSockets.Count; i++)
                {
                    // Removes every entry for this socket, not just the first.
                    if (object.ReferenceEquals(socket, m_WaitingSockets[i].Socket))
                    {
                        m_WaitingSockets.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        private struct SocketInfo
        {
            public Socket Socket;
            public DateTime Expiration;
        }
    }
}
