/*
 * Response holding the list of ScadaInfo entries, each with an optional status.
 */
using System.Collections.Generic;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class GetScadaInfoOutput
	{
		public List<ScadaInfo> List { get; set; }
	}
}
