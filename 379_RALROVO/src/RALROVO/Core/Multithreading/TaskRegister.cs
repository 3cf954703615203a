using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// Register for tasks executing in parallel. When you add your task into the register, he register will wait before the task will be removed from the register or until you call Join method to wait until all tasks will complete.
    /// </summary>
    public class TaskRegister
    {
        private HashSet<Task> m_Tasks_ReqLock;
        private bool m_Active;


        public TaskRegister()
        {
            m_Tasks_ReqLock = new HashSet<Task>();
            m_Active = true;
        }


        private void CheckActive_ReqTasksLock()
        {
            if (m_Active == false)
            {
                throw new InvalidOperationException("Register is not active anymore");
            }
        }


        /// <summary>
        /// Returns false for a task that is already registered. Throws InvalidOperationException
        /// once Join has been called.
        /// </summary>
        public bool Add(Task task)
        {
            lock (m_Tasks_ReqLock)
            {
                CheckActive_ReqTasksLock();
                return m_Tasks_ReqLock.Add(task);
            }
        }


        public bool Remove(Task task)
        {
            lock (m_Tasks_ReqLock)
            {
                CheckActive_ReqTasksLock();
                return m_Tasks_ReqLock.Remove(task);
            }
        }


        /// <summary>
        /// Finished tasks are not removed automatically, so the register holds every task added and
        /// not removed. An empty register yields an already completed task.
        /// </summary>
        public Task Join()
        {
            lock (m_Tasks_ReqLock)
            {
                m_Active = false;
            }
            // After m_Active is cleared, Add and Remove throw before touching the set, so the set
            // read here can no longer change.
            return Task.WhenAll(m_Tasks_ReqLock);
        }
    }
}
