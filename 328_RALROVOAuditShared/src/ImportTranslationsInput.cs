using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    /// <summary>
    /// Input for import of translations.
    /// </summary>
    public class ImportTranslationsInput
    {
        /// <summary>
        /// CSV of translations to be imported.
        /// </summary>
        [JsonProperty("translations")]
        public string Translations { get; set; }
    }
}
