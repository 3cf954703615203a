/*
 * Converts non-nullable TimeSpan values to and from JSON strings in the same two modes as the
 * nullable converter. One mode writes ISO 8601 durations via XmlConvert, e.g. 90 minutes as
 * "PT1H30M". The other uses a custom TimeSpan format under the invariant culture.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml;

namespace RALROVO.Core.Persistence.Json.Stj.Converters
{
    public class TimeSpanConverter : JsonConverter<TimeSpan>
    {
        private readonly string m_Format;
        private readonly bool m_ISO8601;

        public TimeSpanConverter(string format = "ISO8601")
        {
            m_Format = format;
            m_ISO8601 = (format == "ISO8601");
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TimeSpan);
        }

        public override void Write(Utf8JsonWriter writer, TimeSpan value, JsonSerializerOptions options)
        {
            var formatted = m_ISO8601 ? XmlConvert.ToString(value) : value.ToString(m_Format, CultureInfo.InvariantCulture);
            writer.WriteStringValue(formatted);
        }

        public override TimeSpan Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // There is no null or empty check here, so such values go straight to the parser.
            var valueMemo = reader.GetString();
            return m_ISO8601
                ? XmlConvert.ToTimeSpan(valueMemo)
                : TimeSpan.ParseExact(valueMemo, m_Format, CultureInfo.InvariantCulture);
        }
    }
}
