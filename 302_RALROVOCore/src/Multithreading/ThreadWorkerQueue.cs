namespace RALROVO.Core.Multithreading
{
    #region .net

    using System;
    using System.Collections.Generic;
    using System.Threading;

    #endregion

    /// <summary>
    ///    Specialized class that helps to execute user code on the queue of objects.
    /// <remarks>
    ///    This class is NOT SAECURE. It does not protect the input items.
    /// </remarks>
    /// </summary>
    /// <typeparam name="T">
    ///    The type of the input data.
    /// </typeparam>
    public class ThreadWorkerQueue<T>
    {
        /// <summary>
        ///    This method ensures that multiple processing threads are
        ///    not active at the same time.
        /// </summary>
        private void StartProcessing_ReqQueueLock()
        {
            // Called only under the m_Queue lock, so at most one worker is ever queued for this
            // instance.
            if (!m_Processing_ReqQueueLock)
            {
                m_Processing_ReqQueueLock = true;
                ThreadPool.QueueUserWorkItem(Execute);
            }
        }

        /// <summary>
        ///    Thread method
        /// </summary>
        private void Execute(Object state)
        {
            Boolean processed;

            // Until there is some work
            do
            {
                processed = false;

                lock (m_Queue)
                {
                    // Move items to work queue only if nr is less number of items
                    while (m_WorkItemsQueue.Count > 0 || m_Queue.Count > 0)
                    {
                        // Move items to work queue
                        while (m_Queue.Count > 0 && m_WorkItemsQueue.Count < m_MaxItemsInBatch)
                        {
                            m_WorkItemsQueue.Enqueue(m_Queue.Dequeue());
                        }

                        processed = true;

                        // Break if batch is full
                        break;
                    }

                    // Clearing the flag under the lock means an Add after this point starts a new
                    // worker and no item is left unprocessed.
                    if (processed == false)
                    {
                        // Stop processing
                        m_Processing_ReqQueueLock = false;
                    }
                }

                if (processed == true)
                {
                    // Call delegate routine
                    Boolean done;
                    try
                    {
                        done = m_WorkItem(m_WorkItemsQueue);
                    }
                    catch (Exception ex)
                    {
                        // Keep the batch for the next worker and let a later Add start one.
                        System.Diagnostics.Debug.WriteLine(ex);
                        lock (m_Queue)
                        {
                            m_Processing_ReqQueueLock = false;
                        }
                        return;
                    }
                    if (done)
                    {
                        // Everything processed -> clear
                        m_WorkItemsQueue.Clear();
                    }
                }
            } while (processed);
        }

        private volatile Boolean m_Processing_ReqQueueLock;

        private Queue<T> m_Queue;

        /// <summary>
        ///    Work item queue
        /// </summary>
        private Queue<T> m_WorkItemsQueue;
        public delegate Boolean ProcessItemDelegate(IEnumerable<T> items);

        // --- User stuff ---
        private ProcessItemDelegate m_WorkItem;

        private Int32 m_MaxItemsInBatch;

        /// <summary>
        ///    Constructor of the class
        /// </summary>
        public ThreadWorkerQueue(ProcessItemDelegate workItem, Int32 maxItemsInBatch)
        {
            if (workItem == null)
            {
                throw new ArgumentNullException("workItem");
            }
            // Any positive size is accepted; a batch of 1 processes items one at a time.
            if (maxItemsInBatch <= 0) // MUST be greater then 1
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
        ///    This method adds object to the queue. Queue is swiftly locked in this method
        /// </summary>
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
                foreach (var item in items)
                {
                    m_Queue.Enqueue(item);
                }

                StartProcessing_ReqQueueLock();
            }
        }

        /// <summary>
        /// Still starts processing when nothing is added, so pending work is picked up.
        /// </summary>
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
        ///    Defines if all pending items will be deleted from the queue
        /// </summary>
        public void Clear()
        {
            lock (m_Queue)
            {
                m_Queue.Clear();
            }
        }

        /// <summary>
        ///    Returns the number of pending items in the queue
        /// </summary>
        public Int32 Count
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
        ///    Trims the capacity of the queue to the number of pending items
        /// </summary>
        public void TrimExcess()
        {
            lock (m_Queue)
            {
                m_Queue.TrimExcess();
            }
        }
    }
}
