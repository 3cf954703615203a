/*
 * Measures one call and reports it as a statistics message. StatisticsMonitor starts a stopwatch
 * when constructed, collects context data, custom keys, byte counts and a failure flag while the
 * call runs, and on Dispose builds request-rate, timing and byte metrics under keys made from
 * hiKey and loKey. It sends them through the client that the statistics service reports as
 * current, and only when that service says statistics are enabled. StatisticsMonitorMock has the
 * same surface but records and sends nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RALROVO.StatServer.Shared
{
    public class StatisticsMonitorMock : IStatisticsMonitor
    {
        public bool Enabled => false;
        public bool? Failed { get; set; }
        public TimeSpan? Duration { get; set; }
        public long? ReceivedBytes { get; set; }
        public long? TransmittedBytes { get; set; }

        public void AddCustomKey(string key, double value, MessageOperation operation, string unit = null) { }
        public void AddContextData(string key, string value, bool isKey) { }
        public void Dispose() { }
        public void Pause() { }
        public void Resume() { }
    }

    public class StatisticsMonitor : IStatisticsMonitor
    {
        private readonly IStatisticsService _StatisticsService;
        /// <summary>
        /// Null once Duration has been set; from then on Pause and Resume do nothing and Duration
        /// returns the stored value.
        /// </summary>
        private Stopwatch _StopWatch;
        private readonly string _HiKey;
        private readonly string _LoKey;

        private TimeSpan? _Duration; //Duration property je zneplatnenim _StopWatch

        public bool Enabled => true;
        public long? ReceivedBytes { get; set; }
        public long? TransmittedBytes { get; set; }
        public bool? Failed { get; set; }

        private List<ContextData> _ContextDataList;
        /// <summary>
        /// Holds a custom metric until Dispose, where its key is prefixed with the hiKey path.
        /// </summary>
        private struct CustomKey { public string Key; public double Value; public MessageOperation Operation; public string Unit; }
        private List<CustomKey> _CustomKeys;

        public StatisticsMonitor(IStatisticsService statisticsService, string hiKey, string loKey)
        {
            // Only hiKey is required; a null or empty loKey is allowed and only drops the
            // per-loKey metrics.
            if (string.IsNullOrWhiteSpace(hiKey))
            {
                throw new ArgumentNullException(nameof(hiKey));
            }
            _StatisticsService = statisticsService;
            // Slashes are trimmed on the joining side, e.g. "api/" and "/users" later give
            // "api/requestsPerMinute_/users".
            _HiKey = hiKey?.TrimEnd(new char[] { '/' });
            _LoKey = loKey?.TrimStart(new char[] { '/' });
            _StopWatch = new Stopwatch();
            _StopWatch.Start();
        }

        public void AddContextData(string key, string value, bool isKey)
        {
            if(_ContextDataList == null)
                _ContextDataList = new List<ContextData>();
            _ContextDataList.Add(new ContextData(key, value, isKey));
        }
       
        /// <summary>
        /// Used by Dispose for the service's context data; a null array is ignored.
        /// </summary>
        private void AddContextData(ContextData[] contextData)
        {
            if(contextData != null)
            {
                if (_ContextDataList == null)
                    _ContextDataList = new List<ContextData>();
                _ContextDataList.AddRange(contextData);
            }
        }

        public void AddCustomKey(string key, double value, MessageOperation operation, string unit = null)
        {
            if (_CustomKeys == null)
                _CustomKeys = new List<CustomKey>();
            _CustomKeys.Add(new CustomKey { Key = key, Value = value, Operation = operation, Unit = unit });
        }

        /// <summary>
        /// Stopping the clock keeps the time between Pause and Resume out of Duration.
        /// </summary>
        public void Pause()
        {
            _StopWatch?.Stop();
        }

        public void Resume()
        {
            _StopWatch?.Start();
        }

        public TimeSpan? Duration
        {
            get
            {
                return _StopWatch == null ? _Duration : new TimeSpan?(_StopWatch.Elapsed);
            }
            set
            {
                // Setting Duration fixes the value: the stopwatch is stopped and dropped, so this
                // setter may run only once.
                _StopWatch.Stop();
                _StopWatch = null;
                _Duration = value;
            }
        }

        public void Dispose()
        {
            _StopWatch?.Stop();

            // The cast to long truncates to whole milliseconds, e.g. 12.7 ms gives 12.
            long? requestTime = (long?)Duration?.TotalMilliseconds;
            StatisticsClientInfo clientInfo = _StatisticsService?.GetCurrentClientInfo();
            // A null service, null client info or disabled client info ends here, so no message is
            // built or sent.
            if (clientInfo?.Enabled != true)
            {//pokud je sluzba NULL nebo neni povolena 
                return;
            }
            // Failed calls report under a separate "/failed" branch, e.g. hiKey "api" gives
            // "api/failed/requestsPerMinute".
            string key1 = _HiKey + (Failed == true ? "/failed" : string.Empty);
            string key2 = _LoKey;

            // CallFailed is added as context only when Failed was set, with the text "True" or
            // "False".
            if (Failed != null)
            {
                AddContextData("CallFailed", Failed.Value.ToString(), true);
            }
            
            AddContextData(clientInfo?.ContextData);

            // The monitor's own context list is passed by reference and becomes the message's
            // context list; when it is null the message gets a new empty list.
            var msg = new Message(clientInfo.InstanceName, clientInfo.DataSource, _ContextDataList);
            
            // Each monitor counts as one request with operation RATE; byte totals are divided by
            // 1000, e.g. 2500 bytes gives 2.5 kB.
            msg.MessageData.Add(new MessageData(key1 + "/requestsPerMinute", 1, MessageOperation.RATE, Units.req.ToString()));
            if (requestTime != null)
            {
                msg.MessageData.Add(new MessageData(key1 + "/averageRequestTime", (double)requestTime, MessageOperation.RATE_AVERAGE, Units.ms.ToString()));
                msg.MessageData.Add(new MessageData(key1 + "/maxRequestTime", (double)requestTime, MessageOperation.RATE_MAX, Units.ms.ToString()));
            }
            if (ReceivedBytes != null)
            {
                msg.MessageData.Add(new MessageData(key1 + "/kilobytesReceivedPerMinute", (ReceivedBytes.Value / 1000.0), MessageOperation.RATE, Units.kB.ToString()));
            }
            if (TransmittedBytes != null)
            {
                msg.MessageData.Add(new MessageData(key1 + "/kilobytesTransmittedPerMinute", (TransmittedBytes.Value / 1000.0), MessageOperation.RATE, Units.kB.ToString()));
            }

            // The same metrics are repeated with "_/" and loKey appended to the metric name.
            if (!string.IsNullOrEmpty(_LoKey))
            {
                msg.MessageData.Add(new MessageData(key1 + "/requestsPerMinute_/" + key2, 1, MessageOperation.RATE, Units.req.ToString()));
                if (requestTime != null)
                {
                    msg.MessageData.Add(new MessageData(key1 + "/averageRequestTime_/" + key2, (double)requestTime, MessageOperation.RATE_AVERAGE, Units.ms.ToString()));
                    msg.MessageData.Add(new MessageData(key1 + "/maxRequestTime_/" + key2, (double)requestTime, MessageOperation.RATE_MAX, Units.ms.ToString()));
                }
                if (ReceivedBytes != null)
                {
                    msg.MessageData.Add(new MessageData(key1 + "/kilobytesReceivedPerMinute_/" + key2, (ReceivedBytes.Value / 1000.0), MessageOperation.RATE, Units.kB.ToString()));
                }
                if (TransmittedBytes != null)
                {
                    msg.MessageData.Add(new MessageData(key1 + "/kilobytesTransmittedPerMinute_/" + key2, (TransmittedBytes.Value / 1000.0), MessageOperation.RATE, Units.kB.ToString()));
                }
            }
            if (_CustomKeys != null)
            {
                for (int i = 0; i < _CustomKeys.Count; i++)
                {
                    msg.MessageData.Add(new MessageData(key1 + "/" + _CustomKeys[i].Key, _CustomKeys[i].Value, _CustomKeys[i].Operation, _CustomKeys[i].Unit));
                }
            }
            // Example: hiKey "api", loKey "users" and 1.5 s give "STATS of [api/users]:
            // Duration:00:00:01.5000000".
            var logMessage = $"STATS of [{key1}/{key2}]: Duration:{Duration}";

            clientInfo.Client?.SendMessage(msg, logMessage);
        }
    }

    /// <summary>
    /// The service's answer for the current call: whether statistics are on, the sender identity,
    /// the client to send with and extra context.
    /// </summary>
    public class StatisticsClientInfo
    {
        public bool Enabled;
        public string InstanceName;
        public string DataSource;
        public IStatServerClient Client;
        public ContextData[] ContextData;
    }
}
