using System;
using System.Globalization;

namespace RALROVO.SharkPLC.Compiler.FrontendHelpers
{
    /// <summary>
    /// The long (L-prefixed) time literals: LTIME, LTOD, LDT, LDATE. Their values are nanoseconds
    /// (TimeFormatHelpers divides them by 100 to get CLR ticks), counted from the same StartStamp as
    /// <see cref="TimeConversions"/>, whose checks and errors they share. Written from its callers
    /// (the lexer, TimeFormatHelpers, the sasm generator), the class never came.
    /// </summary>
    public static class LTimeConversions
    {
        private const long TicksToNanoseconds = 100;

        public static readonly DateTime StartStamp = TimeConversions.StartStamp;

        public static String ToTicksDate(STgrammarLexer lexer, String year, String month, String day)
        {
            return ToNanoseconds(TimeConversions.ToTicksDate(lexer, year, month, day));
        }

        public static String ToTicks(STgrammarLexer lexer, String year, String month, String day, String hour, String minute, String second)
        {
            return ToNanoseconds(TimeConversions.ToTicks(lexer, year, month, day, hour, minute, second));
        }

        public static String ToTicks(STgrammarLexer lexer, String hour, String minute, String second)
        {
            return ToNanoseconds(TimeConversions.ToTicks(lexer, hour, minute, second));
        }

        public static String ToTicks(STgrammarLexer lexer, bool isneg, String days, String hours, String minutes, String seconds, String milliseconds, String microseconds, String nanoseconds)
        {
            // The overlap checks and errors are TimeConversions'; the sum is redone in nanoseconds
            // so the nanosecond part is not cut to 100 ns.
            TimeConversions.ToTicks(lexer, isneg, days, hours, minutes, seconds, milliseconds, microseconds, nanoseconds);
            long ns = (long)(
                (double.Parse(days, CultureInfo.InvariantCulture) * TimeSpan.TicksPerDay * TicksToNanoseconds) +
                (double.Parse(hours, CultureInfo.InvariantCulture) * TimeSpan.TicksPerHour * TicksToNanoseconds) +
                (double.Parse(minutes, CultureInfo.InvariantCulture) * TimeSpan.TicksPerMinute * TicksToNanoseconds) +
                (double.Parse(seconds, CultureInfo.InvariantCulture) * TimeSpan.TicksPerSecond * TicksToNanoseconds) +
                (double.Parse(milliseconds, CultureInfo.InvariantCulture) * 1000000.0) +
                (double.Parse(microseconds, CultureInfo.InvariantCulture) * 1000.0) +
                double.Parse(nanoseconds, CultureInfo.InvariantCulture));
            return (isneg ? -ns : ns).ToString(CultureInfo.InvariantCulture);
        }

        private static String ToNanoseconds(String ticks)
        {
            return (long.Parse(ticks, CultureInfo.InvariantCulture) * TicksToNanoseconds).ToString(CultureInfo.InvariantCulture);
        }
    }
}
