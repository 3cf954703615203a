/*
 * Converts object arrays to and from a comma-separated text where each value is written as a
 * literal: escaped quoted strings, invariant-culture numbers, True or False, and wrappers such as
 * new Guid("..."), new DateTime("..."), new TimeSpan("...") and new InvalidParameter(type:error).
 * Writing looks up a per-type writer in a table built once under a lock. Reading splits the text
 * with the quote-aware CustomSplit, re-escapes quoted parts, and ConvertStringToObject recognises
 * each part by its shape. Types are not recorded, so reading back can change them: char and enums
 * become strings and integers become long or ulong. Failures are logged through the static Logger
 * and yield InvalidAuditParameter values or raw strings.
 */
namespace RALROVO.Audit.Shared
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Globalization;
    using Microsoft.Extensions.Logging;

    public static class EventSystemParamsConverter
    {
        /// <summary>
        /// Guards both the logger field and the one-time building of m_Serializers.
        /// </summary>
        static object m_Lock = new object();
        private static ILogger m_Logger_DontUseDirectly;

        public static ILogger Logger
        {
            // Every logger access in this class goes through this locked property;
            // AuditParameters.SetLoggerFactory sets it, and a null value silences the Logger?.
            // calls below.
            get
            {
                lock (m_Lock)
                {
                    return m_Logger_DontUseDirectly;
                }
            }
            set
            {
                lock (m_Lock)
                {
                    m_Logger_DontUseDirectly = value;
                }
            }
        }

        /// <summary>
        /// Null until Init runs; it then maps an exact runtime type to its writer, and all enum
        /// types share the typeof(Enum) entry.
        /// </summary>
        private static Dictionary<Type, Func<object, string>> m_Serializers;

        private static string SerializeString(string s, bool quotate)
        {
            // Backslashes are doubled before quotes become \", so the backslash added for a quote
            // is not doubled again; a"b\ becomes "a\"b\\" when quoted. A null string gives empty
            // text, or "" when quoted.
            return string.Format(quotate ? "\"{0}\"" : "{0}", s?.Replace(@"\", @"\\").Replace(@"""", @"\"""));
        }

        private static string SerializeInvalidParameter(InvalidAuditParameter p)
        {
            // Type and error are escaped but not quoted and are joined by a colon, e.g. new
            // InvalidParameter(Uri:not supported parameter type), which ConvertStringToObject
            // parses back.
            return String.Format("new InvalidParameter({0}:{1})", SerializeString(p.Type,false), SerializeString(p.Error,false));
        }

        private static void Init()
        {
            // A second caller finds the table non-null and returns. The field is assigned only
            // after every entry has been added, so no caller ever sees a partly filled table.
            lock(m_Lock)
            {
                if(m_Serializers != null)
                {
                    return;
                }

                var serializers = new Dictionary<Type, Func<object,string>>();

                serializers.Add(typeof(string), x => SerializeString((string) x, true));
                // A char is written as a one-character quoted string, so it reads back as a
                // string, not a char.
                serializers.Add(typeof(char), x => SerializeString(((char)x).ToString(), true));
                serializers.Add(typeof(byte), x => ((byte)x).ToString(CultureInfo.InvariantCulture));
                serializers.Add(typeof(sbyte), x => ((sbyte)x).ToString(CultureInfo.InvariantCulture));
                serializers.Add(typeof(int), x => ((int)x).ToString(CultureInfo.InvariantCulture));
                serializers.Add(typeof(uint), x => ((uint)x).ToString(CultureInfo.InvariantCulture));
                serializers.Add(typeof(long), x => ((long)x).ToString(CultureInfo.InvariantCulture));
                serializers.Add(typeof(ulong), x => ((ulong)x).ToString(CultureInfo.InvariantCulture));
                // Invariant culture keeps '.' as the decimal separator: 0.5 gives 0.5 and 1e20
                // gives 1E+20, while NaN gives NaN, which reads back as the string "NaN" because
                // it has no dot or exponent and fails the ulong parse.
                serializers.Add(typeof(double), x => ((double)x).ToString(CultureInfo.InvariantCulture));
                serializers.Add(typeof(float), x => ((float)x).ToString(CultureInfo.InvariantCulture));
                // Writes exactly True or False, the strings ConvertStringToObject compares
                // against.
                serializers.Add(typeof(Boolean), x => ((Boolean)x) == true ? Boolean.TrueString : Boolean.FalseString);
                serializers.Add(typeof(Guid), x => "new Guid(\"" + ((Guid)x).ToString() + "\")");
                // The "o" round-trip format keeps fractional seconds and the kind, matching
                // TryParseExact with RoundtripKind on reading.
                serializers.Add(typeof(DateTime), x => "new DateTime(\"" + ((DateTime)x).ToString("o", CultureInfo.InvariantCulture) + "\")");
                // The invariant "g" format writes 90 minutes as 1:30:00, the form the TimeSpan
                // branch parses back.
                serializers.Add(typeof(TimeSpan), x => "new TimeSpan(\"" + ((TimeSpan)x).ToString("g", CultureInfo.InvariantCulture) + "\")");
                // Enums are written as their name in quotes without escaping, so they read back as
                // a string; a flags value such as "Read, Write" stays one part because its comma
                // is inside quotes.
                serializers.Add(typeof(Enum), x => "\"" + x.ToString() + "\"");
                serializers.Add(typeof(InvalidAuditParameter), x => SerializeInvalidParameter((InvalidAuditParameter)x));

                m_Serializers = serializers;
            }
        }

        /// <summary>
        /// Serialize object to string
        /// </summary>
        public static string ConvertObjectToString(object value)
        {
            if (value == null)
            {
                // Null becomes the quoted text <null>, which ConvertStringToObject maps back to
                // null.
                return "\"<null>\"";
            }
            var type = value.GetType();

            Init();

            Func<object, string> serializer;
            // Lookup uses the exact runtime type, so types absent from the table, such as short or
            // decimal, fall through to the unsupported case below.
            if (m_Serializers.TryGetValue(type.IsEnum ? typeof(Enum) : type, out serializer) == true)
            {
                try
                {
                    return serializer(value);
                }
                catch(Exception ex)
                {
                    // An exception from a writer is logged and replaced by the InvalidParameter
                    // form instead of propagating.
                    Logger?.LogError(ex, "Failed conversion object to string.");
                    return SerializeInvalidParameter(new InvalidAuditParameter(type.Name, "serialize error"));
                }
            }

            Logger?.LogError("Conversion object of type '{0}' to string is not supported.", type.Name);
            return SerializeInvalidParameter(new InvalidAuditParameter(type.Name, "not supported parameter type"));
        }

        /// <summary>
        /// Expects the escaped text produced by ConvertObjectToString (Deserialize re-escapes parts
        /// to match) and tests forms in order: null marker, quoted string, Guid, DateTime,
        /// TimeSpan, Boolean, InvalidParameter, then numbers. A null input returns null.
        /// </summary>
        public static object ConvertStringToObject(string value)
        {
            if(value == null)
            {
                return null;
            }
            Init();
            // Surrounding whitespace is removed so the exact prefix and suffix checks below still
            // match.
            value = value.Trim();

            if (value == "\"<null>\"")
            {
                return null;
            }

            // String
            if(value.Length >= 2 && value[0] == '"' && value[value.Length-1] == '"')
            {
                // Any text between double quotes is a string and is checked before the wrapper
                // forms; "a\"b\\" becomes a"b\.
                return value.Substring(1, value.Length - 2)
                    .Replace(@"\""", @"""") // string without "
                    .Replace(@"\\", @"\"); // string without \
            }

            // Guid
            {
                string trimStart = @"new Guid(""";
                string trimEnd = @""")";


                // A wrapper whose content fails to parse yields an InvalidAuditParameter named
                // after the target type instead of falling through to later forms.
                if (value.StartsWith(trimStart) && value.EndsWith(trimEnd))
                {
                    Guid res;
                    if(Guid.TryParse(value.Substring(trimStart.Length, value.Length - trimStart.Length-trimEnd.Length), out res))
                    {
                        return res;
                    }
                    else
                    {
                        Logger?.LogError("Failed conversion string parameter to Guid. Value: '{0}'.", value);
                        return new InvalidAuditParameter(typeof(Guid).Name, "deserialize error");
                    }
                }
            }

            // DateTime
            {
                string trimStart = @"new DateTime(""";
                string trimEnd = @""")";


                if (value.StartsWith(trimStart) && value.EndsWith(trimEnd))
                {
                    DateTime res;
                    // Commas become dots before parsing so a fractional part written with a comma
                    // still matches "o"; RoundtripKind restores a Utc, Local or Unspecified kind.
                    if (DateTime.TryParseExact(value.Substring(trimStart.Length, value.Length - trimStart.Length - trimEnd.Length).Replace(',','.'), "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out res))
                    {
                        return res;
                    }
                    else
                    {
                        Logger?.LogError("Failed conversion string parameter to DateTime. Value: '{0}'.", value);
                        return new InvalidAuditParameter(typeof(DateTime).Name,"deserialize error");
                    }
                }
            }

            // TimeSpan
            {
                string trimStart = @"new TimeSpan(""";
                string trimEnd = @""")";


                if (value.StartsWith(trimStart) && value.EndsWith(trimEnd))
                {
                    TimeSpan res;
                    if (TimeSpan.TryParseExact(value.Substring(trimStart.Length, value.Length - trimStart.Length - trimEnd.Length).Replace(',', '.'), "g", CultureInfo.InvariantCulture, TimeSpanStyles.None , out res))
                    {
                        return res;
                    }
                    else
                    {
                        Logger?.LogError("Failed conversion string parameter to TimeSpan. Value: '{0}'.", value);
                        return new InvalidAuditParameter(typeof(TimeSpan).Name,"deserialize error");
                    }
                }
            }

            // Boolean
            if (value == Boolean.FalseString)
            {
                return false;
            }
            if (value == Boolean.TrueString)
            {
                return true;
            }

            // InvalidType
            {
                string trimStart = @"new InvalidParameter(";
                string trimEnd = @")";

                // The inner text is unescaped and split at the first colon only, so colons in the
                // error text survive: Uri:serialize error gives Type Uri and Error serialize
                // error, and text without a colon leaves Error null.
                if (value.StartsWith(trimStart) == true && value.EndsWith(trimEnd) == true)
                {
                    var splitted = value.Substring(trimStart.Length, value.Length-trimStart.Length-trimEnd.Length).Replace(@"\""", @"""") // string without \"
                    .Replace(@"\\", @"\").Split(new char[] { ':' }, 2);

                    return new InvalidAuditParameter(splitted.Length > 0 ? splitted[0] : null, splitted.Length > 1 ? splitted[1] : null);
                }
            }

            // numbers here - but remove , which may be there in case of several languages in one system
            value = value.Replace(',', '.');
            // A dot or an exponent selects double, a leading minus selects long, and anything else selects ulong.
            // So 5 reads back as ulong 5 and -5 as long, whatever the original type. Unparseable
            // text stays a string.
            if(value.Contains(".") == true || value.IndexOfAny(new char[] { 'E', 'e' }) >= 0)
            {
                double res;

                // With invariant culture and NumberStyles.Any, "1.5" gives 1.5 and "2E+20" gives
                // 2E+20.
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out res))
                {
                    return res;
                }
                else
                {
                    Logger?.LogError("Failed conversion string parameter to double. Value: '{0}'.", value);
                    return value; // keep it as string, there is no double parsed
                }
            }
            else if(value.StartsWith("-") == true)
            {
                long res;
                // Negative integers below long.MinValue fail here and are returned as strings.
                if (long.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out res))
                {
                    return res;
                }
                else
                {
                    Logger?.LogError("Failed conversion string parameter to long. Value: '{0}'.", value);
                    return value; // keep it as string - no long parsed
                }
            }
            else
            {
                ulong res;
                // ulong covers 0 to 18446744073709551615; larger values and words such as Infinity
                // or NaN are returned as strings.
                if (ulong.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out res))
                {
                    return res;
                }
                else
                {
                    Logger?.LogError("Failed conversion string parameter to ulong. Value: '{0}'.", value);
                    return value; // keep it as string, there is no ulong parsed
                }
            }
        }

        /// <summary>
        /// Joins each value's text with commas and no spaces, so {"a,b", 5, true} gives
        /// "a,b",5,True. Null or an empty array gives null, which Deserialize reads back as null,
        /// not as an empty array.
        /// </summary>
        public static string Serialize(object[] values)
        {
            if(values == null || values.Length == 0)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(",");
                }

                sb.Append(ConvertObjectToString(values[i]));
            }

            return sb.ToString();
        }

        public static object[] Deserialize(string values)
        {
            if (values == null || values.Length == 0)
            {
                return null;
            }

            object[] res = null;
            // CustomSplit removes escapes inside quotes, so EscapeSplitPart restores them before
            // ConvertStringToObject unescapes the text again. There is one element for each comma
            // outside quotes, plus one.
            var parts = CustomSplit(values);
            if(parts != null && parts.Count > 0)
            {
                res = new object[parts.Count];
                for (int i = 0; i < parts.Count; i++)
                {
                    res[i] = ConvertStringToObject(EscapeSplitPart(parts[i]));
                }
            }
            return res;
        }

        private static string EscapeSplitPart(string part)
        {
            // Only parts that begin and end with a quote are re-escaped; wrapper forms such as new
            // Guid("...") pass through unchanged.
            if (part != null && part.Length >= 2 && part[0] == '"' && part[part.Length - 1] == '"')
            {
                return SerializeString(part.Substring(1, part.Length - 2), true);
            }
            return part;
        }

        /// <summary>
        /// Splits at commas outside double quotes, trimming each part but keeping its quotes, so
        /// "a,b", 5, True gives three parts. Inside quotes a backslash consumes the next character:
        /// \\ or \" is kept as the bare character, and any other escaped character is dropped along
        /// with the backslash.
        /// </summary>
        public static List<string> CustomSplit(string parameters)
        {
            if (parameters == null)
            {
                return null;
            }

            List<string> result = new List<string>();

            StringBuilder sb = new StringBuilder();
            char currChar = '\0';

            bool isString = false;
            for (int i = 0; i < parameters.Length; i++)
            {
                currChar = parameters[i];

                if (isString == false)
                {
                    if(currChar == ',')
                    {
                        result.Add(sb.ToString().Trim());
                        sb.Clear();
                        continue;
                    }
                    else if(currChar == '"')
                    {
                        isString = true;
                    }
                }
                else
                {
                    if (currChar == '\\')
                    {
                        // The increment moves to the escaped character and the loop's own
                        // increment then moves past it, so an escape pair adds at most one
                        // character.
                        i++;
                        if(i < parameters.Length-1)
                        {
                            char nextChar = parameters[i];
                            if (nextChar == '\\' || nextChar == '"')
                            {
                                sb = sb.Append(nextChar);
                                continue;
                            }
                        }
                        continue;
                    }
                    else if(currChar == '"')
                    {
                        isString = false;
                    }
                }
                sb = sb.Append(currChar);
            }
            // The last part is added even when empty, so "a," gives two parts, and the empty one
            // reads back as an empty string after a failed ulong parse.
            result.Add(sb.ToString().Trim());
            return result;
        }
    }
}
