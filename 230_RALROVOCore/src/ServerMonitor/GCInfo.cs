/*
 * Reads garbage-collector statistics for the current process from the Windows performance counters
 * in the .NET CLR Memory category. GCInfo opens one counter per statistic and keeps each counter's
 * previous sample, so GetStats can compute every value from the last two readings.
 * PerfCounterUtils finds and caches the counter instance name that belongs to this process. Any
 * failure while opening or reading counters is stored in LastError, and from then on GetStats
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RALROVO.Core.ServerMonitor
{
    public class GCInfo : IDisposable
    {
        private enum GCCounterName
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
        };

        /// <summary>
        /// Set on any failure and never cleared, so one error disables all later readings.
        /// </summary>
        private bool m_Error = false;
        public Exception LastError = null;
        private Dictionary<GCCounterName, GCMeterCounter> m_Counters;

        public GCInfo()
        {
            try
            {
                // Created before the counters are opened, so if one of them fails, the counters
                // already added can still be disposed.
                m_Counters = new Dictionary<GCCounterName, GCMeterCounter>();

                string GCCategory = ".NET CLR Memory";

                // Every counter is opened read-only for the instance name found for this process.
                // This also triggers the instance lookup on first use.
                m_Counters.Add(GCCounterName.PercentTimeInGC, new GCMeterCounter(new PerformanceCounter(GCCategory, "% Time in GC", PerfCounterUtils.CurrentInstanceName, true)));
                m_Counters.Add(GCCounterName.Gen0HeapSize, new GCMeterCounter(new PerformanceCounter(GCCategory, "Gen 0 heap size", PerfCounterUtils.CurrentInstanceName, true)));
                m_Counters.Add(GCCounterName.Gen1HeapSize, new GCMeterCounter(new PerformanceCounter(GCCategory, "Gen 1 heap size", PerfCounterUtils.CurrentInstanceName, true)));
                m_Counters.Add(GCCounterName.Gen2HeapSize, new GCMeterCounter(new PerformanceCounter(GCCategory, "Gen 2 heap size", PerfCounterUtils.CurrentInstanceName, true)));
                m_Counters.Add(GCCounterName.LOHSize, new GCMeterCounter(new PerformanceCounter(GCCategory, "Large Object Heap size", PerfCounterUtils.CurrentInstanceName, true)));
                m_Counters.Add(GCCounterName.Gen0Collections, new GCMeterCounter(new PerformanceCounter(GCCategory, "# Gen 0 Collections", PerfCounterUtils.CurrentInstanceName, true)));
                m_Counters.Add(GCCounterName.Gen1Collections, new GCMeterCounter(new PerformanceCounter(GCCategory, "# Gen 1 Collections", PerfCounterUtils.CurrentInstanceName, true)));
                m_Counters.Add(GCCounterName.Gen2Collections, new GCMeterCounter(new PerformanceCounter(GCCategory, "# Gen 2 Collections", PerfCounterUtils.CurrentInstanceName, true)));
                m_Counters.Add(GCCounterName.AllocatedBytesPerSec, new GCMeterCounter(new PerformanceCounter(GCCategory, "Allocated Bytes/sec", PerfCounterUtils.CurrentInstanceName, true)));
            }
            catch (Exception ex)
            {
                m_Error = true;
                LastError = ex;
            }
        }

        public void Dispose()
        {
            // Disposes only the counters that were opened. After a failed constructor, the
            // dictionary may hold fewer than all of them.
            if (m_Counters != null)
            {
                foreach (KeyValuePair<GCCounterName, GCMeterCounter> kvp in m_Counters)
                {
                    kvp.Value.Counter.Dispose();
                }
            }
        }

        public GCInfoStats GetStats()
        {
            if (m_Error == true)
            {
                return null;
            }

            try
            {
                // All values come from one call, but each counter is sampled separately, so they
                // are not read at a single instant. The float results are truncated to long for
                // every statistic except the percentage.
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
                    AllocatedBytesPerSec = (long)GetCounterValue(GCCounterName.AllocatedBytesPerSec),
                };
            }
            catch (Exception ex)
            {
                m_Error = true;
                LastError = ex;
                return null;
            }
        }

        /// <summary>
        /// CounterSample.Calculate works from the previous and the new sample. For rate counters
        /// such as allocated bytes per second, it divides the change by the time between them, so
        /// each call measures the period since the previous call for that counter.
        /// </summary>
        private float GetCounterValue(GCCounterName counterName)
        {
            GCMeterCounter counterData = m_Counters[counterName];
            CounterSample old = counterData.LastSample;
            CounterSample nw = counterData.Counter.NextSample();
            // Storing the new sample makes it the baseline for the next call.
            counterData.LastSample = nw;
            return CounterSample.Calculate(old, nw);
        }

        private class GCMeterCounter
        {
            public PerformanceCounter Counter;
            public CounterSample LastSample;
            public GCMeterCounter(PerformanceCounter counter)
            {
                Counter = counter;
                // Taking a first sample here gives the first GetStats call a baseline to compare
                // against.
                LastSample = Counter.NextSample();
            }
        }
    }

    public static class PerfCounterUtils
    {
        private static string m_CurrentInstanceName;
        public static string CurrentInstanceName
        {
            get
            {
                // A null result is not cached, so a failed lookup is retried on each access.
                if (m_CurrentInstanceName == null)
                {
                    m_CurrentInstanceName = GetProcessInstanceName(Process.GetCurrentProcess().Id);
                }
                return m_CurrentInstanceName;
            }
        }

        /// <summary>
        /// Runs the lookup ahead of time by reading the property and discarding the result.
        /// </summary>
        public static void Init()
        {
            _ = CurrentInstanceName;
        }

        /// <summary>
        /// Attempts to find the _instance_ given a process's PID
        /// </summary>
        /// <param name="pid">the PID of the process to find</param>
        /// <returns>a performance counter instance name for this process</returns>
        private static string GetProcessInstanceName(int pid)
        {
            // get the list of process instances from the performance counter
            PerformanceCounterCategory cat = new PerformanceCounterCategory("Process");
            // Lists every instance in the Process category. Each instance's process ID counter is
            // then read and compared below.
            string[] instances = cat.GetInstanceNames();

            // loop through all instances
            foreach (string instance in instances)
            {
                // open the counter for the instance/pid
                using (PerformanceCounter cnt = new PerformanceCounter("Process", "ID Process", instance, true))
                {
                    // RawValue of the ID Process counter holds that instance's process ID.
                    int val = (int)cnt.RawValue;

                    if (val == pid)
                    {
                        return instance;
                    }
                }
            }

            return null;
        }
    }
}
