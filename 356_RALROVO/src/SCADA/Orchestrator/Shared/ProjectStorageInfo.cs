/*
 * Public view of a project storage: just its Id and AccessUrl.
 */
namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class ProjectStorageInfo
	{
		public string Id { get; set; }

		public string AccessUrl { get; set; }
	}
}
