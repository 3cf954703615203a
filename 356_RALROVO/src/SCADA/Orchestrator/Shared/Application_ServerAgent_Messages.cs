/*
 * Message types for reading and setting Cymerex DB configurations, each with value equality for
 * comparing results. A list of configurations compares through EqualsSorted keyed on Id.
 * SetCymerexDbConfigInput registers validators for each type, which the context then applies to
 * Config and Options.
 */
using RALROVO.Core2.Rest.Validation;
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensions;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    public class GetCymerexDbConfigsInput
    {
        public String IdFilter { get; set; }
    }

    public class CloudInterface : IEquatable<CloudInterface>
    {
        public String PublicUrl { get; set; }
        public String InternalUrl { get; set; }

        public bool Equals(CloudInterface other)
        {
            // A null other gives true only when both URLs here are also null, because the
            // null-conditional turns the other side into null.
            return String.Equals(this.PublicUrl, other?.PublicUrl) &&
                   String.Equals(this.InternalUrl, other?.InternalUrl);
        }
    }

    public class GetCymerexDbConfigsOutput : IEquatable<GetCymerexDbConfigsOutput>
    {
        public CymerexDbConfigs Configs { get; set; }

        public bool Equals(GetCymerexDbConfigsOutput other)
        {
            return Configs.EqualsPair(other?.Configs);
        }
    }

    public class SetCymerexDbConfigInput : IRalrovoValidatable
    {
        public CymerexDbConfig Config { get; set; }
        public SetOptions Options { get; set; }

        public void Validate(RalrovoValidationContext ctx)
        {
            ctx.ValidateObject("config", Config);
            // Only Options is passed canBeNull false; Config relies on the call's default.
            ctx.ValidateObject("options", Options, canBeNull: false);
        }

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
            ctx.RegisterValidator<CymerexDbConfig>((subctx, o) =>
            {
                // The second argument is the failure condition, so a null, empty or whitespace Id
                // reports an error.
                subctx.ValidateValue("id", String.IsNullOrWhiteSpace(o.Id), "Cannot be empty.");
            });
            ctx.RegisterValidator<SetOptions>((subctx, o) =>
            {
                // Enum.IsDefined rejects numeric values that name no SetMode member, such as an
                // out-of-range integer cast to the enum.
                subctx.ValidateValue("mode", !Enum.IsDefined(typeof(SetMode), o.Mode), "Unknown value.");
            });
        }
    }

    public class SetCymerexDbConfigOutput : IEquatable<SetCymerexDbConfigOutput>
    {
        public String Id { get; set; }
        public bool Equals(SetCymerexDbConfigOutput other)
        {
            return String.Equals(this.Id, other?.Id);
        }
    }

    public class CymerexDbConfig : IEquatable<CymerexDbConfig>
    {
        // jedinečná identifikace konfigurace
        public String Id { get; set; }
        // unikátní GUID v celé DB domény
        public Guid Guid { get; set; }
        public String AccessUrl { get; set; }

        public bool Equals(CymerexDbConfig other)
        {
            // A null other always gives false, because comparing the non-nullable Guid with the
            // lifted null is false.
            return String.Equals(other?.Id, this.Id) &&
                   this.Guid == other?.Guid &&
                   String.Equals(other?.AccessUrl, this.AccessUrl);
        }
    }

    public class CymerexDbConfigs : List<CymerexDbConfig>, IEquatable<CymerexDbConfigs>
    {
        public bool Equals(CymerexDbConfigs other)
        {
            // Delegates to EqualsSorted keyed on each config's Id; a null entry yields a null key.
            return this.EqualsSorted(other, o => o?.Id);
        }
    }
}
