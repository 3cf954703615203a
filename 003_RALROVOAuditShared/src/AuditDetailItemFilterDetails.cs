/*
 * A list of detail filters that writes each entry's key, operator, values and case mode to the log
 * scope.
 */
using RALROVO.Core.Logging;
using System.Collections.Generic;

namespace RALROVO.Audit.Shared
{
    public class AuditDetailItemFilterDetails : List<AuditDetailItemFilter>, ILogScopeItems
    {
        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            // Every filter adds the same four item names, so entries are told apart only by their
            // order. Values are joined with ";", and a null array logs as an empty string.
            foreach (AuditDetailItemFilter i in this)
            {
                logItems.Add("Key", i.Key, false, false);
                logItems.Add("Op", i.Operator, false, false);
                logItems.Add("Vals", i.Values == null ? "" : string.Join(";", i.Values), false, false);
                logItems.Add("Case", i.CaseSensitive ? "Sensitive" : "Insensitive", false, false);
            }
        }
    }
}
