/*
 * Holds an ordered list of PermissionItem entries that are matched by EqualsButOmittingAllowFlag;
 * in a check, the first match's Allow flag is the answer. Add and ContainsAndIsAllowed lock the
 * list, which SyncRoot exposes so callers can lock the same object around enumeration. Merge only
 * adds missing items and never changes a flag, while MergePermissions also replaces an existing
 * item when the incoming one carries the preferred flag. AreEqual compares both sides as
 * multisets, including the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.NonGenericCollections;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Access.Control
{
    /// <summary>
    /// This collection represents a group of permission items.
    /// </summary>
    public class Permissions : IEnumerable<PermissionItem>
    {
        public const string PermissionsXmlNamespace = "http://dev.vendor.example/permissions";
        private List<PermissionItem> m_Items;

        /// <summary>
        /// Returns the list itself, which is the object that Add and ContainsAndIsAllowed lock.
        /// </summary>
        public object SyncRoot { get { return m_Items; } }

        public int Count { get { return m_Items.Count; } }

        public PermissionItem this[int index]
        {
            get
            {
                return m_Items[index];
            }
            private set
            {
                m_Items[index] = value;
            }
        }

        public Permissions()
        {
            m_Items = new List<PermissionItem>();
        }

        public void Add(PermissionItem permission)
        {
            lock(m_Items) m_Items.Add(permission);
        }

        internal static void MergePermissions(Permissions existingPermissions, Permissions permissionsToBeAdded, bool preferDeny, bool cloneNewItems)
        {
            // Copies the incoming items. Each one that matches an existing item is removed, so
            // only new items remain to be appended.
            List<PermissionItem> permsToBeAded = new List<PermissionItem>(permissionsToBeAdded.m_Items);

            for (int i = 0; i < existingPermissions.Count; i++)
            {
                PermissionItem existingPerm = existingPermissions[i];
                for (int j = 0; j < permissionsToBeAdded.Count; j++)
                {
                    PermissionItem permToBeAdded = permissionsToBeAdded[j];
                    if (existingPerm.EqualsButOmittingAllowFlag(permToBeAdded))
                    {
                        // corresponding perm has been found, thus don't need its clone to be added.
                        permsToBeAded.Remove(permToBeAdded);
                        if (preferDeny)
                        {
                            // With preferDeny, a deny replaces an allow. For example, an existing
                            // allowed "read" meeting an incoming denied "read" makes the slot hold
                            // the incoming instance. Otherwise an allow replaces a deny, and equal
                            // flags keep the existing item.
                            if (existingPerm.Allow && !permToBeAdded.Allow)
                                existingPermissions[i] = permToBeAdded;
                        }
                        else
                        {
                            if (!existingPerm.Allow && permToBeAdded.Allow)
                                existingPermissions[i] = permToBeAdded;
                        }
                    }
                }
            }

            for (int i = 0; i < permsToBeAded.Count; i++)
            {
                // cloneNewItems decides whether appended items are independent copies or shared
                // with permissionsToBeAdded. Replaced slots always take the incoming instance
                // itself.
                if (cloneNewItems) existingPermissions.Add(permsToBeAded[i].DeepClone());
                else existingPermissions.Add(permsToBeAded[i]);
            }
        }

        public bool ContainsAndIsAllowed(PermissionItem permissionItem)
        {
            lock (m_Items)
            {
                for (int i = 0; i < m_Items.Count; i++)
                {
                    PermissionItem item = m_Items[i];
                    // Only the first matching item counts, so if the same permission appears
                    // twice, list order decides the result. No match at all means denied.
                    if (item.EqualsButOmittingAllowFlag(permissionItem))
                    {
                        return item.Allow;
                    }
                }
            }
            return false;
        }

        public IEnumerator<PermissionItem> GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        internal void Merge(Permissions otherPermissions)
        {
            if (otherPermissions == null || otherPermissions.m_Items == null || otherPermissions.m_Items.Count == 0)
                return;

            if (m_Items == null)
                m_Items = new List<PermissionItem>(otherPermissions.m_Items.Count);

            // An item already present is left untouched whatever its flag, and a new item is added
            // as the same instance it has in otherPermissions. For example, if this list has an
            // allowed "write" and the other has a denied "write" and an allowed "read", the result
            // is an allowed "write" plus an allowed "read".
            foreach (PermissionItem newItem in otherPermissions.m_Items)
            {
                bool existingItem = false;
                foreach (PermissionItem oldItem in m_Items)
                {
                    if (oldItem.EqualsButOmittingAllowFlag(newItem))
                    {
                        existingItem = true;
                        break;
                    }
                }
                if (!existingItem)
                {
                    // permission doesn't exist - add it
                    m_Items.Add(newItem);
                }
            }
        }

        /// <summary>
        /// This method returns true if the permissions
        /// are identical, i.e. contain the same set of permission
        /// items.
        /// </summary>
        public static bool AreEqual(Permissions x, Permissions y)
        {
            if (x == null) throw new ArgumentNullException();
            if (y == null) throw new ArgumentNullException();

            // Each matched y item is removed, so one y item cannot satisfy two x items. For
            // example, x = [allow read, allow read] and y = [allow read] fails on the second x
            // item. Leftover y items also mean the two are not equal, and order plays no part.
            List<PermissionItem> yItems = new List<PermissionItem>(y.m_Items);

            foreach (PermissionItem xItem in x.m_Items)
            {
                bool exists = false;
                for (int yi = 0; yi < yItems.Count; yi++)
                {
                    PermissionItem yItem = yItems[yi];
                    if (xItem.EqualsButOmittingAllowFlag(yItem) && xItem.Allow == yItem.Allow)
                    {
                        exists = true;
                        yItems.RemoveAt(yi);
                        break;
                    }
                }
                if (!exists) return false;
            }
            return yItems.Count == 0;
        }
    }
}
