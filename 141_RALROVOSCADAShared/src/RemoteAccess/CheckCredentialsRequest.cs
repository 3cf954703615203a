/*
 * Credentials check request with an optional RFID value; any non-null, non-empty RfidSimple makes
 * IsSpecialAuthentication true.
 */
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	[DataContract(Name = "checkCredentialsRequest")]
	public class CheckCredentialsRequest : RequestBase
	{
		[DataMember(Name = "rfidSimple")]
		public string RfidSimple;

		public bool IsSpecialAuthentication
		{
			get
			{
				return !string.IsNullOrEmpty(RfidSimple);
			}
		}
	}
}
