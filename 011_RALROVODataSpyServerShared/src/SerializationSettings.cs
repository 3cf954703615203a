/*
 * Builds the JSON options for signaling messages once per process. Names and dictionary keys are
 * camelCase and output is compact. Parsing is strict, rejecting comments and trailing commas, with
 * nesting capped at 64. Time spans go through an ISO 8601 converter and enums are written as
 * strings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using RALROVO.Core.Persistence.Json.Stj.Converters;

namespace RALROVO.DataSpy.Server.Shared
{
    public static class SerializationSettings
    {
        public static readonly JsonSerializerOptions SignalingProtocolOptions;

        static SerializationSettings()
        {
            SignalingProtocolOptions = new JsonSerializerOptions()
            {
                AllowTrailingCommas = false,
                DictionaryKeyPolicy = JsonNamingPolicy.CamelCase,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                MaxDepth = 64,
                WriteIndented = false,
                ReadCommentHandling = JsonCommentHandling.Disallow
            };

            // The converters are added in the static constructor because options become read-only
            // once they have been used to serialize.
            SignalingProtocolOptions.Converters.Add(new TimeSpanConverter("ISO8601", true));
            SignalingProtocolOptions.Converters.Add(new JsonStringEnumConverter());
        }
    }

}
