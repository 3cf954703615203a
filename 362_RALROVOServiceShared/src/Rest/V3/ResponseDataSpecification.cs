/*
 * Describes response data by version and documentation text, and supports writing only. Read
 * throws, both getters return null, and Write emits a JSON object that holds just the non-empty
 * values.
 */
using RALROVO.Service.Shared.SerializationStj;
using System;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.Service.Shared.Rest.V3
{
    public class ResponseDataSpecification : IStjSerializable
    {
        public string DataVersion { get; set; }
        public string Documentation { get; set; }

        public string GetAlias()
        {
            return null;
        }

        public ReadOnlyDictionary<string, int> GetDefinition()
        {
            return null;
        }

        public void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            throw new NotSupportedException();
        }

        public void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // Null and empty values are left out, so with neither set the output is an empty
            // object {}.
            if (!string.IsNullOrEmpty(DataVersion))
            {
                writer.WriteString("dataVersion", DataVersion);
            }
            if (!string.IsNullOrEmpty(Documentation))
            {
                writer.WriteString("documentation", Documentation);
            }
            writer.WriteEndObject();
        }
    }
}
