/*
 * Maps a small set of value types to short type names and back, and uses those names to read or
 * write a JSON value converted to the named type. The caller supplies the type name stored
 * alongside the value. An unknown name makes the read and write methods return false without
 * touching the reader or writer.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core2.Rest
{
    public class RALROVODynamicJsonHelper
    {

        private static Dictionary<Type, string> TypeNames = new Dictionary<Type, string>()
        {
            {typeof(double), "double" },
            {typeof(int), "int" },
            {typeof(DateTime), "datetime" },
            {typeof(Int64), "long" },
            {typeof(string), "string" },
            {typeof(TimeSpan), "timeSpan" },
            {typeof(bool), "bool" }
        };


        public static bool ValueTypeToString(Type t, out string type)
        {
            type = null;
            return TypeNames.TryGetValue(t, out type);
        }

        /// <summary>
        /// A reverse lookup by value that needs an exact, case-sensitive match, so "timeSpan" works
        /// but "TimeSpan" does not. For an unknown name, FirstOrDefault yields a default pair whose
        /// Key is null, so the method returns false.
        /// </summary>
        public static bool StringToValueType(string stringType, out Type type)
        {
            type = null;
            type = TypeNames.Where(val=>val.Value == stringType).FirstOrDefault().Key;
            return (type != null);
        }
        public static bool TryReadJsonValue(JsonReader reader, JsonSerializer serializer, string stringType, out object value)
        {
            value = null;

            Type convertingType;
            if (StringToValueType(stringType, out convertingType))
            {
                // Reads the raw JSON value and converts it to the tagged type, e.g. a JSON integer
                // tagged "double" becomes a double; a time span, written as its text, is read as one;
                // a failed conversion throws rather than returning false.
                value = convertingType == typeof(TimeSpan)
                    ? serializer.Deserialize(reader, convertingType)
                    : Convert.ChangeType((dynamic)serializer.Deserialize<object>(reader), convertingType);
                return true;
            }
            return false;
        }

        public static bool TryWriteJsonValue(object value, string stringType, JsonWriter writer, JsonSerializer serializer)
        {
            Type convertingType;
            // The value is converted to the tagged type before it is written, so an int tagged
            // "double" is written as a double. A value that cannot be converted throws.
            if (StringToValueType(stringType, out convertingType))
            {
                serializer.Serialize(writer, Convert.ChangeType((dynamic)value, convertingType));
                return true;
            }
            return false;
        }
    }
}
