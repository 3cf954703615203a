/*
 * Keeps a map from connection id to ClientConnection, guarded by locking the dictionary itself,
 * and drops connections whose ExpirationTime has passed. Expired entries are purged lazily rather
 * than by a timer: Add, GetCount(true) and FindClientConnection all go through one shared routine,
 * and that routine scans the whole map at most once every 15 seconds. FindClientConnection also
 * extends the lifetime of the connection it finds by ten minutes. It throws NoSessionException
 * when the id is null, unknown or already expired.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.Access.Connections
{
    [Obsolete("Jedeme na credentials")]
    public abstract class ConnectedClients
    {
        #region Statics       
        /// <summary>
        /// How ofter is executed searching for expired connections.
        /// </summary>
        static readonly TimeSpan m_ExpiredClientDeletionPeriod = TimeSpan.FromSeconds(15);


        #endregion Statics

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>        
        protected ConnectedClients()
        {
            // The first full sweep cannot happen until 15 seconds after construction, because
            // every sweep waits for this time to pass.
            m_NextExpiredClientsDeletion = DateTime.UtcNow + m_ExpiredClientDeletionPeriod;
            m_Connections = new Dictionary<string, ClientConnection>();
        }
        #endregion Constructor

        public void Add(ClientConnection connection)
        {
            lock (m_Connections)
            {
                // Expired entries are swept before the insert, so a busy Add path keeps the map
                // from growing with dead connections.
                RemoveExpiredConnections_ReqLock();
                // The indexer replaces any existing entry with the same id instead of throwing; a
                // null ConnectionId makes the dictionary throw ArgumentNullException.
                m_Connections[connection.ConnectionId] = connection;
            }
        }

        public void Remove(string connectionId)
        {
            lock (m_Connections)
            {
                // The null test is needed because ContainsKey throws on a null key; removing an
                // unknown id is silently ignored.
                if (connectionId != null && m_Connections.ContainsKey(connectionId))
                {
                    m_Connections.Remove(connectionId);
                }
            }
        }

        /// <summary>
        /// Gets count of clients.
        /// </summary>
        /// <param name="removeExpiredConnections">If true, access removes expired connections.</param>
        public int GetCount(bool removeExpiredConnections)
        {
            int result = 0;
            // The count is read inside the lock, so it matches the map state right after the
            // optional sweep.
            lock (m_Connections)
            {
                if (removeExpiredConnections)
                {
                    RemoveExpiredConnections_ReqLock();
                }
                result = m_Connections.Count;
            }
            return result;
        }      

        private void RemoveExpiredConnections_ReqLock()
        {
            // Passing connectionIsSpecified as false skips the lookup and the exception, leaving
            // only the periodic sweep.
            RemoveExpiredConnectionsAndGetProlonged_ReqLock(DateTime.UtcNow, null, false);
        }

        /// <summary>          
        ///Code to remove expired connections from the collection - must be called with lock
        /// prohlouzeni je optional
        /// </summary>
        /// <exception cref="NoSessionException">Gets exception when session does not exist.</exception>
        private ClientConnection RemoveExpiredConnectionsAndGetProlonged_ReqLock(DateTime utcNow, string connectionToBeProlonged, bool connectionIsSpecified)
        {
            // Stays null when no connection is specified, so callers of the sweep-only path get
            // null back.
            ClientConnection foundConnectionInfo = null;
            if (connectionIsSpecified)
            {
                bool found = false;
                if (connectionToBeProlonged != null && m_Connections.TryGetValue(connectionToBeProlonged, out foundConnectionInfo))
                {
                    // Example: with expiration at 12:05 and now at 12:00, the entry is still alive
                    // and its expiration becomes 12:10.
                    if (foundConnectionInfo.ExpirationTime > utcNow)
                    {
                        foundConnectionInfo.ExpirationTime = utcNow + ClientConnection.CallTimeSpanExpiration;
                        found = true;
                    }
                    else
                    {
                        // A connection found already expired is removed at once, even if the
                        // periodic sweep is not due, and then the lookup fails below.
                        m_Connections.Remove(connectionToBeProlonged);
                    }
                }
                if (!found)
                {
                    // The throw happens before the periodic sweep, so a failed lookup never
                    // triggers a full scan.
                    throw new NoSessionException("Specified session does not exist.");
                }
            }

            // The next due time is pushed forward before scanning, so concurrent callers under the
            // lock skip the scan for another 15 seconds.
            if (m_NextExpiredClientsDeletion <= utcNow)
            {
                m_NextExpiredClientsDeletion = utcNow + m_ExpiredClientDeletionPeriod;
                // Expired entries are collected first because removing from a Dictionary while
                // enumerating its Values throws InvalidOperationException; the list is created
                // only when something expired.
                List<ClientConnection> listOfExpiredConnections = null;
                foreach (ClientConnection connection in m_Connections.Values)
                {
                    if (connection.ExpirationTime <= utcNow)
                    {
                        if (listOfExpiredConnections == null)
                            listOfExpiredConnections = new List<ClientConnection>();
                        listOfExpiredConnections.Add(connection);
                    }
                }
                if (listOfExpiredConnections != null)
                {
                    for (int i = 0; i < listOfExpiredConnections.Count; i++)
                    {
                        m_Connections.Remove(listOfExpiredConnections[i].ConnectionId);
                    }
                }
            }
            return foundConnectionInfo;
        }

        /// <summary>
        /// Funkce najde informace o connectionId (a zaroven ho i prolonguje, pokud je nactena)
        /// </summary>        
        public ClientConnection FindClientConnection(string connectionId)
        {
            lock (m_Connections)
            {
                // The lookup, prolonging and sweep all run under one lock, so no other caller can
                // remove the connection between finding and extending it.
                return RemoveExpiredConnectionsAndGetProlonged_ReqLock(DateTime.UtcNow, connectionId, true);
            }
        }


        #region Protected

        /// <summary>
        /// Colection of connected clients.
        /// </summary>
        protected Dictionary<string, ClientConnection> m_Connections;

        #endregion

        #region Private
        /// <summary>
        /// Time to try searching expired connections.
        /// </summary>
        private DateTime m_NextExpiredClientsDeletion;
        #endregion

    }
}
