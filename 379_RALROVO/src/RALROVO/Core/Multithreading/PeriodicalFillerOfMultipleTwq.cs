/*
 * Keeps a list of periodical items and, on a timer that first fires after two seconds and then
 * every kickPeriod, moves each item that is due and not already queued into a
 * MultipleThreadWorkerQueue, which calls back into Process on worker threads. Process runs the
 * wrapped item, then sets its next due time and clears its Scheduled flag, so an item is never
 * queued twice at once. Both lists are guarded by the lock on m_ItemsToBeScheduled_ReqOwnLock.
 * RemoveFromScheduling drops an item at once; if it was queued, it is also kept as a pending
 * removal until its run ends, and WaitForFinish polls for that.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using RALROVO.Core.Logging;

namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// Universal class which periodically fills the in-memory structure of TWQ. The periodical items are added to this object which then
    /// periodically puts them to TWQ anytime they should be triggered again. In this way TWQ is not filled with too many items which
    /// would reduce performance.
    /// 
    /// Do not put duration-long operations to SchedulableItem.Process method! This would block other schedulable items to be executed
    /// when processing of their Process method copy themselves to the TWQ. Therefore control the time of periodical items yourself.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PeriodicalFillerOfMultipleTwq<T> : IMultipleThreadWorkerProcessor<PeriodicalFillerOfMultipleTwq<T>.SchedulableItem>
    {
        private RalrovoTraceSource m_TraceSource;
        /// <summary>
        /// Volatile because timer callbacks run on pool threads and can overlap when a filling pass
        /// outlasts kickPeriod.
        /// </summary>
        private volatile bool m_FillingIsRunning;
        private Timer m_Timer;
        private MultipleThreadWorkerQueue<SchedulableItem> m_Queue;
        private List<SchedulableItem> m_ItemsToBeScheduled_ReqOwnLock;
        /// <summary>
        /// Holds items that were removed while queued or running; Process deletes an item's entry
        /// when that run ends.
        /// </summary>
        private List<SchedulableItem> m_ToBeRemovedItems_ReqItemsLock;
        /// <summary>
        /// Shared sleeper for WaitForFinish polling; it is disposed in Stop.
        /// </summary>
        private AsyncSleep m_AsyncSleep = new AsyncSleep(TimeSpan.FromMilliseconds(100));


        public PeriodicalFillerOfMultipleTwq(TimeSpan kickPeriod, int maxThreads, RalrovoTraceSource traceSource)
        {
            // Zero or a negative period is rejected, so the timer always has a positive interval.
            if (kickPeriod <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("kickPeriod");
            }


            m_TraceSource = traceSource;

            m_ItemsToBeScheduled_ReqOwnLock = new List<SchedulableItem>();
            m_ToBeRemovedItems_ReqItemsLock = new List<SchedulableItem>();
            m_Queue = new MultipleThreadWorkerQueue<SchedulableItem>(this, maxThreads, traceSource);

            m_FillingIsRunning = false;

            m_Timer = new Timer(ExecuteFilling, null, TimeSpan.FromSeconds(2), kickPeriod);
        }


        private void ExecuteFilling(object state)
        {
            try
            {
                // Read once before the lock so that every item in one pass is compared against the
                // same instant.
                DateTime utcNow = DateTime.UtcNow;

                lock (m_ItemsToBeScheduled_ReqOwnLock)
                {
                    // A second overlapping callback returns here without filling.
                    if (m_FillingIsRunning == false)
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
                            // Example: an item with NextScheduling 10:00:05 and Scheduled false is
                            // queued by a tick at 10:00:06; a new item has MinValue and is queued
                            // on the first tick.
                            if (m_ItemsToBeScheduled_ReqOwnLock[i].Scheduled == false && m_ItemsToBeScheduled_ReqOwnLock[i].NextScheduling <= utcNow)
                            {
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


        public void AddForScheduling(IPeriodicalItem<T> item)
        {
            lock (m_ItemsToBeScheduled_ReqOwnLock)
            {
                // Comparison is by reference on the interface, so adding the same item twice keeps
                // one entry.
                if (m_ItemsToBeScheduled_ReqOwnLock.FindIndex(i => i.PeriodicalItem == item) == -1)
                {
                    m_ItemsToBeScheduled_ReqOwnLock.Add(new SchedulableItem(item));
                }
            }
        }


        public void RemoveFromScheduling(IPeriodicalItem<T> item)
        {
            lock (m_ItemsToBeScheduled_ReqOwnLock)
            {
                int index = m_ItemsToBeScheduled_ReqOwnLock.FindIndex(i => i.PeriodicalItem == item);
                if (index >= 0)
                {
                    SchedulableItem sitem = m_ItemsToBeScheduled_ReqOwnLock[index];
                    // A queued item will still be processed, so recording it lets WaitForFinish
                    // wait for that run to end.
                    if (sitem.Scheduled)
                    {
                        m_ToBeRemovedItems_ReqItemsLock.Add(sitem);
                    }

                    // Removing it now means no later filling pass queues it again, even though
                    // Process still updates its times.
                    m_ItemsToBeScheduled_ReqOwnLock.RemoveAt(index);
                }
            }
        }


        /// <summary>
        /// Completes only once no pending-removal entry refers to item; it returns at once if the
        /// item was not queued when removed.
        /// </summary>
        public async Task WaitForFinish(IPeriodicalItem<T> item)
        {
            AsyncSleep.Sleeper waitSleeper = null;

            while (true)
            {
                lock (m_ItemsToBeScheduled_ReqOwnLock)
                {
                    if (m_ToBeRemovedItems_ReqItemsLock.FindIndex(i => i.PeriodicalItem == item) < 0)
                    {
                        break;
                    }
                }

                if (waitSleeper == null)
                {
                    waitSleeper = new AsyncSleep.Sleeper();
                }

                await m_AsyncSleep.Sleep(waitSleeper, 100);
            }
        }


        public void Stop()
        {
            m_Queue.Stop(true);

            using (AutoResetEvent handle = new AutoResetEvent(false))
            {
                m_Timer.Dispose(handle);
            }

            m_AsyncSleep.Dispose();
        }


        /// <summary>
        /// Exceptions from the item are logged and not rethrown, and the finally block always
        /// reschedules the item.
        /// </summary>
        void IMultipleThreadWorkerProcessor<SchedulableItem>.Process(SchedulableItem item)
        {
            try
            {
                item.PeriodicalItem.Process();
            }
            catch (Exception e)
            {
                RalrovoTraceSource.TraceEvent(m_TraceSource, System.Diagnostics.TraceEventType.Error, 0, "Error during processing of item in the PeriodicalFillerOfMultipleTwq.", e.ToString());
            }
            finally
            {
                lock (m_ItemsToBeScheduled_ReqOwnLock)
                {
                    // Example: a run ending at 12:00:00 with a 30 second NextScheduling makes the
                    // item due at 12:00:30; the interval counts from the end of the run, so a long
                    // run delays the next one.
                    item.NextScheduling = DateTime.UtcNow + item.PeriodicalItem.NextScheduling;
                    item.Scheduled = false;

                    if (m_ToBeRemovedItems_ReqItemsLock.Count > 0)
                    {
                        // Clears one pending removal so WaitForFinish for this item can return.
                        int index = m_ToBeRemovedItems_ReqItemsLock.FindIndex(i => i.PeriodicalItem == item.PeriodicalItem);
                        if (index >= 0)
                        {
                            m_ToBeRemovedItems_ReqItemsLock.RemoveAt(index);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Scheduling state for one periodical item; in this class its fields are changed only
        /// under the lock on the scheduling list.
        /// </summary>
        private class SchedulableItem
        {
            public IPeriodicalItem<T> PeriodicalItem;
            public bool Scheduled;
            public DateTime NextScheduling;


            public SchedulableItem(IPeriodicalItem<T> item)
            {
                if (item == null)
                {
                    throw new ArgumentNullException("item");
                }

                this.PeriodicalItem = item;
                this.Scheduled = false;
                // MinValue makes a new item due on the first filling pass.
                this.NextScheduling = DateTime.MinValue;
            }
        }
    }
}
