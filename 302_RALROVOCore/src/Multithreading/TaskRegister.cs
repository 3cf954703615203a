using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// Collects running tasks so that shutdown can await them all. After Join, Add and Remove
    /// throw.
    /// </summary>
    public class TaskRegister
    {
        HashSet<Task> m_Tasks_ReqLock;
        bool m_Active;

        /// <summary>
        /// Constructor
        /// </summary>
        public TaskRegister()
        {
            m_Tasks_ReqLock = new HashSet<Task>();
            m_Active = true;
        }

        /// <summary>
        /// Confirms that the instance is active. In other cases it throws exception
        /// </summary>
        void CheckActive_ReqTasksLock()
        {
            if (!m_Active)
            {
                throw new InvalidOperationException("Register is not active anymore");
            }
        }

        /// <summary>
        /// Adds a new task it collection.
        /// </summary>
        /// <param name="task"></param>
        public bool Add(Task task)
        {
            lock (m_Tasks_ReqLock)
            {
                CheckActive_ReqTasksLock();
                return m_Tasks_ReqLock.Add(task);
            }
        }

        /// <summary>
        /// This function removes a Task from the instance's task collection.
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public bool Remove(Task task)
        {
            lock (m_Tasks_ReqLock)
            {
                CheckActive_ReqTasksLock();
                return m_Tasks_ReqLock.Remove(task);
            }
        }

        /// <summary>
        /// This function stops collecting tasks and returns the task summarything all registered tasks. (see 
        /// <see cref="Task.WhenAll(IEnumerable{Task})"/>)
        /// </summary>
        /// <returns></returns>
        public Task Join()
        {
            lock (m_Tasks_ReqLock)
            {
                m_Active = false;
            }
            // WhenAll copies the set at this point, and because the register is inactive no later
            // Add can change it.
            return Task.WhenAll(m_Tasks_ReqLock);
        }
    }
}
