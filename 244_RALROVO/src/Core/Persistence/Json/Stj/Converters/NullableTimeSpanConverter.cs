/*
 * Converts nullable TimeSpan values to and from JSON strings for System.Text.Json, either as ISO
 * 8601 durations through XmlConvert or with a custom TimeSpan format under the invariant culture.
 * The constructor picks the mode once. Write emits a JSON null for a missing value, and Read turns
 * a null or empty string back into null.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml;

namespace RALROVO.Core.Persistence.Json.Stj.Converters
{
    public class NullableTimeSpanConverter : JsonConverter<TimeSpan?>
    {
        private readonly string m_Format;
        private readonly bool m_ISO8601;

        public NullableTimeSpanConverter(string format = "ISO8601")
        {
            m_Format = format;
            // Only the exact text "ISO8601" selects XmlConvert. Any other value is a TimeSpan
            // format, e.g. "hh\:mm" writes 90 minutes as "01:30".
            m_ISO8601 = (format == "ISO8601");
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TimeSpan?);
        }

        public override void Write(Utf8JsonWriter writer, TimeSpan? value, JsonSerializerOptions options)
        {
            if (value.HasValue)
            {
                var formatted = m_ISO8601 ? XmlConvert.ToString(value.Value) : value.Value.ToString(m_Format, CultureInfo.InvariantCulture);
                writer.WriteStringValue(formatted);
            }
            else
            {
                writer.WriteNullValue();
            }
        }

        public override TimeSpan? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var valueMemo = reader.GetString();
            // GetString gives null for a JSON null token, so this covers both null and "".
            if (string.IsNullOrEmpty(valueMemo))
                return null;

            return m_ISO8601
                ? XmlConvert.ToTimeSpan(valueMemo)
                : TimeSpan.ParseExact(valueMemo, m_Format, CultureInfo.InvariantCulture);
        }
    }
}
