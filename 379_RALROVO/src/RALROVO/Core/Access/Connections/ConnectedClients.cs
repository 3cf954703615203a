namespace RALROVO.Core.Access.Connections
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Keeps data about all connected clients to the service.
    /// The client is to be removed from the connected clients by service side or the client itself (int the case of the clean
    /// shutdown. 
    /// </summary>
    [Obsolete("Jedeme na credentials")]
    public abstract class ConnectedClients
    {
        protected ConnectedClients()
        {
            // The first sweep of expired connections can run no earlier than 15 seconds after
            // construction.
            m_NextExpiredClientsDeletion = DateTime.UtcNow + m_ExpiredClientDeletionPeriod;
            m_Connections = new Dictionary<string, ClientConnection>();
        }

        #region - Creation -

        public void Add(ClientConnection connection)
        {
            lock (m_Connections)
            {
                RemoveExpiredConnections_ReqLock();
                // The indexer replaces any existing connection with the same ConnectionId instead
                // of throwing.
                m_Connections[connection.ConnectionId] = connection;
            }
        }

        #endregion


        #region - Removing -

        public void Remove(string connectionId)
        {
            lock (m_Connections)
            {
                // A null or unknown id does nothing.
                if (connectionId != null && m_Connections.ContainsKey(connectionId))
                {
                    m_Connections.Remove(connectionId);
                }
            }
        }

        #endregion

        #region - Counting -

        /// <summary>
        /// Number of valid connections - there are always only valid connections
        /// </summary>
        /// <param name="removeExpiredConnections">Find existing connections (validity check)</param>
        public int GetCount(bool removeExpiredConnections)
        {
            lock (m_Connections)
            {
                if (removeExpiredConnections)
                {
                    RemoveExpiredConnections_ReqLock();
                }
                return m_Connections.Count;
            }
        }

        #endregion


        #region - Expired connections removing -

        /// <summary>
        /// Removes expired connections from the connections, which is updated at some periods of time.
        /// </summary>
        private void RemoveExpiredConnections_ReqLock()
        {
            // Sweeps only; no connection is prolonged. Methods ending in _ReqLock must be called
            // while holding the lock on m_Connections.
            RemoveExpiredConnectionsAndGetProlonged_ReqLock(DateTime.UtcNow, null, false);
        }

        /// <summary>
        /// Removes expired connections and possibly prolongs the expiration date of the connection.
        /// </summary>
        /// <param name="utcNow">last refresh time</param>
        /// <param name="connectionToBeProlonged">connection to be prolonged</param>
        /// <param name="connectionIsSpecified">connection id is specified</param>
        /// <returns>reference to that ClientConnection instance which was to be prolonged, NULL otherwise</returns>
        /// <exception cref="NoSessionException">If the specified session is not found (removed or not existed ever)</exception>
        private ClientConnection RemoveExpiredConnectionsAndGetProlonged_ReqLock(DateTime utcNow, string connectionToBeProlonged, bool connectionIsSpecified)
        {
            ClientConnection connectionToBeReturned = null;
            if (connectionIsSpecified)
            {
                // prolong existing session
                bool ok = false;
                // A connection that is found but already expired is removed right away, and
                // NoSessionException is thrown just as for an unknown id.
                if (connectionToBeProlonged != null && m_Connections.TryGetValue(connectionToBeProlonged, out connectionToBeReturned))
                {
                    if (connectionToBeReturned.ExpirationTime > utcNow)
                    {
                        // The new expiry is measured from now, so a connection stays alive as long
                        // as it is looked up at least every 10 minutes.
                        connectionToBeReturned.ExpirationTime = utcNow + ClientConnection.CallTimeSpanExpiration;
                        ok = true;
                    }
                    else
                    {
                        // remove it - at once
                        m_Connections.Remove(connectionToBeProlonged);
                    }
                }
                if (!ok)
                {
                    throw new NoSessionException("Specified session does not exist.");
                }
            }

            // remove expired connections - used for both cases - new session registration, or session prolongation
            if (m_NextExpiredClientsDeletion <= utcNow)
            {
                m_NextExpiredClientsDeletion = utcNow + m_ExpiredClientDeletionPeriod;

                // Assume only few connections expired during one period
                List<ClientConnection> expired = null;
                // Expired entries are gathered first and removed afterwards, because changing the
                // dictionary during enumeration throws.
                foreach (ClientConnection item in m_Connections.Values)
                {
                    if (item.ExpirationTime <= utcNow)
                    {
                        if (expired == null)
                        {
                            expired = new List<ClientConnection>();
                        }
                        expired.Add(item);
                    }
                }
                // and remove them
                if (expired != null)
                {
                    for (int i = 0; i < expired.Count; i++)
                    {
                        m_Connections.Remove(expired[i].ConnectionId);
                    }
                }
            }

            return connectionToBeReturned;
        }

        #endregion
            
        #region - Find -

        /// <summary>
        /// Find client connection - specified by connection id
        /// </summary>
        /// <param name="connectionId"></param>
        /// <returns>client connection</returns>
        public ClientConnection FindClientConnection(string connectionId)
        {
            lock (m_Connections)
            {
                // The lookup also prolongs the connection, and it throws NoSessionException
                // instead of returning null when there is no live connection.
                return RemoveExpiredConnectionsAndGetProlonged_ReqLock(DateTime.UtcNow, connectionId, true);
            }
        }

        #endregion
   
        /// <summary>
        /// Defines how often are all ClientConnections tested if they are not expired - when we go
        /// then obsolete connections are deleted from the m_ClientConnections dictionary.
        /// </summary>
        private static readonly TimeSpan m_ExpiredClientDeletionPeriod = TimeSpan.FromSeconds(15);


        /// <summary>
        /// Next time for expired connections deletion.
        /// </summary>
        private DateTime m_NextExpiredClientsDeletion;



        /// <summary>
        /// List of connected clients (security sessions) - key is ConnectionId
        /// Other option is to use ConcurrentDictionary - but the issue is with expired connection deletion - so the plain dictionary is used now.
        /// Other optimalization is the one of only one deletion track in the dictionary while another thread try to remove another deprecated connection - thus only one thread will do the job.
        /// </summary>
        protected Dictionary<string, ClientConnection> m_Connections;
    }
}
