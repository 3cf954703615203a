using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    /// <summary>
    /// Output for <see cref="RALROVO_Audit_WCF_Contract_AuditTrailService.ExportTranslationsAsync"/>.
    /// </summary>
    public class ExportTranslationsOutput
    {
        /// <summary>
        /// CSV of translations.
        /// </summary>
        [JsonProperty("translations")]
        public string Translations { get; set; }
    }
}
