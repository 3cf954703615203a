/*
 * Request contract carrying the new password, on top of the credentials and culture from
 * RequestBase.
 */
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	[DataContract(Name = "changePasswordRequest")]
	public class ChangePasswordRequest : RequestBase
	{
		[DataMember(Name = "newPassword")]
		public string NewPassword;
	}
}
