using Newtonsoft.Json;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace RALROVO.Core2.Rest
{

    /// <summary>
    /// Wrapper class for a value type.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    [JsonConverter(typeof(NullableWrapperConverter))]
    public class NullableWrapper<T>
    {
        /// <summary>
        /// The wrapped value instance.
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        [JsonConstructor]
        private NullableWrapper(T value)
        {
            // Private so that callers go through New, which returns null instead of wrapping a
            // null value.
            Value = value;
        }

        /// <summary>
        /// Creates a wrapper around the given value, if it is not null.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Null if the value is null, the wrapper otherwise.</returns>
        public static NullableWrapper<T> New(T value)
        {
            // Equals(value, null) also works when T is an unconstrained generic, where == null
            // would not compile for value types.
            return (Equals(value, null)) ? null : new NullableWrapper<T>(value);
        }
    }

    /// <summary>
    /// Extension methods for the wrapper class.
    /// </summary>
    public static class NullableWrapperExtensions
    {
        /// <summary>
        /// Gets the status of the wrapper.
        /// </summary>
        public static NullableWrapperStatus GetStatus<T>(this NullableWrapper<T> n)
        {
            // A null reference means the field was absent, which is distinct from a wrapper that
            // holds a null value.
            if (n == null)
            {
                return NullableWrapperStatus.Missing;
            }
            else if (Equals(n.Value, null))
            {
                return NullableWrapperStatus.Null;
            }
            else
            {
                return NullableWrapperStatus.Value;
            }
        }

        /// <summary>
        /// Returns whether the value inside the wrapper has been set.
        /// </summary>
        /// <param name="n">The value wrapper.</param>
        /// <returns>True, if the value has been set; false otherwise.</returns>
        public static bool IsSet<T>(this NullableWrapper<T> n)
        {
            // True even when the wrapped value is null: set means present, not non-null.
            return (n != null);
        }

        /// <summary>
        /// Converts the value or its status to the string.
        /// </summary>
        /// <typeparam name="T">The type of the wrapped value.</typeparam>
        /// <param name="n">The value wrapper.</param>
        /// <returns>"N/A" for a missing wrapper, "null" for a null value, the value's string otherwise.</returns>
        public static string ToLogString<T>(this NullableWrapper<T> n)
        {
            if (n == null)
            {
                return "N/A";
            }
            else if (Equals(n.Value, null))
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
    /// Wrapper class converter.
    /// </summary>
    public class NullableWrapperConverter : JsonConverter
    {
        /// <summary>
        /// Gets whether the converter can read input objects.
        /// </summary>
        public override bool CanRead { get { return true; } }

        /// <summary>
        /// Gets whether the converter can write input objects.
        /// </summary>
        public override bool CanWrite { get { return true; } }

        /// <summary>
        /// Gets whether the converter can convert input objects.
        /// </summary>
        /// <param name="objectType">The type of the input object.</param>
        /// <returns>True if the type is supported.</returns>
        public override bool CanConvert(Type objectType)
        {
            // This converter is attached only through the attribute on the class, where CanConvert
            // is not consulted; registering it in serializer settings would throw here.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Method used to perform custom deserialization.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="serializer"></param>
        /// <returns></returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The JSON holds only the inner value; an explicit null yields a wrapper holding null.
            Type inner = objectType.GetGenericArguments()[0];
            object val = (reader.TokenType == JsonToken.Null) ? null : serializer.Deserialize(reader, inner);
            ConstructorInfo ctor = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { inner }, null);
            return ctor.Invoke(new object[] { val });
        }

        /// <summary>
        /// Method used to perform custom serialization.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        /// <param name="serializer"></param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Nullable<T>.Value is nullable too
            object val = null;            
            // Reflection is used because the generic argument is unknown here; only the inner
            // value is written, never the wrapper object.
            if (value != null)
                val = value.GetType().GetProperty("Value").GetValue(value);
            if (val != null)
            {
                // serializer cares for possible given lambdas
                serializer.Serialize(writer, val); 
            }
            else
            {
                // A wrapper holding null and a null wrapper both serialize as JSON null.
                writer.WriteNull();
            }
        }
    }
}
