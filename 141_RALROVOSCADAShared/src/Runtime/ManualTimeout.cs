/*
 * Fixed deadline computed once from the UTC clock at construction. Callers can poll Exceeded,
 * throw with ThrowIfExceeded, or get the time left or a token that cancels when it runs out; the
 * last two throw OperationCanceledException once the deadline has passed.
 */
using System;
using System.Threading;
using RALROVO.Core.Extensions;

namespace RALROVO.SCADA.Shared.Runtime
{
    public class ManualTimeout
    {
        private DateTime m_FinalTime;

        public bool Exceeded => DateTime.UtcNow > m_FinalTime;

        public TimeSpan CurrentValue
        {
            get
            {
                TimeSpan timeSpan = m_FinalTime - DateTime.UtcNow;
                // Exactly at the deadline the remaining time is zero and is still returned.
                if (timeSpan.Ticks < 0)
                {
                    throw new OperationCanceledException("timeout");
                }
                return timeSpan;
            }
        }

        public ManualTimeout(TimeSpan timeout)
        {
            m_FinalTime = DateTime.UtcNow + timeout.OrDebug(null);
        }

        public void ThrowIfExceeded()
        {
            _ = CurrentValue;
        }

        public CancellationToken CurrentCancellationToken()
        {
            // Each call makes a new source timed to what is left: built with 10 s and called after
            // 3 s, the token cancels about 7 s later.
            return new CancellationTokenSource(CurrentValue).Token;
        }
    }
}
