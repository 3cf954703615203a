/*
 * Holds the runtime statistics of one device, updated by the engine through internal setters and
 * read by clients through BasicStatistics. Every read and write goes through one lock, so a client
 * always gets a consistent snapshot of cycle duration, uptime and status.
 */
using System;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.AlvoTix.DataAccess;

namespace RALROVO.AlvoTix.Engine
{
    /// <summary>
    /// This class stores statistics about the runtime engine and allows to update additional information.
    /// </summary>
    public class DeviceStatistics : System.MarshalByRefObject, RALROVO.AlvoTix.DataAccess.IAlvoTixStatistics
    {
        #region Protected variables

        private object m_data_access = new object();
        /// <summary>
        /// DateTime.MaxValue.Ticks works as the "never started" marker for m_startup_ticks.
        /// </summary>
        private static readonly long m_max_time_ticks = DateTime.MaxValue.Ticks;

        private DeviceStatus m_device_status;
        private double m_last_cycle_duration;
        private long m_startup_ticks;

        #endregion

        /// <summary>
        /// Constructor (initializes all statistical variables)
        /// </summary>
        public DeviceStatistics()
        {
            // PositiveInfinity is reported as the last cycle duration until the engine records its
            // first cycle.
            m_last_cycle_duration = System.Double.PositiveInfinity;
            m_startup_ticks = m_max_time_ticks;
            m_device_status = DeviceStatus.Stopped;
        }

        internal void SetLastCycleDuration(double duration)
        {
            lock (m_data_access)
            {
                m_last_cycle_duration = duration;
            }
        }

        /// <summary>
        /// BasicStatistics subtracts these ticks from DateTime.UtcNow, so the startup time is
        /// expected in UTC; a local time would shift the uptime by the UTC offset.
        /// </summary>
        internal void SetStartupTime(DateTime startup_time)
        {
            lock (m_data_access)
            {
                // tick time count since 1.1.0001
                m_startup_ticks = startup_time.Ticks;
            }
        }

        internal void SetDeviceStatus(DeviceStatus status)
        {
            lock (m_data_access)
            {
                m_device_status = status;
            }
        }

        #region IAlvoTixStatistics Members

        /// <summary>
        /// This property returns a value that stores the most important device statistics
        /// </summary>
        public BasicDeviceStatistics BasicStatistics
        {
            get
            {
                // A struct filled field by field and returned as a copy, so callers keep the
                // values read under the lock.
                BasicDeviceStatistics basic_statistics;

                lock (m_data_access)
                {
                    basic_statistics.LastCycleDuration = m_last_cycle_duration;

                    // take the current time in UTC and subtract the startup time stored
                    if (m_startup_ticks != m_max_time_ticks)
                    {
                        // Integer division gives whole seconds: a start 90.7 s ago reports 90.
                        basic_statistics.UpTime = ((System.DateTime.UtcNow.Ticks - m_startup_ticks) / System.TimeSpan.TicksPerSecond);
                    }
                    else
                    {
                        basic_statistics.UpTime = 0;
                    }

                    // report the device status
                    basic_statistics.Status = m_device_status;
                }

                return basic_statistics;
            }
        }

        #endregion
    }
}
