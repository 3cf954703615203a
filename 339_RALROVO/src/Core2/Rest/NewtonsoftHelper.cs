/*
 * Provides the project's shared Newtonsoft.Json setup and stream and string helpers for JSON text.
 * The static constructor builds one private settings object through ModifySettings, and
 * CreateJsonSerializer copies its contract resolver, null handling and converters into a new
 * JsonSerializer for each serialize or deserialize call. The TimeSpan converter registered there
 * writes and reads TimeSpan values as ISO 8601 duration strings.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// Helper for serializing and deserializing usually using Newtonsoft.Json library
    /// </summary>
    public static class NewtonsoftHelper
    {
        /// <summary>
        /// Built once in the static constructor; read by CreateJsonSerializer on every helper call.
        /// </summary>
        private static JsonSerializerSettings m_DefaultJsonSerializerSettings;
        /// <summary>
        /// No byte order mark is written, and invalid UTF-8 bytes throw instead of being replaced
        /// silently.
        /// </summary>
        private static UTF8Encoding m_UTF8Encoding;

        static NewtonsoftHelper()
        {
            //set default encoding
            m_UTF8Encoding = new UTF8Encoding(false, true);

            //create default serializer settings as private
            if (m_DefaultJsonSerializerSettings == null)
            {
                m_DefaultJsonSerializerSettings = new JsonSerializerSettings();
                // The helpers read their settings from here, so a change to ModifySettings changes
                // every helper's JSON output.
                ModifySettings(m_DefaultJsonSerializerSettings);
            }
        }

        /// <summary>
        /// Apply our serializer settings (enums as string, null values - not serialized)
        /// </summary>
        /// <param name="serializerSettings"></param>
        public static void ModifySettings(JsonSerializerSettings serializerSettings)
        {
            if (serializerSettings == null)
                throw new ArgumentNullException("serializerSettings");

            // Each call reassigns the shared encoding used by the stream helpers.
            m_UTF8Encoding = new UTF8Encoding(false, true);

            // Property names come out in camel case, for example OrderId becomes orderId.
            serializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver
            {
                NamingStrategy = new CamelCaseNamingStrategy
                {
                    OverrideSpecifiedNames = false
                }
            };
            // Properties whose value is null are left out of the output.
            serializerSettings.NullValueHandling = NullValueHandling.Ignore;
            // Enums are written by member name, for example V3BaseResultCode.InputError becomes
            // "InputError".
            serializerSettings.Converters.Add(new StringEnumConverter());
            // Each call appends converters, so the list grows if the same settings object is
            // passed in again.
            serializerSettings.Converters.Add(new TimeSpanConverter("ISO8601"));
        }

        /// <summary>
        /// Create instance of json serializer with our settings and nullValueHandling
        /// </summary>
        /// <returns></returns>
        public static JsonSerializer CreateJsonSerializer()
        {
            //create serializer with default settings
            var serializer = new JsonSerializer();

            // Only the resolver, null handling and converters are copied; other settings on the
            // default object do not reach the serializer.
            serializer.ContractResolver = m_DefaultJsonSerializerSettings.ContractResolver;
            serializer.NullValueHandling = m_DefaultJsonSerializerSettings.NullValueHandling;

            // The converter instances are shared by every serializer this method returns.
            for (int i = 0; i < m_DefaultJsonSerializerSettings.Converters.Count; i++)
                serializer.Converters.Add(m_DefaultJsonSerializerSettings.Converters[i]);

            return serializer;
        }

        /// <summary>
        /// Serialize and write json to output stream 
        /// </summary>
        /// <param name="objectToSerialize"></param>
        /// <param name="destinationStream"></param>
        public static void SerializeToStream(object objectToSerialize, Stream destinationStream)
        {
            // The last argument leaves the destination stream open after the writer is disposed;
            // disposing the writer flushes it.
            using (var sw = new StreamWriter(destinationStream, m_UTF8Encoding, 1024, true))
            using (JsonWriter jw = new JsonTextWriter(sw))
                CreateJsonSerializer().Serialize(jw, objectToSerialize);
        }

        /// <summary>
        /// Deserialize object from json in stream
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <returns></returns>
        public static T DeserializeFromStream<T>(Stream sourceStream)
        {
            // The reader is created without leaveOpen, so disposing it also closes the source
            // stream.
            using (var sr = new StreamReader(sourceStream, m_UTF8Encoding))
            using (JsonReader jr = new JsonTextReader(sr))
                return CreateJsonSerializer().Deserialize<T>(jr);
        }

        /// <summary>
        /// Serialize object to string
        /// </summary>
        /// <param name="objectToSerialize"></param>
        /// <returns></returns>
        public static string SerializeToString(object objectToSerialize)
        {
            using (var sw = new StringWriter())
            {
                using (JsonWriter jw = new JsonTextWriter(sw))
                #region jw
                    CreateJsonSerializer().Serialize(jw, objectToSerialize);
                #endregion
                // The JSON writer has already been disposed at this point, which flushes its text
                // into the StringWriter.
                sw.Flush();
                return sw.ToString();
            }
        }


        /// <summary>
        /// Deserialize from string
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static T DeserializeFromString<T>(string jsonString)
        {
            using (var sr = new StringReader(jsonString))
            using (JsonReader jr = new JsonTextReader(sr))
                return CreateJsonSerializer().Deserialize<T>(jr);
        }

        
    }

    /// <summary>
    /// TimeSpan JSON converter
    /// </summary>
    public class TimeSpanConverter : JsonConverter
    {
        private readonly string m_Format;
        private readonly bool m_ISO8601;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="format">Output format</param>
        public TimeSpanConverter(string format = "ISO8601")
        {
            m_Format = format;
            // Only the exact text "ISO8601" selects XmlConvert; any other text is used as a .NET
            // TimeSpan format string.
            m_ISO8601 = format == "ISO8601";
        }

        /// <inheritdoc />
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TimeSpan) || objectType == typeof(TimeSpan?);
        }

        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            string dateStr = null;
            // A null value becomes a JSON null token.
            if (value != null)
            {
                TimeSpan ts = (TimeSpan)value;
                // For example, 1 hour 30 minutes is written as "PT1H30M" in ISO 8601 mode, or as
                // "01:30" with the format @"hh\:mm".
                dateStr = m_ISO8601
                              ? System.Xml.XmlConvert.ToString(ts)
                              : ts.ToString(m_Format, System.Globalization.CultureInfo.InvariantCulture);
            }

            serializer.Serialize(writer, dateStr);
        }

        /// <inheritdoc />
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null is returned as null without reading a string.
            if (reader.TokenType == JsonToken.Null)
                return null;

            string dateStr = serializer.Deserialize<string>(reader);
            // The string is parsed in the same mode that WriteJson used, so values written by this
            // converter read back unchanged.
            return m_ISO8601
                       ? System.Xml.XmlConvert.ToTimeSpan(dateStr)
                       : TimeSpan.ParseExact(dateStr, m_Format, System.Globalization.CultureInfo.InvariantCulture);
        }

    }
}
