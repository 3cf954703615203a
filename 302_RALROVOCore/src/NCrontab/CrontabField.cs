using System;

namespace NCrontab
{
    /// <remarks>
    /// This is called for each field in the Crontab schedule.
    /// It is given each item in the comma-separated list along
    /// with the start and end for the range of values permitted.
    /// If a single value is given then start and end will be the
    /// same, so a range from 1-12 would be given as 1/11.  Also,
    /// the interval will be provided.  For the plain cases
    /// (i.e. not step intervals) the interval will be zero.
    /// </remarks>
    public delegate void CrontabFieldAccumulator(int start, int end,
        int interval);

    /// <remarks>
    /// There are 5 different fields in a Crontab schedule.  This enum
    /// represents each one as a bitfield which will be used to access
    /// elements on internal arrays.
    /// </remarks>
    [Serializable]
    public enum CrontabFieldKind 
    { 
        /// <summary>
        /// Minute (starting from 0)
        /// </summary>
        Minute      = 0,
        /// <summary>
        /// Hour (starting from 0)
        /// </summary>
        Hour        = 1,
        /// <summary>
        /// Day (starting from 1)
        /// </summary>
        Day         = 2,
        /// <summary>
        /// Month (starting from 1)
        /// </summary>
        Month       = 3,
        /// <summary>
        /// Day of the week (starting on Sunday, from 0)
        /// </summary>
        DayOfWeek   = 4
    }
    
    /// <remarks>
    /// The interface for how the Crontab ranges are accessed.
    /// </remarks>
    public interface ICrontabField
    {
        /// <remarks>
        /// Provides the first value in the ranges that are permitted.
        /// If there are no matches in a list then the first will do.
        /// </remarks>
        int GetFirst();

        /// <remarks>
        /// Returns the next value that comes after 'start' in the ranges.
        /// If there are no more matches, then it returns 'start'.
        /// </remarks>
        int Next(int start);

        /// <remarks>
        /// Returns true if and only if the value is in the ranges.
        /// </remarks>
        bool Contains(int value);
    }
}
