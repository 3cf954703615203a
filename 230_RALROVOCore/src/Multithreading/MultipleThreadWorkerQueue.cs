/*
 * Queues items and hands them to thread-pool callbacks running Execute, with at most m_MaxThreads
 * at once. Every member that touches the queue or the worker count takes the queue lock.
 * StartProcessing_ReqQueueLock must be called with that lock held. Nothing is started while
 * m_Running is false, and items added then stay queued. Stop clears the flag and can block until
 * the worker count drops to zero.
 */
using System.Collections.Generic;
using System.Threading;
using Microsoft.Extensions.Logging;


namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// Thread-safe
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public partial class MultipleThreadWorkerQueue<T>
    {
        private volatile bool m_Running;

        private ILoggerFactory m_LoggerFactory;
        private Microsoft.Extensions.Logging.ILogger m_Logger;

        /// <summary>
        /// Number of Execute callbacks queued or running. It is compared with m_MaxThreads while
        /// holding the queue lock.
        /// </summary>
        private volatile int m_CurrentThreadCount_ReqQueueLock;
        private int m_MaxThreads;
        private Queue<T> m_Queue_ReqQueueLock;
        private IMultipleThreadWorkerProcessor<T> m_WorkProcessor;


        public void Add(T item)
        {
            lock (m_Queue_ReqQueueLock)
            {
                m_Queue_ReqQueueLock.Enqueue(item);
                StartProcessing_ReqQueueLock();
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            lock (m_Queue_ReqQueueLock)
            {
                foreach (T item in items)
                {
                    m_Queue_ReqQueueLock.Enqueue(item);
                }
                StartProcessing_ReqQueueLock();
            }
        }

        /// <summary>
        /// Enqueues only when the queue is empty, but asks for workers either way.
        /// </summary>
        public void AddIfEmpty(T item)
        {
            lock (m_Queue_ReqQueueLock)
            {
                if (m_Queue_ReqQueueLock.Count == 0)
                {
                    m_Queue_ReqQueueLock.Enqueue(item);
                }
                StartProcessing_ReqQueueLock();
            }
        }

        /// <summary>
        /// Drops pending items only. Workers already started are not affected.
        /// </summary>
        public void Clear()
        {
            lock (m_Queue_ReqQueueLock)
            {
                m_Queue_ReqQueueLock.Clear();
            }
        }

        public int Count
        {
            get
            {
                lock (m_Queue_ReqQueueLock)
                {
                    return m_Queue_ReqQueueLock.Count;
                }
            }
        }

        public void TrimExcess()
        {
            lock (m_Queue_ReqQueueLock)
            {
                m_Queue_ReqQueueLock.TrimExcess();
            }
        }


        private void StartProcessing_ReqQueueLock()
        {
            if (!m_Running)
            {
                return;
            }
            int itemsInQueue = m_Queue_ReqQueueLock.Count;
            // Starts at most one worker per queued item, and never more than the limit in total.
            // For example, limit 4 with 2 running and 5 items starts 2.
            while (m_CurrentThreadCount_ReqQueueLock < m_MaxThreads && itemsInQueue-- > 0)
            {
                m_CurrentThreadCount_ReqQueueLock++;
                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(Execute));
            }
        }


        public void Stop(bool busyWaitForShutdown)
        {
            m_Running = false;

            if (busyWaitForShutdown)
            {
                // Polls every 100 ms, reading the count under the lock. Sleeping outside the lock
                // lets workers change the count meanwhile. Queued items are left in place.
                while (true)
                {
                    lock (m_Queue_ReqQueueLock)
                    {
                        if (m_CurrentThreadCount_ReqQueueLock == 0)
                            break;
                    }
                    Thread.Sleep(100);
                }
            }
        }
    }
}
