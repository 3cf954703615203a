/*
 * Status snapshot for one task controller; both durations measure elapsed time against
 * DateTime.UtcNow, so stored times must be UTC, and they return TimeSpan.MaxValue when unset.
 */
using System;

namespace RALROVO.Core.Ntp.Multithreading
{
    public class SingleTaskControllerInfo
    {
        public bool IsRunning;
        public bool? LastSuccess;
        public bool IsSchedulerActive;
        public DateTime? LastActionStart;
        public DateTime? LastActionEnd;

        public TimeSpan DurationFromLastActionStart
        {
            get
            {
                // An unset start reads as infinitely long ago, so "started over X ago" checks
                // pass.
                if (LastActionStart == null)
                    return TimeSpan.MaxValue;
                return DateTime.UtcNow - LastActionStart.Value;
            }
        }

        public TimeSpan DurationFromLastActionEnd
        {
            get
            {
                if (LastActionEnd == null)
                    return TimeSpan.MaxValue;
                return DateTime.UtcNow - LastActionEnd.Value;
            }
        }
    }
}
