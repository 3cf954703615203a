/*
 * Carries the translations to import as one string under the JSON key "translations".
 */
using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    public class ImportTranslationsInput
    {
        [JsonProperty("translations")]
        public string Translations { get; set; }
    }
}
