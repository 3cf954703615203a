/*
 * Response holding the project targets, each a domain with id lists.
 */
namespace RALROVO.SCADA.Orchestrator.Shared
{
	#region GetProjectTargetsOutput

	public class GetProjectTargetsOutput
	{
		public System.Collections.Generic.List<ProjectTarget> ProjectTargets { get; set; }
	}
	#endregion
}
