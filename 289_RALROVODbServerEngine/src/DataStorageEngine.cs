/*
 * Moves queued work items from a WorkDistributionUnit into an IDataStorage using two timer-driven
 * drain loops, one for normal queues and one for priority queues. Each run walks every configured
 * queue index and repeatedly fetches batches into a reused list and hands them to
 * ProcessData_ThreadSafe until a fetch comes back empty. A per-loop Executing flag stops two runs
 * of the same loop from overlapping. The calls go in the order Start, SetStopRequest, Join; Join
 * runs a last drain and shuts the storage down.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RALROVO.Db.Server.DataStorage;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.Engine
{
    class DataStorageEngine
    {
        #region engine internals

        /// <summary>
        /// Per-loop state shared by timer callbacks, thread-pool runs from SignalNewWorkItem, and
        /// Join.
        /// </summary>
        class TimerExecutionState
        {
            internal TimerExecutionState(int itemsInitialCapacity, bool priorityQueue)
            {
                Items = new List<WorkItem>(itemsInitialCapacity);
                PriorityQueue = priorityQueue;
            }

            internal Timer Timer;
            internal volatile bool Executing;
            internal readonly bool PriorityQueue;
            /// <summary>
            /// One list reused for every batch; it is cleared after each batch, even when
            /// processing throws.
            /// </summary>
            internal List<WorkItem> Items;
        }

        #endregion

        int[] m_DistributionQueueIndexes;
        WorkDistributionUnit m_DistributionUnit;
        IDataStorage m_DataStorage;

        TimerExecutionState m_NormalQueueState;
        TimerExecutionState m_PriorityQueueState;

        public DataStorageEngine(WorkDistributionUnit distributionUnit, int[] distributionQueueIndexes, IDataStorage dataStorage)
        {
            if (distributionUnit == null) throw new ArgumentNullException("distributionUnit");
            if (distributionQueueIndexes == null) throw new ArgumentNullException("distributionQueueIndexes");
            if (distributionQueueIndexes.Length == 0) throw new ArgumentException("distributionQueueIndexes must contain at least one item");
            if (dataStorage == null) throw new ArgumentNullException("dataStorage");

            m_DistributionUnit = distributionUnit;
            m_DistributionQueueIndexes = distributionQueueIndexes;
            m_DataStorage = dataStorage;
            m_NormalQueueState = new TimerExecutionState(1000, false);
            m_PriorityQueueState = new TimerExecutionState(10, true);
        }

        void TimerExecution(Object state)
        {
            TimerExecutionState executionState = state as TimerExecutionState;

            // The flag is checked and set under a lock on the Timer, which Start must have
            // assigned. A second caller returns at once instead of waiting, leaving the work to
            // the run in progress.
            lock (executionState.Timer)
            {
                if (executionState.Executing) return;
                executionState.Executing = true;
            }

            try
            {
                for (Int32 queueIndex = 0; queueIndex < m_DistributionQueueIndexes.Length; queueIndex++)
                {
                    while (true)
                    {
                        bool notEmpty;
                        try
                        {
                            // At most 1000 items per fetch; if the unit hands back 1000, 1000 and
                            // then 500 items, a fourth, empty fetch ends this queue index.
                            m_DistributionUnit.GetWorkItems(executionState.PriorityQueue, m_DistributionQueueIndexes[queueIndex], executionState.Items, 1000);
                            if (executionState.Items.Count > 0)
                            {
                                m_DataStorage.ProcessData_ThreadSafe(executionState.Items, m_DistributionUnit);
                            }
                        }
                        finally
                        {
                            // Computed before the list is cleared; if processing throws, the
                            // exception skips the remaining indexes for this run and is logged
                            // below.
                            notEmpty = executionState.Items.Count > 0;
                            executionState.Items.Clear();
                        }
                        if (notEmpty) continue;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DataStorage engine error: {0}", e.ToString());
            }
            finally
            {
                // Reset in finally so that a failed run does not block every later run.
                executionState.Executing = false;
            }
        }

        #region Interface

        internal void Start()
        {
            // Both loops first fire after 2 seconds; normal queues are then drained every 500 ms
            // and priority queues every 100 ms.
            m_NormalQueueState.Timer = new Timer(TimerExecution, m_NormalQueueState, 2000, 500);
            m_PriorityQueueState.Timer = new Timer(TimerExecution, m_PriorityQueueState, 2000, 100);
        }

        internal void SetStopRequest()
        {
            // Stops further ticks only; a run already under way finishes on its own.
            m_NormalQueueState.Timer.Change(Timeout.Infinite, Timeout.Infinite);
            m_PriorityQueueState.Timer.Change(Timeout.Infinite, Timeout.Infinite);
        }
        
        internal void Join()
        {
            // wait for next timer invocation
            using (AutoResetEvent ar = new AutoResetEvent(false))
            {
                // Timer.Dispose(WaitHandle) signals the event once the timer is disposed, so one
                // auto-reset event is reused for both timers in turn.
                m_NormalQueueState.Timer.Dispose(ar);
                ar.WaitOne();
                m_PriorityQueueState.Timer.Dispose(ar);
                ar.WaitOne();
            }

            // Final drains on the calling thread. TimerExecution returns at once if another thread
            // is mid-drain, so the spin first lets any priority run, such as one queued by
            // SignalNewWorkItem, finish.
            TimerExecution(m_NormalQueueState);
            SpinWait.SpinUntil(() => !m_PriorityQueueState.Executing);
            TimerExecution(m_PriorityQueueState);
            SpinWait.SpinUntil(() => !m_PriorityQueueState.Executing);

            // Checks both the normal and the priority queue at every index; leftovers are only
            // logged, and shutdown goes ahead.
            bool allQueuesEmpty = true;
            for (int queueIndex = 0; queueIndex < m_DistributionQueueIndexes.Length; queueIndex++)
            {
                if (!m_DistributionUnit.QueueEmpty(false, m_DistributionQueueIndexes[queueIndex])) allQueuesEmpty = false;
                if (!m_DistributionUnit.QueueEmpty(true, m_DistributionQueueIndexes[queueIndex])) allQueuesEmpty = false;
            }

            if (!allQueuesEmpty)
            {
                RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "All queues are not empty");
            }

            RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Shutting down associated data storage...");
            m_DataStorage.Shutdown();
            RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Associated data storage shut down");
        }

        internal void MaintenanceKick(DateTime utcNow)
        {
            m_DataStorage.MaintenanceKick(utcNow, ServerImplementation.ServerMonitoringValues);
        }

        /// <summary>
        /// Only priority work starts an immediate drain on the thread pool; normal items wait for
        /// the next 500 ms tick.
        /// </summary>
        internal void SignalNewWorkItem(bool priorityQueue)
        {
            if (priorityQueue)
            {
                ThreadPool.QueueUserWorkItem(TimerExecution, m_PriorityQueueState);
            }
        }

        #endregion
        public override string ToString()
        {
            return "Async in-proc";
        }

    }
}
