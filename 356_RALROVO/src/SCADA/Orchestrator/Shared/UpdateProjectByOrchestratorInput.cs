/*
 * Project update request whose DomainNeeded override answers true for every instance.
 */
using RALROVO.Core2.Rest.Validation;
using RALROVO.SCADA.ProjectStorage.Shared;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class UpdateProjectByOrchestratorInput : UpdateProjectInput
	{
		protected override bool DomainNeeded()
		{
			return true;
		}
	}
}
