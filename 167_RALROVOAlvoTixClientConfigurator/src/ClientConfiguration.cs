/*
 * Holds a client's configuration as linked pieces: a ClientConfig with the connections, a
 * client-type properties object, a common configuration created from that object, and a list of
 * per-connection specific settings looked up by connection ID. ClientConfigurationProperties has
 * to be set before any loader asks it to create connection-specific entries. Enumerating the
 * object yields only the connection-specific entries.
 */
using System;
using System.Collections;

using RALROVO.AlvoTix.DataAccess.Client;

namespace RALROVO.AlvoTix.Client.Configurator
{
    //Stores the client configuration
    //IClientCommonConfiguration - client related settings that will be the same for the other connections
    //IClientConnectionSpecificConfiguration - settings that are unique for each connection, but are connection instances/client session unique
    public class ClientConfiguration : IEnumerable
    {
        ClientConfig m_client_config;

        IClientConfigurationProperties m_client_configuration;
        IClientCommonConfiguration m_client_common;

        /// <summary>
        /// Holds IClientConnectionSpecificConfiguration items. Null is never added, and nothing
        /// stops two entries from sharing a ConnectionID, so lookups return the first match.
        /// </summary>
        ArrayList m_client_connection_specifics;

        public IClientConfigurationProperties ClientConfigurationProperties
        {
            get { return (m_client_configuration); }
            // Each non-null assignment replaces the common configuration with a fresh one from the
            // new properties, which drops any values loaded earlier. Assigning null keeps the
            // previous common object.
            set
            {
                m_client_configuration = value;
                if (m_client_configuration != null)
                    m_client_common = m_client_configuration.CreateCommonConfiguration();
            }
        }

        public ClientConfig ClientConfig
        {
            get { return (m_client_config); }
            set { m_client_config = value; }
        }

        public IClientCommonConfiguration ClientCommon
        {
            get { return (m_client_common); }
            set { m_client_common = value; }
        }

        public ClientConfiguration()
        {
            m_client_connection_specifics = new ArrayList();
            m_client_config = new ClientConfig("");
        }

        /// <summary>
        /// Returns to the constructor's state, and additionally sets the properties and common
        /// configuration to null.
        /// </summary>
        public void Clear()
        {
            m_client_common = null;
            m_client_connection_specifics.Clear();
            m_client_configuration = null;

            m_client_config = new ClientConfig("");
        }

        public void AddClientConnectionSpecific
            (IClientConnectionSpecificConfiguration client_connection_specific)
        {
            if (client_connection_specific != null)
                m_client_connection_specifics.Add(client_connection_specific);
        }

        /// <summary>
        /// Linear scan using ordinal string equality; returns null when no entry has the given ID.
        /// </summary>
        public IClientConnectionSpecificConfiguration GetClientConnectionSpecific(string cid)
        {
            foreach (IClientConnectionSpecificConfiguration cri in
                this.m_client_connection_specifics)
            {
                if (cri.ConnectionID == cid)
                    return (cri);
            }
            return (null);
        }


        public void RemoveClientConnectionSpecific(string cid)
        {
            IClientConnectionSpecificConfiguration cri_to_remove = null;

            foreach (IClientConnectionSpecificConfiguration cri in
                this.m_client_connection_specifics)
            {
                if (cri.ConnectionID == cid)
                {
                    cri_to_remove = cri;
                    break;
                }
            }
            // If nothing matched, cri_to_remove is null and ArrayList.Remove leaves the list
            // unchanged. Only the first matching entry is removed.
            this.m_client_connection_specifics.Remove(cri_to_remove);
        }

        /// <summary>
        /// A limit of -1 means unlimited. Example: with MaxAllowedConnections 2 and two entries, 2
        /// &gt; 2 fails and the result is false; with one entry it is true. With no properties set,
        /// the result is always false.
        /// </summary>
        public bool CanAddConnection()
        {
            if (this.m_client_configuration != null)
            {
                if ((this.m_client_configuration.MaxAllowedConnections == -1) ||
                    (this.m_client_configuration.MaxAllowedConnections > this.m_client_connection_specifics.Count))
                {
                    return (true);
                }
            }
            return (false);
        }

        #region IEnumerable Members

        public System.Collections.IEnumerator GetEnumerator()
        {
            return (m_client_connection_specifics.GetEnumerator());
        }

        #endregion
    }
}
