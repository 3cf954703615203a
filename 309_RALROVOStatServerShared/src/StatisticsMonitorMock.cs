/*
 * Stands in for StatisticsMonitor when no statistics service exists: Enabled is false, property
 * values are kept but never sent, and every method does nothing.
 */
using System;
using RALROVO.Core.Platforms;

namespace RALROVO.StatServer.Shared
{
    public class StatisticsMonitorMock : IStatisticsMonitor
    {
        public bool Enabled { get { return false; } }

        public TimeSpan? Duration { get; set; }

        public long? ReceivedBytes { get; set; }

        public long? TransmittedBytes { get; set; }

        public bool? Failed { get; set; }

        public void AddContextData(string key, string value, bool isKey)
        {
        }

        public void Dispose()
        {
        }

        public void Pause()
        {
        }

        public void Resume()
        {
        }
    }
}
