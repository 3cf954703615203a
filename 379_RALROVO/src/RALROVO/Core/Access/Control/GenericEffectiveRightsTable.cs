/*
 * Runs the same lookup-based checks as EffectiveRightsTable, but keyed by any object through an
 * IDictionary, and adds RemoveAll to drop the entries whose object matches a predicate. The
 * dictionary is held by reference, so removals also change the caller's dictionary. Keys are
 * matched by the dictionary's own equality comparison.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Access.Control
{
    /// <summary>
    /// Contains effective permissions in terms of RALROVO.Core.Access control list algorithm.
    /// </summary>
    public class GenericEffectiveRightsTable
    {
        private IDictionary<object, Permissions> m_PrecomputedPermissions;

        /// <summary>
        /// Used as a result of <see cref="PermissionsManager.GetPrecomputedPermissions"/>.
        /// </summary>
        public GenericEffectiveRightsTable(IDictionary<object, Permissions> precomputedPermissions)
        {
            m_PrecomputedPermissions = precomputedPermissions;
        }

        public bool PermissionGranted(object checkedObject, PermissionItem permissionItem)
        {
            Permissions permissions;
            // A missing key means the permission is denied.
            if (m_PrecomputedPermissions.TryGetValue(checkedObject, out permissions))
            {
                return permissions.ContainsAndIsAllowed(permissionItem);
            }
            return false;
        }

        public bool PermissionGrantedForAllItems(object checkedObject, IList<PermissionItem> permissionItems)
        {
            // An empty item list is granted, because no item fails; the first denied item returns
            // false at once.
            for (int i = 0; i < permissionItems.Count; i++)
            {
                if (!PermissionGranted(checkedObject, permissionItems[i])) return false;
            }
            return true;
        }

        public bool PermissionGrantedForAtLeastOneItem(object checkedObject, IList<PermissionItem> permissionItems)
        {
            // An empty item list yields false; the first granted item returns true at once.
            for (int i = 0; i < permissionItems.Count; i++)
            {
                if (PermissionGranted(checkedObject, permissionItems[i])) return true;
            }
            return false;
        }

        public void RemoveAll(Predicate<object> removalFilter)
        {
            // Matching keys are collected first and removed after the loop, because removing from
            // a dictionary while enumerating its Keys invalidates the enumerator. The list is
            // created only on the first match, so nothing is allocated when no key matches.
            List<object> toBeRemoved = null;
            foreach (object checkedObject in m_PrecomputedPermissions.Keys)
            {
                if (removalFilter(checkedObject))
                {
                    if (toBeRemoved == null) toBeRemoved = new List<object>();
                    toBeRemoved.Add(checkedObject);
                }
            }
            if (toBeRemoved != null)
                for (int i = 0; i < toBeRemoved.Count; i++)
                    m_PrecomputedPermissions.Remove(toBeRemoved[i]);
        }
    }
}
