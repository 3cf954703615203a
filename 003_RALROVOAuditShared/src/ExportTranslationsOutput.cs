/*
 * Returns the exported translations as one string under the JSON key "translations".
 */
using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    public class ExportTranslationsOutput
    {
        [JsonProperty("translations")]
        public string Translations { get; set; }
    }
}
