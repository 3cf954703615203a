using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Diagnostics;

namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// Runs queued work items (using one thread defined by system), thread safe
    /// </summary>
    public class ThreadWorkerQueue<T>
    {
        /// <summary>
        /// While true, exactly one pool callback owns processing; it is read and written only under
        /// the queue lock.
        /// </summary>
        private volatile bool m_Processing_ReqQueueLock;
        private Queue<T> m_Queue;
        /// <summary>
        /// The current batch. Items stay here until the delegate returns true, and while it returns
        /// false they are passed to the delegate again with new items added up to the batch limit.
        /// </summary>
        private Queue<T> m_WorkItemsQueue;
        private ProcessItemDelegate m_WorkItem;
        private int m_MaxItemsInBatch;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workItem">Work item delegare that will be called for each item in queue</param>
        /// <param name="maxItemsInBatch">Maximum items in batch</param>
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

        /// <summary>
        /// Add item to the work queue
        /// </summary>
        /// <param name="item">Item to add</param>
        public void Add(T item)
        {
            lock (m_Queue)
            {
                m_Queue.Enqueue(item);
                StartProcessing_ReqQueueLock();
            }
        }

        /// <summary>
        /// Add items to work queue
        /// </summary>
        /// <param name="items">Items to add</param>
        public void AddRange(IEnumerable<T> items)
        {
            lock (m_Queue)
            {
                foreach (var item in items)
                {
                    m_Queue.Enqueue(item);
                }
                StartProcessing_ReqQueueLock();
            }
        }

        /// <summary>
        /// Add item to work queue if it's empty
        /// </summary>
        /// <param name="item">Item to add</param>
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

        /// <summary>
        /// Clear work queue
        /// </summary>
        public void Clear()
        {
            lock (m_Queue)
            {
                m_Queue.Clear();
            }
        }

        /// <summary>
        /// Gets items count
        /// </summary>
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

        /// <summary>
        /// Trim excess
        /// </summary>
        public void TrimExcess()
        {
            lock (m_Queue)
            {
                m_Queue.TrimExcess();
            }
        }

        /// <summary>
        /// Work item delegate
        /// </summary>
        /// <param name="items">Items to work on</param>
        /// <returns>true if all input items were processed and can be removed</returns>
        public delegate bool ProcessItemDelegate(IEnumerable<T> items);

        /// <summary>
        /// Start processing work queue
        /// </summary>
        private void StartProcessing_ReqQueueLock()
        {
            // Only one worker ever runs at a time, so items are handled in order and one batch at
            // a time.
            if (!m_Processing_ReqQueueLock)
            {
                m_Processing_ReqQueueLock = true;
                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(Execute));
            }
        }

        /// <summary>
        /// Process worker item
        /// </summary>
        /// <param name="state">Not used</param>
        private void Execute(object state)
        {
            bool hasWork;
            do
            {
                hasWork = false;
                lock (m_Queue)
                {
                    // This loop body always runs at most once; it acts as an if that fills the
                    // batch.
                    while (m_WorkItemsQueue.Count > 0 || m_Queue.Count > 0)
                    {
                        while (m_Queue.Count > 0 && m_WorkItemsQueue.Count < m_MaxItemsInBatch)
                        {
                            m_WorkItemsQueue.Enqueue(m_Queue.Dequeue());
                        }
                        hasWork = true;
                        break;
                    }
                    if (!hasWork)
                    {
                        // The flag is cleared under the lock, so an Add that comes after this sees
                        // it as false and starts a new worker.
                        m_Processing_ReqQueueLock = false;
                    }
                }
                if (hasWork)
                {
                    // The delegate runs outside the lock, and only this single worker ever touches
                    // the batch queue. A delegate that keeps returning false makes this loop retry
                    // without end.
                    bool processed;
                    try
                    {
                        processed = m_WorkItem(m_WorkItemsQueue);
                    }
                    catch (Exception ex)
                    {
                        // Keep the batch for the next worker and let a later Add start one.
                        Debug.WriteLine(ex);
                        lock (m_Queue)
                        {
                            m_Processing_ReqQueueLock = false;
                        }
                        return;
                    }
                    if (processed)
                    {
                        m_WorkItemsQueue.Clear();
                    }
                }
            }
            while (hasWork);
        }
    }
}
