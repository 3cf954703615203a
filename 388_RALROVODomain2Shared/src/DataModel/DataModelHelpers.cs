/*
 * Static helpers for the data model classes: Try-style parsers that turn strings into Guid, bool,
 * int, uint, UTC dates, XML durations and enums; converters that accept loosely typed objects as
 * lists of string-keyed pairs; XML-format writers for dates and durations; reflection checks for
 * nullability; and a splitter of backslash-qualified names into domain and login. The methods are
 * independent and share no state. Each Try pair wraps its Convert counterpart, and GroupDetail
 * uses the name splitter to get a group's domain.
 */
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.Exception;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;


namespace RALROVO.Domain2.Shared.DataModel
{
    public static class DataModelHelpers
    {
        public static bool TryParseGuid(string value, out Guid property)
        {
            return Guid.TryParse(value, out property);
        }

        public static bool TryParseBool(string value, out bool property)
        {
            return Boolean.TryParse(value, out property);
        }

        public static bool TryParseInt(string value, out int property)
        {
            return int.TryParse(value, out property);
        }

        public static bool TryParseUint(string value, out uint property)
        {
            return uint.TryParse(value, out property);
        }

        /// <summary>
        /// Parses with XML dateTime rules and converts the result to UTC; any exception from a
        /// malformed or null string is swallowed, leaving DateTime.MinValue and false.
        /// </summary>
        public static bool TryParseDateTime(String value, out DateTime property)
        {
            try
            {
                property = XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
                return true;
            }
            catch
            {
                property = DateTime.MinValue;
                return false;
            }
        }
        /// <summary>
        /// Expects an XML duration such as "PT1H30M" (90 minutes), not the "01:30:00" form that
        /// TimeSpan.Parse takes; on any failure the out value is TimeSpan.MinValue.
        /// </summary>
        public static bool TryParseTimeSpan(String value, out TimeSpan property)
        {
            try
            {
                property = XmlConvert.ToTimeSpan(value);
                return true;
            }
            catch
            {
                property = TimeSpan.MinValue;
                return false;
            }
        }

        public static bool TryParseEnum<TEnum>(string value, out TEnum property)
            where TEnum : struct, IComparable, IFormattable, IConvertible
        {
            // The generic constraint cannot require an enum, so a non-enum struct is rejected at
            // run time with a DomainException instead of returning false.
            if (typeof(TEnum).IsEnum)
                return value.TryParseToEnumIfDefined(out property);
            else
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal server error: TEnum type must be Enum");
        }

        // Vraci List<KeyValuePair<string, object>> pokud je mozne bez zbytecne ztraty casu konvertovat. A jinak null.
        public static bool TryParseListKeyValuePairs(object value, out List<KeyValuePair<string, object>> result)
        {
            // Also succeeds on an empty sequence, since that converts to an empty list rather than
            // null.
            result = ConvertToListOfKeyValuePairs(value);
            return result != null;
        }

        // Vraci pole List<KeyValuePair<string, object>> pokud je mozne bez zbytecne ztraty casu konvertovat. A jinak null.
        public static bool TryParseArrayOfListKeyValuePairs(object value, out List<KeyValuePair<string, object>>[] result)
        {
            result = ConvertToArrayOfListOfKeyValuePairs(value);
            return result != null;
        }


        public static List<KeyValuePair<string, object>> ConvertToListOfKeyValuePairs(object value)
        {
            var values = value as List<KeyValuePair<string, object>>;
            if (values == null)
            {
                // A List of KeyValuePair is not an IEnumerable<object> because the pair is a
                // struct, so this branch catches sequences of boxed pairs such as an object[];
                // null input or any other shape falls through and returns null.
                var valuesEnumerable = value as IEnumerable<object>;
                if (valuesEnumerable != null)
                {
                    values = valuesEnumerable.OfType<KeyValuePair<string, object>>().ToList();
                    // For an object[] holding one pair and one string, OfType keeps 1 item while
                    // Count sees 2, so the whole input is rejected.
                    if (valuesEnumerable.Count() != values.Count) // pokud se nepodarilo konvertovat vsechny objekty v puvodnim seznamu na list KeyValuePair, je to nanic.
                        return null;
                }
            }
            return values;
        }

        public static List<KeyValuePair<string, object>>[] ConvertToArrayOfListOfKeyValuePairs(object value)
        {
            var values = value as List<KeyValuePair<string, object>>[];
            if (values == null)
            {
                var valuesEnumerable = value as object[];
                if (valuesEnumerable != null)
                {
                    // Elements that fail conversion become null entries, but the array itself is
                    // non-null, so TryParseArrayOfListKeyValuePairs still returns true for it.
                    values = valuesEnumerable.Select(x => ConvertToListOfKeyValuePairs(x)).ToArray();
                }
            }
            return values;
        }


        public static string DateTimeFormat(DateTime value, bool timeToo)
        {
            // Writes the value as an XML dateTime in UTC, the same form TryParseDateTime reads
            // back.
            return XmlConvert.ToString(value, XmlDateTimeSerializationMode.Utc);
        }
        public static string TimeSpanFormat(TimeSpan value)
        {
            return XmlConvert.ToString(value);
        }

        public static bool IsNullable(Type t)
        {
            // Reference types can hold null; among value types only Nullable<T> can, so int gives
            // false and int? gives true.
            if (!t.IsValueType)return true; // ref-type
            return Nullable.GetUnderlyingType(t) != null; // Nullable<T>
        }

        public static bool IsNullableEnum(Type t)
        {
            // Only a Nullable that wraps an enum qualifies; a plain enum type returns false
            // because GetUnderlyingType finds nothing.
            Type u = Nullable.GetUnderlyingType(t);
            return u != null && u.IsEnum;
        }

        public static IEnumerable<T> EnumGetValues<T>()
        {
            // Enum.GetValues throws ArgumentException when T is not an enum.
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        public static Tuple<string, string> GetDomainAndLoginFromFullName(string fullName)
        {
            var domain = string.Empty;
            var login = string.Empty;

            if (string.IsNullOrEmpty(fullName) == false)
            {                
                var nameWithoutDomain = fullName.Split('\\');
                if (nameWithoutDomain.Length > 1)
                {
                    bool loginFound = false;
                    for (int i = 0; i < nameWithoutDomain.Length; i++)
                    {
                        var nameSplitPart = nameWithoutDomain[i];
                        // Add login
                        if (loginFound)
                        {
                            // Once the domain has ended, every remaining part is appended with no
                            // separator, so "x\y\z" gives domain "x" and login "yz".
                            login += nameSplitPart;
                            continue;
                        }

                        // Add domain
                        if (nameSplitPart.EndsWith('/'.ToString()))
                        {
                            // A part ending in a slash stays in the domain and gets back the
                            // backslash that Split removed, so "A/\B\c" yields domain "A/\B" and
                            // login "c".
                            domain += nameSplitPart + '\\';
                        }
                        else
                        {
                            domain += nameSplitPart;
                            loginFound = true;
                        }
                    }

                }
            }

            // If login is emty, the fullName is used for login 
            if (string.IsNullOrEmpty(login))
            {
                // Reached when there is no backslash or nothing follows the domain, as in "CORP\";
                // the whole input then becomes the login, and a null input gives a null login.
                login = fullName;
                domain = string.Empty;
            }


            return new Tuple<string, string>(domain, login);

        }

    }
}
