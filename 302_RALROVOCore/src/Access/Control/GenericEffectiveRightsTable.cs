/*
 * Answers the same grant queries as a precomputed rights table, but keyed by any object, and lets
 * callers drop entries chosen by a predicate. A missing key means nothing is granted, and the list
 * checks stop at the first failing or first passing item.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Access.Control
{
	public class GenericEffectiveRightsTable
	{
		IDictionary<object, Permissions> m_PrecomputedPermissions;

		public GenericEffectiveRightsTable(IDictionary<object, Permissions> precomputedPermissions)
		{
			this.m_PrecomputedPermissions = precomputedPermissions;
		}

		public bool PermissionGranted(object checkedObject, PermissionItem permissionItem)
		{
			Permissions rightsForObject;
			return this.m_PrecomputedPermissions.TryGetValue(checkedObject, out rightsForObject) && rightsForObject.ContainsAndIsAllowed(permissionItem);
		}

		public bool PermissionGrantedForAllItems(object checkedObject, IList<PermissionItem> permissionItems)
		{
			for (int i = 0; i < permissionItems.Count; i++)
			{
				if (!this.PermissionGranted(checkedObject, permissionItems[i]))
					return false;
			}
			return true;
		}

		public bool PermissionGrantedForAtLeastOneItem(object checkedObject, IList<PermissionItem> permissionItems)
		{
			for (int i = 0; i < permissionItems.Count; i++)
			{
				if (this.PermissionGranted(checkedObject, permissionItems[i]))
					return true;
			}
			return false;
		}

		public void RemoveAll(Predicate<object> removalFilter)
		{
			// Matching keys are collected first and removed afterwards, because removing from the
			// dictionary while its Keys are being enumerated would break the enumeration. The list
			// is only created once a key matches, so a filter that matches nothing allocates
			// nothing.
			List<object> toRemove = null;
			foreach (object domain in this.m_PrecomputedPermissions.Keys)
				if (removalFilter(domain))
				{
					if (toRemove == null)
						toRemove = new List<object>();
					toRemove.Add(domain);
				}
			if (toRemove != null)
				for (int i = 0; i < toRemove.Count; i++)
					this.m_PrecomputedPermissions.Remove(toRemove[i]);
		}
	}
}
