/*
 * Counts and writes the decimal text of an Int32 into a caller-supplied Span<char> without
 * building a string. GetPrintableLength returns the number of characters WriteTo will produce for
 * the same value, with a leading minus sign counted, so a caller can size a buffer first and then
 * fill it. WriteTo returns how many characters it wrote. The file also declares a three-value
 * merge-mode enum.
 */
using System;

namespace RALROVO.Core.Extensions
{
    public static class NumberExtensions
    {
        private const string m_MinInt32ValueString = "-2147483648";

        /// <summary>
        /// Finds the length with nested range comparisons instead of a loop, splitting first around
        /// four or five digits; e.g. -12345 is below -9999 but not below -9999999 or -99999, so it
        /// returns 6 for "-12345".
        /// </summary>
        public static int GetPrintableLength(int value)
        {
            // Negative thresholds mirror the positive ones but each result is one larger, because
            // the minus sign takes a character.
            if (value < 0)
            {
                if (value < -9999)
                {
                    if (value < -9999999)
                    {
                        if (value < -99999999)
                        {
                            // Everything below -999999999, including Int32.MinValue, has ten
                            // digits plus the sign.
                            if (value < -999999999)
                            {
                                return 11;
                            }
                            else
                            {
                                return 10;
                            }
                        }
                        else
                        {
                            return 9;
                        }
                    }
                    else if (value < -99999)
                    {
                        if (value < -999999)
                        {
                            return 8;
                        }
                        else
                        {
                            return 7;
                        }
                    }
                    else
                    {
                        return 6;
                    }
                }
                else if (value < -99)
                {
                    if (value < -999)
                    {
                        return 5;
                    }
                    else
                    {
                        return 4;
                    }
                }
                else if (value < -9)
                {
                    return 3;
                }
                else
                {
                    return 2;
                }
            }
            else
            {
                // Zero falls through every test and returns 1 for "0".
                if (value > 9999)
                {
                    if (value > 9999999)
                    {
                        if (value > 99999999)
                        {
                            if (value > 999999999)
                            {
                                return 10;
                            }
                            else
                            {
                                return 9;
                            }
                        }
                        else
                        {
                            return 8;
                        }
                    }
                    else if (value > 99999)
                    {
                        if (value > 999999)
                        {
                            return 7;
                        }
                        else
                        {
                            return 6;
                        }
                    }
                    else
                    {
                        return 5;
                    }
                }
                else if (value > 99)
                {
                    if (value > 999)
                    {
                        return 4;
                    }
                    else
                    {
                        return 3;
                    }
                }
                else if (value > 9)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// The buffer must hold at least GetPrintableLength(value) characters; a shorter span
        /// throws when the copy or an index runs past its end.
        /// </summary>
        public static int WriteTo(int value, Span<char> buffer)
        {
            int len = 0;
            if (value < 0)
            {
                // Int32.MinValue cannot be negated within an int, so its fixed text is copied
                // instead.
                if (value == Int32.MinValue)
                {
                    m_MinInt32ValueString.AsSpan().CopyTo(buffer);
                    return m_MinInt32ValueString.Length;
                }
                else
                {
                    buffer[len++] = '-'; // Set Sign
                    value = -value; // Get Positive Value
                }
            }

            // Grows printableSize to the largest power of ten not above value, capped at 10^9
            // because that is the largest power of ten an int can hold; e.g. 4096 stops at 1000.
            int printableSize = 1;
            while (value >= printableSize * 10 && printableSize != 1_000_000_000)
            {
                printableSize *= 10;
            }

            // Each pass writes the leading digit and keeps the remainder; for 4096 it writes 4
            // (remainder 96), then 0, then 9 (remainder 6).
            while (printableSize > 1)
            {
                buffer[len++] = (char)('0' + Math.DivRem(value, printableSize, out value)); // [Print Current Value]/[Remainder of Current Value for Next Loop]
                printableSize /= 10; // Reduce the number to Process
            }
            // The ones digit is left after the loop, which also covers single-digit values where
            // the loop never runs.
            buffer[len++] = (char)('0' + value); // Set Last Digit
            return len;
        }
    }
    public enum KeyDuplicationMergeMode
    {
        Keep,
        Overwrite,
        ThrowError,
    }
}
