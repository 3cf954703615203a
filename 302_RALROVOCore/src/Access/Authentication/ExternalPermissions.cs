/*
 * Describes permissions granted from outside the application and maps their names to application
 * permissions. ExternalPermission keeps its name and domain in a DomainEntityKey of type
 * Permission, together with an enabled flag and a permission type; it compares, sorts and hashes
 * by all of these. ExternalPermissionsMapping collects a set of application permissions for each
 * external name and builds permission items through a factory supplied by the caller.
 */
using RALROVO.Core.Access.Authentication;
using System;


namespace RALROVO.Core.Access.Authentication
{
	public class ExternalPermission : IComparable<ExternalPermission>
	{
		private DomainEntityKey m_Key;

		/// <summary>
		/// Pokud je toto opravneni povoleno. V zasade je typ povoleni definovan i jeste typem a enabled je nadbytecny.
		/// </summary>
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

		public string Name
		{
			get { return m_Key.Name; }
		}

		public string Domain
		{
			get { return m_Key.Domain; }
		}
		
		public ExternalPermission(string name, string domain, bool enabled, ExternalPermissionType permissionType)
		{
			this.Enabled = enabled;
			this.PermissionType = permissionType;
			
			// The property setters trim name and domain. Because Permission is a persistent type,
			// a null domain reads as DefaultDomain.
			m_Key = new DomainEntityKey()
			{
				Domain = domain, 
				Name = name,
				Type = DomainEntityType.Permission,
			};
		}

		public int CompareTo(ExternalPermission other) 
		{
			// Orders by the ToString text, using a culture-aware string comparison.
			return ToString().CompareTo(other.ToString());
		}

		public override string ToString()
		{
			return string.Format("{0}({1}/{2}/{3})", m_Key, Name, Enabled, PermissionType);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is ExternalPermission))
				return false;

			return Equals((ExternalPermission)obj);
		}

		public bool Equals(ExternalPermission other)
		{
			return
				(this.PermissionType == other.PermissionType && this.Enabled == other.Enabled && (m_Key.Equals(other.m_Key))
			);
		}

		public override int GetHashCode()
		{
			return RALROVO.Core.Collections.HashUtils.CombineHashCodes(new int[] { m_Key.GetHashCode(), Enabled.GetHashCode(), PermissionType.GetHashCode() });
		}
	}

	public class ExternalPermissionsMapping<TPerm, TPermItem>
	{
		private System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<TPerm>> m_Mapping = null;

		private Func<TPerm, bool, TPermItem> m_PermCreator;

		public ExternalPermissionsMapping(Func<TPerm, bool, TPermItem> permCreator)
		{
			m_Mapping = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<TPerm>>();
			m_PermCreator = permCreator;
		}

		public TPermItem CreatePerm(TPerm perm, bool allow)
		{
			return m_PermCreator(perm, allow);
		}

		public void Add(string externalPermissionName, TPerm applicationPermission)
		{
			System.Collections.Generic.HashSet<TPerm> hs;

			// Keys use the default ordinal string comparer, and the HashSet ignores a permission
			// already mapped to the same name.
			if (!m_Mapping.TryGetValue(externalPermissionName, out hs))
			{
				hs = new System.Collections.Generic.HashSet<TPerm>();
				m_Mapping.Add(externalPermissionName, hs);
			}

			hs.Add(applicationPermission);
		}

		public void Add(string[] externalPermissionNames, TPerm[] applicationPermissions)
		{
			// Adds every pairing: two names and three permissions make six mappings.
			foreach (string externalPermissionName in externalPermissionNames)
			{
				foreach (TPerm perm in applicationPermissions)
				{
					this.Add(externalPermissionName, perm);
				}
			}
		}
		public TPerm[] GetApplicationPermissions(string externalPermissionName)
		{
			System.Collections.Generic.HashSet<TPerm> hs;
			m_Mapping.TryGetValue(externalPermissionName, out hs);

			// An unmapped name yields an empty array, never null; element order follows HashSet
			// enumeration.
			if (hs != null)
			{
				return System.Linq.Enumerable.ToArray<TPerm>(hs);
			}
			else
			{
				return new TPerm[0];
			}
		}
	}
}
