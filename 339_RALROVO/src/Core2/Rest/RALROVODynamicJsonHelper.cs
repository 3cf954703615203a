/*
 * Maps a fixed set of primitive CLR types to short type-name strings and back, then reads or
 * writes a JSON value as the named type. The Try methods return false without touching the reader
 * or writer when the name is unknown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// Contains methods for correct serialization/deserialization of polymorfic datatype dynamic
    /// </summary>
    public class RALROVODynamicJsonHelper
    {
        private static Dictionary<Type, string> TypeNames = new Dictionary<Type, string>
        {
            { typeof(double), "double" },
            { typeof(int), "int" },
            { typeof(DateTime), "datetime" },
            { typeof(long), "long" },
            { typeof(string), "string" },
            { typeof(TimeSpan), "timeSpan"},
            { typeof(bool), "bool"},
        };
        public static bool ValueTypeToString(Type t, out string type)
        {
            type = null;
            return TypeNames.TryGetValue(t, out type);
        }
        public static bool StringToValueType(string stringType, out Type type)
        {
            type = null;
            // When no name matches, FirstOrDefault yields a default pair whose Key is null, so the
            // null check below returns false.
            type = TypeNames.FirstOrDefault(val => val.Value == stringType).Key;
            return type != null;
        }
        public static bool TryReadJsonValue(JsonReader reader, JsonSerializer serializer, string stringType, out object value)
        {
            value = null;
            if (StringToValueType(stringType, out Type t))
            {
                // TimeSpan is deserialized with its type directly; every other name reads a loose
                // dynamic value first and converts it with Convert.ChangeType.
                value = t == typeof(TimeSpan)
                    ? serializer.Deserialize(reader, t)
                    : Convert.ChangeType(serializer.Deserialize<dynamic>(reader), t);
                return true;
            }
            return false;
        }
        public static bool TryWriteJsonValue(object value, string stringType, JsonWriter writer, JsonSerializer serializer)
        {
            if (StringToValueType(stringType, out Type t))
            {
                serializer.Serialize(writer, Convert.ChangeType((dynamic)value, t));
                return true;
            }
            return false;
        }
    }
}
