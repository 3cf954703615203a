/*
 * Stores one parameter in its persistent form as strings: type, value, optional metainfo and
 * error. Json.NET writes these under the short names t, v, m and e and leaves out any field that
 * is null.
 */
namespace RALROVO.Audit.Shared
{
    using Newtonsoft.Json;

    public class PersistentParam
    {
        [JsonProperty("t", NullValueHandling = NullValueHandling.Ignore)]
        public string Type;

        [JsonProperty("v", NullValueHandling = NullValueHandling.Ignore)]
        public string Value;

        [JsonProperty("m", NullValueHandling = NullValueHandling.Ignore)]
        public string Metainfo;

        [JsonProperty("e", NullValueHandling = NullValueHandling.Ignore)]
        public string Error;

        public PersistentParam(string type, string value, string metainfo = null, string error = null)
        {
            this.Type = type;
            this.Value = value;
            this.Metainfo = metainfo;
            this.Error = error;
        }
    }
}
