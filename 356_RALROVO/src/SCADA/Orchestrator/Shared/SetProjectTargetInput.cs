/*
 * Request to store one project target.
 */
using System;
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	#region SetProjectTargetInput

	public class SetProjectTargetInput : IRalrovoValidatable
	{
		public ProjectTarget ProjectTarget { get; set; }
		#region IRalrovoValidatable
		
		public void Validate(RalrovoValidationContext ctx)
		{
			ctx.ValidateObject("projectTarget", this.ProjectTarget, false);
		}

		public void RegisterValidators(RalrovoValidationContext ctx)
		{

			// The nested rule needs a non-blank domain and checks both id lists with the same
			// false, false flags that the quota lists use.
			ctx.RegisterValidator<ProjectTarget>((subctx, o) =>
			{
                subctx.ValidateValue("domain", String.IsNullOrWhiteSpace(o.Domain), "Cannot be empty.");
                subctx.ValidateList("scadaIds", o.ScadaIds, false, false);
                subctx.ValidateList("projectStorageIds", o.ProjectStorageIds, false, false);
			});
		}
		#endregion
	}
	#endregion
}
