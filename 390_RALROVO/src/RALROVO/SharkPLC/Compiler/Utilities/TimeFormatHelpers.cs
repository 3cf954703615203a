using System;
using RALROVO.SharkPLC.Compiler.FrontendHelpers;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
    /// <summary>
    /// Helper class for formatting time and date values as string literals
    /// </summary>
    public static class TimeFormatHelpers
    {
        // temporary buffers to avoid allocating lots of strings constantly
        [ThreadStatic] private static System.Text.StringBuilder m_StStringBuffer;

        /// <summary>
        /// ThreadStatic fields are left null on every thread except the first one, so each buffer
        /// is created lazily on first use per thread, never with an inline initializer.
        /// </summary>
        [ThreadStatic] private static System.Text.StringBuilder m_LStStringBuffer;

        [ThreadStatic] private static System.Text.StringBuilder m_ToDStStringBuffer;

        /// <summary>
        /// convert a time value with 100ns precision into a IEC 61131-3 conform time literal
        /// </summary>
        public static string TimeToStString(this long ticks)
        {
            // Zero would otherwise produce a bare "t#", because every unit below is written only
            // when it is non-zero.
            if (ticks == 0)
                return "t#0s";

            if (m_StStringBuffer == null)
            {
                m_StStringBuffer = new System.Text.StringBuilder();
                m_StStringBuffer.Append("t#");
            }
            else
            {
                // Keeps the two-character "t#" prefix and drops the previous result. The buffer is
                // per-thread, so calls on other threads cannot interleave with it.
                m_StStringBuffer.Remove(2, m_StStringBuffer.Length - 2);
            }

            if (ticks < 0)
            {
                m_StStringBuffer.Append('-');
                ticks = -ticks;
            }

            // 864000000000 = 24 * 3600 * 10^7 ticks of 100 ns per day. Units are peeled off
            // largest first. For example, 36610000000 ticks gives "t#1h1m1s". Zero-valued units
            // are skipped, so 1 h and 1 s gives "t#1h1s".
            long days = (ticks) / 864000000000L;
            ticks -= days * 864000000000L;

            if (days > 0)
            {
                m_StStringBuffer.Append(days);
                m_StStringBuffer.Append('d');
            }

            long hrs = (ticks) / 36000000000L;
            ticks -= hrs * 36000000000L;
            if (hrs > 0)
            {
                m_StStringBuffer.Append(hrs);
                m_StStringBuffer.Append('h');
            }

            long min = (ticks) / 600000000L;
            ticks -= min * 600000000L;
            if (min > 0)
            {
                m_StStringBuffer.Append(min);
                m_StStringBuffer.Append('m');
            }

            long sec = (ticks) / 10000000L;
            ticks -= sec * 10000000L;
            if (sec > 0)
            {
                m_StStringBuffer.Append(sec);
                m_StStringBuffer.Append('s');
            }

            long ms = (ticks) / 10000L;
            ticks -= ms * 10000L;
            if (ms > 0)
            {
                m_StStringBuffer.Append(ms);
                m_StStringBuffer.Append("ms");
            }

            // Any remainder below 1 µs (0 to 9 ticks) is dropped from the text.
            long us = (ticks) / 10L;
            ticks -= us * 10L;
            if (us > 0)
            {
                m_StStringBuffer.Append(us);
                m_StStringBuffer.Append("us");
            }
            return m_StStringBuffer.ToString();
        }

        /// <summary>
        /// convert an lt time value into a IEC 61131-3 conform lt time literal
        /// </summary>
        public static string LTimeToStString(this long ticks)
        {
            if (ticks == 0)
                return "lt#0s";

            if (m_LStStringBuffer == null)
            {
                m_LStStringBuffer = new System.Text.StringBuilder();
                m_LStStringBuffer.Append("lt#");
            }
            else
            {
                // Keeps the three-character "lt#" prefix.
                m_LStStringBuffer.Remove(3, m_LStStringBuffer.Length - 3);
            }

            if (ticks < 0)
            {
                m_LStStringBuffer.Append('-');
                ticks = -ticks;
            }

            // Input here is in nanoseconds: 86400000000000 = 24 * 3600 * 10^9. Sub-microsecond
            // remainders (below 1000 ns) are dropped.
            long days = (ticks) / 86400000000000L;
            ticks -= days * 86400000000000L;

            if (days > 0)
            {
                m_LStStringBuffer.Append(days);
                m_LStStringBuffer.Append('d');
            }

            long hrs = (ticks) / 3600000000000L;
            ticks -= hrs * 3600000000000L;
            if (hrs > 0)
            {
                m_LStStringBuffer.Append(hrs);
                m_LStStringBuffer.Append('h');
            }

            long min = (ticks) / 60000000000L;
            ticks -= min * 60000000000L;
            if (min > 0)
            {
                m_LStStringBuffer.Append(min);
                m_LStStringBuffer.Append('m');
            }

            long sec = (ticks) / 1000000000L;
            ticks -= sec * 1000000000L;
            if (sec > 0)
            {
                m_LStStringBuffer.Append(sec);
                m_LStStringBuffer.Append('s');
            }

            long ms = (ticks) / 1000000L;
            ticks -= ms * 1000000L;
            if (ms > 0)
            {
                m_LStStringBuffer.Append(ms);
                m_LStStringBuffer.Append("ms");
            }

            long us = (ticks) / 1000L;
            ticks -= us * 1000L;
            if (us > 0)
            {
                m_LStStringBuffer.Append(us);
                m_LStStringBuffer.Append("us");
            }
            return m_LStStringBuffer.ToString();
        }

        /// <summary>
        /// convert a time of day value (number of 100 nanoseconds since midnight) into a IEC 61131-3 conform time literal
        /// </summary>
        public static string TimeOfDayToStString(long ticks)
        {
            // Zero and negative values both print as midnight.
            if (ticks <= 0)
                return "tod#00:00:00";

            if (m_ToDStStringBuffer == null)
            {
                m_ToDStStringBuffer = new System.Text.StringBuilder();
                m_ToDStStringBuffer.Append("tod#");
            }
            else
            {
                m_ToDStStringBuffer.Remove(4, m_ToDStStringBuffer.Length - 4);
            }

            // Hours are not reduced modulo 24, so values of a day or more print hour fields above
            // 23.
            long hrs = (ticks) / 36000000000L;
            ticks -= hrs * 36000000000L;

            long min = (ticks) / 600000000L;
            ticks -= min * 600000000L;

            // Seconds keep their fraction as a double. For example, 45015000000 ticks is 1 h, 15
            // min and 15000000 ticks, giving "tod#01:15:01.5". The double is appended with the
            // invariant culture, so the decimal separator is always a dot.
            double sec = (ticks) / 10000000.0;

            m_ToDStStringBuffer.AppendFormat("{0:d2}", hrs);
            m_ToDStStringBuffer.Append(':');
            m_ToDStStringBuffer.AppendFormat("{0:d2}", min);
            m_ToDStStringBuffer.Append(':');
            // Pads the integer part of the seconds to two digits, because double formatting has no
            // leading-zero width.
            if (sec < 10.0) m_ToDStStringBuffer.Append('0');
            m_ToDStStringBuffer.Append(sec.ToString(System.Globalization.CultureInfo.InvariantCulture));

            return m_ToDStStringBuffer.ToString();
        }

        /// <summary>
        /// convert a time of day value with up to 1ns precision into a IEC 61131-3 conform ltime of day literal
        /// </summary>
        public static string LTimeOfDayToStString(long ticks)
        {
            // Builds a fresh buffer on each call instead of using a per-thread buffer like the
            // other time methods.
            System.Text.StringBuilder buildy = new System.Text.StringBuilder();

            buildy.Append("ltod#");
            
            if (ticks > 0)
            {
                long tickyLong = ticks;

                // Nanosecond units: 3600000000000 ns per hour, 60000000000 ns per minute, and 10^9
                // ns per second for the fractional seconds.
                long hrs = tickyLong / 3600000000000L;
                long hrRemaining = tickyLong - hrs * 3600000000000L;
                buildy.AppendFormat("{0:d2}:", hrs);

                long min = hrRemaining / 60000000000L;
                long minRemainingTicks = hrRemaining - min * 60000000000L;
                buildy.AppendFormat("{0:d2}:", min);
                
                double sec = (minRemainingTicks) / 1000000000.0;
                if (sec < 10.0) 
                    buildy.Append("0");
                buildy.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}", sec);
            }
            else
            {
                buildy.Append("00:00:00");
            }

            return buildy.ToString();
        }

        /// <summary>
        /// convert a date value (100ns ticks since IEC 61131-3 epoch) into a IEC 61131-3 conform date literal
        /// </summary>
        public static string DateToStString(long ticks)
        {
            // date is in 100ns ticks since time epoch
            ticks = System.Math.Min(System.DateTime.MaxValue.Ticks, System.Math.Max(System.DateTime.MinValue.Ticks, ticks + TimeConversions.StartStamp.Ticks));
            
            // The value is shifted by the epoch and clamped to the range DateTime accepts, so
            // out-of-range input gives the earliest or latest representable date instead of
            // throwing. Only the date part is printed.
            System.DateTime date = new System.DateTime(ticks);
            return string.Format("d#{0:d4}-{1:d2}-{2:d2}", date.Year, date.Month, date.Day);
        }

        /// <summary>
        /// convert an ldate value (nanoseconds since IEC 61131-3 epoch) into a IEC 61131-3 conform ldate literal
        /// </summary>
        public static string LDateToStString(long ticks)
        {
            // ldate is in nanoseconds since time epoch
            ticks = System.Math.Min(System.DateTime.MaxValue.Ticks, System.Math.Max(System.DateTime.MinValue.Ticks, (ticks / 100L) + LTimeConversions.StartStamp.Ticks));
            
            // Nanoseconds are divided by 100 to get DateTime ticks before the epoch shift, so the
            // sub-100 ns remainder is truncated toward zero.
            System.DateTime date = new System.DateTime(ticks);
            return string.Format("ld#{0:d4}-{1:d2}-{2:d2}", date.Year, date.Month, date.Day);
        }

        /// <summary>
        /// convert a date and time (with 100ns precision) value into a IEC 61131-3 conform date and time literal
        /// </summary>
        public static string DateAndTimeToStString(long ticks)
        {
            // date is in 100ns ticks since time epoch
            ticks = System.Math.Min(System.DateTime.MaxValue.Ticks, System.Math.Max(System.DateTime.MinValue.Ticks, ticks + TimeConversions.StartStamp.Ticks)); ;
            
            // Fractional seconds are not printed. The output stops at whole seconds.
            System.DateTime date = new System.DateTime(ticks);
            return string.Format("dt#{0:d4}-{1:d2}-{2:d2}-{3:d2}:{4:d2}:{5:d2}", date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
        }

        /// <summary>
        /// convert a date and time (with 1ns precision) value into a IEC 61131-3 conform long date and time literal
        /// </summary>
        public static string LDateAndTimeToStString(long ticks)
        {
            // ldate is in nanoseconds since time epoch
            ticks = System.Math.Min(System.DateTime.MaxValue.Ticks, System.Math.Max(System.DateTime.MinValue.Ticks, (ticks / 100L) + LTimeConversions.StartStamp.Ticks));
            
            // Same conversion as LDateToStString: divide by 100 ns, shift by the epoch, clamp. The
            // time part is printed to whole seconds.
            System.DateTime date = new System.DateTime(ticks);
            return string.Format("ldt#{0:d4}-{1:d2}-{2:d2}-{3:d2}:{4:d2}:{5:d2}", date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
        }
    }
}
