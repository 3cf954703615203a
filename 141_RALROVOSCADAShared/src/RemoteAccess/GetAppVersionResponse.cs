using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	/// <summary>
	/// The contract and member names are the wire names and must stay stable.
	/// </summary>
	[DataContract(Name = "getAppVersionResponse")]
	public struct GetAppVersionResponse
	{
		/// <summary>
		/// vrácená verze aplikace
		/// </summary>
		[DataMember(Name = "version")]
		public string Version;


		/// <summary>
		/// pokud je výstup chybový
		/// </summary>
		[DataMember(Name = "errMsg")]
		public string ErrorMessage;
	}
}
