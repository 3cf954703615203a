using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    /// <summary>
    /// Contains messages of single one project of the filtered audit history.
    /// </summary>
    public class GetAuditHistoryOutputProject
    {
        /// <summary>
        /// Null means messages without project. All messages (AuditRecord) have same projectId field.
        /// </summary>
        [JsonProperty("projectId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ProjectId;


        /// <summary>
        /// Messages of this project.
        /// </summary>
        [JsonProperty("history")]
        public List<AuditRecord> History;
    }
}
