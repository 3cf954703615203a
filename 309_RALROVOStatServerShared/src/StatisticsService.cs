/*
 * StatisticsClientInfo is a snapshot of the service's current state, and the extension methods
 * create a monitor for one call: a real StatisticsMonitor when a service exists, otherwise a no-op
 * StatisticsMonitorMock. RateClientCall reports under "client" plus the service type with the call
 * name as the second key, and marks service type, id and address as key context entries; a blank
 * call name makes the monitor constructor throw.
 */
using System;
using RALROVO.Core.Platforms;

namespace RALROVO.StatServer.Shared
{
    public class StatisticsClientInfo
    {
        public bool Enabled;
        public string InstanceName;
        public string DataSource;
        public StatServerClient Client;
        public ContextData[] ContextData;
    }

    public static class IStatisticsServiceExtension
    {
        public static IStatisticsMonitor Rate(this IStatisticsService statisticsService, String hiKey, String loKey)
        {
            if (statisticsService == null)
                return new StatisticsMonitorMock();
            return new StatisticsMonitor(statisticsService, hiKey, loKey);
        }

        public static IStatisticsMonitor RateClientCall(this IStatisticsService statisticsService, String serviceType, String serviceId, String serviceAddress, String callName)
        {
            if (statisticsService == null)
                return new StatisticsMonitorMock();
            var m = new StatisticsMonitor(statisticsService, "client" + serviceType, callName);
            m.AddContextData("ServiceType", serviceType, true);
            m.AddContextData("ServiceId", serviceId, true);
            m.AddContextData("ServiceAddress", serviceAddress, true);
            return m;
        }
    }
}
