/*
 * Parameterless request; it sends only the credentials and culture from RequestBase.
 */
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	[DataContract(Name = "getProjectsRequest")]
	public class GetProjectsRequest : RequestBase
	{
	}
}
