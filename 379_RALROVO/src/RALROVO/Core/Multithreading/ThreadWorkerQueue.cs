using System;
using System.Collections.Generic;
using System.Threading;

namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// Generic queue of items to be processed by a thread (processed sequentially). The queue is used to queuing the items for processing and the class creates just one thread pool thread for processing. After processing the thread pool thread is freed automatically.
    /// It should be used to process items into the database with limited number of clients to limit the number of open connections to the database.
    /// General usage is to set worker (item processor method) and use "Add" method to add the item for processing.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ThreadWorkerQueue<T>
    {
        public delegate bool ProcessItemDelegate(IEnumerable<T> items);


        public ThreadWorkerQueue(ProcessItemDelegate workItem, int maxItemsInBatch)
        {
            if (workItem == null)
            {
                throw new ArgumentNullException("workItem");
            }
            // A batch must be able to hold at least one item.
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


        /// <summary>
        /// Only the waiting queue is checked, not the batch being processed. Processing is started
        /// even when nothing was added.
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


        public void Clear()
        {
            lock (m_Queue)
            {
                m_Queue.Clear();
            }
        }


        /// <summary>
        /// Items in the batch currently being processed are not counted.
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


        public void TrimExcess()
        {
            lock (m_Queue)
            {
                m_Queue.TrimExcess();
            }
        }


        private void StartProcessing_ReqQueueLock()
        {
            // The flag is set and cleared under the queue lock, so at most one Execute loop runs
            // at a time.
            if (m_Processing_ReqQueueLock == false)
            {
                m_Processing_ReqQueueLock = true;
                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(Execute));
            }
        }


        /// <summary>
        /// The batch is filled under the lock, but the delegate is called outside it, so Add is not
        /// blocked while a batch runs. The loop ends only when both queues are empty.
        /// </summary>
        private void Execute(object state)
        {
            bool runCondition;
            do
            {
                runCondition = false;
                lock (m_Queue)
                {
                    if (m_WorkItemsQueue.Count <= 0 && m_Queue.Count <= 0)
                    {
                        m_Processing_ReqQueueLock = false;
                        break;
                    }
                    else
                    {
                        while (m_Queue.Count > 0 && m_WorkItemsQueue.Count < m_MaxItemsInBatch)
                        {
                            m_WorkItemsQueue.Enqueue(m_Queue.Dequeue());
                        }
                        runCondition = true;
                    }
                }

                if (runCondition)
                {
                    // A false result keeps the batch, and it is retried at once, topped up to the
                    // limit. For example, with a limit of 100, a failed batch of 60 and 70 waiting
                    // items, the next call gets the 60 old items followed by 40 new ones. The
                    // delegate receives the live batch queue, which is cleared after a success.
                    if (m_WorkItem(m_WorkItemsQueue))
                    {
                        m_WorkItemsQueue.Clear();
                    }
                }
            }
            while (runCondition);
        }


        private volatile bool m_Processing_ReqQueueLock;
        private Queue<T> m_Queue;
        private Queue<T> m_WorkItemsQueue;
        private ProcessItemDelegate m_WorkItem;
        private int m_MaxItemsInBatch;
    }
}
