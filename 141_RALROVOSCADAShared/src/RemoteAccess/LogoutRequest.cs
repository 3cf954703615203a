/*
 * Logout request that adds an IsTimeoutLogout flag to the base credentials and culture, both as a
 * DataMember and, in ReadFrom and WriteTo, as an attribute in the request namespace after the base
 * fields.
 */
using System.Runtime.Serialization;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	[DataContract(Name = "logoutRequest")]
	public class LogoutRequest : RequestBase
	{
		[DataMember(Name = "isTimeoutLogout")]
		public bool IsTimeoutLogout;

		public override string DefaultName
		{
			get
			{
				return "logoutRequest";
			}
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			// A missing attribute reads as false, meaning an ordinary logout.
			IsTimeoutLogout = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/request", "isTimeoutLogout", false);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/request", "isTimeoutLogout", IsTimeoutLogout);
		}
	}
}
