/*
 * Ordered list of sort keys. Logging writes one entry per key, e.g. 'Timestamp' (DESC) for a
 * descending key named Timestamp.
 */
using RALROVO.Core.Logging;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RALROVO.Audit.Shared
{
    public class GetAuditHistoryInputOrder : List<GetAuditHistoryInputOrderItem>, ILogScopeItems
    {
        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            foreach (GetAuditHistoryInputOrderItem i in this)
                logItems.Add(string.Format("'{0}' ({1})", i.Key, i.Descending ? "DESC" : "ASC"));
        }
    }
}
