/*
 * Keeps an ordered list of PermissionItem entries and answers whether a given item is allowed.
 * Entries are matched to each other only through EqualsButOmittingAllowFlag, and the Allow flag
 * then decides the outcome. MergePermissions folds one collection into another, keeping a single
 * entry per matching item and letting preferDeny choose between conflicting flags. Merge only adds
 * missing items, and AreEqual compares two collections as multisets. Add and ContainsAndIsAllowed
 * lock the list that SyncRoot exposes, but the merge and comparison methods do not take that lock.
 */
using System;
using System.Collections.Generic;
using System.Collections;


namespace RALROVO.Core.Access.Control
{
    /// <summary>
    /// Permissions representation. Allowed or forbidden operations/actions.
    /// </summary>
    public class Permissions : IEnumerable<PermissionItem>
    {
        /// <summary>
        /// Namespace of the "name" and "allow" attributes that PermissionItem reads and writes.
        /// </summary>
        public const string PermissionsXmlNamespace = "http://dev.vendor.example/permissions";

        /// <summary>
        /// List of PermissionItems.
        /// </summary>
        private List<PermissionItem> m_Items = new List<PermissionItem>();

        /// <summary>
        /// Returns the list itself, so locking on it uses the same monitor as Add and
        /// ContainsAndIsAllowed.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return m_Items;
            }
        }

        public int Count
        {
            get
            {
                return m_Items.Count;
            }
        }


        /// <summary>
        /// The setter is private and is used only by MergePermissions to swap an existing entry in
        /// place.
        /// </summary>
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

        }

        /// <summary>
        /// Add permission.
        /// </summary>
        /// <param name="permission"></param>
        public void Add(PermissionItem permission)
        {
            lock(m_Items)  // enough
            {
                m_Items.Add(permission);
            }
        }

        #region Static Merge
        /// <summary>
        /// Merge existingPermissions and permissionsToBeAdded. Is efficently using for merging permissions in tree/caching when calculating
        /// what is lover in tree means "replacing/overstiding". 
        /// </summary>
        /// <param name="existingPermissions">Premissions on nadre.</param>
        /// <param name="permissionsToBeAdded">Premissions to add.</param>
        /// <param name="preferDeny">User deny when compare</param>
        /// <param name="cloneNewItems">In operation and args may be new PermissionsItems, in operation clone this.</param>
        internal static void MergePermissions(Permissions existingPermissions, Permissions permissionsToBeAdded, bool preferDeny, bool cloneNewItems)
        {
            // New items create as copy of list
            List<PermissionItem> newItems = new List<PermissionItem>(permissionsToBeAdded.m_Items);

            #region calculate rights
            // Each existing entry is compared with every item to be added. For example, take
            // existing [Read allow] and added [Read deny, Write allow] with preferDeny true. Read
            // deny matches, so it replaces existing[0] and leaves newItems. Write allow matches
            // nothing, so it is appended, giving [Read deny, Write allow].
            for (int iExistingPermission = 0; iExistingPermission < existingPermissions.Count; iExistingPermission++)
            {
                PermissionItem currentExistingPermission = existingPermissions[iExistingPermission];

                for (int iisPermissionToBeAdded = 0; iisPermissionToBeAdded < permissionsToBeAdded.Count; iisPermissionToBeAdded++)
                {
                    PermissionItem isPermissionToBeAdded = permissionsToBeAdded[iisPermissionToBeAdded];
                    if (currentExistingPermission.EqualsButOmittingAllowFlag(isPermissionToBeAdded))
                    {
                        // A matched item is never appended, whichever flag wins. At most it
                        // replaces the existing entry below.
                        newItems.Remove(isPermissionToBeAdded);

                        if (preferDeny)
                        {
                            // is preferDeny, mean deny is more strange
                            if(currentExistingPermission.Allow && !isPermissionToBeAdded.Allow)
                            {
                                // The added instance itself goes into the list, not a clone, even
                                // when cloneNewItems is true. When the flags agree, the existing
                                // instance is kept.
                                existingPermissions[iExistingPermission] = isPermissionToBeAdded;
                            }
                        }
                        else
                        {
                            // is more prefered allow
                            if (!currentExistingPermission.Allow && isPermissionToBeAdded.Allow)
                            {
                                existingPermissions[iExistingPermission] = isPermissionToBeAdded;
                            }
                        }
                    }
                }
            }
            #endregion

            #region store new element
            // The unmatched items are appended in their original order. cloneNewItems decides
            // whether the target shares these instances with permissionsToBeAdded.
            for (int iisPermissionToBeAdded = 0;iisPermissionToBeAdded < newItems.Count; iisPermissionToBeAdded++)
            {
                if (cloneNewItems)
                {
                    existingPermissions.Add(newItems[iisPermissionToBeAdded].DeepClone());
                }
                else
                {
                    existingPermissions.Add(newItems[iisPermissionToBeAdded]);
                }
                
            }
            #endregion
        }

        #endregion

        /// <summary>
        /// Return true when list contains one or more inastane of the give PermissionItem and the instance allow execution.<br />
        /// If there is no instance of PermissionItem, result is false.
        /// </summary>
        /// <param name="permissionItem"></param>
        /// <returns></returns>
        public bool ContainsAndIsAllowed(PermissionItem permissionItem)
        {
            lock (m_Items)
            {
                for (int i = 0; i < m_Items.Count; i++)
                {
                    PermissionItem currentPermissionItem = m_Items[i];

                    // The first matching entry decides the result, and any later duplicates with a
                    // different flag are ignored. An empty list, or one with no match, gives
                    // false.
                    if (currentPermissionItem.EqualsButOmittingAllowFlag(permissionItem))
                    {
                        // Not all;ow flag
                        return currentPermissionItem.Allow;
                    }
                }
            }
            return false;
        }


        #region IEnumerable<PermissionItem> Members

        public IEnumerator<PermissionItem> GetEnumerator()
        {
            return (this.m_Items as IEnumerable<PermissionItem>).GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (this.m_Items as IEnumerable).GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Adds items of other permissions that are not present yet.
        /// </summary>
        /// <param name="otherPermissions"></param>
        internal void Merge(Permissions otherPermissions)
        {
            // Unlike MergePermissions, this keeps every existing entry as it is and never compares
            // Allow flags. A null or empty argument leaves the list unchanged.
            if (otherPermissions == null) return;
            if (otherPermissions.m_Items == null || otherPermissions.m_Items.Count == 0) return;

            if (m_Items == null)
            {
                m_Items = new List<PermissionItem>(otherPermissions.m_Items.Count);
            }

            foreach (PermissionItem otherItem in otherPermissions.m_Items)
            {
                bool exists = false;
                foreach (PermissionItem currentItem in m_Items)
                {
                    if (currentItem.EqualsButOmittingAllowFlag(otherItem))
                    {
                        exists = true;
                        break;
                    }
                }

                if (exists == false)
                {
                    // The other collection's instance is shared, not cloned.
                    m_Items.Add(otherItem);
                }

            }
        }

        /// <summary>
        /// Compares the two as multisets: each x item must consume a distinct y item that matches
        /// it and has the same Allow flag. For example, x = [Read allow, Read allow] against y =
        /// [Read allow] fails on the second x item, and x = [Read allow] against y = [Read allow,
        /// Write deny] fails at the end.
        /// </summary>
        public static bool AreEqual(Permissions x, Permissions y)
        {
            if (x == null) throw new ArgumentNullException();
            if (y == null) throw new ArgumentNullException();


            List<PermissionItem> yItems = new List<PermissionItem>(y.m_Items);
            foreach (PermissionItem xItem in x.m_Items)
            {
                bool isFound = false;
                for (int iyItem = 0; iyItem < yItems.Count; iyItem++)
                {
                    PermissionItem yItem = yItems[iyItem];
                    if (xItem.EqualsButOmittingAllowFlag(yItem) &&
                        xItem.Allow == yItem.Allow)
                    {
                        isFound = true;
                        yItems.RemoveAt(iyItem);
                        break;
                    }
                }
                if (isFound == false)
                {
                    return false;
                }
            }
            // Any y items left over have no partner in x.
            return yItems.Count == 0;
        }
    }
}
