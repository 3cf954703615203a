/*
 * Result of a translation import: informational and warning messages, serialized as "infoLog" and
 * "warningLog".
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RALROVO.Audit.Shared
{
    public class ImportTranslationsOutput
    {
        [JsonProperty("infoLog")]
        public List<string> InfoLog { get; set; }
        [JsonProperty("warningLog")]
        public List<string> WarningLog { get; set; }
    }
}
