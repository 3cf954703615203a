/*
 * Request to store one structured storage config with write options. Validate checks config and
 * options with flags false and true. The nested rules require a non-blank config Id and a SetMode
 * that is a named member, so a numeric mode such as 7 fails.
 */
using System;
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class SetStructuredStorageConfigInput : IRalrovoValidatable
	{
		public StructuredStorageConfig Config { get; set; }
		public SetOptions Options { get; set; }

		public void Validate(RalrovoValidationContext ctx)
		{
			ctx.ValidateObject("config", this.Config, false);
			ctx.ValidateObject("options", this.Options, true);
		}

		public void RegisterValidators(RalrovoValidationContext ctx)
		{
			ctx.RegisterValidator<StructuredStorageConfig>((subctx, o) =>
			{
				subctx.ValidateValue("id", String.IsNullOrWhiteSpace(o.Id), "Cannot be empty.");
			});

			ctx.RegisterValidator<SetOptions>((subctx, o) =>
			{
				subctx.ValidateValue("mode", !Enum.IsDefined(typeof(SetMode), o.Mode), "Unknown value.");
			});
		}
	}
}
