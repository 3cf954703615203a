/*
 * Gives a property three states on the wire: absent (the wrapper reference is null), explicit JSON
 * null (a wrapper whose Value is null), and a real value. The converter writes and reads only the
 * inner value and creates wrappers through the private constructor by reflection. The extension
 * methods classify or print those states.
 */
using Newtonsoft.Json;
using System;

namespace RALROVO.Core2.Rest.RemoteData
{
    [JsonConverter(typeof(NullableWrapperConverter))]
    public class NullableWrapper<T>
    {
        public T Value { get; set; }

        [JsonConstructor]
        NullableWrapper(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Returns null for a null value, so code can only produce the Missing state this way; a
        /// wrapper holding null comes from deserializing an explicit JSON null.
        /// </summary>
        public static NullableWrapper<T> New(T value)
        {
            if (value == null)
            {
                return null;
            }
            else
            {
                return new NullableWrapper<T>(value);
            }
        }
    }

    public static class NullableWrapperExtensions
    {
        public static NullableWrapperStatus GetStatus<T>(this NullableWrapper<T> n)
        {
            if (n == null)
            {
                return NullableWrapperStatus.Missing;
            }
            else if (n.Value == null)
            {
                return NullableWrapperStatus.Null;
            }
            else
            {
                return NullableWrapperStatus.Value;
            }
        }

        /// <summary>
        /// True for both the Null and Value states, false only when the wrapper itself is missing.
        /// </summary>
        public static bool IsSet<T>(this NullableWrapper<T> n)
        {
            return n != null;
        }

        /// <summary>
        /// Distinguishes a missing wrapper ("N/A") from an explicit null ("null") in logs.
        /// </summary>
        public static string ToLogString<T>(this NullableWrapper<T> n)
        {
            if (n == null)
            {
                return "N/A";
            }
            else if (n.Value == null)
            {
                return "null";
            }
            else
            {
                return n.Value.ToString();
            }
        }
    }

    /// <summary>
    /// Writes and reads the wrapped value in place of the wrapper object.
    /// </summary>
    public class NullableWrapperConverter : JsonConverter
    {
        public override Boolean CanRead
        {
            get { return true; }
        }

        public override Boolean CanWrite
        {
            get { return true; }
        }

        public override Boolean CanConvert(Type objectType)
        {
            throw new NotSupportedException();
        }

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            // The JSON holds only the inner value; an explicit null yields a wrapper holding null.
            var inner = objectType.GetGenericArguments()[0];
            var attrValue = reader.TokenType == JsonToken.Null ? null : serializer.Deserialize(reader, inner);
            // The lookup asks for a non-public instance constructor taking the generic argument
            // type, which matches the private constructor of NullableWrapper<T>. A property absent
            // from the JSON is never passed here and stays a null wrapper.
            return objectType.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { inner }, null).Invoke(new[] { attrValue });
        }

        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            // A null wrapper and a wrapper holding null both end up as JSON null here.
            var attrValue = value == null ? null : value.GetType().GetProperty("Value").GetValue(value);

            if (attrValue != null)
            {
                // write value
                serializer.Serialize(writer, attrValue);
            }
            else
            {
                // write NULL
                writer.WriteNull();
            }
        }
    }
}
