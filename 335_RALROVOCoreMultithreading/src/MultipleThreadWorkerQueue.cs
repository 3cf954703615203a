/*
 * Runs queued items through one processor on thread-pool threads, with at most maxThreads workers
 * at once. The Add methods enqueue while holding the lock on the queue object and then start
 * workers; each worker takes items one at a time until the queue is empty, then lowers the worker
 * count in its finally block. The queue and the worker count are changed only under that lock.
 * Stop clears the running flag so that no new workers start and running workers exit after their
 * current item; it can also poll until every worker has left.
 */
using RALROVO.Core.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// Processor called by the worker threads, possibly on several threads at once when maxThreads
    /// is above 1.
    /// </summary>
    public interface IMultipleThreadWorkerProcessor<T>
    {
        void Process(T item);
    }


    /// <summary>
    /// Runs queued work items (using multiple threads defined by system), thread safe
    /// </summary>
    public class MultipleThreadWorkerQueue<T>
    {
        /// <summary>
        /// Read without the lock in the start and worker loops; once false, workers stop taking
        /// items and no new workers are started.
        /// </summary>
        private volatile bool m_Running;
        /// <summary>
        /// Number of worker callbacks queued to the thread pool or still running. It is raised when
        /// a callback is queued and lowered in Execute's finally block, always under the queue
        /// lock.
        /// </summary>
        private volatile int m_CurrentThreadCount_ReqQueueLock;
        private RalrovoTraceSource m_TraceSource;
        private int m_MaxThreads;
        private Queue<T> m_Queue_ReqQueueLock;
        private IMultipleThreadWorkerProcessor<T> m_WorkProcessor;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workProcessor">Processor that will be called for each item in queue</param>
        /// <param name="maxThreads">Maximum number of threads processing the queue</param>
        /// <param name="traceSource">Trace source for errors</param>
        public MultipleThreadWorkerQueue(IMultipleThreadWorkerProcessor<T> workProcessor, int maxThreads, RalrovoTraceSource traceSource)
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
            m_TraceSource = traceSource;
            m_Queue_ReqQueueLock = new Queue<T>();
            m_MaxThreads = maxThreads;
            m_CurrentThreadCount_ReqQueueLock = 0;
            m_WorkProcessor = workProcessor;
        }

        /// <summary>
        /// Add item to the work queue
        /// </summary>
        /// <param name="item">Item to add</param>
        public void Add(T item)
        {
            lock (m_Queue_ReqQueueLock)
            {
                m_Queue_ReqQueueLock.Enqueue(item);
                // Called while the lock is still held, as the name suffix requires, so the count
                // read inside matches the item just added.
                StartProcessing_ReqQueueLock();
            }
        }

        /// <summary>
        /// Add items to work queue
        /// </summary>
        /// <param name="items">Items to add</param>
        public void AddRange(IEnumerable<T> items)
        {
            lock (m_Queue_ReqQueueLock)
            {
                foreach (var item in items)
                {
                    m_Queue_ReqQueueLock.Enqueue(item);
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
            lock (m_Queue_ReqQueueLock)
            {
                // Enqueues only when nothing is waiting; items already taken by workers are not
                // counted. Workers are started in both cases, for whatever is queued.
                if (m_Queue_ReqQueueLock.Count == 0)
                {
                    m_Queue_ReqQueueLock.Enqueue(item);
                }
                StartProcessing_ReqQueueLock();
            }
        }

        /// <summary>
        /// Clear work queue
        /// </summary>
        public void Clear()
        {
            lock (m_Queue_ReqQueueLock)
            {
                // Removes only waiting items; items a worker has already dequeued are still
                // processed.
                m_Queue_ReqQueueLock.Clear();
            }
        }

        /// <summary>
        /// Gets items count
        /// </summary>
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

        /// <summary>
        /// Trim excess
        /// </summary>
        public void TrimExcess()
        {
            lock (m_Queue_ReqQueueLock)
            {
                m_Queue_ReqQueueLock.TrimExcess();
            }
        }

      

        /// <summary>
        /// Start processing work queue
        /// </summary>
        private void StartProcessing_ReqQueueLock()
        {
            // After Stop the Add methods still enqueue, but no worker is started, so the items
            // stay in the queue.
            if (!m_Running)
            {
                return;
            }

            int cnt = m_Queue_ReqQueueLock.Count;
            // Starts no more workers than there are queued items and no more than the cap allows.
            // Example: maxThreads 4, one worker running, 10 items queued: three workers are
            // started; with only 2 items queued, two are started.
            while(m_CurrentThreadCount_ReqQueueLock < m_MaxThreads  && cnt-- > 0)
            {
                m_CurrentThreadCount_ReqQueueLock++;                
                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(Execute));
            }
        }

        /// <summary>
        /// Process worker item
        /// </summary>
        /// <param name="state">Not used</param>
        private void Execute(object state)
        {
           
            try
            {
                // A worker keeps taking items until the queue is empty or Stop is called, so a
                // busy queue reuses its workers rather than starting new ones.
                while (m_Running)
                {
                    bool more = false;
                    T item = default(T);
                    lock (m_Queue_ReqQueueLock)
                    {
                        if (m_Queue_ReqQueueLock.Count > 0)
                        {
                            more = true;
                            item = m_Queue_ReqQueueLock.Dequeue();                            
                        }
                    }

                    if (!more)
                    {
                        break;
                    }                        
                    // Runs outside the lock so that other workers and Add callers are not blocked
                    // while an item is processed.
                    m_WorkProcessor.Process(item);                                        
                }
                
            }
            catch(Exception exc)
            {
                   // An exception from Process ends this worker's loop. The remaining items stay
                   // queued for other running workers or for workers started by a later Add.
                   RalrovoTraceSource.TraceEvent(m_TraceSource, TraceEventType.Critical, 0, "MultipleThreadWorkerQueue: exception during processing of an item: {0}", exc.ToString());                
            }
            finally
            {
                lock (m_Queue_ReqQueueLock)
                {
                    // Runs on every exit path, so the cap frees a slot and Stop's wait can reach
                    // zero.
                    m_CurrentThreadCount_ReqQueueLock--;
                }
            }
            
                     
        }

        /// <summary>
        /// Stops the queue; with busyWaitForShutdown true, blocks the caller and checks the worker
        /// count under the lock every 100 ms until it reads zero.
        /// </summary>
        public void Stop(bool busyWaitForShutdown)
        {
           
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
                    
                    Thread.Sleep(100);
                }
            }
        }
    }
}
