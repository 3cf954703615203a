/*
 * Keeps one process-wide statistics service that owns the UDP client used to send reports. Either
 * Init overload creates the instance on first use and reconfigures it, one from a stat-server URI
 * and one from a ready client with instance name, data source and context entries. Readers take a
 * snapshot through GetCurrentClientInfo, and every field change happens under the same static
 * lock, so a reader sees one configuration rather than a mix of two.
 */
using RALROVO.Core.Platforms;
using System;

namespace RALROVO.StatServer.Shared
{
    public class StatisticsService : IStatisticsService
    {
        #region members & properties

        private static StatisticsService m_Singleton;
        private static object m_Lock = new object();

        private string m_StatServerUri;
        private StatServerClient m_StatServerClient;
        private StatServerSettings m_Settings;
        private ContextData[] m_ContextData;
        private string m_InstanceName;
        private string m_DataSource;

        public bool Enabled
        {
            get
            {
                lock (m_Lock)
                {
                    return m_StatServerClient != null;
                }
            }
        }

        #endregion

        #region singleton due to open socket pool

        static StatisticsService()
        {
        }

        private StatisticsService()
        {
        }

        #endregion

        #region public methods: Init, GetCurrentConfig

        /// <summary>
        /// A client is built only when the URI differs from the last one applied, so repeated calls
        /// with the same URI reuse the open socket; the data source is replaced on every call.
        /// </summary>
        public static IStatisticsService Init(string statServerUri, String dataSource)
        {
            lock (m_Lock)
            {
                if (m_Singleton == null)
                {
                    m_Singleton = new StatisticsService();
                }
                m_Singleton.LoadConfig(statServerUri);
                m_Singleton.m_DataSource = dataSource;

                return m_Singleton;
            }
        }

        /// <summary>
        /// Replaces client, instance name, data source and context entries outright with no URI
        /// check; the stored URI is left as it was, so a later URI Init with that same URI changes
        /// nothing.
        /// </summary>
        public static IStatisticsService Init(StatServerClient statServerClient, String instanceName, string dataSource, ContextData[] contextData)
        {
            lock (m_Lock)
            {
                if (m_Singleton == null)
                {
                    m_Singleton = new StatisticsService();
                }

                m_Singleton.m_StatServerClient = statServerClient;
                m_Singleton.m_InstanceName = instanceName;
                m_Singleton.m_DataSource = dataSource;
                m_Singleton.m_ContextData = contextData;

                return m_Singleton;
            }
        }

        public StatisticsClientInfo GetCurrentClientInfo()
        {
            lock (m_Lock)
            {
                return new StatisticsClientInfo()
                {
                    Enabled = m_StatServerClient != null, 
                    Client = m_StatServerClient,
                    ContextData = m_ContextData,
                    InstanceName = m_InstanceName,
                    DataSource = m_DataSource,
                };
            }
        }

        /// <summary>
        /// Sends a single SET_ACTUAL entry without the configured context entries; it does nothing
        /// while no client exists.
        /// </summary>
        public void SendActualServiceValue(String key, double value, string unit = null)
        {
            var info = GetCurrentClientInfo();
            if (info.Enabled)
            {
                var msg = new Message(info.InstanceName, info.DataSource);
                msg.MessageData.Add(new MessageData(key, value, MessageOperation.SET_ACTUAL, unit));
                info.Client.SendMessage(msg);
            }
        }
        #endregion

        #region non-public methods

        /// <summary>
        /// The URI is read under the lock but the client is built outside it; comparing as strings
        /// means any textual change, even letter case, recreates the client.
        /// </summary>
        private void LoadConfig(string statServerUri)
        {
            string prevStatServerUri;
            lock (m_Lock)
            {
                prevStatServerUri = m_StatServerUri;
            }

            var newStatServerUri = statServerUri;

            if (newStatServerUri != prevStatServerUri)
            {
                CreateStatServerClient(newStatServerUri);
            }
        }

        private void CreateStatServerClient(string newStatServerUri)
        {
            StatServerSettings newSettings = null;
            ContextData[] newContextData = null;
            StatServerClient newClient = null;

            // A URI that fails to parse returns here, leaving the previous client and settings
            // active.
            try
            {
                newSettings = new StatServerSettings(newStatServerUri);
            }
            catch (Exception)
            {
                return;
            }

            // Only an enabled setting gets a client; for a disabled one the null client and
            // context are stored below, which turns statistics off.
            if (newSettings != null
                && newSettings.Enabled)
            {
                try
                {
                    newContextData = new ContextData[0];
                    newClient = new StatServerClient(newSettings.Host, newSettings.Port, newSettings.MaxMessageSize, ProtocolVersion.VERSION_FOUR);
                }
                catch (Exception)
                {
                    // If the socket cannot be created or connected the old state is kept as well.
                    return;
                }
            }

            // All four fields change together under the lock, so GetCurrentClientInfo never sees a
            // new client with old settings.
            lock (m_Lock)
            {
                m_Settings = newSettings;
                m_ContextData = newContextData;
                m_StatServerClient = newClient;
                m_StatServerUri = newStatServerUri;
            }
        }
        #endregion
    }
}
