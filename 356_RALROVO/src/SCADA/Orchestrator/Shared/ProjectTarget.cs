/*
 * A domain paired with a list of scada ids and a list of project storage ids.
 */
namespace RALROVO.SCADA.Orchestrator.Shared
{
	#region ProjectTarget

	public class ProjectTarget
	{
		public string Domain;
		public System.Collections.Generic.List<string> ScadaIds;
		public System.Collections.Generic.List<string> ProjectStorageIds;
	}
	#endregion
}
