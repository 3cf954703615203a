/*
 * Reads garbage-collector figures for the current process from the ".NET CLR Memory" performance
 * counters. PerfCounterUtils resolves and caches this process's counter instance name, GCInfo
 * opens one counter per figure under that name with a baseline sample, and GetStats turns each
 * counter's previous and new sample into a value, so rate figures cover the time since the
 * previous GetStats call or construction. Any failure puts GCInfo into a permanent error state in
 * which GetStats returns null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RALROVO.Core.ServerMonitor
{
    public static class PerfCounterUtils
    {
        private static string m_CurrentInstanceName;
        public static string CurrentInstanceName
        {
            get
            {
                // A null result is not cached, so a failed lookup is repeated on every access.
                if (m_CurrentInstanceName == null)
                {
                    m_CurrentInstanceName = GetProcessInstanceName(Process.GetCurrentProcess().Id);
                }
                return m_CurrentInstanceName;
            }
        }

        /// <summary>
        /// Forces the instance-name lookup, which scans every process instance, to run now instead
        /// of on first use.
        /// </summary>
        public static void Init()
        {
            // zakladni inicializace - zajisti zavolani preinicializace
            string instanceName = CurrentInstanceName;
        }

        private static string GetProcessInstanceName(int pid)
        {
            PerformanceCounterCategory cat = new PerformanceCounterCategory("Process");

            string[] instances = cat.GetInstanceNames();
            foreach (string instance in instances)
            {
                // Each candidate's "ID Process" raw value is compared with the process id, and its
                // counter is disposed before the next candidate is tried.
                using (PerformanceCounter cnt = new PerformanceCounter("Process", "ID Process", instance, true))
                {
                    if ((int)cnt.RawValue == pid)
                    {
                        return instance;
                    }
                }
            }

            // Null when no instance carries this process id.
            return null;
        }
    }

    [Obsolete("Use ISystemStats/SystemStats instead.")]
    public class GCInfoStats
    {
        /// <summary>
        /// Kept as float, unlike the other fields, which hold truncated whole values.
        /// </summary>
        public float PercentTimeInGC;
        public long Gen0HeapSize;
        public long Gen1HeapSize;
        public long Gen2HeapSize;
        public long LOHSize;
        public long Gen0Collections;
        public long Gen1Collections;
        public long Gen2Collections;
        public long AllocatedBytesPerSec;
    }

    [Obsolete("Use ISystemStats/SystemStats instead.")]
    public class GCInfo : IDisposable
    {
        private bool m_Error;
        public Exception LastError;

        enum GCCounterName
        {
            PercentTimeInGC,
            Gen0HeapSize,
            Gen1HeapSize,
            Gen2HeapSize,
            LOHSize,
            Gen0Collections,
            Gen1Collections,
            Gen2Collections,
            AllocatedBytesPerSec
        }

        private class GCMeterCounter
        {
            public PerformanceCounter Counter;
            /// <summary>
            /// Sample from the previous read, used as the baseline the next CounterSample.Calculate
            /// compares against.
            /// </summary>
            public CounterSample LastSample;
            public GCMeterCounter(PerformanceCounter counter)
            {
                Counter = counter;
                // Taking a sample here gives the first GetStats call a baseline.
                LastSample = Counter.NextSample();
            }
        }

        private Dictionary<GCCounterName, GCMeterCounter> m_Counters;

        public GCInfo()
        {
            m_Counters = new Dictionary<GCCounterName, GCMeterCounter>();

            // If any counter fails to open, the ones added before it stay in the dictionary and
            // are still disposed by Dispose, but the error flag makes GetStats return null from
            // then on.
            try
            {
                string category = ".NET CLR Memory";
                m_Counters.Add(GCCounterName.PercentTimeInGC, new GCMeterCounter(new PerformanceCounter(category, "% Time in GC", PerfCounterUtils.CurrentInstanceName, true)));
                m_Counters.Add(GCCounterName.Gen0HeapSize, new GCMeterCounter(new PerformanceCounter(category, "Gen 0 heap size", PerfCounterUtils.CurrentInstanceName, true)));
                m_Counters.Add(GCCounterName.Gen1HeapSize, new GCMeterCounter(new PerformanceCounter(category, "Gen 1 heap size", PerfCounterUtils.CurrentInstanceName, true)));
                m_Counters.Add(GCCounterName.Gen2HeapSize, new GCMeterCounter(new PerformanceCounter(category, "Gen 2 heap size", PerfCounterUtils.CurrentInstanceName, true)));
                m_Counters.Add(GCCounterName.LOHSize, new GCMeterCounter(new PerformanceCounter(category, "Large Object Heap size", PerfCounterUtils.CurrentInstanceName, true)));
                m_Counters.Add(GCCounterName.Gen0Collections, new GCMeterCounter(new PerformanceCounter(category, "# Gen 0 Collections", PerfCounterUtils.CurrentInstanceName, true)));
                m_Counters.Add(GCCounterName.Gen1Collections, new GCMeterCounter(new PerformanceCounter(category, "# Gen 1 Collections", PerfCounterUtils.CurrentInstanceName, true)));
                m_Counters.Add(GCCounterName.Gen2Collections, new GCMeterCounter(new PerformanceCounter(category, "# Gen 2 Collections", PerfCounterUtils.CurrentInstanceName, true)));
                m_Counters.Add(GCCounterName.AllocatedBytesPerSec, new GCMeterCounter(new PerformanceCounter(category, "Allocated Bytes/sec", PerfCounterUtils.CurrentInstanceName, true)));
            }
            catch (Exception ex)
            {
                m_Error = true;
                LastError = ex;
            }
        }

        public void Dispose()
        {
            if (m_Counters != null)
            {
                foreach (var counter in m_Counters)
                {
                    counter.Value.Counter.Dispose();
                }
            }
        }

        /// <summary>
        /// Replaces the stored sample with the new one before returning, so reading the same
        /// counter twice in quick succession measures only the short gap between the two reads.
        /// </summary>
        private float GetCounterValue(GCCounterName counterName)
        {
            GCMeterCounter gcCounter = m_Counters[counterName];

            CounterSample lastSample = gcCounter.LastSample;
            CounterSample newSample = gcCounter.Counter.NextSample();
            gcCounter.LastSample = newSample;
            return CounterSample.Calculate(lastSample, newSample);
        }

        /// <summary>
        /// Returns null while in the error state; a read failure here also sets that state, so
        /// later calls return null without touching the counters. The long casts truncate the float
        /// results to whole numbers.
        /// </summary>
        public GCInfoStats GetStats()
        {
            if (m_Error)
            {
                return null;
            }
            try
            {
                return new GCInfoStats()
                {
                    PercentTimeInGC = GetCounterValue(GCCounterName.PercentTimeInGC),
                    Gen0HeapSize = (long)GetCounterValue(GCCounterName.Gen0HeapSize),
                    Gen1HeapSize = (long)GetCounterValue(GCCounterName.Gen1HeapSize),
                    Gen2HeapSize = (long)GetCounterValue(GCCounterName.Gen2HeapSize),
                    LOHSize = (long)GetCounterValue(GCCounterName.LOHSize),
                    Gen0Collections = (long)GetCounterValue(GCCounterName.Gen0Collections),
                    Gen1Collections = (long)GetCounterValue(GCCounterName.Gen1Collections),
                    Gen2Collections = (long)GetCounterValue(GCCounterName.Gen2Collections),
                    AllocatedBytesPerSec = (long)GetCounterValue(GCCounterName.AllocatedBytesPerSec)
                };
            }
            catch (Exception ex)
            {
                m_Error = true;
                LastError = ex;
                return null;
            }
        }
    }
}
