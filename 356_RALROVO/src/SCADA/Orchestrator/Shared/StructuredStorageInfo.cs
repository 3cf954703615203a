/*
 * Public structured storage entry: its Id, IsCentral flag and AccessUrl.
 */
namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class StructuredStorageInfo
	{
		public string Id { get; set; }

		public bool IsCentral { get; set; }

		public string AccessUrl { get; set; }
	}
}
