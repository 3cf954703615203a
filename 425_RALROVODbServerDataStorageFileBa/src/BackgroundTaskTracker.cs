/*
 * Keeps a lock-guarded list of running background tasks so callers can count them and wait for
 * them to end. Unregistering moves a task to a holding list, and held tasks that have finished are
 * disposed during the next register or unregister call. WaitForTasksToFinish polls the list once a
 * second, optionally for one task type, until none match or the timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using RALROVO.Core.Configuration;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.DataStorage.FileBackend {
    internal struct BackgroundTaskItem {
        public Guid Id;
        public BackgroundTaskType Type;
        public Task Task;
        public DateTime Start;
        /// <summary>
        /// Gives each item a fresh Id and a UTC start time; Task starts null and must be set before
        /// RegisterTask, which rejects a null Task.
        /// </summary>
        public BackgroundTaskItem(BackgroundTaskType type) {
            this.Id = Guid.NewGuid();
            this.Type = type;
            this.Task = null;
            this.Start = DateTime.UtcNow;
        }
        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, "Type: {0} started: {1} id: {2}", this.Type, this.Start, this.Id);
        }
    }

    internal class BackgroundTaskTracker {
        private List<BackgroundTaskItem> m_Tasks;
        // Temporary root references
        private List<BackgroundTaskItem> m_TasksToBeDisposed;

        internal int Count {
            get { lock (m_Tasks) { return m_Tasks.Count; } }
        }

        public BackgroundTaskTracker() {
            m_Tasks = new List<BackgroundTaskItem>();
            m_TasksToBeDisposed = new List<BackgroundTaskItem>();
        }
        public void RegisterTask(BackgroundTaskItem taskItem) {
            if (taskItem.Task==null) {throw new ArgumentNullException("task");}
            lock (m_Tasks) {
                RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "New background task created: {0}", taskItem);
                // Runs while m_Tasks is locked, which also guards m_TasksToBeDisposed.
                DoTaskDisposal_ReqTasksLock();

                // An item whose Id is already listed is not added a second time.
                if (m_Tasks.FindIndex(i => i.Id == taskItem.Id) < 0) { m_Tasks.Add(taskItem); }
            }
        }
        public void UnregisterTask(Guid id) {
            lock (m_Tasks) {
                RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Background task being unregistered. Id = {0}", id);
                DoTaskDisposal_ReqTasksLock();

                for (int x = 0; x < m_Tasks.Count; x++) {
                    if (m_Tasks[x].Id == id) {
                        m_TasksToBeDisposed.Add(m_Tasks[x]);
                        m_Tasks.RemoveAt(x);
                        // Stepping back after RemoveAt keeps the next entry from being skipped, so
                        // every entry with this Id is removed.
                        x--;
                    }
                }
            }
        }

        private void DoTaskDisposal_ReqTasksLock() {
            for (int i = 0; i < m_TasksToBeDisposed.Count; i++) {
                TaskStatus s = m_TasksToBeDisposed[i].Task.Status;
                // Tasks still running stay in the holding list for a later pass; a Dispose error
                // is only traced, and the item is removed either way.
                if (s == TaskStatus.RanToCompletion || s == TaskStatus.Canceled || s == TaskStatus.Faulted) {
                    try {
                        m_TasksToBeDisposed[i].Task.Dispose();
                    } catch (Exception ex) {
                        RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Exception during task dispose: {0}", ex.ToString());
                    }
                    m_TasksToBeDisposed.RemoveAt(i);
                    i--;
                }
            }
        }

        internal void WaitForTasksToFinish(BackgroundTaskType? taskType, TimeSpan timeout) {
            // This holds the deadline, not the start time: with a 5 second timeout the list is
            // checked about five times, one second apart.
            DateTime start = DateTime.UtcNow + timeout;
            do {
                int loopCount = 0;
                int tasksNotFinished;
                lock (m_Tasks) {
                    tasksNotFinished = 0;
                    if (loopCount % 10 == 0) {
                        for (int i = 0; i < m_Tasks.Count; i++) {
                            // A null taskType counts tasks of every type.
                            if (taskType == null || taskType.Value == m_Tasks[i].Type) {
                                tasksNotFinished++;
                                RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "There are still some pending tasks... Type: {0}", m_Tasks[i].Type);
                            }
                        }
                    }
                }

                if (tasksNotFinished == 0) return;

                System.Threading.Thread.Sleep(1000);
            } while (DateTime.UtcNow < start);

            // A timeout is only traced; the method returns without throwing.
            RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Background task tracker finish timed out.");
        }
    }
}
