/*
 * Empty response body for deleting a project target; it carries no fields.
 */
namespace RALROVO.SCADA.Orchestrator.Shared
{
	#region DeleteProjectTargetOutput

	public class DeleteProjectTargetOutput
	{
	}
	#endregion
}
