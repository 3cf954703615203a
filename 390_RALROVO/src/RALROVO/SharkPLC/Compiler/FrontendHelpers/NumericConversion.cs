using RALROVO.SharkPLC.Compiler.Resources;
using System;
using System.Globalization;
using System.Numerics;

namespace RALROVO.SharkPLC.Compiler.FrontendHelpers
{
    /// <summary>
    /// The literal conversions the grammar's actions call (the class never came; written from
    /// those calls and the messages it reports). Like <see cref="TimeConversions"/>, a radix conversion
    /// gives the value as decimal digits and reports a problem through the recognizer.
    /// </summary>
    public static class NumericConversion
    {
        private static readonly BigInteger MaxULong = new BigInteger(ulong.MaxValue);

        /// <summary>Hexadecimal digits to decimal digits; a value over 2^64 is reported.</summary>
        public static String HexToLong(STgrammarParser parser, String text)
        {
            return RadixToLong(parser, text, 16, ErrorMessages.Parser_Literal_HexaValueExceeds);
        }

        /// <summary>Octal digits to decimal digits; a value over 2^64 is reported.</summary>
        public static String OctToLong(STgrammarParser parser, String text)
        {
            return RadixToLong(parser, text, 8, ErrorMessages.Parser_Literal_OctValueExceeds);
        }

        /// <summary>Binary digits to decimal digits; a value over 2^64 is reported.</summary>
        public static String BinToLong(STgrammarParser parser, String text)
        {
            return RadixToLong(parser, text, 2, ErrorMessages.Parser_Literal_BinValueExceeds);
        }

        private static String RadixToLong(STgrammarParser parser, String text, int radix, string exceedsMessage)
        {
            BigInteger value = BigInteger.Zero;
            foreach (char c in text ?? string.Empty)
            {
                if (c == '_')
                    continue;
                int digit = Convert.ToInt32(c.ToString(), 16);
                value = value * radix + digit;
            }
            if (value > MaxULong)
            {
                parser.ReportError(exceedsMessage);
                return "0";
            }
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Decimal digits to an unsigned 64-bit value; over 2^64 is reported and gives <paramref name="errorValue"/> (0 when none).</summary>
        public static ulong ParseUlong(STgrammarParser parser, String text, ulong? errorValue)
        {
            ulong value;
            if (ulong.TryParse((text ?? string.Empty).Replace("_", string.Empty), NumberStyles.None, CultureInfo.InvariantCulture, out value))
                return value;
            parser.ReportError(ErrorMessages.Parser_Literal_IntegralValueExceeds);
            return errorValue ?? 0;
        }

        /// <summary>A real literal's text to a double; one too big is reported and gives <paramref name="errorValue"/>.</summary>
        public static double? ParseDouble(STgrammarParser parser, String text, double? errorValue)
        {
            double value;
            if (double.TryParse((text ?? string.Empty).Replace("_", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                && !double.IsInfinity(value))
                return value;
            parser.ReportError(ErrorMessages.Parser_Literal_RealValueExceeds);
            return errorValue;
        }

        /// <summary>A string literal's $hh escape (two hexadecimal digits) to its character.</summary>
        public static char Parse2ByteChar(STgrammarLexer lexer, String c, String d)
        {
            return ParseChar(lexer, c + d);
        }

        /// <summary>A wide string literal's $hhhh escape (four hexadecimal digits) to its character.</summary>
        public static char Parse4ByteChar(STgrammarLexer lexer, String c, String d, String e, String h)
        {
            return ParseChar(lexer, c + d + e + h);
        }

        private static char ParseChar(STgrammarLexer lexer, String hex)
        {
            int code = int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            // A lone surrogate maps to no UTF-16 character.
            if (code >= 0xD800 && code <= 0xDFFF)
            {
                lexer.ReportError(ErrorMessages.Lexer_StringLit_HexCodeInvalid);
                return '?';
            }
            return (char)code;
        }
    }
}
