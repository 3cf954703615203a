using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RALROVO.Audit.Shared
{
    /// <summary>
    /// Filter for a single detail.
    /// </summary>
    [DataContract]
    public class AuditDetailItemFilter
    {
        /// <summary>
        /// Detail key name.
        /// </summary>
        [JsonProperty("k")]
        [DataMember(Name = "k")]
        public string Key;

        /// <summary>
        /// Operator to compare the value to.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("op", NullValueHandling = NullValueHandling.Ignore)]
        [DataMember(Name = "op")]
        public AuditFilterOperator Operator;            // will be evaluated for values: Values array and detail value (since detail value as string typed)

        /// <summary>
        /// If set to true (default is FALSE) strings are compared case sensitively (default is vice versa).
        /// </summary>
        [JsonProperty("cs", NullValueHandling = NullValueHandling.Ignore)]
        [DataMember(Name = "cs")]
        public bool CaseSensitive;

        /// <summary>
        /// Value(s). When more values are used, for example when using Equals operator, the OR called is automatically used.
        /// </summary>
        [JsonProperty("vs", NullValueHandling = NullValueHandling.Ignore)]
        [DataMember(Name = "vs")]
        public string[] Values;
    }
}
