/*
 * Answers permission queries against a dictionary that maps each object to its precomputed
 * Permissions, so each check is one lookup plus a scan of that object's items. PermissionGranted
 * is the single test, and the two list helpers call it once per item, stopping at the first result
 * that decides the answer.
 */
using System.Collections.Generic;

namespace RALROVO.Core.Access.Control
{
    /// <summary>
    /// Contains effective permissions in terms of RALROVO.Core.Access control list algorithm.
    /// </summary>
    public class EffectiveRightsTable
    {
        private Dictionary<IObjectWithPermissions, Permissions> m_PrecomputedPermissions;

        /// <summary>
        /// Used as a result of <see cref="PermissionsManager.GetPrecomputedPermissions"/>.
        /// </summary>
        public EffectiveRightsTable(Dictionary<IObjectWithPermissions, Permissions> precomputedPermissions)
        {
            // The dictionary is stored by reference, so later changes the caller makes to it show
            // up in these answers.
            m_PrecomputedPermissions = precomputedPermissions;
        }

        public bool PermissionGranted(IObjectWithPermissions checkedObject, PermissionItem permissionItem)
        {
            Permissions permissions;
            // An object with no entry is denied rather than reported as unknown.
            if (m_PrecomputedPermissions.TryGetValue(checkedObject, out permissions))
            {
                return permissions.ContainsAndIsAllowed(permissionItem);
            }
            return false;
        }

        public bool PermissionGrantedForAllItems(IObjectWithPermissions checkedObject, IList<PermissionItem> permissionItems)
        {
            // An empty list has nothing that can fail, so the result is true; the first denied
            // item ends the loop.
            for(int i = 0; i < permissionItems.Count; i++)
            {
                if (!PermissionGranted(checkedObject, permissionItems[i])) return false;
            }
            return true;   
        }

        public bool PermissionGrantedForAtLeastOneItem(IObjectWithPermissions checkedObject, IList<PermissionItem> permissionItems)
        {
            // An empty list has nothing that can succeed, so the result is false.
            for (int i = 0; i < permissionItems.Count; i++)
            {
                if (PermissionGranted(checkedObject, permissionItems[i])) return true;
            }
            return false;
        }
    }
}
