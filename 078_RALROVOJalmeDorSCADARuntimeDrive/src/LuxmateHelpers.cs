/*
 * Splits Luxmate telegram text into letter-key and numeric-value pairs. Each parser starts at a
 * given offset and returns the offset just past what it consumed. Callers such as
 * LuxmateAddressRange.ParseFromResponse use this to chain calls along one string.
 * LuxmateControlCodes gives the framing bytes, and LuxmateAllowedControlChars lists the
 * punctuation that may stand where a key would start without an error.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Luxmate
{
    public enum LuxmateResponse
    {
        NoResponse = 0,
        DataResponse = 1,
        ACK = 2,
        NAK = 3,
    }


    /// <summary>
    /// The ASCII control characters of the BMS line: a telegram runs from STX to ETX, and each
    /// received telegram is acknowledged with ACK.
    /// </summary>
    public enum LuxmateControlCodes : byte
    {
        STX = 0x02,
        ETX = 0x03,
        ACK = 0x06
    }

    class LuxmateHelpers
    {
        /// <summary>
        /// Punctuation that may stand where a key would start; ParseKeyValuePair then returns a
        /// null key instead of throwing.
        /// </summary>
        public static readonly char[] LuxmateAllowedControlChars = new char[] { '"', '!', '?', '+', '-' };

        #region String manipulation

        /// <summary>
        /// Reads the run of ASCII digits at startIndex and returns the offset after it. E.g. "B12T"
        /// from offset 1 gives value 12 and offset 3. An empty run, or a value beyond Int32, throws
        /// ArgumentException.
        /// </summary>
        public static Int32 StrToInt(string input, Int32 startIndex, out Int32 value)
        {
            Int32 currentOffset = startIndex;

            for (; currentOffset < input.Length; currentOffset++)
            {
                if (input[currentOffset] < '0' || input[currentOffset] > '9') break;
            }

            Int32 val = 0;

            if (Int32.TryParse(input.Substring(startIndex, currentOffset - startIndex), out val))
            {
                value = val;
                return currentOffset;
            }
            else
            {
                throw new ArgumentException("Bad argument");
            }
        }

        /// <summary>
        /// The key is the run of letters from startIndex, and an 'x' after the first letter ends
        /// it. The value is the ASCII digits that follow, so "TLR12R3" from 0 gives ("TLR", 12) and
        /// returns 5. A key followed directly by 'x' gives value -1 and consumes that one 'x': "Rx"
        /// gives ("R", -1) at offset 2. A key with no digits, or digits that overflow Int32, gives
        /// value 0 because TryParse fails.
        /// </summary>
        public static Int32 ParseKeyValuePair(string input, Int32 startIndex, out KeyValuePair<string, Int32> parsedPair)
        {
            Int32 currentOffset = startIndex;
            for (; currentOffset < input.Length; currentOffset++)
            {
                if (input[currentOffset] == 'x' && currentOffset > startIndex) 
                    break;
                if (!Char.IsLetter(input[currentOffset]) || Array.IndexOf(LuxmateAllowedControlChars, input[currentOffset]) >= 0)
                    break;
            }

            int keyEndOffset = currentOffset;

            for (; currentOffset < input.Length; currentOffset++)
            {
                if (input[currentOffset] < '0' || input[currentOffset] > '9' || input[currentOffset] == 'x')
                    break;
            }

            // Nothing consumed. At the end of input, at an STX or ETX byte, or at allowed
            // punctuation, this yields a null key so the caller can stop; any other character
            // throws.
            if (currentOffset == startIndex) // No entries or wrong entry
            {
                if (currentOffset >= input.Length ||
                    input[currentOffset] == 0x02 || input[currentOffset] == 0x03 ||
                    Char.IsDigit(input[currentOffset]) || (Array.IndexOf(LuxmateAllowedControlChars, input[currentOffset]) >= 0))
                {
                    parsedPair = new KeyValuePair<string, int>(null, 0);
                    return currentOffset;
                }
                else
                {
                    throw new ArgumentException(String.Format("Unknown char {0} on position {1}", input[currentOffset], currentOffset));
                }
            }

            Int32 value = 0;

            if (currentOffset == keyEndOffset && currentOffset < input.Length && input[currentOffset] == 'x')
            {
                value = -1;
                currentOffset++;
            }
            else
            {
                Int32.TryParse(input.Substring(keyEndOffset, currentOffset - keyEndOffset), out value);
            }
                        
            parsedPair = new KeyValuePair<string, int>(input.Substring(startIndex, keyEndOffset - startIndex), value);

            return currentOffset;
        }

        /// <summary>
        /// Same scan as the Int32 overload, but the value is the raw text after the key: the
        /// digits, "x" for a wildcard, or an empty string. Nothing is converted, so overflow cannot
        /// occur here.
        /// </summary>
        public static Int32 ParseKeyValuePair(string input, Int32 startIndex, out KeyValuePair<string, string> parsedPair)
        {
            Int32 currentOffset = startIndex;
            for (; currentOffset < input.Length; currentOffset++)
            {
                if (input[currentOffset] == 'x' && currentOffset > startIndex)
                    break;
                if (!Char.IsLetter(input[currentOffset]) || Array.IndexOf(LuxmateAllowedControlChars, input[currentOffset]) >= 0)
                    break;
            }

            int keyEndOffset = currentOffset;

            for (; currentOffset < input.Length; currentOffset++)
            {
                if (input[currentOffset] < '0' || input[currentOffset] > '9' || input[currentOffset] == 'x')
                    break;
            }

            if (currentOffset == startIndex) // No entries or wrong entry
            {
                if (currentOffset >= input.Length ||
                    input[currentOffset] == 0x02 || input[currentOffset] == 0x03 ||
                    Char.IsDigit(input[currentOffset]) || (Array.IndexOf(LuxmateAllowedControlChars, input[currentOffset]) >= 0))
                {
                    parsedPair = new KeyValuePair<string, string>(null, null);
                    return currentOffset;
                }
                else
                {
                    throw new ArgumentException(String.Format("Unknown char {0} on position {1}", input[currentOffset], currentOffset));
                }
            }
            
            if (currentOffset == keyEndOffset && currentOffset < input.Length && input[currentOffset] == 'x')
            {
                currentOffset++;
            }

            parsedPair = new KeyValuePair<string, string>(input.Substring(startIndex, keyEndOffset - startIndex), input.Substring(keyEndOffset, currentOffset - keyEndOffset));

            return currentOffset;
        }

        #endregion
    }
}
