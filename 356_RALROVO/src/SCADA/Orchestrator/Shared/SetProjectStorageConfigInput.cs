/*
 * Request to store one project storage config with write options. Validate checks the two
 * top-level objects with flags false and true. RegisterValidators adds the nested rules: a
 * non-blank config Id and a SetMode that is a named member.
 */
using System;
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class SetProjectStorageConfigInput : IRalrovoValidatable
	{
		public ProjectStorageConfig Config { get; set; }
		public SetOptions Options { get; set; }

		public void Validate(RalrovoValidationContext ctx)
		{
			ctx.ValidateObject("config", this.Config, false);
			ctx.ValidateObject("options", this.Options, true);
		}

		public void RegisterValidators(RalrovoValidationContext ctx)
		{
			ctx.RegisterValidator<ProjectStorageConfig>((subctx, o) =>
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
