/*
 * Single shared timer that records nested start and stop times of named steps under a parent key.
 * When the parent closes and it ran longer than its configured gate, the timer writes the parent's
 * step log as a warning. Init must run with a non-null logger factory before Start, Stop or
 * StopWholeParent, since those read the config it stores. Callers open steps with Start, close
 * them with Stop and finish with StopWholeParent, which removes the parent entry, while a counter
 * there periodically sweeps parents left open too long.
 */
using RALROVO.Domain2.Shared.Config;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Domain2.Shared.DebugDiagnostic
{
    public class TimePerformanceVer2
    {
        /// <summary>
        /// Per-parent state: open step keys with their start times, plus an ordered text log of
        /// every start and stop that outlives the steps it describes.
        /// </summary>
        private class Operation
        {
            private Dictionary<string, DateTime> m_OperationStart; // key + time
            /// <summary>
            /// Order of the currently open keys. A key's index here sets the dash depth of its log
            /// lines, and the duplicate and existence checks use this list.
            /// </summary>
            private List<string> m_OperationKeys; // keys in order, just for debug
            private List<string> m_OperationLog; // log after removing key with proper order

            public string ParentKey { get; private set; }

            public DateTime ParentKeyStart { get; private set; }

            public Operation(string parentKey, DateTime start)
            {
                ParentKey = parentKey;
                ParentKeyStart = start;
                m_OperationStart = new Dictionary<string, DateTime>();
                m_OperationKeys = new List<string>();
                m_OperationLog = new List<string>();
            }

            /// <summary>
            /// Rejects a key that is already open under this parent and returns false; a stopped
            /// key can start again because Stop removes it.
            /// </summary>
            public bool AddStartOperation(string operationKey, DateTime start, string additionalInfo)
            {
                if (m_OperationKeys.Contains(operationKey))
                {
                    return false;
                }

                m_OperationStart.Add(operationKey, start);
                m_OperationKeys.Add(operationKey);
                // The dash count is the key's position among open keys plus one; e.g. with only
                // "a" open, starting "b" writes "--".
                m_OperationLog.Add(new String('-', m_OperationKeys.IndexOf(operationKey) + 1) + " START (" + operationKey + "), time=" + start.ToString("hh:mm:ss.fff") + ", info:" + additionalInfo);

                return true;
            }

            /// <summary>
            /// Returns false for a key that is not open, including one already stopped; otherwise
            /// it logs the duration since that key's start and closes the key.
            /// </summary>
            public bool AddStopOperation(string operationKey, DateTime stop, string additionalInfo)
            {
                if (!m_OperationKeys.Contains(operationKey))
                {
                    return false;
                }

                m_OperationLog.Add(String.Format("{0} STOP  ({1}), time={2}, duration: {3} ms, info:{4}",
                    new String('-', m_OperationKeys.IndexOf(operationKey) + 1),
                    operationKey,
                    stop.ToString("hh:mm:ss.fff"),
                    (stop - m_OperationStart[operationKey]).TotalMilliseconds,
                    additionalInfo));

                // Removing the key shifts later open keys down one index, so their stop lines can
                // show fewer dashes than their start lines.
                m_OperationKeys.Remove(operationKey);
                m_OperationStart.Remove(operationKey);

                return true;
            }

            public string GetOperationFullLog(string separator)
            {
                return String.Join(Environment.NewLine, m_OperationLog);
            }

            public void ClearAllData()
            {
                m_OperationStart.Clear();
                m_OperationKeys.Clear();
                m_OperationLog.Clear();
            }
        }

        private static TimePerformanceVer2 m_instance = new TimePerformanceVer2();

        private ILogger m_Logger;
        private TimePerfVer2Config m_Config;
        private Dictionary<string, Operation> m_Operations;
        private object m_OperationsLock;
        private TimeSpan m_MaxOperationDuration;

        // cleanup
        private int i;

        private DateTime m_Created;

        /// <summary>
        /// Turns true once StartDelay has passed since m_Created and is never reset; until then no
        /// gate warnings are written.
        /// </summary>
        private bool m_PassToOutputByCreated;

        private TimePerformanceVer2()
        {
            m_Operations = new Dictionary<string, Operation>();
            m_OperationsLock = new Object();
            m_MaxOperationDuration = new TimeSpan(0, 10, 0); // 10 min
            m_Created = DateTime.UtcNow;
            m_PassToOutputByCreated = false;
        }

        public static TimePerformanceVer2 GetInstance
        {
            get
            {
                return m_instance;
            }
        }

        /// <summary>
        /// With a null factory nothing is stored, and both the logger and the config stay unset.
        /// </summary>
        public void Init(ILoggerFactory loggerFactory, TimePerfVer2Config config)
        {
            if (loggerFactory != null)
            {
                m_Logger = loggerFactory.CreateLogger<TimePerformanceVer2>();
                m_Config = config;
            }
        }

        /// <summary>
        /// The first Start for a parent creates its entry, and that moment becomes the parent start
        /// time used by the gate check.
        /// </summary>
        public void Start(string parent, string key, string additionalInfo = null, bool isRating = false)
        {
            if (String.IsNullOrEmpty(parent) || String.IsNullOrEmpty(key))
            {
                return;
            }

            // Only parents beginning with some KeyTimeGates key are tracked; e.g. gate key "X"
            // covers parent "X1" but not "Y1". Rating steps also need EnabledRatingDiag.
            if (m_Config.Enabled == false || isRating && !m_Config.EnabledRatingDiag || !m_Config.KeyTimeGates.Keys.Any(x => parent.StartsWith(x)))
            {
                return;
            }

            lock (m_OperationsLock)
            {
                DateTime now = DateTime.UtcNow;
                if (!m_Operations.ContainsKey(parent))
                {
                    m_Operations.Add(parent, new Operation(parent, now));
                }

                if (!m_Operations[parent].AddStartOperation(key, now, additionalInfo))
                {
                    m_Logger?.LogError("Key " + key + " already exists for parent " + parent);
                }
            }
        }

        public void Stop(string parent, string key, string additionalInfo = null, bool isRating = false)
        {
            if (String.IsNullOrEmpty(parent) || String.IsNullOrEmpty(key))
            {
                return;
            }

            if (m_Config.Enabled == false || isRating && !m_Config.EnabledRatingDiag || !m_Config.KeyTimeGates.Keys.Any(x => parent.StartsWith(x)))
            {
                return;
            }

            lock (m_OperationsLock)
            {
                // Stop never creates or removes a parent; an unknown parent is logged and ignored.
                if (!m_Operations.ContainsKey(parent))
                {
                    m_Logger?.LogError("Parent doesn't exist: " + parent);
                    return;
                }

                DateTime now = DateTime.UtcNow;

                if (!m_Operations[parent].AddStopOperation(key, now, additionalInfo))
                {
                    m_Logger?.LogError("Key " + key + " does not exists for parent " + parent);
                }
            }
        }

        /// <summary>
        /// Once the start delay has passed, compares the parent's age with the first matching gate
        /// and logs a warning when the gate is exceeded; it then drops the parent's data whether or
        /// not a warning was written.
        /// </summary>
        public void StopWholeParent(string parent, Func<string> getOtherInfoWhenWriteToLog, bool shouldParentExists = true)
        {
            if (String.IsNullOrEmpty(parent))
            {
                return;
            }

            if (m_Config.Enabled == false || !m_Config.KeyTimeGates.Keys.Any(x => parent.StartsWith(x)))
            {
                return;
            }

            if (m_PassToOutputByCreated == false)
            {
                // E.g. with the default 2-minute StartDelay, a call 3 minutes after m_Created sets
                // the flag.
                m_PassToOutputByCreated = (DateTime.UtcNow - m_Created) > m_Config.StartDelay;
            }

            lock (m_OperationsLock)
            {
                if (!m_Operations.ContainsKey(parent))
                {
                    if (shouldParentExists)
                    {
                        m_Logger?.LogError("Parent doesn't exist: " + parent);
                    }

                    return;
                }

                Operation operation = m_Operations[parent];

                if (m_PassToOutputByCreated)
                {
                    // When several gate keys prefix the parent, First takes whichever comes first
                    // in the dictionary's enumeration, which need not be the longest match.
                    uint ms = m_Config.KeyTimeGates.First(x => parent.StartsWith(x.Key)).Value;
                    // E.g. a 500 ms gate and a parent started 700 ms ago give 500 < 700, so a
                    // warning is written; the info callback runs only in that case.
                    if (ms < (DateTime.UtcNow - operation.ParentKeyStart).TotalMilliseconds)
                    {
                        m_Logger?.LogWarning(String.Format("Parent {0} duration more than {1}ms{2}{3}{4}Request:{5}",
                            parent,
                            ms,
                            Environment.NewLine,
                            operation.GetOperationFullLog(Environment.NewLine),
                            Environment.NewLine,
                            getOtherInfoWhenWriteToLog.Invoke()));
                    }
                }

                // The data is cleared and removed even when no warning was written, so a later
                // Start with the same parent begins a fresh entry.
                operation.ClearAllData();
                m_Operations.Remove(parent);

                // cleanup
                i++;
                // The counter rises once for each closed parent, so the sweep runs on every
                // 10001st close; with no closes, stale parents stay in the map.
                if (i > 10000)
                {
                    DateTime now = DateTime.UtcNow;
                    // ToArray snapshots the stale entries first, because removing from a
                    // Dictionary while enumerating it throws.
                    foreach (Operation op in m_Operations.Values.Where(x => now - x.ParentKeyStart > m_MaxOperationDuration).ToArray())
                    {
                        m_Logger?.LogError(String.Format("Parent {0} was not closed in {1} minutes", op.ParentKey, m_MaxOperationDuration.Minutes));
                        m_Logger?.LogWarning("Parent " + op.ParentKey + " registered operations:" + Environment.NewLine + op.GetOperationFullLog(Environment.NewLine) + Environment.NewLine);
                        op.ClearAllData();
                        m_Operations.Remove(op.ParentKey);
                    }

                    i = 0;
                }
            }
        }
    }
}
