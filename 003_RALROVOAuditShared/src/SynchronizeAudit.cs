/*
 * Request and response for synchronizing audit records. The request sends a time and a record
 * batch; the response returns a success flag, a time and log text.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RALROVO.Audit.Shared
{
    public class SynchronizeAuditInput
    {
        [JsonProperty("t")]
        public DateTime Time { get; set; }

        [JsonProperty("records")]
        public List<AuditRecord> Records { get; set; }
    }
    public class SynchronizeAuditOutput
    {
        [JsonProperty("result")]
        public bool Result { get; set; }

        [JsonProperty("t")]
        public DateTime Time { get; set; }

        [JsonProperty("log")]
        public string Log { get; set; }
    }
}
