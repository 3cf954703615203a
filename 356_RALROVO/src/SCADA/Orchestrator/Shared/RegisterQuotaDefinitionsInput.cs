/*
 * Request that registers quota definitions for one client, plus the response's created, updated
 * and unchanged counts. RegisterValidators sets per-item rules for RegisterQuotaDefinitionItem,
 * while Validate checks the client string and the list as a whole.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core2.Rest.Validation;
using Newtonsoft.Json.Converters;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region RegisterQuotaDefinitionItem

    public class RegisterQuotaDefinitionItem
    {
        public string Id;
        public QuotaLimitType Type;
        public string Description;
        public int? Limit;
    }
    #endregion RegisterQuotaDefinitionItem

    #region RegisterQuotaDefinitionsInput

    public class RegisterQuotaDefinitionsInput : IRalrovoValidatable
    {
        public string Client { get; set; }
        public List<RegisterQuotaDefinitionItem> List { get; set; }

        #region IRalrovoValidatable

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
            // Each item needs a non-blank Id and Description and a Type that is a named
            // QuotaLimitType. An item whose type was omitted holds 0 and gets 'Unknown value.'
            ctx.RegisterValidator<RegisterQuotaDefinitionItem>((subctx, o) =>
            {
                subctx.ValidateValue("id", string.IsNullOrWhiteSpace(o.Id), "Cannot be emtpy.");
                subctx.ValidateValue("description", string.IsNullOrWhiteSpace(o.Description), "Cannot be emtpy.");
                subctx.ValidateValue("type", !Enum.IsDefined(typeof(QuotaLimitType), o.Type), "Unknown value.");
            });
        }

        public void Validate(RalrovoValidationContext ctx)
        {
            // Client is checked with IsNullOrEmpty, so a whitespace-only client such as " "
            // passes, unlike the item Id and Description.
            ctx.ValidateValue("client", string.IsNullOrEmpty(this.Client), "Cannot be empty.");
            ctx.ValidateList("list", this.List, false, false);
        }
        #endregion IRalrovoValidatable
    }
    #endregion RegisterQuotaDefinitionsInput

    #region RegisterQuotaDefinitionsOutput

    public class RegisterQuotaDefinitionsOutput
    {
        public int CreatedDefinitions;
        public int UpdatedDefinitions;
        public int UnchangedDefinitions;
    }
    #endregion RegisterQuotaDefinitionsOutput
}
