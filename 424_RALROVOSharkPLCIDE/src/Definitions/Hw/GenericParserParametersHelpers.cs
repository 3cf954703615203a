/*
 * Builds a sample string showing how a parser configured by GenericParserParameters would format a
 * value, and reports which formatter types fit a library element and which are read-only.
 * GeneratePreview reads the parameters, switches on the formatter type and builds a sample value
 * with one of three stack-buffer builders. CreatePreview then wraps that value in the prefix and
 * suffix. RegisterPreviewChangeSubscription lets a caller rebuild the preview when the watched
 * properties change, and no state is kept between calls.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using System;
using static RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers.HexadecimalParser;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public static class GenericParserParametersHelpers
    {
        /// <summary>
        /// Passes the callback to AddPropertyChangedHandler with the names of the properties that
        /// affect the preview, and returns the IDisposable it gives back. Any property that
        /// GeneratePreview reads must be in this list for its edits to reach the callback.
        /// </summary>
        public static IDisposable RegisterPreviewChangeSubscription(GenericParserParameters parameters, Action<GenericParserParameters> callback)
        {
            return parameters.AddPropertyChangedHandler(callback,
                GenericParserParameters.FormatterTypeProperty.Name,
                GenericParserParameters.PrefixProperty.Name,
                GenericParserParameters.SuffixProperty.Name,
                GenericParserParameters.AutomatedSpacesProperty.Name,
                GenericParserParameters.HexPrefixProperty.Name,
                GenericParserParameters.ForceSignProperty.Name,
                GenericParserParameters.UpperCaseProperty.Name,
                GenericParserParameters.MinLengthProperty.Name,
                GenericParserParameters.DecimalPlacesProperty.Name);
        }

        public static String GeneratePreview(GenericParserParameters parameters)
        {
            // Reads each value once through its descriptor, so the overload below works on plain
            // values and can be called without a parameter object.
            var type = GenericParserParameters.FormatterTypeProperty.Get(parameters);
            var automatedSpaces = GenericParserParameters.AutomatedSpacesProperty.Get(parameters);
            var prefix = GenericParserParameters.PrefixProperty.Get(parameters);
            var suffix = GenericParserParameters.SuffixProperty.Get(parameters);
            var formatString = GenericParserParameters.FormatStringProperty.Get(parameters);
            var hexPrefix = GenericParserParameters.HexPrefixProperty.Get(parameters);
            var forceSign = GenericParserParameters.ForceSignProperty.Get(parameters);
            var upperCase = GenericParserParameters.UpperCaseProperty.Get(parameters);
            var minLength = GenericParserParameters.MinLengthProperty.Get(parameters);
            var decimalPlaces = GenericParserParameters.DecimalPlacesProperty.Get(parameters);

            return GeneratePreview(type,automatedSpaces,prefix,suffix,formatString,hexPrefix,forceSign,upperCase,minLength,decimalPlaces);
        }

        public static String GeneratePreview(ExecutableImage.MessageProcessors.ParserType type, Boolean automatedSpaces, String prefix, String suffix, String formatString, ExecutableImage.MessageProcessors.Parsers.HexadecimalParser.HexPrefix hexPrefix, Boolean forceSign, Boolean upperCase, Byte minLength, Byte decimalPlaces)
        {
            // Only FloatingPoint, Integer, Hexadecimal, DummyParser and the three date and time
            // types produce text. None, LocalBlob, BoolParser, Mapping and any other value return
            // String.Empty, with no prefix or suffix.
            switch (type)
            {
                case ExecutableImage.MessageProcessors.ParserType.FloatingPoint:
                    return CreatePreview(prefix, CreateFloatValue(minLength, decimalPlaces, forceSign), suffix, automatedSpaces);
                case ExecutableImage.MessageProcessors.ParserType.Integer:
                    return CreatePreview(prefix, CreateIntvalue(minLength,forceSign), suffix, automatedSpaces);
                case ExecutableImage.MessageProcessors.ParserType.Hexadecimal:
                    return CreatePreview(prefix, CreateHexValue(minLength,upperCase,hexPrefix), suffix, automatedSpaces);
                case ExecutableImage.MessageProcessors.ParserType.DummyParser:
                    // DummyParser shows a fixed placeholder and ignores MinLength and the sign and
                    // hex settings.
                    return CreatePreview(prefix, "###", suffix, automatedSpaces);
                case ExecutableImage.MessageProcessors.ParserType.Date:
                case ExecutableImage.MessageProcessors.ParserType.DateTime:
                case ExecutableImage.MessageProcessors.ParserType.Time:
                    // The format string itself stands in for the value, so with prefix "T" and
                    // automatedSpaces on, format "HH:mm" previews as "T HH:mm".
                    return CreatePreview(prefix, formatString, suffix, automatedSpaces);
                case ExecutableImage.MessageProcessors.ParserType.None:
                case ExecutableImage.MessageProcessors.ParserType.LocalBlob:
                case ExecutableImage.MessageProcessors.ParserType.BoolParser:
                case ExecutableImage.MessageProcessors.ParserType.Mapping:
                default:
                    return String.Empty;
            }
        }

        private static String CreateFloatValue(Byte minLength, Byte decimalPlaces, Boolean forceSign)
        {
            // Zero is raised to one so the sample always has at least one integer digit and the
            // buffer is never empty.
            if (minLength == 0)
            {
                minLength = 1;
            }

            // Counts one slot per integer and fractional digit, one for '.' only when
            // decimalPlaces > 0, and one for '+'. For example, minLength 12, decimalPlaces 2 and
            // forceSign give 16 slots. Both counts are bytes, so the buffer is at most 255+255+2 =
            // 512 chars.
            var length = minLength + decimalPlaces + (decimalPlaces > 0 ? 1 : 0) + (forceSign ? 1 : 0);

            Span<Char> value = stackalloc Char[length];
            var offset = 0;

            if (forceSign)
            {
                value[offset++] = '+';
            }

            for (var n = 0; n < minLength; ++n)
            {
                // Digits run 1 to 9, then 0, and repeat, so the 12 digits of the example read
                // "123456789012" and the full result is "+123456789012.12".
                value[offset++] = (Char)((Byte)'0' + ((n + 1) % 10));
            }

            if (decimalPlaces > 0)
            {
                value[offset++] = '.';
                for (var n = 0; n < decimalPlaces; ++n)
                {
                    value[offset++] = (Char)((Byte)'0' + ((n + 1) % 10));
                }
            }

            // Every slot has been written, so the whole span becomes the string.
            return value.ToString();
        }

        private static String CreateIntvalue(Byte minLength, Boolean forceSign)
        {
            if (minLength == 0)
            {
                minLength = 1;
            }

            // Same layout as the float sample without the fraction; minLength 3 with forceSign
            // gives 4 slots and "+123".
            var length = minLength + (forceSign ? 1 : 0);

            Span<Char> value = stackalloc Char[length];
            var offset = 0;

            if (forceSign)
            {
                value[offset++] = '+';
            }

            for (var n = 0; n < minLength; ++n)
            {
                value[offset++] = (Char)((Byte)'0' + ((n + 1) % 10));
            }

            return value.ToString();
        }

        private static String CreateHexValue(Byte minLength, Boolean upperCase, ExecutableImage.MessageProcessors.Parsers.HexadecimalParser.HexPrefix prefix)
        {
            if (minLength == 0)
            {
                minLength = 1;
            }

            // Two slots are reserved for any prefix other than None.
            var length = minLength + (prefix != ExecutableImage.MessageProcessors.Parsers.HexadecimalParser.HexPrefix.None ? 2 : 0);

            Span<Char> value = stackalloc Char[length];
            var offset = 0;

            switch (prefix)
            {
                case ExecutableImage.MessageProcessors.Parsers.HexadecimalParser.HexPrefix.LowerCase:
                    value[offset++] = '0';
                    value[offset++] = 'x';
                    break;
                case ExecutableImage.MessageProcessors.Parsers.HexadecimalParser.HexPrefix.UpperCase:
                    value[offset++] = '0';
                    value[offset++] = 'X';
                    break;
            }

            for (var n = 0; n < minLength; ++n)
            {
                // Even positions take letters and odd positions take digits, each advancing every
                // second character. For example, minLength 5 with upperCase and the LowerCase
                // prefix gives "0xA0B1C". Letters wrap after 'f' every 12 characters, and digits
                // wrap after '9' every 20 characters.
                if ((n & 1) == 0)
                {
                    value[offset++] = (Char)((Byte)(upperCase ? 'A' : 'a') + ((n >> 1) % 6));
                }
                else
                {
                    value[offset++] = (Char)((Byte)'0' + ((n>>1) % 10));
                }
            }

            // Slicing to offset drops the two reserved slots if prefix is a non-None value that
            // the switch above does not write.
            return value.Slice(0, offset).ToString();
        }

        private static String CreatePreview(String prefix, String value, String suffix, Boolean automatedSpaces)
        {
            // Null and empty prefix or suffix count as absent. With both absent, the value is
            // returned alone and automatedSpaces is ignored.
            if (String.IsNullOrEmpty(prefix) && String.IsNullOrEmpty(suffix))
            {
                return value;
            }

            if (String.IsNullOrEmpty(prefix))
            {
                if (!automatedSpaces)
                {
                    return $"{value}{suffix}";
                }
                else
                {
                    return $"{value} {suffix}";
                }
            }
            
            if(String.IsNullOrEmpty(suffix))
            {
                if (!automatedSpaces)
                {
                    return $"{prefix}{value}";
                }
                else
                {
                    return $"{prefix} {value}";
                }
            }

            // When both parts are present, automatedSpaces adds a space on each side of the value,
            // e.g. "V", "1.123" and "mV" give "V 1.123 mV" rather than "V1.123mV".
            if (!automatedSpaces)
            {
                return $"{prefix}{value}{suffix}";
            }
            else
            {
                return $"{prefix} {value} {suffix}";
            }
        }

        /// <summary>
        /// None and LocalBlob fit any element, including null. The other known types need the
        /// element to be of the right kind, and a null element fails those checks because the type
        /// patterns never match null.
        /// </summary>
        public static Boolean IsValidTypeForFormatter(ExecutableImage.MessageProcessors.ParserType value, LibraryElement element)
        {
            switch (value)
            {
                case ExecutableImage.MessageProcessors.ParserType.None:
                case ExecutableImage.MessageProcessors.ParserType.LocalBlob:
                    return true;
                case ExecutableImage.MessageProcessors.ParserType.Date:
                case ExecutableImage.MessageProcessors.ParserType.DateTime:
                case ExecutableImage.MessageProcessors.ParserType.Time:
                    {
                        if (element is ElementaryType elementaryType)
                        {
                            // Any of the three date and time formatters accepts any of the four
                            // date, date-and-time, time-of-day and time element kinds; they are
                            // not paired one to one.
                            return elementaryType.IsDateTimeVariableType() ||
                                   elementaryType.IsDateVariableType() ||
                                   elementaryType.IsTimeOfDayVariableType() ||
                                   elementaryType.IsTimeVariableType();
                        }
                        return false;
                    }
                case ExecutableImage.MessageProcessors.ParserType.Integer:
                case ExecutableImage.MessageProcessors.ParserType.FloatingPoint:
                case ExecutableImage.MessageProcessors.ParserType.Hexadecimal:
                case ExecutableImage.MessageProcessors.ParserType.DummyParser:
                case ExecutableImage.MessageProcessors.ParserType.Mapping:
                case ExecutableImage.MessageProcessors.ParserType.BoolParser:
                    // The numeric, hexadecimal, dummy, mapping and bool formatters share one
                    // check: the element must be an STLib Type that is an integer, real or bool
                    // variable type.
                    if(element is RALROVO.SharkPLC.Compiler.STLib.Type type)
                    {
                        return type.IsIntegerVariableType() || type.IsRealVariableType() || type.IsBoolVariableType();
                    }
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only Mapping is reported as read-only; every other value, including unknown ones,
        /// returns false.
        /// </summary>
        public static Boolean IsReadOnlyFormatter(ExecutableImage.MessageProcessors.ParserType value)
        {
            switch (value)
            {
                case ExecutableImage.MessageProcessors.ParserType.Mapping:
                    return true;
                default:
                    return false;
            }
        }
    }
}
