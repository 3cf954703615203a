/*
 * Converts the numeric parts of date, date-and-time, duration and time-of-day literals, given as
 * lexed strings, into a count of 100-nanosecond ticks returned as an invariant-culture decimal
 * string. Each method parses its parts and reports range or format problems through the lexer's
 * ReportError, then still goes on to compute a value, so one literal can raise several errors. The
 * date forms build a UTC DateTime and floor the result to whole milliseconds. The duration and
 * time-of-day forms sum their parts in floating point and truncate to whole ticks.
 */
using RALROVO.SharkPLC.Compiler.Resources;
using System;
using System.Globalization;

namespace RALROVO.SharkPLC.Compiler.FrontendHelpers
{
    public static class TimeConversions
    {
        /// <summary>
        /// Tick factors for each unit. One tick is 100 ns, the same unit as TimeSpan and DateTime
        /// ticks.
        /// </summary>
        public const long MicrosecondsToTicks = 10;
        public const long MilisecondsToTicks = 10 * 1000;
        public const long SecondsToTicks = 10 * 1000 * 1000;
        public const long MinutesToTicks = 60 * 10 * 1000 * 1000;
        public const long HoursToTicks = 60L * 60 * 10 * 1000 * 1000;
        public const long DaysToTicks = 24L * 60 * 60 * 10 * 1000 * 1000;
        /// <summary>
        /// Evaluates to 10000 / 10000 = 1, so CLR ticks and these ticks are the same unit and need
        /// no scaling.
        /// </summary>
        public const long ClrTicksToTicks = TimeSpan.TicksPerMillisecond / MilisecondsToTicks;

        /// <summary>
        /// Returns one day in ticks, 864000000000. The floor to whole milliseconds leaves it
        /// unchanged because a day is already an exact number of milliseconds.
        /// </summary>
        public static String MaxTODValue()
        {
            try
            {
                TimeSpan startStamp = new TimeSpan(1, 0, 0, 0);
                long truncatedTicks = MilisecondsToTicks * (startStamp.Ticks / MilisecondsToTicks);
                return truncatedTicks.ToString(CultureInfo.InvariantCulture);

            }
            catch (Exception)
            {
                throw;
            }
        }

        public static String ToTicksDate(STgrammarLexer lexer, String year, String month, String day)
        {
            // int.Parse sits outside the try block, so a non-numeric or overflowing part throws to
            // the caller instead of being reported.
            int dateTimeYear = int.Parse(year, CultureInfo.InvariantCulture);
            int dateTimeMonth = int.Parse(month, CultureInfo.InvariantCulture);
            int dateTimeDay = int.Parse(day, CultureInfo.InvariantCulture);

            // Validate.
            if ((dateTimeYear <= 0) || (dateTimeYear >= 3000))
            {
                // The range checks only report and then fall through. If ReportError returns, a
                // year of 0 also makes the DateTime constructor throw below, which adds the
                // invalid-date error.
                lexer.ReportError(ErrorMessages.Lexer_DateLit_InvalidRange_Year);
            }
            if ((dateTimeMonth < 1) || (dateTimeMonth > 12))
            {
                lexer.ReportError(ErrorMessages.Lexer_DateLit_InvalidRange_Month);
            }
            // Day 31 passes this check for every month; the DateTime constructor below is what
            // rejects dates such as February 30.
            if ((dateTimeDay < 1) || (dateTimeDay > 31))
            {
                lexer.ReportError(ErrorMessages.Lexer_DateLit_InvalidRange_Day);
            }

            try
            {
                DateTime dateTime = new DateTime(dateTimeYear, dateTimeMonth, dateTimeDay, 0, 0, 0, DateTimeKind.Utc);
                // Ticks count from 0001-01-01. A midnight date is a whole number of milliseconds,
                // so the floor does not change it.
                long truncatedTicks = MilisecondsToTicks * (dateTime.Ticks / MilisecondsToTicks);
                return truncatedTicks.ToString(CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                lexer.ReportError(ErrorMessages.Lexer_DateLit_InvalidDate);
            }

            // Reached only when the DateTime constructor threw; the lexer has already been told,
            // and 0 lets lexing go on.
            return "0";
        }

        public static String ToTicks(STgrammarLexer lexer, String year, String month, String day, String hour, String minute, String second)
        {
            int dateTimeYear = int.Parse(year, CultureInfo.InvariantCulture);
            int dateTimeMonth = int.Parse(month, CultureInfo.InvariantCulture);
            int dateTimeDay = int.Parse(day, CultureInfo.InvariantCulture);

            int dateTimeHour = int.Parse(hour, CultureInfo.InvariantCulture);
            int dateTimeMinutes = int.Parse(minute, CultureInfo.InvariantCulture);
            // Seconds may carry a fraction, so they are parsed as double while the other parts are
            // integers.
            double dateTimeSeconds = double.Parse(second, CultureInfo.InvariantCulture);

            // Validate.
            if ((dateTimeYear <= 0) || (dateTimeYear >= 3000))
            {
                lexer.ReportError(ErrorMessages.Lexer_DateLit_InvalidRange_Year);
            }
            if ((dateTimeMonth < 1) || (dateTimeMonth > 12))
            {
                lexer.ReportError(ErrorMessages.Lexer_DateLit_InvalidRange_Month);
            }
            if ((dateTimeDay < 1) || (dateTimeDay > 31))
            {
                lexer.ReportError(ErrorMessages.Lexer_DateLit_InvalidRange_Day);
            }

            if ((dateTimeHour < 0) || (dateTimeHour > 23))
            {
                lexer.ReportError(ErrorMessages.Lexer_TodLit_InvalidRange_Hour);
            }
            if ((dateTimeMinutes < 0) || (dateTimeMinutes > 59))
            {
                lexer.ReportError(ErrorMessages.Lexer_TodLit_InvalidRange_Minute);
            }
            if ((dateTimeSeconds < 0.0) || (dateTimeSeconds >= 60.0))
            {
                lexer.ReportError(ErrorMessages.Lexer_TodLit_InvalidRange_Second);
            }

            try
            {
                // Fractional seconds are split into whole seconds and milliseconds through
                // decimal. For example, 12.345 gives 12 s and 345 ms, while 12.3456 gives 345.6,
                // which the int cast cuts to 345, so digits below a millisecond are dropped before
                // the floor below.
                DateTime dateTime = new DateTime(dateTimeYear, dateTimeMonth, dateTimeDay, dateTimeHour, dateTimeMinutes, (int)Math.Floor(dateTimeSeconds),
                                                 (int)(((decimal)dateTimeSeconds - Math.Floor((decimal)dateTimeSeconds)) * 1000m), DateTimeKind.Utc);
                long truncatedTicks = MilisecondsToTicks * (dateTime.Ticks / MilisecondsToTicks);
                return truncatedTicks.ToString(CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // Covers combinations the range checks let through, such as April 31, and seconds
                // of 60 or more, which the constructor rejects.
                lexer.ReportError(ErrorMessages.Lexer_DtLit_InvalidDt);
            }

            return "0";
        }

        public static String ToTicks(STgrammarLexer lexer, bool isneg, String days, String hours, String minutes, String seconds, String milliseconds, String microseconds, String nanoseconds)
        {
            // Every part is a double, so fractional units such as 1.5 hours are accepted.
            double timeDays = double.Parse(days, CultureInfo.InvariantCulture);
            double timeHours = double.Parse(hours, CultureInfo.InvariantCulture);
            double timeMinutes = double.Parse(minutes, CultureInfo.InvariantCulture);
            double timeSeconds = double.Parse(seconds, CultureInfo.InvariantCulture);
            double timeMilliseconds = double.Parse(milliseconds, CultureInfo.InvariantCulture);
            double timeMicroseconds = double.Parse(microseconds, CultureInfo.InvariantCulture);
            double timeNanoseconds = double.Parse(nanoseconds, CultureInfo.InvariantCulture);

            // Verify valid formats (no overlap).
            if ((timeHours >= 24.0) && (timeDays > 0.0))
            {
                // A unit may exceed its natural range only when the next larger unit is zero. For
                // example, 90 minutes alone passes, but 1 hour with 90 minutes is reported. Each
                // check compares a unit only with the adjacent larger one.
                lexer.ReportError(ErrorMessages.Lexer_TimeLit_Overlap_Hour);
            }
            if ((timeMinutes >= 60) && (timeHours > 0.0))
            {
                lexer.ReportError(ErrorMessages.Lexer_TimeLit_Overlap_Minute);
            }
            if ((timeSeconds >= 60) && (timeMinutes > 0.0))
            {
                lexer.ReportError(ErrorMessages.Lexer_TimeLit_Overlap_Second);
            }
            if ((timeMilliseconds >= 1000) && (timeSeconds > 0.0))
            {
                lexer.ReportError(ErrorMessages.Lexer_TimeLit_Overlap_Millisecond);
            }
            if ((timeMicroseconds >= 1000.0) && (timeMilliseconds > 0.0))
            {
                lexer.ReportError(ErrorMessages.Lexer_TimeLit_Overlap_Microsecond);
            }
            if ((timeNanoseconds >= 1000.0) && (timeMicroseconds > 0.0))
            {
                lexer.ReportError(ErrorMessages.Lexer_TimeLit_Overlap_Nanosecond);
            }

            // Convert to Ticks.
            long truncatedTicks = (long)(
                (timeDays * TimeSpan.TicksPerDay) +
                (timeHours * TimeSpan.TicksPerHour) +
                (timeMinutes * TimeSpan.TicksPerMinute) +
                (timeSeconds * TimeSpan.TicksPerSecond) +
                (timeMilliseconds * TimeSpan.TicksPerMillisecond) +
                (timeMicroseconds * 10) +
                (timeNanoseconds / 100.0)
            );
            // The sum is cast to long before the sign is applied, so it truncates toward zero. For
            // example, 1.5 h plus 150 ns is 54000000000 + 1.5 ticks, which gives 54000000001, or
            // -54000000001 when isneg is set.
            return (isneg ? -truncatedTicks : truncatedTicks).ToString(CultureInfo.InvariantCulture);
        }

        public static String ToTicks(STgrammarLexer lexer, String hour, String minute, String second)
        {
            // Unlike the date forms, this keeps precision below a millisecond and only truncates
            // to whole ticks. Fractional values inside the checked ranges pass and count
            // proportionally.
            double todHour = double.Parse(hour, CultureInfo.InvariantCulture);
            double todMinute = double.Parse(minute, CultureInfo.InvariantCulture);
            double todSecond = double.Parse(second, CultureInfo.InvariantCulture);

            if ((todHour < 0) || (todHour > 23))
            {
                lexer.ReportError(ErrorMessages.Lexer_TodLit_InvalidRange_Hour);
            }
            if ((todMinute < 0) || (todMinute > 59))
            {
                lexer.ReportError(ErrorMessages.Lexer_TodLit_InvalidRange_Minute);
            }
            if ((todSecond < 0) || (todSecond >= 60))
            {
                lexer.ReportError(ErrorMessages.Lexer_TodLit_InvalidRange_Second);
            }

            // For example, 12:30:15.5 gives 432000000000 + 18000000000 + 155000000 = 450155000000
            // ticks.
            long truncatedTicks = (long)(
                (todHour * TimeSpan.TicksPerHour) +
                (todMinute * TimeSpan.TicksPerMinute) +
                (todSecond * TimeSpan.TicksPerSecond)
            );
            return truncatedTicks.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// This is the DateTime whose Ticks is zero, the origin from which ToTicksDate and the
        /// date-and-time ToTicks count.
        /// </summary>
        public static readonly DateTime StartStamp = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
    }
}
