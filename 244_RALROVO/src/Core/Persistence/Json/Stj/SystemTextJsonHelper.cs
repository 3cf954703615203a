using RALROVO.Core.Persistence.Json.Stj.Converters;
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RALROVO.Core.Persistence.Json.Stj
{
    /// <summary>
    /// Holds one shared default options instance. Callers passing their own options bypass it
    /// entirely, so those options must already be set up, for example through ModifySettings.
    /// </summary>
    public static class SystemTextJsonHelper
    {
        private static JsonSerializerOptions m_DefaultJsonSerializerOptions;
        private static readonly UTF8Encoding m_UTF8Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

        static SystemTextJsonHelper()
        {
            // initialized the preset default just once at startup
            m_DefaultJsonSerializerOptions = new JsonSerializerOptions();
            // The defaults are configured once here. System.Text.Json rejects changes to an
            // options instance after it has been used for serialization, so they must be set
            // before any call.
            ModifySettings(m_DefaultJsonSerializerOptions);
        }

        /// <summary>
        /// Modify the options to replicate behaviour of Newtonsoft.Json
        /// </summary>
        public static void ModifySettings(JsonSerializerOptions options)
        {
            if (options is null)
                throw new ArgumentNullException(nameof(options));


            options.AllowTrailingCommas = true;

            // This overrides the Newtonsoft-style PascalCase policy: property "MaxCount" is
            // written as "maxCount".
            options.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;

            // comments can be relevant in development environment for humans editing JSON, but are useless in "production" mode
            options.ReadCommentHandling = JsonCommentHandling.Skip; // NOTE: Newtonsoft.Json parsed JSON with comments as well !!!
            // Null properties are left out when writing, so a missing field and a null field read
            // back the same.
            options.IgnoreNullValues = true;

            // Important in order to use the JSON converted beeing robust enough to handle custom serialization up to XmlSerializer
            options.Converters.Add(new JsonStringEnumConverter(null, false));  // replicate default enum serialization of Newtonsoft.Json
            // Both converters use their ISO 8601 default, so TimeSpan.FromMinutes(90) is written
            // as "PT1H30M".
            options.Converters.Add(new TimeSpanConverter());
            options.Converters.Add(new NullableTimeSpanConverter());
        }

        /// <summary>
        /// Create a serializer that can be used for batch serialization, to avoid re-allocating the serializer each time.
        /// </summary>
        public static SystemTextJsonSerializer CreateJsonSerializer(JsonSerializerOptions options = null)
        {
            // A null options argument means the shared defaults; a non-null one is used exactly as
            // given.
            return new SystemTextJsonSerializer(options ?? m_DefaultJsonSerializerOptions);
        }

        /// <summary>
        /// Serializes content into a stream.
        /// </summary>
        /// <param name="objectToSerialize">The object to serialize</param>
        /// <param name="destinationStream">The file where content gets written, usually a target FileStream</param>
        /// <param name="options">Optional, override the default JsonSerializerOptions</param>
        public static void SerializeToStream<T>(T objectToSerialize, Stream destinationStream, JsonSerializerOptions options = null)
        {
            // Disposing the writer flushes it to the stream. The stream itself is not closed and
            // stays positioned after the written JSON.
            using var jsonWriter = new Utf8JsonWriter(destinationStream, default);
            CreateJsonSerializer(options).Serialize(jsonWriter, objectToSerialize);
        }

        /// <summary>
        /// Deserializes content into an object.
        /// </summary>
        /// <param name="sourceStream">The source stream</param>
        /// <param name="leaveOpen">Optional, specifiy true to leave the source stream open</param>
        /// <param name="options">Optional, override the default JsonSerializerOptions</param>
        /// <returns>The deserialized object.</returns>
        public static T DeserializeFromStream<T>(Stream sourceStream, bool leaveOpen = false, JsonSerializerOptions options = null)
        {
            // A fixed 1024-byte buffer is used, so streams that do not report Length, such as an
            // HTTP request body, can be read as well. The encoding throws on invalid UTF-8, and a
            // leading BOM is detected and removed from the text.
            using var reader = new StreamReader(sourceStream, encoding: m_UTF8Encoding, detectEncodingFromByteOrderMarks: true, 1024, leaveOpen);

            var serialized = reader.ReadToEnd();
            var value = CreateJsonSerializer(options).Deserialize<T>(serialized);

            // The stream is rewound only when it is left open and seekable, so the caller can read
            // it again.
            if (leaveOpen && sourceStream.CanSeek)
                sourceStream.Position = 0;

            return value;
        }

        /// <summary>
        /// Serialize the given object and output as JSON string
        /// </summary>
        /// <param name="objectToSerialize">The object to serialize</param>
        /// <param name="options">Optional, override the default JsonSerializerOptions</param>
        /// <returns>JSON string</returns>
        public static string SerializeToString<T>(T objectToSerialize, JsonSerializerOptions options = null)
        {
            return CreateJsonSerializer(options).Serialize(objectToSerialize);
        }

        /// <summary>
        /// Deserialize the given JSON string into a strongly typed object
        /// </summary>
        /// <param name="jsonString">The JSON string</param>
        /// <param name="options">Optional, override the default JsonSerializerOptions</param>
        /// <returns>An object of expected type</returns>
        public static T DeserializeFromString<T>(string jsonString, JsonSerializerOptions options = null)
        {
            return CreateJsonSerializer(options).Deserialize<T>(jsonString);
        }
    }
}
