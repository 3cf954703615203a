/*
 * Settings for the alarm library: polling intervals, store and action-controller initializers
 * given as string pairs, and the notification gate address.
 */
using System;

namespace RALROVO.AlarmServer2.Shared.Config
{
    public class AlarmLibraryConfig
    {
        /// <summary>
        /// Defaults are 1000 ms for the refresh, message-read and store-synchro intervals, and ack
        /// codes valid for one hour (TimeSpan of 1 h 0 min 0 s). Graph processing is on. The gate
        /// Uri and both initializer arrays stay null until set.
        /// </summary>
        public AlarmLibraryConfig()
        {
            this.RefreshControllerIntervalMs = 1000;
            this.ReadMessageIntervalMs = 1000;
            this.StoreSynchroIntervalMs = 1000;
            this.AckCodeValidTo_WhenCreateNew = new TimeSpan(1, 0, 0);
            this.ProcessAlarmGraphsEnabled = true;
        }

        public Uri NotificationGateUri { get; set; }
        public Int32 RefreshControllerIntervalMs { get; set; }
        public Int32 ReadMessageIntervalMs { get; set; }
        public Int32 StoreSynchroIntervalMs { get; set; }
        public AlarmLibraryConfigStoreInitializer[] StoreInitializer { get; set; }
        public Boolean StoresWriteStatesHistory { get; set; }
        public AlarmLibraryConfigActionControllerInitializer[] ActionControllerInitializer { get; set; }
        public TimeSpan AckCodeValidTo_WhenCreateNew { get; set; }
        public Boolean ProcessAlarmGraphsEnabled { get; set; }
    }

    public class AlarmLibraryConfigStoreInitializer
    {
        public AlarmLibraryConfigStoreInitializer()
        {
        }

        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class AlarmLibraryConfigActionControllerInitializer
    {
        public AlarmLibraryConfigActionControllerInitializer()
        {
        }

        public string Type { get; set; }
        public string DefaultChannel { get; set; }
    }
}
