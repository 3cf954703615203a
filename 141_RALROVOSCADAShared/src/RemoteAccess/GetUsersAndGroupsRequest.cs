/*
 * Field-free request type; only the inherited credentials and culture are sent.
 */
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	[DataContract(Name = "getUsersAndGroupsRequest")]
	public class GetUsersAndGroupsRequest : RequestBase
	{
	}
}
