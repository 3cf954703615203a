/*
 * Holds the server's settings: store name, orchestrator or single SCADA endpoint, check intervals,
 * a group load filter, monitoring and stat-server switches, Ds2scada login and the audit target.
 * Ds2Config is a separate, smaller credentials holder.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RALROVO.AlarmServer2.Shared.RemoteData;

namespace RALROVO.AlarmServer2.Shared.Config
{
    public class AlarmServer2Config
    {
        /// <summary>
        /// Defaults, in milliseconds: 300 for group and project checks, 5000 for SCADA changes,
        /// 1000 for project and ProjectDp changes, and 3000 for error-group reloads.
        /// </summary>
        public AlarmServer2Config()
        {
            CheckGroupAndProjectToProcessIntervalMs = 300;
            CheckScadaChangesIntervalMs = 5 * 1000;
            CheckProjectChangesIntervalMs = 1 * 1000;
            CheckProjectDpChangesIntervalMs = 1000; // 1 second
            // 5 * 60 * 1000 = 300000 ms, a five-minute default.
            CheckGroupAndPrototypeChangesIntervalMs = 5 * 60 * 1000;
            CheckErrorGroupsToReloadIntervalMs = 3000;
            // Starts as an empty, non-null list. The monitoring ints default to 0 and the Uris to
            // null.
            LoadGroupsFilter = new List<Guid>();
		}

        public string AlarmGroupsStore { get; set; }
        public bool UseOrchestrator { get; set; }
        public Uri OrchestratorUri { get; set; }
        public Uri SingleScadaUri { get; set; }
        public double CheckGroupAndProjectToProcessIntervalMs { get; set; }
        public double CheckScadaChangesIntervalMs { get; set; }
        public double CheckProjectChangesIntervalMs { get; set; }
        public double CheckProjectDpChangesIntervalMs { get; set; }
        public double CheckGroupAndPrototypeChangesIntervalMs { get; set; }
        public double CheckErrorGroupsToReloadIntervalMs { get; set; }
        public List<Guid> LoadGroupsFilter { get; set; }
		public bool SaveMonitoringToStatServer { get; set; }
        public bool SaveMonitoringToStatServer_StoreExtraStats { get; set; }
        public string ServerMonitoringServerName { get; set; }
        public int ServerMonitoringUdpPort { get; set; }
        public string ServerMonitoringIpAddress { get; set; }
        public int ServerMonitoringMaxMessageSize { get; set; }
        public int ServerMonitoringPeriodForPassiveData { get; set; }

        public string Ds2scadaLogin { get; set; }
        public string Ds2scadaPassword { get; set; }

        public string Ds2scadaDomain { get; set; }

        public Uri Ds2scadaUri { get; set; }
        
        public Boolean AuditEnable { get; set; }

        public Uri AuditUri { get; set; }

        public String AuditQueue { get; set; }
        public String AuditSourceId { get; set; }
    }
	public class Ds2Config
	{
        public Ds2Config()
        {
            // Only the domain gets a default, the empty string, so it is not null on a new
            // instance. The Uri, login and password start null.
            Ds2Domain = String.Empty;
        }

        public Uri Ds2Uri { get; set; }
        public string Ds2Domain { get; set; }
        public string Ds2Login { get; set; }
        public string Ds2Password { get; set; }
    }
}
