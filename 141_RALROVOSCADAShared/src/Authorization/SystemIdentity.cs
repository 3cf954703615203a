/*
 * A fixed identity that always reports itself authenticated. Its Id is Guid.Empty, its domain and
 * authentication type are null, and its Fullname equals the name it was given. Three shared
 * instances are predefined.
 */
using System;
using RALROVO.Core.Access.Authentication;

namespace RALROVO.SCADA.Shared.Authorization
{
	public class SystemIdentity : IRalrovoIdentity
	{
		public static SystemIdentity System = new SystemIdentity("SYSTEM");
		public static SystemIdentity AlvoTixAlarmDpCore = new SystemIdentity("AlvoTixAlarmDpCore");
		public static SystemIdentity Rt2AlarmDpCore = new SystemIdentity("Rt2AlarmDpCore");

		public Guid Id
		{
			get { return Guid.Empty; }
		}

		string m_Name;
		public string Name 
		{
			get { return m_Name; } 
		}

		public string Domain
		{
			get { return null; }
		}

		public string Fullname
		{
			get { return m_Name; }
		}

		public string AuthenticationType
		{
			get { return null; }
		}

		public bool IsAuthenticated
		{
			get { return true; }
		}

		public SystemIdentity(string name)
		{
			m_Name = name;
		}
	}
}
