/*
 * Both OrDebug overloads, for TimeSpan and nullable TimeSpan, return their input unchanged; a
 * mutable static field holds a one-hour debug timeout.
 */
using System;

namespace RALROVO.Core.Extensions;

public static class TimeSpanExtensions
{
    public static TimeSpan DefaultDebugTimeout = TimeSpan.FromHours(1);
    public static TimeSpan OrDebug(this TimeSpan ts,
                                   TimeSpan? valueOnDebug = null)
    {
        return ts;
    }

    public static TimeSpan? OrDebug(this TimeSpan? ts,
                                    TimeSpan? valueOnDebug = null)
    {
        return ts;
    }
}
