/*
 * Queues items and runs them on one pool thread, retrying each failure after a pause. Items are
 * stored in a SortedList keyed by a unique UTC stamp, and Execute treats the entry at the last
 * index as the next one to run. Add and AddRange start Execute only when the flag
 * m_Processing_ReqQueueLock is false, so at most one loop runs; the flag is changed under the lock
 * on m_RevList. A failed item is stored again with a later stamp until maxAttempts is reached, and
 * the loop ends once the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// Generic queue of items to be processed by dedicated thread using thread pool threads.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ThreadRepeatedWorkerQueue<T>
    {
        /// <summary>
        /// lastAttempt is true on the final permitted call; returning true marks the item as done.
        /// </summary>
        public delegate bool ProcessItemRepeatedDelegate(bool lastAttempt, T item);


        public ThreadRepeatedWorkerQueue(ProcessItemRepeatedDelegate processItem, int maxAttempts, TimeSpan failPause)
        {
            if (processItem == null)
            {
                throw new ArgumentNullException("processItem");
            }
            // At least two attempts are required, so one retry is always possible.
            if (maxAttempts <= 1)
            {
                throw new ArgumentOutOfRangeException("maxAttempts");
            }
            if (failPause.Ticks <= 0)
            {
                throw new ArgumentOutOfRangeException("failPause");
            }

            m_Processing_ReqQueueLock = false;
            m_ProcessItem = processItem;
            m_MaxAttempts = maxAttempts;
            m_FailPause = failPause;
            m_RevList = new SortedList<DateTime, WorkItem>(RALROVO.Core.Time.DateTimeDescComparer.Default);
        }


        /// <summary>
        /// Keys must be unique; on a collision the stamp moves one tick later, e.g. two items
        /// stamped at the same instant end up one tick apart.
        /// </summary>
        private void AddToQueue_ReqQueueLock(WorkItem item)
        {
            while (true)
            {
                if (!m_RevList.ContainsKey(item.StampUtc))
                {
                    m_RevList.Add(item.StampUtc, item);
                    break;
                }
                else
                {
                    // hm, the item time is already used in the list..., move the item a little bit later...
                    item.StampUtc = item.StampUtc.AddTicks(1);
                }
            }
        }


        public void Add(T item)
        {
            lock (m_RevList)
            {
                // Stamped with the current time, so the item is due at once.
                WorkItem workItem = new WorkItem(DateTime.UtcNow, item);
                AddToQueue_ReqQueueLock(workItem);
                StartProcessing_ReqQueueLock();
            }
        }


        public void AddRange(IEnumerable<T> items)
        {
            lock (m_RevList)
            {
                // Consecutive ticks keep the items of one call in their enumeration order.
                DateTime runTime = DateTime.UtcNow;

                foreach (T item in items)
                {
                    WorkItem workItem = new WorkItem(runTime, item);
                    AddToQueue_ReqQueueLock(workItem);

                    // Play with .Ticks to put the items to the run queue unique..
                    runTime = runTime.AddTicks(1);
                }

                StartProcessing_ReqQueueLock();
            }
        }


        public void Clear()
        {
            lock (m_RevList)
            {
                m_RevList.Clear();
            }
        }


        public int Count
        {
            get
            {
                lock (m_RevList)
                {
                    return m_RevList.Count;
                }
            }
        }


        public void TrimExcess()
        {
            lock (m_RevList)
            {
                m_RevList.TrimExcess();
            }
        }


        /// <summary>
        /// The caller must hold the lock on m_RevList; a pool thread is queued only when no loop is
        /// running.
        /// </summary>
        private void StartProcessing_ReqQueueLock()
        {
            if (m_Processing_ReqQueueLock == false)
            {
                m_Processing_ReqQueueLock = true;
                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(Execute));
            }
        }


        private void Execute(object state)
        {
            bool runCondition;
            WorkItem item;

            // repeat until the reqest is available
            while (true)
            {
                // The default WorkItem has a null ExternalItem, which is used below to mean
                // nothing was due.
                item = new WorkItem();

                lock (m_RevList)
                {
                    if (m_RevList.Count > 0)
                    {
                        // list (not rev) but the items are added to the end so process the workitems from the end
                        int revIndex = m_RevList.Count - 1;
                        // A retry still waiting out its pause is not yet due, so nothing is taken.
                        runCondition = m_RevList.Values[revIndex].StampUtc <= DateTime.UtcNow;

                        if (runCondition)
                        {
                            item = m_RevList.Values[revIndex];
                            m_RevList.RemoveAt(revIndex);
                        }
                    }
                    else
                    {
                        // The flag is reset under the lock, so an Add arriving after this starts a
                        // new loop.
                        m_Processing_ReqQueueLock = false;
                        m_RevList.TrimExcess();
                        break;
                    }
                }

                if (item.ExternalItem != null)
                {
                    // process the item
                    bool success = m_ProcessItem((item.Attempt == m_MaxAttempts), (T)item.ExternalItem);
                    if (!success && (item.Attempt < m_MaxAttempts))
                    {
                        lock (m_RevList)
                        {
                            item.Attempt++;
                            // With a failPause of 5 s the retry becomes due about 5 s after the
                            // failure.
                            item.StampUtc = DateTime.UtcNow.Add(m_FailPause);

                            AddToQueue_ReqQueueLock(item);
                        }
                    }
                }
                else
                {
                    // no more revision, wait
                    Thread.Sleep(500);
                }
            }
        }


        /// <summary>
        /// A struct, so Execute changes its own copy and then stores it again.
        /// </summary>
        private struct WorkItem
        {
            internal DateTime StampUtc;
            internal int Attempt;
            internal object ExternalItem;


            internal WorkItem(DateTime stampUtc, T item)
            {
                StampUtc = stampUtc;
                Attempt = 1;
                ExternalItem = item;
            }
        }

        private readonly int m_MaxAttempts;
        private readonly TimeSpan m_FailPause;
        private SortedList<DateTime, WorkItem> m_RevList;
        private volatile bool m_Processing_ReqQueueLock;
        private ProcessItemRepeatedDelegate m_ProcessItem;
    }
}
