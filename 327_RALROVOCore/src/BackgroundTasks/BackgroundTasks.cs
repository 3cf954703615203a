/*
 * Runs queued asynchronous jobs with at most m_MaxParallelTasks running at once and keeps their
 * outcomes so callers can poll them by id. RegisterTask enqueues a job, then CheckQueue and
 * ProcessQueue start the next one while a slot is free. Each job's continuation moves it from the
 * running list to the completed list and starts one more. GetTaskResult searches the completed,
 * running, then queued lists and hands out a final result once, purging expired completed jobs as
 * it goes. Whenever several locks are held, they are taken in the order running, completed, queue.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.BackgroundTasks
{
    public class BackgroundTasks<T>
    {
        private ILogger m_Logger;
        private readonly int m_MaxParallelTasks;
        /// <summary>
        /// Jobs waiting for a free slot, guarded by locking the queue itself.
        /// </summary>
        private readonly Queue<BackgroundTask<T>> m_QueuedTasks_ReqOwnLock;
        private readonly List<BackgroundTask<T>> m_RunningTasks_ReqOwnLock;
        /// <summary>
        /// Finished jobs kept until their outcome is fetched, or until they pass Expiration and a
        /// cleaning pass drops them.
        /// </summary>
        private readonly List<BackgroundTask<T>> m_CompletedTasks_ReqOwnLock;
        /// <summary>
        /// UTC time of the next purge, read and written only while the running and completed locks
        /// are held.
        /// </summary>
        private DateTime m_NextCleaning_ReqTasksLock;
        private readonly TimeSpan m_CleaningPeriod;
        private readonly Func<DateTime> m_UtcNowFunc = () => DateTime.UtcNow;

        public void RegisterTask(BackgroundTask<T> task)
        {
            lock (m_QueuedTasks_ReqOwnLock)
            {
                m_QueuedTasks_ReqOwnLock.Enqueue(task);
            }
            // Called after the queue lock is released, so the running lock is always taken
            // before the queue lock.
            CheckQueue();
        }

        /// <summary>
        /// Count is checked under the running lock, and ProcessQueue adds to the list under that
        /// same lock, so two callers cannot both claim the last free slot.
        /// </summary>
        private void CheckQueue()
        {
            lock (m_RunningTasks_ReqOwnLock)
                if (m_RunningTasks_ReqOwnLock.Count < m_MaxParallelTasks)
                    ProcessQueue();
        }

        private void ProcessQueue()
        {
            BackgroundTask<T> backgroundTask;
            lock (m_QueuedTasks_ReqOwnLock)
            {
                // start new task if there is some
                if (m_QueuedTasks_ReqOwnLock.Count <= 0)
                    return;

                backgroundTask = m_QueuedTasks_ReqOwnLock.Dequeue();
                var cancellationTokenSource = new CancellationTokenSource();
                // The token cancels after Timeout, and Expiration gets the same offset: a 10
                // minute Timeout started at 12:00 expires at 12:10, after which an unfetched
                // outcome can be purged.
                cancellationTokenSource.CancelAfter(backgroundTask.Timeout);

                // TaskFunc is invoked while the queue lock is held, so its synchronous part runs
                // under that lock.
                var task = backgroundTask.TaskFunc(cancellationTokenSource.Token);
                backgroundTask.Task = task;
                backgroundTask.Expiration = m_UtcNowFunc().Add(backgroundTask.Timeout);

                m_RunningTasks_ReqOwnLock.Add(backgroundTask);
                // Runs after the task ends in any state; the nested CheckQueue re-enters the
                // running lock on the same thread and starts one queued job.
                task.ContinueWith(completedTask =>
                {
                    lock (m_RunningTasks_ReqOwnLock)
                        lock (m_CompletedTasks_ReqOwnLock)
                        {
                            m_RunningTasks_ReqOwnLock.Remove(backgroundTask);
                            m_CompletedTasks_ReqOwnLock.Add(backgroundTask);
                            // cause we know a task slot just got free, we can start some new task now
                            CheckQueue();
                        }
                });
            }
        }

        public BackgroundTaskState GetTaskResult(string backgroundTaskId, out T result)
        {
            result = default;
            lock (m_RunningTasks_ReqOwnLock)
            lock (m_CompletedTasks_ReqOwnLock)
            {
                // Purging first lets an expired completed job read as UndefinedTask.
                RemoveFinishedAndExpiredTasks_ReqTasksLock();

                var backgroundTask = m_CompletedTasks_ReqOwnLock.FirstOrDefault(x => x.Id == backgroundTaskId);
                if (backgroundTask == null)
                {
                    var inProgressTask = m_RunningTasks_ReqOwnLock.FirstOrDefault(x => x.Id == backgroundTaskId);
                    if (inProgressTask == null)
                    {
                        lock (m_QueuedTasks_ReqOwnLock)
                        {
                            var queuedTask = m_QueuedTasks_ReqOwnLock.FirstOrDefault(x => x.Id == backgroundTaskId);
                            return queuedTask == null ? BackgroundTaskState.UndefinedTask : BackgroundTaskState.Queued;
                        }
                    }
                    return BackgroundTaskState.InProgress;
                }

                // Each final status removes the job, so an outcome is returned once and a repeat
                // call gives UndefinedTask unless another job shares the id.
                switch (backgroundTask.Task.Status)
                {
                    case TaskStatus.RanToCompletion:
                        result = backgroundTask.Task.Result;
                        RemoveFinishedAndExpiredTasks_ReqTasksLock(backgroundTask);
                        return BackgroundTaskState.Completed;
                    case TaskStatus.Faulted:
                        // Task.Exception is an AggregateException wrapping what the task threw.
                        m_Logger?.LogError(backgroundTask.Task.Exception, backgroundTask.Task.Exception.Message);
                        RemoveFinishedAndExpiredTasks_ReqTasksLock(backgroundTask);
                        return BackgroundTaskState.Faulted;
                    case TaskStatus.Canceled:
                        RemoveFinishedAndExpiredTasks_ReqTasksLock(backgroundTask);
                        return BackgroundTaskState.Canceled;
                    default:
                        return BackgroundTaskState.InProgress;
                }
            }
        }

        /// <summary>
        /// Caller must hold the running and completed locks. The forced job is removed at once,
        /// while the expiry scan runs at most once per m_CleaningPeriod.
        /// </summary>
        private void RemoveFinishedAndExpiredTasks_ReqTasksLock(BackgroundTask<T> forcedTask = null)
        {
            if (forcedTask != null)
                m_CompletedTasks_ReqOwnLock.Remove(forcedTask);

            var now = m_UtcNowFunc();
            if (m_NextCleaning_ReqTasksLock <= now)
            {
                m_NextCleaning_ReqTasksLock = now.Add(m_CleaningPeriod);
                var itemsToRemove = new List<BackgroundTask<T>>();
                foreach (var item in m_CompletedTasks_ReqOwnLock)
                {
                    if (item.Expiration <= now)
                        itemsToRemove.Add(item);
                }
                foreach (var item in itemsToRemove)
                    m_CompletedTasks_ReqOwnLock.Remove(item);
            }
        }
    }
}
