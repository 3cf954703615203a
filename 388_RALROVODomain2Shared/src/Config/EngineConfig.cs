/*
 * Engine and server-monitoring settings. The constructor gives defaults only to the denied-items
 * limit of 100 and the monitoring endpoint: loopback address, UDP port 6000, 1024 message size,
 * passive-data period 60 and a 2000 ms send timeout. Every other property begins at its type
 * default of false, 0 or null.
 */
namespace RALROVO.Domain2.Shared.Config
{
    public class EngineConfig
    {
        public EngineConfig()
        {
            ServerMonitoringServerName = "DomainServer2";
            ServerMonitoringUdpPort = 6000;
            ServerMonitoringIpAddress = "127.0.0.1";
            ServerMonitoringMaxMessageSize = 1024;
            ServerMonitoringPeriodForPassiveData = 60;
            ServerMonitoringSocketSendTimeoutMs = 2000;
            EngineRequestDeniedItemsCountLimit = 100;
        }

        /// <summary>
        /// Unsigned, so it cannot hold a negative interval; with no constructor default it starts
        /// at 0.
        /// </summary>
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

        public string ServerMonitoringServerName { set; get; }
        public int ServerMonitoringUdpPort { set; get; }
        public string ServerMonitoringIpAddress { set; get; }
        public int ServerMonitoringMaxMessageSize { set; get; }
        public int ServerMonitoringPeriodForPassiveData { set; get; }

        public int ServerMonitoringSocketSendTimeoutMs { set; get; }

        /// <summary>
        /// The four two-step registration message settings have no defaults, so the strings start
        /// null and the validity starts at 0.
        /// </summary>
        public string Domain2StepsRegistration_MessageSubject { set; get; }
        public string Domain2StepsRegistration_MessageType { set; get; }
        public string Domain2StepsRegistration_MessageContentFile { set; get; }
        public int Domain2StepsRegistration_MessageValidity { set; get; }
    }
}
