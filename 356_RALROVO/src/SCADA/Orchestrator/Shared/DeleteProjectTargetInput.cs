/*
 * Request naming the domain whose project target is deleted. Validate flags 'domain' when it is
 * null, empty or whitespace; RegisterValidators adds no nested rules.
 */
using System;
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	#region DeleteProjectTargetInput

	public class DeleteProjectTargetInput : IRalrovoValidatable
	{
		public string Domain { get; set; }
		#region IRalrovoValidatable

		public void Validate(RalrovoValidationContext ctx)
		{
			ctx.ValidateValue("domain", String.IsNullOrWhiteSpace(this.Domain), "Cannot be empty.");
		}

		public void RegisterValidators(RalrovoValidationContext ctx)
		{
		}
		#endregion
	}
	#endregion
}
