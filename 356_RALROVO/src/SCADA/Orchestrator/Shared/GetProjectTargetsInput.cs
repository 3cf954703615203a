/*
 * Empty request body for reading all project targets.
 */
namespace RALROVO.SCADA.Orchestrator.Shared
{
	#region GetProjectTargetsInput

	public class GetProjectTargetsInput
	{
	}
	#endregion
}
