/*
 * Date helpers: rolling a date back to the start of its week, and dropping sub-second precision.
 */
using System;

namespace RALROVO.Core.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Steps back 0 to 6 days to the given weekday, then drops the time of day. For a Wednesday
        /// with a Monday start, diff is 3 − 1 = 2. For a Sunday with a Monday start, diff is 0 − 1
        /// = −1, and adding 7 gives 6.
        /// </summary>
        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
        {
            var diff = dt.DayOfWeek - startOfWeek;
            if ( diff < 0 ) 
            {
                diff += 7;
            }

            DateTime result = dt.AddDays(-1 * diff).Date;
            return result;
        }

        public static DateTime TruncateMilliseconds(this DateTime dateTime)
        {
            // Subtracts the remainder of ticks within the current second, so milliseconds and
            // finer ticks become zero.
            return dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerSecond));
        }
    }
}
