/*
 * Measures one request and, when disposed, reports it to the statistics server as a set of rate
 * entries. The stopwatch starts in the constructor and can be paused, resumed or replaced by an
 * explicit Duration; callers may also set byte counts, a failure flag and extra context entries
 * before Dispose. Dispose reads the service's current client info, merges its context entries with
 * the local ones and sends one Message with entries named from hiKey and, when present, loKey.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using RALROVO.Core.Platforms;

namespace RALROVO.StatServer.Shared
{
    public class StatisticsMonitor : IStatisticsMonitor
    {
        private IStatisticsService m_StatisticsService;
        private Stopwatch m_StopWatch;
        private String m_HiKey;
        private String m_LoKey;
        private TimeSpan? m_Duration;
        private List<ContextData> m_ContextDataList;

        public bool Enabled { get { return true; } }
        public long? ReceivedBytes { get; set; }
        public long? TransmittedBytes { get; set; }
        public bool? Failed { get; set; }

        /// <summary>
        /// Both keys must be non-blank; trailing slashes of hiKey and leading slashes of loKey are
        /// trimmed so the names join with single slashes. Example: hiKey "api/" and loKey "/users"
        /// become "api" and "users".
        /// </summary>
        public StatisticsMonitor(IStatisticsService statisticsService, String hiKey, String loKey)
        {
            if (String.IsNullOrWhiteSpace(hiKey))
                throw new ArgumentNullException("hiKey");
            if (String.IsNullOrWhiteSpace(loKey))
                throw new ArgumentNullException("loKey");

            m_StatisticsService = statisticsService;
            m_HiKey = hiKey?.TrimEnd(new[] { '/' });
            m_LoKey = loKey?.TrimStart(new[] { '/' });

            m_StopWatch = new Stopwatch();
            m_StopWatch.Start();
        }

        public void AddContextData(string key, string value, bool isKey)
        {
            if (m_ContextDataList == null)
                m_ContextDataList = new List<ContextData>();

            m_ContextDataList.Add(new ContextData(key, value, isKey));
        }

        public void Pause()
        {
            m_StopWatch?.Stop();
        }

        public void Resume()
        {
            m_StopWatch?.Start();
        }

        /// <summary>
        /// While the stopwatch exists the elapsed time is live; setting a value stops and drops the
        /// stopwatch, after which the stored value is returned and Pause and Resume do nothing.
        /// </summary>
        public TimeSpan? Duration
        {
            get
            {
                if (m_StopWatch != null)
                    return m_StopWatch.Elapsed;
                return m_Duration;
            }
            set
            {
                m_StopWatch.Stop();
                m_StopWatch = null;
                m_Duration = value;
            }
        }

        public void Dispose()
        {
            m_StopWatch?.Stop();

            var requestTimeMs = Duration?.TotalMilliseconds;
            // The cast truncates fractions, so 12.9 ms is reported as 12.
            var requestTimeMsI64 = (long?)requestTimeMs;
            var statInfo = m_StatisticsService?.GetCurrentClientInfo();
            // Nothing is sent when the service is missing or has no client; the stopwatch has
            // still been stopped.
            if (statInfo?.Enabled != true)
            {
                return;
            }

            // A failed call reports under hiKey/failed, so failures are counted apart from
            // successes; Failed false or null keeps the plain prefix.
            var prefixHi = m_HiKey + (Failed == true ? "/failed" : String.Empty);
            var prefixLo = m_LoKey;

            if (Failed != null)
            {
                // Adds a CallFailed context entry with the text True or False whenever the flag
                // was set at all.
                AddContextData("CallFailed", Failed.ToString(), true);
            }

            if (statInfo.ContextData != null)
            {
                if (m_ContextDataList == null)
                    m_ContextDataList = new List<ContextData>();
                m_ContextDataList.AddRange(statInfo.ContextData);
            }

            // The local context list is handed to the message itself, so the service-wide entries
            // appended above travel with this report.
            var msg = new Message(statInfo.InstanceName, statInfo.DataSource, m_ContextDataList);
            msg.MessageData.Add(new MessageData($"{prefixHi}/requestsPerMinute", 1, MessageOperation.RATE, Units.req.ToString()));
            if (requestTimeMsI64 != null)
            {
                msg.MessageData.Add(new MessageData($"{prefixHi}/averageRequestTime", requestTimeMsI64.Value, MessageOperation.RATE_AVERAGE, Units.ms.ToString()));
                msg.MessageData.Add(new MessageData($"{prefixHi}/maxRequestTime", requestTimeMsI64.Value, MessageOperation.RATE_MAX, Units.ms.ToString()));
            }
            if (ReceivedBytes != null)
            {
                // Bytes become kilobytes by integer division by 1000 before conversion, so 2999
                // bytes are reported as 2.
                msg.MessageData.Add(new MessageData($"{prefixHi}/kilobytesReceivedPerMinute", ReceivedBytes.Value / 1000, MessageOperation.RATE, Units.kB.ToString()));
            }
            if (TransmittedBytes != null)
            {
                msg.MessageData.Add(new MessageData($"{prefixHi}/kilobytesTransmittedPerMinute", TransmittedBytes.Value / 1000, MessageOperation.RATE, Units.kB.ToString()));
            }

            // The same figures are sent again under names that add loKey, e.g.
            // api/requestsPerMinute_/users, giving a per-call breakdown beside the totals; a loKey
            // of only slashes trims to empty and skips them.
            if (!String.IsNullOrEmpty(m_LoKey))
            {
                msg.MessageData.Add(new MessageData($"{prefixHi}/requestsPerMinute_/{prefixLo}", 1, MessageOperation.RATE, Units.req.ToString()));
                if (requestTimeMsI64 != null)
                {
                    msg.MessageData.Add(new MessageData($"{prefixHi}/averageRequestTime_/{prefixLo}", requestTimeMsI64.Value, MessageOperation.RATE_AVERAGE, Units.ms.ToString()));
                    msg.MessageData.Add(new MessageData($"{prefixHi}/maxRequestTime_/{prefixLo}", requestTimeMsI64.Value, MessageOperation.RATE_MAX, Units.ms.ToString()));
                }
                if (ReceivedBytes != null)
                {
                    msg.MessageData.Add(new MessageData($"{prefixHi}/kilobytesReceivedPerMinute_/{prefixLo}", ReceivedBytes.Value / 1000, MessageOperation.RATE, Units.kB.ToString()));
                }
                if (TransmittedBytes != null)
                {
                    msg.MessageData.Add(new MessageData($"{prefixHi}/kilobytesTransmittedPerMinute_/{prefixLo}", TransmittedBytes.Value / 1000, MessageOperation.RATE, Units.kB.ToString()));
                }
            }

            statInfo.Client?.SendMessage(msg);
        }
    }
}
