/*
 * Keeps per-client connection statistics for log output: the client endpoint, the UTC connection
 * start, the last log time and a running average of the write queue length. The constructor stamps
 * both times with the current UTC time and zeroes the average, and ToString reports the endpoint,
 * the uptime and the average.
 */
using System;
using System.Net;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolServer
{
    class LogInfo
    {
        /// <summary>
        /// Exponential average that ServerStateMachine updates as (old + current queue count) / 2,
        /// e.g. 4.0 with 10 queued becomes 7.0.
        /// </summary>
        double m_AverageWriteQueueCount;
        IPEndPoint m_ClientEndpoint;
        DateTime m_ConnectionStart;
        DateTime m_LastLog;

        /// <summary>
        /// Average Count of items within the write queue
        /// </summary>
        public double AverageWriteQueueCount
        {
            get
            {
                return m_AverageWriteQueueCount;
            }
            set
            {
                m_AverageWriteQueueCount = value;
            }
        }

        /// <summary>
        /// Client connection
        /// </summary>
        public IPEndPoint ClientEndpoint
        {
            get
            {
                return m_ClientEndpoint;
            }

            set
            {
                m_ClientEndpoint = value;
            }
        }

        /// <summary>
        /// Time when the client was connected
        /// </summary>
        public DateTime ConnectionStart
        {
            get
            {
                return m_ConnectionStart;
            }

            set
            {
                m_ConnectionStart = value;
            }
        }

        public DateTime LastLog
        {
            get
            {
                return m_LastLog;
            }

            set
            {
                m_LastLog = value;
            }
        }


        /// <summary>
        /// Debug string in logging statements
        /// </summary>
        public override string ToString()
        {
            // UtcNow matches the UTC stamp taken in the constructor, so the difference is a true
            // elapsed time.
            TimeSpan uptime = DateTime.UtcNow - m_ConnectionStart;

            // Whole days are printed first and the remainder as a time of day, e.g. 1 day
            // 2:03:04.5 gives "1.02:03:04.50".
            return string.Format("{0}:{1} :  Uptime = {2}.{3} AverageQueueCount = {4}", m_ClientEndpoint.Address.ToString(), m_ClientEndpoint.Port.ToString(),
                                 (int)uptime.TotalDays, new DateTime(uptime.Ticks).ToString("HH:mm:ss.ff"), this.AverageWriteQueueCount);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LogInfo(IPEndPoint clientEndpoint)
        { 
            m_ClientEndpoint = clientEndpoint;
            m_ConnectionStart = DateTime.UtcNow;
            m_LastLog = DateTime.UtcNow;
            m_AverageWriteQueueCount = 0.0;
        }


    }
}
