/*
 * Carries a batch of audit records serialized under "records"; logging reports only how many there
 * are, or "null" when the list is absent.
 */
using RALROVO.Core.Logging;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RALROVO.Audit.Shared
{
    public class AddAuditRecordsInput : ILogScopeItems
    {
        [JsonProperty("records")]
        public List<AuditRecord> Records { get; set; }

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add(nameof(Records) + ".Count", Records == null ? "null" : Records.Count.ToString(), true, true);
        }
    }
}
