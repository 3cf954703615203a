/*
 * Provides a process-wide IStatisticsService on top of CachingStatisticsService. Both Init
 * overloads create the single instance on first use and reconfigure that same instance on later
 * calls. The configuration path reads the "Uri" key, parses it with StatServerSettings and builds
 * a StatServerClient with protocol version five, then hands the client (or null when disabled) to
 * the base Init. Enabled and SendServiceValues then depend on whether that client exists, with
 * each send building a fresh message from a snapshot of the current client info.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace RALROVO.StatServer.Shared
{
    /// <summary>
    /// Enables any service call a statistics message.
    /// This implementatio, sends the stats over UDP connection.
    /// Be aware, that instance of this class is single main use by a singletone.
    /// </summary>
    public class StatisticsService : CachingStatisticsService, IStatisticsService
    {
        /// <summary>
        /// Shared by both Init overloads; a later Init changes this object's fields instead of
        /// replacing it, so references returned earlier see the new settings.
        /// </summary>
        private static StatisticsService m_Singleton;

        private string m_StatServerUri;
        private ContextData[] m_ContextData;
        private ILogger m_Logger;
        private ILoggerFactory m_LoggerFactory;
        private IConfigurationSection m_Config;

        /// <summary>
        /// The configuration path passes a null client when StatServer is disabled, which makes
        /// this false.
        /// </summary>
        public bool Enabled
        {
            get { return StatServerClient != null; }
        }

        /// <summary>
        /// Builds a new snapshot on each call, so a sender keeps using one consistent client and
        /// context even if Init runs again during the send.
        /// </summary>
        public StatisticsClientInfo GetCurrentClientInfo()
        {
            return new StatisticsClientInfo()
            {
                Enabled = StatServerClient != null,
                Client = StatServerClient,
                ContextData = m_ContextData,
                InstanceName = ServerId,
                DataSource = DataSource
            };
        }

        public void SendServiceValue(string key, double value, string unit = null, MessageOperation operation = MessageOperation.SET_ACTUAL)
        {
            SendServiceValues(new[] { new StatisticsValue(key, value, unit, operation) });
        }

        /// <summary>
        /// Sends given values directly as a statistics message. The message will not contain IN/OUT size and duration.
        /// </summary>
        /// <param name="values"></param>
        public void SendServiceValues(params StatisticsValue[] values)
        {
            // Null or empty input returns before any message or client lookup.
            if ((values == null) || values.Length == 0)
                return;

            StatisticsClientInfo ci = this.GetCurrentClientInfo();
            if (ci.Enabled)
            {
                // The context data array is copied into a list; null context data stays null.
                Message msg = new Message(ci.InstanceName, ci.DataSource, ci.ContextData?.ToList());
                foreach (StatisticsValue v in values)
                    msg.MessageData.Add(new MessageData(v.Id, v.Value, v.Operation, v.Unit));
                // The returned exception is ignored, so send failures only appear in the client's
                // log.
                ci.Client.SendMessage(msg);
            }
        }

        private StatisticsService()
        {
        }

        public static IStatisticsService Init(StatServerClient statServerClient, string instanceName, string dataSource, ContextData[] contextData, ILoggerFactory loggerFactory)
        {
            return InitInternal(statServerClient, instanceName, dataSource, contextData, loggerFactory);
        }


        private static IStatisticsService InitInternal(StatServerClient statServerClient, string instanceName, string dataSource, ContextData[] contextData, ILoggerFactory loggerFactory)
        {
            // Checked before the singleton is touched, so a rejected call leaves the previous
            // configuration in place.
            if (String.IsNullOrWhiteSpace(dataSource))
                throw new ArgumentException("Datasource cannot be empty.");
            if (m_Singleton == null)
                m_Singleton = new StatisticsService();
            m_Singleton.Init(statServerClient, instanceName, dataSource);
            m_Singleton.m_ContextData = contextData;
            // Clears the remembered URI, since this client did not come from configuration.
            m_Singleton.m_StatServerUri = null;
            m_Singleton.m_LoggerFactory = loggerFactory;
            m_Singleton.m_Logger = loggerFactory?.CreateLogger<StatisticsService>();
            return m_Singleton;
        }


        public static IStatisticsService Init(IConfigurationSection statServerConfiguration, string dataSource, ILoggerFactory loggerFactory)
        {
            if (statServerConfiguration == null)
                throw new ArgumentNullException("statServerConfiguration");
            if (m_Singleton == null)
                m_Singleton = new StatisticsService();
            m_Singleton.m_Config = statServerConfiguration;
            m_Singleton.m_LoggerFactory = loggerFactory;
            m_Singleton.m_Logger = loggerFactory?.CreateLogger<StatisticsService>();
            // Forcing rebuilds the client even when the Uri equals the one loaded before.
            m_Singleton.LoadConfig(true /* force load */, dataSource);
            return m_Singleton;
        }

        /// <summary>
        /// The flag arrives as object and is unboxed to bool, so any other argument type throws
        /// InvalidCastException.
        /// </summary>
        private void LoadConfig(object initialLoadState, string dataSource)
        {
            bool force = (bool)initialLoadState;
            string previousUri = m_StatServerUri;
            string newUri = m_Config.GetValue<string>("Uri");
            bool statServerSectionChanged = (newUri != previousUri);
            if (force || statServerSectionChanged)
            {
                m_Logger?.LogInformation("StatServer configuration loaded (Uri='{0}')", newUri);
                CreateStatServerClient(newUri, dataSource);
            }
        }

        /// <summary>
        /// Either failure returns early and keeps the previous client, context data and URI; only a
        /// disabled or blank configuration replaces the client with null.
        /// </summary>
        private void CreateStatServerClient(string newStatServerUri, string dataSource)
        {
            StatServerSettings settings;
            ContextData[] contextData = null;
            StatServerClient client = null;

            try
            {
                settings = new StatServerSettings(newStatServerUri);
            }
            catch (Exception e)
            {
                m_Logger?.LogError(e, "Failed to read configuration for StatServer.");
                return;
            }

            if ((settings != null) && settings.Enabled)
            {
                try
                {
                    client = new StatServerClient(settings.Host, settings.Port, settings.MaxMessageSize, ProtocolVersion.VERSION_FIVE, m_LoggerFactory, settings.SocketSendTimeoutMs);
                }
                catch (Exception e)
                {
                    m_Logger?.LogError(e, "Failed to create StatServerClient.");
                    return;
                }
            }
            else
            {
                m_Logger?.LogWarning("StatServer is not configured.");
            }

            // ServerName from the query becomes the instance name; it is null when no ServerName
            // parameter is given.
            base.Init(client, settings?.ServerName, dataSource);
            // The local is never assigned, so loading from configuration clears any context data
            // set by the other Init overload.
            m_ContextData = contextData;
            // Stored only after the base Init succeeds, so a failed load keeps the previous URI
            // for later comparisons.
            m_StatServerUri = newStatServerUri;
        }
    }
}
