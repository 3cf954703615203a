/*
 * Engine settings bound from configuration: engine testing and thread limits, statistics and UDP
 * server-monitoring output, step-registration message settings, and request and response logging.
 */
namespace RALROVO.Domain2.Shared.Config {
    public class EngineConfig {
        public uint EngineApiImplMaxIntervalBetweenTwoUnauthenticationCalls { get; set; }
        public bool EngineTestWithoutLogicAndDB { get; set; }
        public int EngineTestWithoutLogicAndDBThreadSleep { get; set; }
        public int EngineMinWorkerThreads { get; set; }
        public int EngineMinCompletitionPortThreads { get; set; }
        public bool EngineTest_AdditionalLogging { get; set; }
        public int EngineRequestDeniedItemsCountLimit { get; set; }

        public bool SaveMonitoringToStatServer { get; set; }
        public bool SaveMonitoringToStatServer_StoreExtraStats { get; set; }
        public string SaveMonitoringToStatServer_StoreExtraStatsFilter { get; set; }

        public string ServerMonitoringServerName { get; set; }
        public int ServerMonitoringUdpPort { get; set; }
        public string ServerMonitoringIpAddress { get; set; }
        public int ServerMonitoringMaxMessageSize { get; set; }
        public int ServerMonitoringPeriodForPassiveData { get; set; }
        public int ServerMonitoringSocketSendTimeoutMs { get; set; }

        public string Domain2StepsRegistration_MessageSubject { get; set; }
        public string Domain2StepsRegistration_MessageType { get; set; }
        public string Domain2StepsRegistration_MessageContentFile { get; set; }
        public int Domain2StepsRegistration_MessageValidity { get; set; }


        public bool LogRequests { get; set; }
        public bool LogResponses { get; set; }

        /// <summary>
        /// Only the monitoring settings and the denied-items limit get defaults here; every other
        /// property stays false, zero or null until configuration sets it.
        /// </summary>
        public EngineConfig() {
            ServerMonitoringServerName = "DomainServer2";
            ServerMonitoringUdpPort = 6000;
            // The loopback default points monitoring at the local machine unless an address is
            // configured.
            ServerMonitoringIpAddress = "127.0.0.1";
            ServerMonitoringMaxMessageSize = 1024;
            ServerMonitoringPeriodForPassiveData = 60;
            ServerMonitoringSocketSendTimeoutMs = 2000; // 2 s

            // Default for the denied-items count limit; a configured value replaces it.
            EngineRequestDeniedItemsCountLimit = 100;
        }
    }
}
