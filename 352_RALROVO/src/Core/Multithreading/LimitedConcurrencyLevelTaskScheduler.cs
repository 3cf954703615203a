/*
 * Runs queued tasks on thread-pool threads and never lets more than the configured number of
 * workers drain the queue at once. QueueTask appends to a shared linked list and starts a worker
 * only when fewer than the limit exist. Each worker takes tasks from the front until the list is
 * empty and then retires, so tasks start in queue order. All access to the list and the counter
 * happens under a lock on the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// A task scheduler that runs its tasks on pool threads, at most
    /// <see cref="MaximumConcurrencyLevel"/> at a time, in the order they were queued.
    /// </summary>
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// Per thread; true only while a pool thread of this scheduler drains the queue, which is
        /// what allows inline execution.
        /// </summary>
        [ThreadStatic]
        private static bool s_CurrentThreadIsProcessingItems;

        private readonly LinkedList<Task> m_Tasks = new LinkedList<Task>();
        private readonly int m_MaxDegreeOfParallelism;
        /// <summary>
        /// Workers started and not yet retired; the count stays between 0 and the limit.
        /// </summary>
        private int m_DelegatesQueuedOrRunning;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            if (maxDegreeOfParallelism < 1) throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));
            m_MaxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public sealed override int MaximumConcurrencyLevel { get { return m_MaxDegreeOfParallelism; } }

        protected sealed override void QueueTask(Task task)
        {
            lock (m_Tasks)
            {
                m_Tasks.AddLast(task);
                // E.g. with limit 2 and three quick tasks, the first two each start a worker, and
                // the third stays in the list for whichever worker finishes first.
                if (m_DelegatesQueuedOrRunning < m_MaxDegreeOfParallelism)
                {
                    ++m_DelegatesQueuedOrRunning;
                    NotifyThreadPoolOfPendingWork();
                }
            }
        }

        private void NotifyThreadPoolOfPendingWork()
        {
            ThreadPool.UnsafeQueueUserWorkItem(_ =>
            {
                s_CurrentThreadIsProcessingItems = true;
                try
                {
                    while (true)
                    {
                        Task item;
                        lock (m_Tasks)
                        {
                            if (m_Tasks.Count == 0)
                            {
                                // Decremented under the same lock as the empty check, so a task
                                // queued right after sees a free slot and starts a new worker.
                                --m_DelegatesQueuedOrRunning;
                                break;
                            }
                            item = m_Tasks.First.Value;
                            m_Tasks.RemoveFirst();
                        }
                        // Runs outside the lock so other threads can queue tasks meanwhile.
                        TryExecuteTask(item);
                    }
                }
                finally
                {
                    s_CurrentThreadIsProcessingItems = false;
                }
            }, null);
        }

        protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // only a thread already running this scheduler's work may run a task inline
            if (!s_CurrentThreadIsProcessingItems) return false;
            // A queued task must first be taken off the list so that a worker cannot run it a
            // second time.
            if (taskWasPreviouslyQueued && !TryDequeue(task)) return false;
            return TryExecuteTask(task);
        }

        protected sealed override bool TryDequeue(Task task)
        {
            lock (m_Tasks) return m_Tasks.Remove(task);
        }

        protected sealed override IEnumerable<Task> GetScheduledTasks()
        {
            bool lockTaken = false;
            try
            {
                // Does not wait for the lock; if the lock is busy, the list is not reported.
                Monitor.TryEnter(m_Tasks, ref lockTaken);
                if (lockTaken) return m_Tasks.ToArray();
                throw new NotSupportedException();
            }
            finally
            {
                if (lockTaken) Monitor.Exit(m_Tasks);
            }
        }
    }
}
