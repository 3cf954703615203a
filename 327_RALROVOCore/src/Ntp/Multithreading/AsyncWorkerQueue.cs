using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.Core.Ntp.Multithreading
{
    /// <summary>
    /// Queue which takes a list of work items and processes it in the
    /// background as a parameter to asynchronous call.
    /// First requests insert one item into queue.
    /// As long as queue is filled (until asynchronous call ends),
    /// new arriving requests are concatenated and will be sent in batch (list).
    /// </summary>
    public class AsyncWorkerQueue<T>
    {
        /// <summary>
        /// Guards against more than one Execute loop. It is set only under the queue lock and
        /// cleared inside the loop under that same lock.
        /// </summary>
        private volatile bool m_Processing_ReqQueueLock = false;

        private readonly Queue<T> m_Queue;
        /// <summary>
        /// Holds the batch currently being processed; it is touched only by the single Execute loop
        /// and is kept until the processor succeeds.
        /// </summary>
        private readonly Queue<T> m_WorkItemsQueue;
        private readonly ProcessAsyncItemDelegate m_WorkItemProcessor;
        private readonly int m_MaxItemsInBatch;
        private readonly int m_MaxItemsInQueue;
        private readonly ILogger m_Logger;

        public delegate Task ProcessAsyncItemDelegate(IEnumerable<T> items);

        /// <summary>Constructor</summary>
        public AsyncWorkerQueue(ILogger logger, ProcessAsyncItemDelegate workItemProcessor, int maxItemsInBatch, int maxItemsInQueue)
        {
            m_WorkItemProcessor = workItemProcessor ?? throw new ArgumentNullException(nameof(workItemProcessor));
            if (maxItemsInBatch <= 0) throw new ArgumentOutOfRangeException(nameof(maxItemsInBatch));
            m_Logger = logger;
            m_Queue = new Queue<T>();
            m_WorkItemsQueue = new Queue<T>();
            m_Processing_ReqQueueLock = false;
            m_MaxItemsInBatch = maxItemsInBatch;
            m_MaxItemsInQueue = maxItemsInQueue;
        }

        /// <summary>Adds item into queue and tries to start processing it by worker threadpool job</summary>
        public bool Add(T item)
        {
            lock (m_Queue)
            {
                // The cap counts only waiting items, not the batch in flight.
                if (m_Queue.Count >= m_MaxItemsInQueue) return false;
                m_Queue.Enqueue(item);
                StartProcessing_ReqQueueLock();
            }
            return true;
        }

        /// <summary>Adds item into queue and tries to start processing it by worker threadpool job.</summary>
        public bool AddRange(IEnumerable<T> items)
        {
            lock (m_Queue)
            {
                // With a null items the sum is null and the comparison fails, so null returns
                // false. The check is strict: reaching exactly the cap is refused, unlike Add.
                if (!(items?.Count() + m_Queue.Count < m_MaxItemsInQueue)) return false;

                foreach (var item in items)
                    m_Queue.Enqueue(item);

                StartProcessing_ReqQueueLock();
            }
            return true;
        }

        /// <summary>Adds item into queue only if is empty and tries to start processing it by worker threadpool job</summary>
        public void AddIfEmpty(T item)
        {
            lock (m_Queue)
            {
                if (m_Queue.Count == 0)
                {
                    m_Queue.Enqueue(item);
                }
                // Called even when nothing was added, so leftover or failed work gets a new run.
                StartProcessing_ReqQueueLock();
            }
        }

        /// <summary>Clears the workload queue.</summary>
        public void Clear()
        {
            lock (m_Queue)
            {
                m_Queue.Clear();
            }
        }

        /// <summary>Gets number of items in queue, which are waiting to be processed.</summary>
        public int Count
        {
            get
            {
                lock (m_Queue)
                    return m_Queue.Count;
            }
        }

        /// <summary>Trims the queue excess (allocated unused capacity).</summary>
        public void TrimExcess()
        {
            lock (m_Queue)
            {
                m_Queue.TrimExcess();
            }
        }

        /// <summary>Starts async processing of the queue on the threadpool, if it is not yet running.</summary>
        private void StartProcessing_ReqQueueLock()
        {
            // Is already running, no not need to start new thread
            if (m_Processing_ReqQueueLock) return;
            m_Processing_ReqQueueLock = true;
            // Fire-and-forget. Errors are logged inside Execute, never observed by the caller.
            _ = Task.Run(Execute);
        }

        /// <summary>Proceed work in queue</summary>
        private async Task Execute()
        {
            bool canWork;
            do
            {
                canWork = false;
                try
                {
                    lock (m_Queue)
                    {
                        // If there is some remain work in batch queue to process, add it to current batch to re-process
                        if (m_WorkItemsQueue.Count == 0 && m_Queue.Count < 1)
                        {
                            m_Processing_ReqQueueLock = false;
                            break;
                        }

                        // Peek requests from queue and construct batch to send
                        while (m_Queue.Count > 0 && m_WorkItemsQueue.Count < m_MaxItemsInBatch)
                        {
                            m_WorkItemsQueue.Enqueue(m_Queue.Dequeue());
                        }

                        canWork = true;
                    }

                    // process pending batch items
                    if (canWork)
                    {
                        try
                        {
                            // The batch is used outside the lock; only this loop touches it.
                            await m_WorkItemProcessor(m_WorkItemsQueue);
                            // Clear only just after successful process - prevence of 'lost of work'
                            m_WorkItemsQueue.Clear();
                        }
                        catch
                        {
                            // failed batch stays in the work items queue and is processed again in the next round
                        }
                    }
                }
                catch (Exception e)
                {
                    m_Logger?.LogError($"Error in Execution of {nameof(AsyncWorkerQueue<T>)}: {e}");
                }
            } while (canWork);
        }
    }
}
