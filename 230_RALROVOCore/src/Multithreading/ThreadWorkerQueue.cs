/*
 * Queues items and processes them in batches of at most m_MaxItemsInBatch, on one thread-pool
 * callback at a time. Adding an item starts the callback if none is active. The callback moves
 * items from m_Queue into m_WorkItemsQueue under the lock, calls the delegate outside it, and
 * repeats until both queues are empty. The delegate returns true to drop the batch, or false to
 * keep it for another attempt.
 */
using System;
using System.Collections.Generic;
using System.Threading;


namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// Thread-safe
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ThreadWorkerQueue<T>
    {
        /// <summary>
        /// Processes one batch. Returning true means the items are done and may be cleared.
        /// </summary>
        public delegate bool ProcessItemDelegate(IEnumerable<T> items);

        /// <summary>
        /// True while an Execute callback is queued or running. It is set and cleared only under
        /// the m_Queue lock, so at most one callback runs.
        /// </summary>
        private volatile bool m_Processing_ReqQueueLock;

        private Queue<T> m_Queue;
        /// <summary>
        /// Current batch. Outside the lock it is touched only by the single running callback.
        /// </summary>
        private Queue<T> m_WorkItemsQueue;
        private ProcessItemDelegate m_WorkItem;
        private int m_MaxItemsInBatch;


        public ThreadWorkerQueue(ProcessItemDelegate workItem, int maxItemsInBatch)
        {
            if (workItem == null)
            {
                throw new ArgumentNullException("workItem");
            }
            if (maxItemsInBatch <= 0)
            {
                throw new ArgumentOutOfRangeException("maxItemsInBatch");
            }

            m_Queue = new Queue<T>();
            m_WorkItemsQueue = new Queue<T>();
            m_Processing_ReqQueueLock = false;
            m_WorkItem = workItem;
            m_MaxItemsInBatch = maxItemsInBatch;
        }

        public void Add(T item)
        {
            lock (m_Queue)
            {
                m_Queue.Enqueue(item);
                StartProcessing_ReqQueueLock();
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            lock (m_Queue)
            {
                foreach (T item in items)
                {
                    m_Queue.Enqueue(item);
                }
                StartProcessing_ReqQueueLock();
            }
        }

        public void AddIfEmpty(T item)
        {
            lock (m_Queue)
            {
                if (m_Queue.Count == 0)
                {
                    m_Queue.Enqueue(item);
                }
                StartProcessing_ReqQueueLock();
            }
        }

        public void Clear()
        {
            lock (m_Queue)
            {
                m_Queue.Clear();
            }
        }

        public int Count
        {
            get
            {
                lock (m_Queue)
                {
                    return m_Queue.Count;
                }
            }
        }

        public void TrimExcess()
        {
            lock (m_Queue)
            {
                m_Queue.TrimExcess();
            }
        }


        /// <summary>
        /// The caller must hold the m_Queue lock. A callback is started only when none is active.
        /// </summary>
        private void StartProcessing_ReqQueueLock()
        {
            if (!m_Processing_ReqQueueLock)
            {
                m_Processing_ReqQueueLock = true;
                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(Execute));
            }
        }

        private void Execute(object state)
        {
            bool terminalConditionFulfilled;
            do
            {
                terminalConditionFulfilled = false;
                lock (m_Queue)
                {
                    // The flag is cleared inside the same lock as the emptiness check, so an Add
                    // after this point starts a new callback instead of being missed.
                    if (m_WorkItemsQueue.Count == 0 && m_Queue.Count == 0)
                    {
                        m_Processing_ReqQueueLock = false;
                        return;
                    }
                    // Tops up the batch, including leftovers from a failed attempt. For example,
                    // max 3 with 5 queued items gives batches of 3 and then 2, after which the
                    // loop exits.
                    while (m_Queue.Count > 0 && m_WorkItemsQueue.Count < m_MaxItemsInBatch)
                    {
                        m_WorkItemsQueue.Enqueue(m_Queue.Dequeue());
                    }
                    terminalConditionFulfilled = true;
                }
                // Called outside the lock so producers can keep adding while a batch is processed.
                // If it returns false, the same items are passed again on the next round.
                if (m_WorkItem(m_WorkItemsQueue))
                {
                    m_WorkItemsQueue.Clear();
                }
            }
            while (terminalConditionFulfilled);
        }
    }
}
