/*
 * Holds settings for sending monitoring data to a statistics server over UDP. Both switches
 * default to false.
 */
namespace RALROVO.NotificationGate.Shared.Config
{
    public class ServerMonitoringConfig
    {
        public ServerMonitoringConfig()
        {
            SaveMonitoringToStatServer = false;
            SaveMonitoringToStatServer_StoreExtraStats = false;
        }

        public bool SaveMonitoringToStatServer { get; set; }
        public bool SaveMonitoringToStatServer_StoreExtraStats { get; set; }
        /// <summary>
        /// The constructor does not set these, so strings stay null and ints stay zero until
        /// configured.
        /// </summary>
        public string ServerMonitoringServerName { get; set; }
        public int ServerMonitoringUdpPort { get; set; }
        public string ServerMonitoringIpAddress { get; set; }
        public int ServerMonitoringMaxMessageSize { get; set; }
        public int ServerMonitoringPeriodForPassiveData { get; set; }
    }
}
