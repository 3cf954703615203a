/*
 * Two IPendingActionManager implementations whose StillActive tells whether a pending action
 * should be kept, with a call able to consume a count. One counts down a fixed number of cycles.
 * The other keeps an action alive until a deadline passes or until enough calls follow a
 * qualifying write.
 */
using System;

namespace RALROVO.SCADA.Shared.Data
{
    public class CycleCountPendingActionManager : IPendingActionManager
    {
        private int m_CycleCount;

        public CycleCountPendingActionManager(int cycleCount)
        {
            m_CycleCount = cycleCount;
        }

        public bool StillActive(DateTime utcNow, string actionName)
        {
            // Post-decrement: with cycleCount 2, the calls return true, true, and then false from
            // then on.
            return m_CycleCount-- > 0;
        }
    }

    public class PropertyRereadPendingActionManager : IPendingActionManager
    {
        private Func<DateTime> m_GetLastWriteTimestamp;
        private int m_Count;
        private DateTime m_MinimalReadAfterWriteTimeStamp;
        private DateTime m_TimeLimit;

        public PropertyRereadPendingActionManager(Func<DateTime> getLastWriteTimestamp,
                                                  Int32 count,
                                                  DateTime minimalReadAfterWriteTimeStamp,
                                                  DateTime timeLimit)
        {
            if (getLastWriteTimestamp == null) throw new ArgumentNullException(nameof(getLastWriteTimestamp));

            m_GetLastWriteTimestamp = getLastWriteTimestamp;
            m_Count = count;
            m_MinimalReadAfterWriteTimeStamp = minimalReadAfterWriteTimeStamp;
            m_TimeLimit = timeLimit;
        }

        public bool StillActive(DateTime utcNow, string actionName)
        {
            // The deadline is checked first and overrides the counting: at or after timeLimit the
            // result is false.
            if (m_TimeLimit <= utcNow)
            {
                return false;
            }

            // Counting starts only once the last write timestamp reaches the minimum; before that,
            // the action stays active until the deadline. With count 1, the first qualifying call
            // returns true and the second returns false.
            if (m_GetLastWriteTimestamp() >= m_MinimalReadAfterWriteTimeStamp)
            {
                if (m_Count-- <= 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
