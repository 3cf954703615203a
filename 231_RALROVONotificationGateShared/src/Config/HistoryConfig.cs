/*
 * Holds history-store settings: the connection string, how long to wait for the database at
 * service start, and whether and how often old records are cleared. The constructor sets the
 * defaults.
 */
using System;

namespace RALROVO.NotificationGate.Shared.Config
{
    public class HistoryConfig
    {
        public HistoryConfig()
        {
            ConnString = "";

            WaitTimeForDbWhenServiceStart = TimeSpan.FromMinutes(5);
            ClearHistoricalDataEnabled = false;
            // Defaults to a 365-day border on an hourly interval, but clearing stays off until
            // ClearHistoricalDataEnabled is set.
            ClearHistoricalDataTimeBorder = TimeSpan.FromDays(365);
            ClearHistoricalDataCheckInerval = TimeSpan.FromHours(1);
        }

        public string ConnString { get; set; }
        public TimeSpan WaitTimeForDbWhenServiceStart { get; set; }

        public bool ClearHistoricalDataEnabled { get; set; }
        public TimeSpan ClearHistoricalDataTimeBorder { get; set; }

        public TimeSpan ClearHistoricalDataCheckInerval { get; set; }
    }
}
