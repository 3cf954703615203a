/*
 * Response holding the list of structured storage Id, IsCentral and AccessUrl entries.
 */
using System.Collections.Generic;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class GetStructuredStorageInfoOutput
	{
		public List<StructuredStorageInfo> List { get; set; }
	}
}
