/*
 * Runs periodic items on a MultipleThreadWorkerQueue whose processor is this class. A timer, first
 * firing 2 s after construction and then every kickPeriod, adds to the work queue each registered
 * item that is due and not already queued. When an item finishes, Process sets its next due time
 * from the item's own interval and clears its queued mark. The lock on the scheduling list guards
 * both the scheduling list and the removal list. An item removed while queued or running is kept
 * in the removal list until its run ends, and WaitForFinish polls that list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Diagnostics;
using RALROVO.Core.Logging;
using System.Threading.Tasks;

namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// An item processed periodically
    /// </summary>
    public interface IPeriodicalItem<T>
    {
        void Process();

        /// <summary>
        /// Interval read after each run and added to the current UTC time to get the next due time.
        /// </summary>
        TimeSpan NextScheduling { get; }
    }

    /// <summary>
    /// A periodical scheduler of periodical items via a multi-thread work queue
    /// which will be processed immediatelly
    /// </summary>
    public class PeriodicalFillerOfMultipleTwq<T> : IMultipleThreadWorkerProcessor<PeriodicalFillerOfMultipleTwq<T>.SchedulableItem>
    {
        /// <summary>
        /// Wraps a registered item. Scheduled is true from when the item is added to the work queue
        /// until Process finishes it; NextScheduling starts at DateTime.MinValue, so a new item is
        /// due at the first fill.
        /// </summary>
        private class SchedulableItem {
            public IPeriodicalItem<T> PeriodicalItem;
            public bool Scheduled;
            public DateTime NextScheduling;
            public SchedulableItem(IPeriodicalItem<T> item)
            {
                if (item == null)
                {
                    throw new ArgumentNullException("item");
                }
                PeriodicalItem = item;
                Scheduled = false;
                NextScheduling = DateTime.MinValue;
            }
        }

        private RalrovoTraceSource m_TraceSource;
        private volatile bool m_FillingIsRunning;
        private Timer m_Timer;
        private MultipleThreadWorkerQueue<SchedulableItem> m_Queue;
        private List<SchedulableItem> m_ItemsToBeScheduled_ReqOwnLock;
        private List<SchedulableItem> m_ToBeRemovedItems_ReqItemsLock;
        /// <summary>
        /// Used only by WaitForFinish for its 100 ms polling delays.
        /// </summary>
        AsyncSleep m_AsyncSleep = new AsyncSleep(TimeSpan.FromMilliseconds(100));

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="kickPeriod">The period of timer</param>
        public PeriodicalFillerOfMultipleTwq(TimeSpan kickPeriod, int maxThreads, RalrovoTraceSource traceSource)
        {
            if (kickPeriod <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("kickPeriod");
            }

            m_TraceSource = traceSource;
            m_ItemsToBeScheduled_ReqOwnLock = new List<SchedulableItem>();
            m_ToBeRemovedItems_ReqItemsLock = new List<SchedulableItem>();
            m_Queue = new MultipleThreadWorkerQueue<SchedulableItem>(this, maxThreads, traceSource);
            m_FillingIsRunning = false;
            // The first fill runs 2 s after construction; after that, one runs every kickPeriod.
            m_Timer = new Timer(ExecuteFilling, null, TimeSpan.FromSeconds(2) , kickPeriod);
        }

        /// <summary>
        /// Filling of queue (called by timer)
        /// </summary>
        /// <param name="state">not used</param>
        private void ExecuteFilling(object state)
        {
            try
            {
                var now = DateTime.UtcNow;

                // Timer callbacks can overlap when a fill takes longer than kickPeriod; this lock
                // runs them one after another.
                lock (m_ItemsToBeScheduled_ReqOwnLock)
                {
                    if (!m_FillingIsRunning)
                    {
                        m_FillingIsRunning = true;
                    }
                    else
                    {
                        return;
                    }
                    if (m_ItemsToBeScheduled_ReqOwnLock.Count > 0)
                    {
                        for (int i = 0; i < m_ItemsToBeScheduled_ReqOwnLock.Count; i++)
                        {
                            // The Scheduled check keeps an item from being queued twice. Example:
                            // kickPeriod 1 s and a run that takes 3 s; the fills during those 3 s
                            // skip the item.
                            if (!m_ItemsToBeScheduled_ReqOwnLock[i].Scheduled &&
                                m_ItemsToBeScheduled_ReqOwnLock[i].NextScheduling <= now)
                            {
                                // Called while holding the list lock, and Add then takes the work
                                // queue's own lock, so the locks are taken in the order list, then
                                // queue.
                                m_Queue.Add(m_ItemsToBeScheduled_ReqOwnLock[i]);
                                m_ItemsToBeScheduled_ReqOwnLock[i].Scheduled = true;
                            }
                        }
                    }
                }
            }
            finally
            {
                m_FillingIsRunning = false;
            }
        }

        /// <summary>
        /// Add item for scheduling
        /// </summary>
        /// <param name="item">Item to schedule</param>
        public void AddForScheduling(IPeriodicalItem<T> item)
        {
            lock (m_ItemsToBeScheduled_ReqOwnLock)
            {
                // Interface operands are compared by reference, so the same instance is registered
                // only once and a second call does nothing.
                if (m_ItemsToBeScheduled_ReqOwnLock.FindIndex(i => (i.PeriodicalItem == item)) < 0)
                {
                    m_ItemsToBeScheduled_ReqOwnLock.Add(new SchedulableItem(item));
                }
            }
        }

        /// <summary>
        /// Remove item from scheduling
        /// </summary>
        /// <param name="item">Item to remove</param>
        public void RemoveFromScheduling(IPeriodicalItem<T> item)
        {
            lock (m_ItemsToBeScheduled_ReqOwnLock)
            {
                var idx = m_ItemsToBeScheduled_ReqOwnLock.FindIndex(i => (i.PeriodicalItem == item));
                if (idx >= 0)
                {
                    var node = m_ItemsToBeScheduled_ReqOwnLock[idx];
                    // A queued or running item cannot be taken back from the work queue. It is
                    // recorded here so that WaitForFinish can wait for its run to end. Removing it
                    // from the list below stops any further scheduling.
                    if (node.Scheduled)
                    {
                        m_ToBeRemovedItems_ReqItemsLock.Add(node);
                    }
                    m_ItemsToBeScheduled_ReqOwnLock.RemoveAt(idx);
                }
            }
        }

        /// <summary>
        /// Returns once the item is not in the removal list. That happens at once if it was never
        /// queued, and otherwise after Process has finished its current run. Checks again about
        /// every 100 ms.
        /// </summary>
        public async Task WaitForFinish(IPeriodicalItem<T> item)
        {
            AsyncSleep.Sleeper sleeper = null;
            while (true)
            {
                lock (m_ItemsToBeScheduled_ReqOwnLock)
                {
                    if (m_ToBeRemovedItems_ReqItemsLock.FindIndex(i => (i.PeriodicalItem == item)) < 0)
                    {
                        break;
                    }
                }

                if (sleeper == null)
                {
                    // Created on the first wait only and reused for every later wait of this call.
                    sleeper = new AsyncSleep.Sleeper();
                }
                await m_AsyncSleep.Sleep(sleeper, 100);
            }
        }

        public void Stop()
        {
            // Waits for running items to finish before disposing the timer. Fills that run
            // meanwhile still enqueue, but the stopped queue starts no workers for them.
            m_Queue.Stop(true);
            m_Timer.Dispose();
            m_AsyncSleep.Dispose();
        }

        /// <summary>
        /// Exceptions from the item are logged and not rethrown. The finally block reschedules the
        /// item either way and clears any removal record.
        /// </summary>
        void IMultipleThreadWorkerProcessor<SchedulableItem>.Process(SchedulableItem item)
        {
            try
            {    
                item.PeriodicalItem.Process();
            }
            catch(Exception exc)
            {
                 RalrovoTraceSource.TraceEvent(m_TraceSource, TraceEventType.Critical, 0, "Error during processing of item in the PeriodicalFillerOfMultipleTwq.", exc.ToString());  
            }
            finally
            {
                lock (m_ItemsToBeScheduled_ReqOwnLock)
                {
                    // The interval counts from the end of the run, and the actual start waits for
                    // the next fill. Example: interval 5 s, kickPeriod 1 s, run ends at t=0.3 s;
                    // the item is due at 5.3 s and is queued by the first fill at or after that.
                    item.NextScheduling = DateTime.UtcNow + item.PeriodicalItem.NextScheduling;
                    item.Scheduled = false;
                    // Removes the pending removal record so that a waiting WaitForFinish sees the
                    // run as finished.
                    if (m_ToBeRemovedItems_ReqItemsLock.Count > 0)
                    {
                        var ii = m_ToBeRemovedItems_ReqItemsLock.FindIndex(i => (i.PeriodicalItem == item.PeriodicalItem));
                        if (ii >= 0)
                        {
                            m_ToBeRemovedItems_ReqItemsLock.RemoveAt(ii);
                        }
                    }
                }
            }
        }
    }
}
