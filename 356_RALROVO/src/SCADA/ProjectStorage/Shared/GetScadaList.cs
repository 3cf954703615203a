/*
 * A request with no parameters for listing SCADA servers, and a response that holds one ServerId
 * per entry.
 */
using System.Collections.Generic;
using RALROVO.Core.Logging;
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    #region Input data

    /// <summary>
    /// All three hooks are overridden with empty bodies, so nothing is logged or validated for this
    /// request.
    /// </summary>
    public class GetScadaListInput : BaseInput
    {
        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
        }

        public override void Validate(RalrovoValidationContext ctx)
        {
        }

        public override void RegisterValidators(RalrovoValidationContext ctx)
        {
        }
    }
    #endregion


    #region Output data

    public class GetScadaListItem
    {
        public string ServerId { get; set; }
    }


    public class GetScadaListOutput : BaseOutput
    {
        public List<GetScadaListItem> ScadaList;

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            // A null list is logged as 0.
            logItems.Add("ScadaList.Length", this.ScadaList?.Count ?? 0);
        }
    }

    #endregion
}
