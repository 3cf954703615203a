/*
 * Public scada entry with an optional status. Alive is a nullable bool, so "unknown" is kept apart
 * from false.
 */
using System;
using Newtonsoft.Json.Converters;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class ScadaInfo
	{
		public string Id{ get; set; }
		public string AccessUrl { get; set; }

		public ScadaInfoStatus Status{ get; set; }
	}

	public class ScadaInfoStatus
	{
		public bool? Alive{ get; set; }
		public DateTime? LastCheckAt { get; set; }
		public DateTime? LastSeenAt { get; set; }
	}
}
