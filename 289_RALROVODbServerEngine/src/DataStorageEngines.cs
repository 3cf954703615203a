/*
 * Keeps a list of storage engines and passes start, stop, maintenance and new-work signals to each
 * of them. Stop works in two passes: it sends every engine its stop request first and joins them
 * only afterwards, so all timers are halted before any engine's final drain. Stop logs a failure
 * in one engine and carries on with the rest. Start, MaintenanceKick and SignalNewWorkItem have no
 * such handling, so an exception ends their loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.Engine
{
    class DataStorageEngines
    {
        List<DataStorageEngine> m_Engines;

        public DataStorageEngines()
        {
            m_Engines = new List<DataStorageEngine>();
        }

        public void Add(DataStorageEngine dataStorage)
        {
            m_Engines.Add(dataStorage);
        }

        public void Start()
        {
            foreach (var ds in m_Engines)
            {
                ds.Start();
            }
        }

        /// <summary>
        /// The first pass only halts timers; the second calls Join, which drains the queues and
        /// shuts the storage down, so a join failure leaves later engines unaffected.
        /// </summary>
        public void Stop()
        {
            foreach (var ds in m_Engines)
            {
                try
                {
                    RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Sending stop signal to storage engine \"{0}\"", ds.ToString());
                    ds.SetStopRequest();
                    RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Stop signal sent to storage engine \"{0}\"", ds.ToString());
                }
                catch (Exception e)
                {
                    RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Problem while signalling stop to data storage engine - {0}", e.ToString());
                }
            }

            foreach (var ds in m_Engines)
            {
                try
                {
                    RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Joining storage engine \"{0}\"", ds.ToString());
                    ds.Join();
                    RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Join of storage engine \"{0}\" successful", ds.ToString());
                }
                catch (Exception e)
                {
                    RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Problem while joining data storage engine - {0}", e.ToString());
                }
            }
        }

        internal void MaintenanceKick(DateTime utcNow)
        {
            foreach (var ds in m_Engines)
            {
                ds.MaintenanceKick(utcNow);
            }
        }

        /// <summary>
        /// Passed to every engine, so each engine whose priority flag is set queues its own drain.
        /// </summary>
        internal void SignalNewWorkItem(bool priorityQueue)
        {
            foreach (var ds in m_Engines)
            {
                ds.SignalNewWorkItem(priorityQueue);
            }
        }
    }
}
