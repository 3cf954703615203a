using RALROVO.Core.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// This class queues items in the specified intervals to the associated MultipleThreadWorkerQueue.
    /// If an item is added, that has been already added, than this function skips the addition.
    /// </summary>
    public partial class PeriodicalFillerOfMultipleTwq<T> : IMultipleThreadWorkerProcessor<PeriodicalFillerOfMultipleTwq<T>.SchedulableItem>
    {
        AsyncSleep m_AsyncSleep;
        private ILoggerFactory m_LoggerFactory;
        private ILogger m_Logger;
        volatile bool m_FillingIsRunning;
        System.Threading.Timer m_Timer;
        MultipleThreadWorkerQueue<SchedulableItem> m_Queue;
        List<SchedulableItem> m_ItemsToBeScheduled_ReqOwnLock;
        List<SchedulableItem> m_ToBeRemovedItems_ReqItemsLock;

        public PeriodicalFillerOfMultipleTwq(TimeSpan kickPeriod, int maxThreads, ILoggerFactory loggerFactory)
        {
            m_AsyncSleep = new AsyncSleep(TimeSpan.FromMilliseconds(100));
            if (kickPeriod <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("kickPeriod");
            }

            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory?.CreateLogger<PeriodicalFillerOfMultipleTwq<T>>();

            m_ItemsToBeScheduled_ReqOwnLock = new List<SchedulableItem>();
            m_ToBeRemovedItems_ReqItemsLock = new List<SchedulableItem>();

            m_Queue = new MultipleThreadWorkerQueue<SchedulableItem>(this, maxThreads, loggerFactory);

            m_FillingIsRunning = false;
            // The first fill waits 2 seconds, then repeats every kickPeriod.
            m_Timer = new System.Threading.Timer(ExecuteFilling, null, TimeSpan.FromSeconds(2), kickPeriod);
        }

        /// <summary>
        /// The class holds the items until its periodical scheduling time comes. 
        /// </summary>
        class SchedulableItem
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
                this.NextScheduling = DateTime.MinValue;
            }
        }

        /// <summary>
        /// This function kicks the periodical scheduling
        /// </summary>
        /// <param name="state"></param>
        private void ExecuteFilling(object state)
        {
            try
            {
                DateTime now = DateTime.UtcNow;
                lock (m_ItemsToBeScheduled_ReqOwnLock)
                {
                    // A fill still running makes an overlapping timer callback return. Because the
                    // check sits inside the lock, the callbacks mostly serialize on the lock
                    // anyway.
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
                            if (!m_ItemsToBeScheduled_ReqOwnLock[i].Scheduled && m_ItemsToBeScheduled_ReqOwnLock[i].NextScheduling <= now)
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
                // This also runs when the early return above is taken, which clears the flag set
                // by the other callback that is still running.
                m_FillingIsRunning = false;
            }
        }

        /// <summary>
        /// Adds an item, for which the periodic scheduling will kick
        /// </summary>
        /// <param name="item"></param>
        public void AddForScheduling(IPeriodicalItem<T> item)
        {
            lock (m_ItemsToBeScheduled_ReqOwnLock)
            {
                // it can be added, if:
                //      - it hasn't been added, yet
                if (m_ItemsToBeScheduled_ReqOwnLock.FindIndex(i => i.PeriodicalItem == item) < 0)
                {
                    m_ItemsToBeScheduled_ReqOwnLock.Add(new SchedulableItem(item));
                }
            }
        }

        /// <summary>
        /// Removes the item from periodic scheduling
        /// </summary>
        /// <param name="item"></param>
        public void RemoveFromScheduling(IPeriodicalItem<T> item)
        {
            lock (m_ItemsToBeScheduled_ReqOwnLock)
            {
                var index = m_ItemsToBeScheduled_ReqOwnLock.FindIndex(i => i.PeriodicalItem == item);
                if (index >= 0)
                {
                    var schItem = m_ItemsToBeScheduled_ReqOwnLock[index];
                    // An item already handed to the queue is kept in the removal list until its
                    // run finishes, which WaitForFinish relies on.
                    if (schItem.Scheduled)
                    {   // if it's already scheduled, we need wait for its finish.
                        m_ToBeRemovedItems_ReqItemsLock.Add(schItem);
                    }
                    m_ItemsToBeScheduled_ReqOwnLock.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Waits until the item is free from removed item list
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public async Task WaitForFinish(IPeriodicalItem<T> item)
        {
            AsyncSleep.Sleeper waitSleeper = null;

            while (true)
            {
                // The removal list is guarded by the schedule list's lock, not its own.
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

        /// <summary>
        /// Stops rhe work
        /// </summary>
        public void Stop()
        {
            // Workers are drained first, so no processing is running when the timers go away.
            m_Queue.Stop(true);
            m_Timer.Dispose();
            m_AsyncSleep.Dispose();
        }
    }
}
