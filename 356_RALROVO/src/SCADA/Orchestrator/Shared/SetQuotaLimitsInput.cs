/*
 * Request that sets quota limits item by item, and a response counting updated and unknown quotas.
 * Only each item's Id is checked, so Domain and Limit may be null and still pass.
 */
using System.Collections.Generic;
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region SetQuotaLimitItem

    public class SetQuotaLimitItem
    {
        public string Id;
        public string Domain;
        public int? Limit;
    }
    #endregion SetQuotaLimitItem

    #region SetQuotaLimitsInput

    public class SetQuotaLimitsInput : IRalrovoValidatable
    {
        public List<SetQuotaLimitItem> List { get; set; }

        #region IRalrovoValidatable

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
            // A null, empty or whitespace Id such as "  " fails under the 'id' key.
            ctx.RegisterValidator<SetQuotaLimitItem>((subctx, o) =>
            {
                subctx.ValidateValue("id", string.IsNullOrWhiteSpace(o.Id), "Cannot be emtpy.");
            });
        }

        public void Validate(RalrovoValidationContext ctx)
        {
            ctx.ValidateList("list", this.List, false, false);
        }
        #endregion IRalrovoValidatable
    }
    #endregion SetQuotaLimitsInput

    #region SetQuotaLimitsOutput

    public class SetQuotaLimitsOutput
    {
        public int UpdatedQuotas;
        public int UnknownQuotas;
    }
    #endregion SetQuotaLimitsOutput
}
