/*
 * Credentials check request that also names the user to impersonate, alongside the base
 * credentials and culture.
 */
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	[DataContract(Name = "checkCredentialsImpersonRequest")]
	public class CheckCredentialsImpersonRequest : RequestBase
	{
		[DataMember(Name = "userToImpersonate")]
		public string UserToImpersonate;
	}
}
