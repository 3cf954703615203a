/*
 * Fixed, always-authenticated identities for system-side actors, with no domain or authentication
 * type. Every instance reports the same Id, so only Name tells them apart.
 */
using System;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.License;

namespace RALROVO.SCADA.Shared.Authorization
{
	public class SystemIdentity : IRalrovoIdentity
	{
		private string m_Name;
		public Guid Id { get { return Guid.Empty; } }
		public string Name { get { return m_Name; } }
		public string Domain { get { return null; } }
		public string Fullname { get { return m_Name; } }
		public string AuthenticationType { get { return null; } }
		public bool IsAuthenticated { get { return true; } }
		public SystemIdentity(string name)
		{
			m_Name = name;
		}

		protected static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

		/// <summary>
		/// Shared static instances created once, when the type is initialized; Name and Fullname
		/// both return the given name.
		/// </summary>
		public static SystemIdentity System = new SystemIdentity("SYSTEM");
		public static SystemIdentity AlvoTixAlarmDpCore = new SystemIdentity("AlvoTixAlarmDpCore");
		public static SystemIdentity Rt2AlarmDpCore = new SystemIdentity("Rt2AlarmDpCore");
		public static SystemIdentity Rt2AlarmPointDpCore = new SystemIdentity("Rt2AlarmPointDpCore");
	}
}
