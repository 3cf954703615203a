/*
 * A pending action is described by its name, its execution time and a manager whose
 * StillActive(utcNow, actionName) answers whether the action is still waiting. One manager counts
 * down a fixed number of calls. The other turns inactive at a deadline, or after a set number of
 * calls once a write has been seen. Both change their counters inside StillActive, so every call
 * counts as a check.
 */
using System;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Holds the action name, its execution time and the manager that decides
    /// whether the action is still pending.
    /// </summary>
    public class PendingActionDescriptor
    {
        internal IPendingActionManager m_PendingActionManager;
        internal string m_ActionName;
        internal DateTime m_ExecutionTime;

        public PendingActionDescriptor(string actionName,
            DateTime executionTime, IPendingActionManager pendingActionManager)
        {
            if (pendingActionManager == null)
            {
                throw new ArgumentNullException("pendingActionManager");
            }

            m_PendingActionManager = pendingActionManager;
            m_ActionName = actionName;
            m_ExecutionTime = executionTime;
        }
    }

    /// <summary>
    /// Action manager based on the number of remaining cycles.
    /// </summary>
    public class CycleCountPendingActionManager : IPendingActionManager
    {
        private int m_CycleCount;

        public CycleCountPendingActionManager(int cycleCount)
        {
            m_CycleCount = cycleCount;
        }

        public bool StillActive(DateTime utcNow, string actionName)
        {
            // Post-decrement: with cycleCount 2 the calls return true (2→1), true (1→0), then
            // false (0→-1), and false from then on. A count of zero or less is inactive from the
            // first call.
            return m_CycleCount-- > 0;
        }
    }

    /// <summary>
    /// Property rereading pending action manager.
    /// </summary>
    public class PropertyRereadPendingActionManager : IPendingActionManager
    {
        private Func<DateTime> m_GetLastWriteTimestamp;
        private DateTime m_MinimalReadAfterWriteTimeStamp;
        private int m_Count;
        private DateTime m_TimeLimit;

        public PropertyRereadPendingActionManager(Func<DateTime> getLastWriteTimestamp, int count, DateTime minimalReadAfterWriteTimeStamp, DateTime timeLimit)
        {
            if (getLastWriteTimestamp == null)
            {
                throw new ArgumentNullException("getLastWriteTimestamp");
            }

            m_GetLastWriteTimestamp = getLastWriteTimestamp;
            m_Count = count;
            m_MinimalReadAfterWriteTimeStamp = minimalReadAfterWriteTimeStamp;
            m_TimeLimit = timeLimit;
        }

        public bool StillActive(DateTime utcNow, string actionName)
        {
            // The deadline is checked first, so once utcNow reaches timeLimit the result is false
            // without reading the write timestamp or touching the count.
            if (m_TimeLimit <= utcNow)
            {
                // Time is over --> inactive.
                return false;
            }

            // Calls made before the last write timestamp reaches minimalReadAfterWriteTimeStamp
            // stay active and use no count. After that, with count 1, the first call returns true
            // (1→0) and the next returns false.
            if (m_GetLastWriteTimestamp() >= m_MinimalReadAfterWriteTimeStamp)
            {
                // Count only when just written.
                if (m_Count-- <= 0)
                {
                    return false;
                }
            }

            return true;            
        }
    }
}
