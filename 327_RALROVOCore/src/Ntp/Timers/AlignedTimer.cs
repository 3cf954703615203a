using System;

namespace RALROVO.Core.Ntp.Timers
{
    /// <summary>Represents a time period like a 'window', which is aligned to base-time (usually begin-of-time or a specific global time in past).</summary>
    public class AlignedTimer
    {
        private readonly DateTimeKind m_BaseTicksKind;
        private readonly long m_BaseTicks;
        private readonly long m_PeriodTicks;
        private DateTime m_NextPeriodLimit;

        /// <summary>Constructor</summary>
        public AlignedTimer(DateTime startTime, TimeSpan period)
        {
            // Only ticks and Kind are kept. Times passed in later are compared by raw ticks, with
            // no conversion between kinds.
            m_BaseTicks = startTime.Ticks;
            m_BaseTicksKind = startTime.Kind;
            m_PeriodTicks = period.Ticks;
            Reset();
        }

        /// <summary>Returns the appropriate aligned date</summary>
        public DateTime NextPeriod(DateTime time, bool shiftOnRoundPeriod)
        {
            // no period set, so nothing to do at all, return the same
            if (m_PeriodTicks <= 0) return time;

            // Example: base 10:00, period 15 min, time 10:20 gives 1 full period and 5 min
            // partial, so the next boundary is 10:30.
            var elapsedTicks = time.Ticks - m_BaseTicks;
            var fullPeriodFromBase = elapsedTicks / m_PeriodTicks;
            // For times before the base this is negative or zero, and integer division rounds
            // toward zero, so the result may not land on the next boundary.
            var partialInPeriod = elapsedTicks % m_PeriodTicks;

            // Align to exactly fit the period, so there is no next fragment of current period - return the same
            if (!shiftOnRoundPeriod && partialInPeriod == 0) return time;

            // there is some incomplete period, so jump to next period
            var next = new DateTime((fullPeriodFromBase + 1) * m_PeriodTicks + m_BaseTicks, time.Kind);
            return next;
        }

        /// <summary>Resets the timer to the base-time (the last reported period will be nulled)</summary>
        public void Reset()
        {
            // The first TimerElapsed call at or after the base time reports elapsed.
            m_NextPeriodLimit = new DateTime(m_BaseTicks, m_BaseTicksKind);
        }

        /// <summary>Checks whether the period got elapsed. If true, the method will start a new period.</summary>
        public bool TimerElapsed(DateTime time, out DateTime currentPeriodLimit)
        {
            currentPeriodLimit = m_NextPeriodLimit;
            // currentPeriodLimit is the limit that was just reached, not the new one.
            if (time < m_NextPeriodLimit) return false;
            // Shift is forced so that a time exactly on a boundary moves on a full period and the
            // timer cannot fire twice for one boundary.
            m_NextPeriodLimit = NextPeriod(time, true);
            return true;
        }
    }
}
