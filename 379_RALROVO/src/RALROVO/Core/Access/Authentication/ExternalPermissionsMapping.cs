/*
 * Maps external permission names to sets of application permissions. It also carries a
 * caller-supplied factory that turns an application permission and an allow flag into a permission
 * item. Names are added one at a time or as a cross product of two arrays, and lookups return a
 * fresh array.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace RALROVO.Core.Access.Authentication
{
	public class ExternalPermissionsMapping<TPerm, TPermItem>
	{
		private Dictionary<String, HashSet<TPerm>> m_Mapping;
		private Func<TPerm, bool, TPermItem> m_PermCreator;

		public ExternalPermissionsMapping(Func<TPerm, bool, TPermItem> permCreator)
		{
			m_Mapping = new Dictionary<String, HashSet<TPerm>>();

			m_PermCreator = permCreator;
		}

		public TPermItem CreatePerm(TPerm perm, bool allow)
		{
			return m_PermCreator(perm, allow);
		}

		public void Add(String externalPermissionName, TPerm applicationPermission)
		{
			HashSet<TPerm> applicationPerms;
			if (!m_Mapping.TryGetValue(externalPermissionName, out applicationPerms))
			{
				// add new map
				applicationPerms = new HashSet<TPerm>();
				m_Mapping.Add(externalPermissionName, applicationPerms);
			}

			// The set ignores a permission already mapped to this name.
			applicationPerms.Add(applicationPermission);
		}

		public void Add(String [] externalPermissionNames, TPerm[] applicationPermissions)
		{
			foreach (String externalPermissionName in externalPermissionNames)
			{
				foreach (TPerm applicationPermission in applicationPermissions)
				{
					// Every name is paired with every permission, e.g. 2 names and 3 permissions
					// make 6 additions.
					this.Add(externalPermissionName, applicationPermission);
				}
			}
		}

		public TPerm[] GetApplicationPermissions(String externalPermissionName)
		{
			HashSet<TPerm> applicationPermissions;
			m_Mapping.TryGetValue(externalPermissionName, out applicationPermissions);
			// Unknown names yield an empty array rather than null.
			return (applicationPermissions==null)?new TPerm[] { }: applicationPermissions.ToArray();
		}
			
	}
}
