/*
 * Feeds periodical items into a MultipleThreadWorkerQueue and acts as that queue's processor.
 * Items registered with AddForScheduling are wrapped in SchedulableItem. Each filling pass queues
 * the items that are due and not already queued, and marks them Scheduled so later passes skip
 * them. RemoveFromScheduling drops an item from the schedule; if the item was queued, it is also
 * recorded on a removal list that WaitForFinish polls. The schedule list's lock also guards the
 * removal list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Extensions.Logging;


namespace RALROVO.Core.Multithreading
{
    public partial class PeriodicalFillerOfMultipleTwq<T> : IMultipleThreadWorkerProcessor<PeriodicalFillerOfMultipleTwq<T>.SchedulableItem>
    {
        /// <summary>
        /// Per-item schedule state. Scheduled is true once the item has been handed to the worker
        /// queue. NextScheduling is the UTC time from which the item may be queued.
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
                PeriodicalItem = item;
                Scheduled = false;
                // MinValue makes a new item due on the first filling pass.
                NextScheduling = DateTime.MinValue;
            }
        }

        private ILoggerFactory m_LoggerFactory;
        private Microsoft.Extensions.Logging.ILogger m_Logger;

        private volatile bool m_FillingIsRunning;

        private Timer m_Timer;
        private MultipleThreadWorkerQueue<SchedulableItem> m_Queue;
        private List<SchedulableItem> m_ItemsToBeScheduled_ReqOwnLock;
        private List<SchedulableItem> m_ToBeRemovedItems_ReqItemsLock;

        private AsyncSleep m_AsyncSleep;


        /// <summary>
        /// Runs one fill pass over the schedule list under its lock. DateTime.UtcNow is taken once,
        /// so all items are compared to the same instant.
        /// </summary>
        private void ExecuteFilling(object state)
        {
            try
            {
                // initialize prerequisites
                var utcNow = DateTime.UtcNow;

                lock (m_ItemsToBeScheduled_ReqOwnLock)
                {
                    if (m_FillingIsRunning)
                    {
                        return;
                    }
                    else
                    {
                        m_FillingIsRunning = true;
                    }

                    if (m_ItemsToBeScheduled_ReqOwnLock.Count > 0)
                    {
                        // iterate and fill
                        for (int i = 0; i < m_ItemsToBeScheduled_ReqOwnLock.Count; i++)
                        {
                            // Example: an item with Scheduled false and NextScheduling 12:00:00 is
                            // queued on a pass at 12:00:01. The same item is skipped on later
                            // passes while Scheduled stays true.
                            if (!m_ItemsToBeScheduled_ReqOwnLock[i].Scheduled && m_ItemsToBeScheduled_ReqOwnLock[i].NextScheduling <= utcNow)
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
                // Registration is by reference, so adding the same instance twice keeps one entry.
                if (m_ItemsToBeScheduled_ReqOwnLock.FindIndex(i => object.ReferenceEquals(i.PeriodicalItem, item)) < 0)
                {
                    m_ItemsToBeScheduled_ReqOwnLock.Add(new SchedulableItem(item));
                }
            }
        }

        public void RemoveFromScheduling(IPeriodicalItem<T> item)
        {
            lock (m_ItemsToBeScheduled_ReqOwnLock)
            {
                int index = m_ItemsToBeScheduled_ReqOwnLock.FindIndex(i => object.ReferenceEquals(i.PeriodicalItem, item));
                if (index >= 0)
                {
                    SchedulableItem schedulableItem = m_ItemsToBeScheduled_ReqOwnLock[index];
                    // A scheduled item may still be in the worker queue, so it is recorded for
                    // WaitForFinish. An unscheduled one is simply dropped.
                    if (schedulableItem.Scheduled)
                    {
                        m_ToBeRemovedItems_ReqItemsLock.Add(schedulableItem);
                    }
                    m_ItemsToBeScheduled_ReqOwnLock.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Returns once no removal-list entry refers to the item, checking every 100 ms through the
        /// shared AsyncSleep. If no entry exists, it returns at once without creating a sleeper.
        /// One Sleeper is created lazily and reused for every wait.
        /// </summary>
        public async System.Threading.Tasks.Task WaitForFinish(IPeriodicalItem<T> item)
        {
            AsyncSleep.Sleeper waitSleeper = null;
            while (true)
            {
                lock (m_ItemsToBeScheduled_ReqOwnLock)
                {
                    if (m_ToBeRemovedItems_ReqItemsLock.FindIndex(i => object.ReferenceEquals(i.PeriodicalItem, item)) < 0)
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

        /// <summary>
        /// Stops the worker queue and waits for its workers first, then disposes the fill timer and
        /// the sleep timer.
        /// </summary>
        public void Stop()
        {
            m_Queue.Stop(true);
            m_Timer.Dispose();
            m_AsyncSleep.Dispose();
        }
    }
}
