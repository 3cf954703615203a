using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
using System.Text;

namespace RALROVO.Core2.Rest
{
    /// <summary>
    ///  Json.NET serializer helper.
    /// </summary>
    public static class NewtonsoftHelper
    {
        private static JsonSerializerSettings m_DefaultJsonSerializerSettings;
        private static UTF8Encoding m_UTF8Encoding;

        static NewtonsoftHelper()
        {
            // The encoder writes no byte order mark and throws on invalid bytes or unpaired
            // surrogates instead of replacing them, so malformed UTF-8 in a reply fails
            // deserialization rather than yielding altered text.
            m_UTF8Encoding = new UTF8Encoding(false, true);

            if (m_DefaultJsonSerializerSettings == null)
            {
                m_DefaultJsonSerializerSettings = new JsonSerializerSettings();
                // The defaults are built once per process in the static constructor; every call
                // that passes null settings shares this instance, so changing it later affects all
                // such callers.
                ModifySettings(m_DefaultJsonSerializerSettings);
            }
        }

        /// <summary>
        /// Modify JSON serialization settings, e.g.
        /// JsonSerializerSettings.TypeNameHandling needs adjustment if you use
        /// some class hierarchies of non-primitive objects in REST functions.
        /// JsonSerializerSettings.DefaultValueHandling can then be used instead
        /// of setting values to null.
        /// </summary>
        /// <param name="serializerSettings">JsonSerializerSettings to modify</param>
        public static void ModifySettings(JsonSerializerSettings serializerSettings)
        {
            if (serializerSettings == null)
            {
                throw new ArgumentNullException(nameof(serializerSettings));
            }

            // Every call replaces the shared encoder with an equivalent one, so calling this on
            // caller-owned settings also touches state used by all the stream helpers.
            m_UTF8Encoding = new UTF8Encoding(false, true);

            // Property names become camelCase, but names fixed by attributes are kept as written
            // because OverrideSpecifiedNames is false.
            serializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver()
            {
                NamingStrategy = new CamelCaseNamingStrategy()
                {
                    OverrideSpecifiedNames = false
                }
            };

            serializerSettings.NullValueHandling = NullValueHandling.Ignore;
            // Converters are appended, not replaced, so calling this twice on the same settings
            // adds each converter twice.
            serializerSettings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
            serializerSettings.Converters.Add(new TimeSpanConverter("ISO8601"));
        }
      
        /// <summary>
        /// Creates a Json serializer initialized with the specified serializer settings.
        /// </summary>
        /// <param name="settings">Json serializer settings. If null, the default value is used.</param>
        /// <returns>Json serializer initialized with the settings.</returns>
        public static JsonSerializer CreateJsonSerializer(JsonSerializerSettings settings = null)
        {
            // copy original settings into the serializer, so the serializer is independent of the original settings

            JsonSerializer serializer = new JsonSerializer();
            // Only the contract resolver, null and default value handling, type name handling,
            // date options and converters are copied; any other option set on the given settings
            // is ignored by the serializer built here.
            JsonSerializerSettings originalSettings = settings ?? m_DefaultJsonSerializerSettings;

            serializer.ContractResolver = originalSettings.ContractResolver;
            serializer.NullValueHandling = originalSettings.NullValueHandling;
            serializer.DefaultValueHandling = originalSettings.DefaultValueHandling;
            serializer.TypeNameHandling = originalSettings.TypeNameHandling;
            serializer.DateFormatHandling = originalSettings.DateFormatHandling;
            serializer.DateFormatString = originalSettings.DateFormatString;
            serializer.DateTimeZoneHandling = originalSettings.DateTimeZoneHandling;

            // Converter instances are shared with the settings, not cloned, so they must not hold
            // per-call state.
            for (int i = 0; i < originalSettings.Converters.Count; ++i)
                serializer.Converters.Add(originalSettings.Converters[i]);

            return serializer;
        }
        
        /// <summary>
        /// Serializes an object to a stream using Json.NET API with one of globally available settings.
        /// The stream is not closed by this function.
        /// </summary>
        /// <param name="objectToSerialize">Object to serialize</param>
        /// <param name="destinationStream">Stream to write to</param>
        /// <param name="settings">If null, use the default serializer settings</param>
        public static void SerializeToStream(object objectToSerialize, Stream destinationStream, JsonSerializerSettings settings = null)
        {
            // The writer leaves the stream open (last argument true), so the caller still owns it;
            // disposing the writers flushes the buffered JSON into the stream before this method
            // returns.
            using (var textWriter = new StreamWriter(destinationStream, m_UTF8Encoding, 1024, true))
            using (JsonTextWriter jField = new JsonTextWriter(textWriter))
            {
                var serializer = CreateJsonSerializer(settings);
                serializer.Serialize(jField, objectToSerialize);
            }
        }

        /// <summary>
        /// Deserializes an object from a stream using Json.NET API.
        /// </summary>
        /// <typeparam name="T">The object type to deserialize to</typeparam>
        /// <param name="sourceStream">Stream to read bytes from</param>
        /// <param name="leaveOpen">if set to <c>true</c>, leave stream open for sake of an HttpContext stream</param>
        /// <param name="settings">If null, use the default serializer settings</param>
        /// <returns>Returns a deserialized object built from Json by Json.NET.</returns>
        public static T DeserializeFromStream<T>(Stream sourceStream, bool leaveOpen = false, JsonSerializerSettings settings = null)
        {
            // A fixed 1024-byte buffer is used, so streams that do not report Length, such as an
            // HTTP request body, can be read as well.
            using (var textReader = new StreamReader(sourceStream, m_UTF8Encoding, false, 1024, leaveOpen))
            using (JsonTextReader jReader = new JsonTextReader(textReader))
            {
                var serializer = CreateJsonSerializer(settings);
                var retVal = serializer.Deserialize<T>(jReader);

                // Rewinding lets the caller read the same body again, for example from an HTTP
                // context; it is skipped when the stream is being closed anyway.
                if (leaveOpen && sourceStream.CanSeek)
                    sourceStream.Position = 0;

                return retVal;
            }
        }

        /// <summary>
        /// Serializes an object to a string using Json.NET API.
        /// </summary>
        /// <param name="objectToSerialize">Object to serialize</param>
        /// <param name="settings">If null, use the default serializer settings</param>
        /// <returns>Returns a string created with Json.NET.</returns>
        public static string SerializeToString(object objectToSerialize, JsonSerializerSettings settings = null)
        {
            using (StringWriter textWriter = new StringWriter())
            {
                // The inner writer is disposed first so all JSON is flushed into the string writer
                // before ToString reads it.
                using (JsonTextWriter jField = new JsonTextWriter(textWriter))
                {
                    var serializer = CreateJsonSerializer(settings);
                    serializer.Serialize(jField, objectToSerialize);
                }

                textWriter.Flush();
                return textWriter.ToString();
            }
        }

        /// <summary>
        /// Deserializes an object from a string using Json.NET API.
        /// </summary>
        /// <typeparam name="T">The object type to deserialize to</typeparam>
        /// <param name="jsonString">String containing object serialized to Json</param>
        /// <param name="settings">If null, use the default serializer settings</param>
        /// <returns>Returns a deserialized object built from Json by Json.NET.</returns>
        public static T DeserializeFromString<T>(string jsonString, JsonSerializerSettings settings = null)
        {
            using (StringReader textReader = new StringReader(jsonString))
            {
                using (JsonTextReader jReader = new JsonTextReader(textReader))
                {
                    var serializer = CreateJsonSerializer(settings);
                    // Empty or whitespace input gives the default of T rather than an exception.
                    var retVal = serializer.Deserialize<T>(jReader);

                    return retVal;
                }
            }
        }
    }

    /// <summary>
    /// Json.NET converter used for our TimeSpan values.
    /// </summary>
    public class TimeSpanConverter : JsonConverter
    {
        /// <summary>
        /// Creates a new TimeSpanConverter.
        /// </summary>
        /// <param name="format">Format desribed in the TimeSpan.ToString(string) documentation, or "ISO8601".</param>
        public TimeSpanConverter(string format = "ISO8601")
        {
            m_Format = format;
            // Only the exact text "ISO8601" selects XML duration format; any other string is
            // handed to TimeSpan.ToString and TimeSpan.ParseExact as a custom format.
            m_ISO8601 = (format == "ISO8601");
        }

        readonly string m_Format;
        readonly bool m_ISO8601;

        /// <summary>  
        /// Returns true if the object to deserialize or serialize is of a recognized type.  
        /// </summary>  
        /// <param name="objectType">  
        /// The type of the object.  
        /// </param>  
        /// <returns>True for TimeSpan and nullable TimeSpan.</returns>  
        public override bool CanConvert(System.Type objectType)
        {
            return (objectType == typeof(TimeSpan) || objectType == typeof(TimeSpan?));
        }

        /// <summary>  
        /// Writes a value of a known type to a JsonWriter.  
        /// </summary>  
        /// <param name="writer">  
        /// The JsonWriter to write the object to.  
        /// </param>  
        /// <param name="value">  
        /// The object to be serialized to JSON.  
        /// </param>  
        /// <param name="serializer">  
        /// The serializer to use.  
        /// </param>  
        public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            string timespan = null;

            if (value != null)
            {
                var tv = (TimeSpan)value;

                // In ISO 8601 mode 90 minutes is written as "PT1H30M"; the invariant culture keeps
                // custom formats the same on every machine.
                timespan = m_ISO8601 ?
                    System.Xml.XmlConvert.ToString(tv) :
                    tv.ToString(m_Format, System.Globalization.CultureInfo.InvariantCulture);
            }

            // A null value is written as a JSON null through the serializer.
            serializer.Serialize(writer, timespan);
        }

        /// <summary>  
        /// Reads a value of a known type from a JsonReader.  
        /// </summary>  
        /// <param name="reader">  
        /// The JsonReader to read the object from.  
        /// </param>  
        /// <param name="objectType">  
        /// The type of the object.  
        /// </param>  
        /// <param name="existingValue">  
        /// The existing value of the object being read.  
        /// </param>  
        /// <param name="serializer">  
        /// The serializer to use.  
        /// </param>  
        /// <returns>The TimeSpan read, or null for a JSON null.</returns>  
        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            // The token must be a string; ParseExact must accept what WriteJson produced with the
            // same format, or values will not round-trip.
            var time = serializer.Deserialize<string>(reader);

            return m_ISO8601 ? System.Xml.XmlConvert.ToTimeSpan(time) :
                System.TimeSpan.ParseExact(time, m_Format, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
