using RALROVO.Core.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;

namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// Queue whose items are processed by a limited number of thread pool workers.
    /// </summary>
    public partial class MultipleThreadWorkerQueue<T>
    {
        volatile bool m_Running;
        private ILoggerFactory m_LoggerFactory;
        private ILogger m_Logger;

        public MultipleThreadWorkerQueue(IMultipleThreadWorkerProcessor<T> workProcessor, int maxThreads, ILoggerFactory loggerFactory)
        {
            if (workProcessor == null)
            {
                throw new ArgumentNullException("workProcessor");
            }
            if (maxThreads <= 0)
            {
                throw new ArgumentOutOfRangeException("maxThreads");
            }

            m_Running = true;

            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory?.CreateLogger<MultipleThreadWorkerQueue<T>>();

            m_Queue_ReqQueueLock = new Queue<T>();
            m_MaxThreads = maxThreads;

            m_CurrentThreadCount_ReqQueueLock = 0;
            m_WorkProcessor = workProcessor;
        }

        /// <summary>
        /// Adds a new item to the list
        /// </summary>
        /// <param name="item"></param>
        public void Add(T item)
        {
            lock (m_Queue_ReqQueueLock)
            {
                m_Queue_ReqQueueLock.Enqueue(item);

                // Members ending in _ReqQueueLock must only be touched while holding the queue
                // lock.
                this.StartProcessing_ReqQueueLock();
            }
        }

        /// <summary>
        /// Adds a range of items to the list, which should ideally be processed in a batch
        /// </summary>
        /// <param name="items"></param>
        public void AddRange(IEnumerable<T> items)
        {
            lock (m_Queue_ReqQueueLock)
            {
                foreach (var item in items)
                {
                    m_Queue_ReqQueueLock.Enqueue(item);
                }

                this.StartProcessing_ReqQueueLock();
            }
        }

        /// <summary>
        /// Adds a new item to the list if the list is empty
        /// </summary>
        /// <param name="item"></param>
        public void AddIfEmpty(T item)
        {
            lock (m_Queue_ReqQueueLock)
            {
                if (m_Queue_ReqQueueLock.Count == 0)
                {
                    m_Queue_ReqQueueLock.Enqueue(item);
                }

                this.StartProcessing_ReqQueueLock();
            }
        }

        /// <summary>
        /// Clears the requests queue
        /// </summary>
        public void Clear()
        {
            lock (m_Queue_ReqQueueLock)
            {
                m_Queue_ReqQueueLock.Clear();
            }
        }

        /// <summary>
        /// Gets count of items ready for execution
        /// </summary>
        public int Count
        {
            get { lock (m_Queue_ReqQueueLock) { return m_Queue_ReqQueueLock.Count; } }
        }

        /// <summary>
        /// Trims the excess from the list
        /// </summary>
        public void TrimExcess()
        {
            lock (m_Queue_ReqQueueLock)
            {
                m_Queue_ReqQueueLock.TrimExcess();
            }
        }

        /// <summary>
        /// This function starts the needed count of thread to execute item handler
        /// </summary>
        void StartProcessing_ReqQueueLock()
        {
            if (!m_Running)
            {
                return;
            }

            int queueCount = m_Queue_ReqQueueLock.Count;

            while (m_CurrentThreadCount_ReqQueueLock < m_MaxThreads && queueCount-- > 0)
            {
                m_CurrentThreadCount_ReqQueueLock++;

                System.Threading.ThreadPool.QueueUserWorkItem(Execute);
            }
        }

        /// <summary>
        /// Stop function
        /// </summary>
        /// <param name="busyWaitForShutdown">if true, wait until all work processors ends</param>
        public void Stop(bool busyWaitForShutdown)
        {
            // Once stopped, no new workers start, but items remain queued and running workers keep
            // going.
            m_Running = false;

            if (busyWaitForShutdown)
            {
                while (true)
                {
                    lock (m_Queue_ReqQueueLock)
                    {
                        if (m_CurrentThreadCount_ReqQueueLock == 0)
                        {
                            break;
                        }
                    }

                    // The lock is released before sleeping so that workers can take it to lower
                    // the count.
                    Thread.Sleep(100);
                }
            }
        }

        volatile int m_CurrentThreadCount_ReqQueueLock;
        int m_MaxThreads;
        Queue<T> m_Queue_ReqQueueLock;
        IMultipleThreadWorkerProcessor<T> m_WorkProcessor;
    }
}
