/*
 * Empty response body for storing a project target.
 */
namespace RALROVO.SCADA.Orchestrator.Shared
{
	#region SetProjectTargetOutput

	public class SetProjectTargetOutput
	{
	}
	#endregion
}
