/*
 * Data contracts for quotas: definitions a client registers, per-domain quotas with a limit and a
 * current value, and the inputs and outputs for registering definitions, querying, setting limits
 * and updating current values. The enums serialize as their names through StringEnumConverter. The
 * two inputs that implement IRalrovoValidatable register a per-item validator and then validate
 * their list through the validation context.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.Validation;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum QuotaLimitType
    {
        Exact = 1,
        Max = 2,
        Allow = 3
    }

    public class QuotaDefinition : IEquatable<QuotaDefinition>
    {
        public string Id;
        public List<string> Clients;
        public QuotaLimitType Type;
        public int? DefaultLimit;
        public string Description;

        /// <summary>
        /// Compares Id, the client lists through EqualsSorted keyed on the strings themselves,
        /// type, default limit and description. A null other returns false at the first test,
        /// because string.Equals with a null argument is false.
        /// </summary>
        public bool Equals(QuotaDefinition other)
        {
            return Id.Equals(other?.Id)
                   && Clients.EqualsSorted(other?.Clients, o => o)
                   && other?.Type == Type
                   && other?.DefaultLimit == DefaultLimit
                   && string.Equals(other?.Description, Description);
        }
    }

    public class Quota
    {
        public string Id;
        public List<string> Clients;
        public QuotaLimitType Type;
        public string Description;
        public string Domain;
        public int? Limit;
        public int? Current;
    }

    public class RegisterQuotaDefinitionItem
    {
        public string Id;
        public QuotaLimitType Type;
        public string Description;
        public int? Limit;
    }

    public class RegisterQuotaDefinitionsInput : IRalrovoValidatable
    {
        public string Client { get; set; }
        public List<RegisterQuotaDefinitionItem> List { get; set; }

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
            ctx.RegisterValidator<RegisterQuotaDefinitionItem>((subctx, o) =>
            {
                // Each item needs a non-blank id and description and a defined QuotaLimitType. An
                // item sent without a type keeps the default 0, which is not defined and fails the
                // third check.
                subctx.ValidateValue("id", string.IsNullOrWhiteSpace(o.Id), "Cannot be emtpy.");
                subctx.ValidateValue("description", string.IsNullOrWhiteSpace(o.Description), "Cannot be emtpy.");
                subctx.ValidateValue("type", !Enum.IsDefined(typeof(QuotaLimitType), o.Type), "Unknown value.");
            });
        }

        public void Validate(RalrovoValidationContext ctx)
        {
            // Uses IsNullOrEmpty, so a whitespace-only client passes here, while item ids and
            // descriptions reject whitespace.
            ctx.ValidateValue("client", string.IsNullOrEmpty(Client), "Cannot be empty.");
            ctx.ValidateList("list", List, false, false);
        }
    }

    public class RegisterQuotaDefinitionsOutput
    {
        public int CreatedDefinitions;
        public int UpdatedDefinitions;
        public int UnchangedDefinitions;
    }

    public class GetQuotasInput
    {
        public string FilterByClient { get; set; }
        public string FilterByDomain { get; set; }
        public string FilterByQuotaId { get; set; }
    }

    public class GetQuotasOutput
    {
        public List<Quota> Quotas { get; set; }
    }

    public class SetQuotaLimitItem
    {
        public string Id;
        public string Domain;
        public int? Limit;
    }

    public class SetQuotaLimitsInput : IRalrovoValidatable
    {
        public List<SetQuotaLimitItem> List { get; set; }

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
            ctx.RegisterValidator<SetQuotaLimitItem>((subctx, o) =>
            {
                // Only the id is checked; domain and limit may be null.
                subctx.ValidateValue("id", string.IsNullOrWhiteSpace(o.Id), "Cannot be emtpy.");
            });
        }

        public void Validate(RalrovoValidationContext ctx)
        {
            ctx.ValidateList("list", List, false, false);
        }
    }

    public class SetQuotaLimitsOutput
    {
        public int UpdatedQuotas;
        public int UnknownQuotas;
    }

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum UpdateQuotaType
    {
        ChangeTo = 1,
        ChangeBy = 2
    }

    public class UpdateDomainQuotaCurrentInput
    {
        public UpdateQuotaType UpdateType;
        public string QuotaId;
        public string Domain;
        public int Value;
    }

    public class UpdateDomainQuotaCurrentOutput
    {
        public int NewValue;
    }
}
