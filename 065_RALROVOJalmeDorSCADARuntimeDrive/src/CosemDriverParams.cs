using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.IEC62056
{
	public class CosemDriverParams : IDriverParameters
	{
		/// <summary>
		/// Keyed by meter destination address; the value is the password used to reopen the link to
		/// that meter after a timeout.
		/// </summary>
		private Dictionary<int,string> m_Passwords = new Dictionary<int, string>();

		public Dictionary<int, string> Passwords
		{
			get { return m_Passwords; }
		}


		public CosemDriverParams()
		{
			m_Passwords.Clear();
		}
	}
}
