/*
 * Request to store one scada config with write options. The nested rules require a non-blank Id
 * and a named SetMode. ProjectStorageIds is checked with flags true, false, unlike the false,
 * false used for other lists.
 */
using System;
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class SetScadaConfigInput : IRalrovoValidatable
	{
		public ScadaConfig Config { get; set; }
		public SetOptions Options { get; set; }

		public void Validate(RalrovoValidationContext ctx)
		{
			ctx.ValidateObject("config", this.Config, false);
			ctx.ValidateObject("options", this.Options, true);
		}

		public void RegisterValidators(RalrovoValidationContext ctx)
		{
			ctx.RegisterValidator<ScadaConfig>((subctx, o) =>
			{
				subctx.ValidateValue("id", String.IsNullOrWhiteSpace(o.Id), "Cannot be empty.");
				subctx.ValidateList("ProjectStorageIds", o.ProjectStorageIds, true, false);
			});

			ctx.RegisterValidator<SetOptions>((subctx, o) =>
			{
				subctx.ValidateValue("mode", !Enum.IsDefined(typeof(SetMode), o.Mode), "Unknown value.");
			});
		}
	}
}
