/*
 * Holds one named permission in a domain, with an enabled flag and a Domain or System type that
 * are set only in the constructor. The id, name and domain live in a DomainEntityKey tagged as a
 * permission. Equality, hashing and ordering all derive from that key plus the Id, Enabled and
 * PermissionType values.
 */
using System;

using RALROVO.Core.Collections;

namespace RALROVO.Core.Access.Authentication
{
	public class ExternalPermission : IComparable<ExternalPermission>
	{
		private DomainEntityKey m_Key;

		public bool Enabled
		{
			get;
			private set;
		}

		public ExternalPermissionType PermissionType
		{
			get;
			private set;
		}

		public Guid Id
		{
			get
			{
				return m_Key.Id;
			}
		}

		public string Name
		{
			get
			{
				return m_Key.Name;
			}
		}

		public string Domain
		{
			get
			{
				return m_Key.Domain;
			}
		}

		public ExternalPermission(string name, Guid id, string domain, bool enabled, ExternalPermissionType permissionType)
		{
			Enabled = enabled;
			PermissionType = permissionType;

			m_Key = new DomainEntityKey() { Id = id, Domain=domain, Name = name, Type = DomainEntityType.Permission };
		}

		#region IComparable<ExternalPermission> Members

		public int CompareTo(ExternalPermission other)
		{
			// Ordering compares the formatted strings, so it is textual and led by the key's text;
			// other must not be null.
			return ToString().CompareTo(other.ToString());
		}

		public override string ToString()
		{
			return String.Format("{0}({1}/{2}/{3})", m_Key, Id, Enabled, PermissionType);
		}

		public override bool Equals(object obj)
		{
			// Null or any other type compares unequal.
			if (!( obj is ExternalPermission ))
			{
				return false;
			}
			return Equals((ExternalPermission)obj);
		}

		public bool Equals(ExternalPermission other)
		{
			return m_Key.Equals(other.m_Key) && Id.Equals(other.Id) && Enabled.Equals(other.Enabled) && PermissionType.Equals(other.PermissionType);
		}

		public override int GetHashCode()
		{
			// Hashes the same four values that Equals compares, so equal permissions hash alike.
			return HashUtils.CombineHashCodes(m_Key.GetHashCode(), Id.GetHashCode(), Enabled.GetHashCode(), PermissionType.GetHashCode());
		}
		#endregion
	}
}
