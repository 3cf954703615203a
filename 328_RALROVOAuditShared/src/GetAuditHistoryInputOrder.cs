using System.Collections.Generic;
using RALROVO.Core.Logging;

namespace RALROVO.Audit.Shared
{
    /// <summary>
    /// Order of the audit records returned by GetAuditHistory function (method).
    /// </summary>
    public class GetAuditHistoryInputOrder : List<GetAuditHistoryInputOrderItem>, ILogScopeItems
    {
        /// <inheritdoc />
        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            foreach (var item in this)
            {
                // Each criterion is logged as a message such as "'t' (DESC)".
                logItems.Add($"'{item.Key}' ({(item.Descending ? "DESC" : "ASC")})");
            }
        }
    }
}
