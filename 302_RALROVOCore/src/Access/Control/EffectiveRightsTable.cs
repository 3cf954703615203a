/*
 * Answers permission queries against a dictionary of precomputed rights keyed by object. A single
 * check looks up the object's Permissions and asks whether it holds the item as allowed, and the
 * all-items and any-item checks repeat that single check over a list.
 */
using System.Collections.Generic;

namespace RALROVO.Core.Access.Control
{
	public class EffectiveRightsTable
	{
		Dictionary<IObjectWithPermissions, Permissions> m_PrecomputedPermissions;

		public EffectiveRightsTable(Dictionary<IObjectWithPermissions, Permissions> precomputedPermissions)
		{
			// The caller's dictionary is kept by reference, so later changes to it show up in
			// every check.
			this.m_PrecomputedPermissions = precomputedPermissions;
		}

		public bool PermissionGranted(IObjectWithPermissions checkedObject, PermissionItem permissionItem)
		{
			Permissions rightsForObject;
			return this.m_PrecomputedPermissions.TryGetValue(checkedObject, out rightsForObject) && rightsForObject.ContainsAndIsAllowed(permissionItem);
		}

		public bool PermissionGrantedForAllItems(IObjectWithPermissions checkedObject, IList<PermissionItem> permissionItems)
		{
			for (int i = 0; i < permissionItems.Count; i++)
			{
				if (!this.PermissionGranted(checkedObject, permissionItems[i]))
					return false;
			}
			// An empty list passes here because no item failed, while the any-item check below
			// returns false for it.
			return true;
		}

		public bool PermissionGrantedForAtLeastOneItem(IObjectWithPermissions checkedObject, IList<PermissionItem> permissionItems)
		{
			for (int i = 0; i < permissionItems.Count; i++)
			{
				if (this.PermissionGranted(checkedObject, permissionItems[i]))
					return true;
			}
			return false;
		}
	}
}
