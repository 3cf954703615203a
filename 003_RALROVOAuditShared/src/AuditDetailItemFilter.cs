/*
 * Describes one condition on an audit detail item, using short JSON keys. It holds the detail key,
 * an operator serialized by its enum name, a case-sensitivity flag and the candidate values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RALROVO.Audit.Shared
{
    public class AuditDetailItemFilter
    {
        [JsonProperty("k")]
        public string Key;

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("op", NullValueHandling = NullValueHandling.Ignore)]
        public AuditFilterOperator Operator;

        [JsonProperty("cs", NullValueHandling = NullValueHandling.Ignore)]
        public bool CaseSensitive;

        [JsonProperty("vs", NullValueHandling = NullValueHandling.Ignore)]
        public string[] Values;
    }
}
