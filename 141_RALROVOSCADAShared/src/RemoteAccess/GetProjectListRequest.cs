/*
 * Request with no fields beyond the base credentials and culture.
 */
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	[DataContract(Name = "getProjectListRequest")]
	public class GetProjectListRequest : RequestBase
	{
	}
}
