/*
 * Request for project storage file changes, bounded by optional From and To times, with two flags
 * that select static files and data files. Both validation methods are empty, so every combination
 * passes, including null bounds and both flags false. All four values go into the log scope.
 */
using System;
using RALROVO.Core.Logging;
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region GetPSFileChangesInput

    public class GetPSFileChangesInput : IRalrovoValidatable, ILogScopeItems
    {
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }

        public bool StaticFiles { get; set; }
        public bool DataFiles { get; set; }

        #region IRalrovoValidatable

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
		}

        public void Validate(RalrovoValidationContext ctx)
        {
        }
        #endregion

        #region ILogScopeItems

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add(nameof(From), From);
            logItems.Add(nameof(To), To);
            logItems.Add(nameof(StaticFiles), StaticFiles);
            logItems.Add(nameof(DataFiles), DataFiles);
        }

        #endregion ILogScopeItems
    }
    #endregion
}
