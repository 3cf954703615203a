/*
 * Response holding a list of project storage Id and AccessUrl entries.
 */
using System.Collections.Generic;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class GetProjectStorageInfoOutput
	{
		public List<ProjectStorageInfo> List { get; set; }
	}
}
