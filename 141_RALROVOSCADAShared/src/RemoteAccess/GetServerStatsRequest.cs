/*
 * Server statistics request; IncludeServerMonitoring, false by default, asks for monitoring data
 * as well.
 */
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	[DataContract(Name = "getServerStatsRequest")]
	public class GetServerStatsRequest : RequestBase
	{
		[DataMember(Name = "includeServerMonitoring")]
		public bool IncludeServerMonitoring;
	}
}
