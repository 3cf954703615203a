/*
 * Collects tasks in a locked set until Join is called. Join marks the register inactive and
 * returns a task that completes when every registered task has completed. After Join, Add and
 * Remove throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace RALROVO.Core.Multithreading
{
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
            if (!m_Active)
            {
                throw new InvalidOperationException("Register is not active anymore");
            }
        }
        public bool Add(Task task)
        {
            lock (m_Tasks_ReqLock)
            {
                CheckActive_ReqTasksLock();
                // Returns false when the same task is already registered.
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
        public Task Join()
        {
            lock (m_Tasks_ReqLock)
            {
                m_Active = false;
            }
            // The set is read outside the lock; once m_Active is false, no Add or Remove can
            // change it.
            return Task.WhenAll(m_Tasks_ReqLock);
        }
    }
}
