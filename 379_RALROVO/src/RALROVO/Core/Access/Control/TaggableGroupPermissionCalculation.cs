namespace RALROVO.Core.Access.Control
{
	using System;
	using System.Collections.Generic;
	using System.Security.Principal;
	using Authentication;
	using Collections.Groups;
	using Extensibility;
	using RALROVO.Core.Persistence.Serialization;

	/// <summary>
	/// Calculates rights in a group structure.
	/// Helper class to <see cref="TaggableGroup{T}"/>
	/// </summary>
	/// <typeparam name="T">Type of the objects in the group. The type have to implement IContainerOfObjectWithPermission too</typeparam>
	/// <remarks>
	/// It doesn't use <see cref="AbstractElementTag"/> descendants, but <see cref="PermissionCollectionTag"/> only
	/// </remarks>
	public class TaggableGroupPermissionCalculation<T> where T : IRalrovoSerializable, ITaggable, IContainerOfObjectWithPermission
	{
        /// <param name="preferDeny">true - deny overrides grants; false - grants override denies</param>
        /// <param name="includeObjectsWithNoPermissions">add to the result also objects with no permissions</param>
        public static IDictionary<object, Permissions> CalculateRights(
            PrincipalBase principal,
            IEnumerable<TaggableGroup<T>> groups,
            bool preferDeny,
            bool includeObjectsWithNoPermissions)
        {
            // Maps each object found anywhere in the given groups to the rights the principal ends
            // up with on it. Keys are the ObjectWithPermission references, so one object reached
            // through several groups ends up as a single entry.
            Dictionary<object, Permissions> result = new Dictionary<object, Permissions>();

            // I know, that the stack is usually small (many levels would yield a terrible overhead), but I believe 
            // that it is allowed to do this.
            Stack<Permissions> accumulatedPermissions = new Stack<Permissions>();
            // The groups are independent roots. Each call pushes and pops its own level, so the
            // stack is empty again between roots and nothing leaks from one root to the next.
            foreach (TaggableGroup<T> currentGroup in groups)
            {
                AssignPermissions(principal, accumulatedPermissions, result, currentGroup, preferDeny);
            }

            // Remove objects with no permissions
            if (!includeObjectsWithNoPermissions)
            {
                // Keys are collected first and removed afterwards, because removing from a
                // Dictionary while enumerating it throws InvalidOperationException.
                List<object> keysWithEmptyPermissions = new List<object>();
                foreach (KeyValuePair<object, Permissions> kv in result)
                {
                    if (kv.Value == null || kv.Value.Count == 0)
                    {
                        keysWithEmptyPermissions.Add(kv.Key);
                    }
                }
                foreach (object key in keysWithEmptyPermissions)
                {
                    result.Remove(key);
                }
            }
            return result;
        }

        /// <summary>
        /// Walks one group depth-first. The stack holds one Permissions per level from the root
        /// down to the current group, and while an element is being merged it also holds that
        /// element's own tags on top.
        /// </summary>
        private static void AssignPermissions(IPrincipal principal,
            Stack<Permissions> accumulatedPermissions, IDictionary<object, Permissions> foundPermissions,
            TaggableGroup<T> group, bool preferDeny)
        {
            Permissions levelPermissions = ExtractPermissionsOnThisLevel(principal, preferDeny, group.Tags);
            // This push must be matched by the Pop at the end of the method. An exception thrown
            // between them leaves the stack unbalanced, but the whole calculation is abandoned in
            // that case anyway.
            accumulatedPermissions.Push(levelPermissions);

            foreach (T simpleElement in group.SimpleElements)
            {
                Permissions elementLevelPermissions = ExtractPermissionsOnThisLevel(principal, preferDeny, simpleElement.Tags);
                // The element's own tags act as the innermost level. They are popped right after
                // merging so they never apply to sibling elements or subgroups.
                accumulatedPermissions.Push(elementLevelPermissions);
                MergePermissionsToRightsTable(simpleElement.ObjectWithPermission, accumulatedPermissions, foundPermissions, preferDeny);
                accumulatedPermissions.Pop();
            }

            // Subgroups are visited after this group's elements, with this group's level still on
            // the stack, so inherited rights reach every descendant.
            foreach (TaggableGroup<T> subgroup in group.SubGroups)
            {
                AssignPermissions(principal, accumulatedPermissions, foundPermissions, subgroup, preferDeny);
            }

            // Pop group permission anytime
            accumulatedPermissions.Pop();
        }

        /// <summary>
        /// Calculate permissions owned for this level
        /// </summary>
        /// <param name="principal">Principal - to decide if the permission is applicable or not</param>
        /// <param name="preferDeny">DENY overrides GRANT</param>
        /// <param name="tags">Tags on this level to calculate permissions from</param>
        private static Permissions ExtractPermissionsOnThisLevel(IPrincipal principal, bool preferDeny,
            IEnumerable<ITag> tags)
        {
            // Go through all tags at this (sub)group level and calculate permissions for this level
            Permissions levelPermissions = new Permissions();
            foreach (ITag tag in tags)
            {
                PermissionCollectionTag permissionCollectionTag = tag as PermissionCollectionTag;
                if (permissionCollectionTag != null && permissionCollectionTag.Assignments != null)
                {
                    for (int i = 0; i < permissionCollectionTag.Assignments.Count; i++)
                    {
                        PermissionAssignment assignment = permissionCollectionTag.Assignments[i];
                        if (assignment != null)
                        {
                            PermissionOwner permissionOwner = assignment.PermissionOwner;
                            // An unauthenticated principal gets no permissions at all, not even
                            // from Everyone assignments, so its level is always empty.
                            if (principal.Identity.IsAuthenticated)
                            {
                                // && binds tighter than ||, so this matches a user owner by exact
                                // name, or a group owner by role membership, or Everyone. The user
                                // name comparison is ordinal and case-sensitive.
                                if (permissionOwner.Type == PermissionOwnerType.User
                                    && permissionOwner.Name == principal.Identity.Name
                                    || permissionOwner.Type == PermissionOwnerType.Group
                                    && principal.IsInRole(permissionOwner.Name)
                                    || permissionOwner.Type == PermissionOwnerType.Everyone)
                                {
                                    // The last argument is true here, while the stack merges below
                                    // pass false. Tags on the same level are combined under this
                                    // mode, not overridden the way deeper levels override upper
                                    // ones.
                                    Permissions.MergePermissions(levelPermissions, assignment.Permissions, preferDeny, true);
                                }
                            }
                        }
                    }
                }
            }

            return levelPermissions;
        }

        private static void MergePermissionsToRightsTable(Object objectForPermission,
            Stack<Permissions> accumulatedLevelPermissions, IDictionary<object, Permissions> foundPermissions, bool preferDeny)
        {
            // Calculate permissions "per object" - to avoid permissions cross - i.e. do not take permissions from the object of the type which is not present in the data storage (in this case no permissions needs to be assigned, even if the their parent allow it)
            if (objectForPermission != null)
            {
                Permissions storedObjectPermissions;

                // First calculate permissions up-to-down - overriding with the lastly found ones
                Permissions[] permArray = accumulatedLevelPermissions.ToArray();
                Permissions calculatedObjectPermissions = new Permissions();
                for (int i = permArray.Length - 1; i >= 0; i--)
                {
                    Permissions.MergePermissions(calculatedObjectPermissions, permArray[i], preferDeny, false);
                }

                // If the same object occurs under several branches, the rights from the later
                // branch are merged into the stored entry. That means the order of traversal
                // affects the result.
                if (foundPermissions.TryGetValue(objectForPermission, out storedObjectPermissions))
                {
                    // Calculate with the merge (override) the most accumulated permissions (nearest up-down :), new overriding older
                    Permissions.MergePermissions(storedObjectPermissions, calculatedObjectPermissions, preferDeny, false);
                }
                else
                {
                    // It is the first permissions calculated for this object - register it (and do not change it more) and continue.
                    foundPermissions.Add(objectForPermission, calculatedObjectPermissions);
                }
            }
        }

        /// <summary>
        /// Compare rights of the two trees
        /// </summary>
        /// <param name="x">First tree - compared as a base for permissions comparison (i.e. x's objects have to be a subset of the ones in y)</param>
        /// <param name="y">Second tree - sub-structure of this structure are processed</param>
        /// <param name="findByKey">Find item in the structure by the key</param>
        /// <returns>True if the structure x is "inside" the structure y</returns>
        public static bool CompareRights(IEnumerable<TaggableGroup<T>> x, IEnumerable<TaggableGroup<T>> y, Func<IDictionary<object, Permissions>, object, object> findByKey)
        {
            // Nulls are rejected before the try block. Any exception inside the try, including one
            // thrown by findByKey, is turned into false instead.
            if (x == null)
                throw new ArgumentNullException("x");
            if (y == null)
                throw new ArgumentNullException("y");

            try
            {
                // Prepare info about owners
                HashSet<PermissionOwner> permOwnersX = ExtractPermissionOwners(x);
                HashSet<PermissionOwner> permOwnersY = ExtractPermissionOwners(y);
                // The owner sets must match exactly, otherwise the method throws and returns
                // false. Note that this call empties permOwnersY.
                ComparePermissionOwners_ThrowsIfNotEqual(permOwnersX, permOwnersY);

                // In the case of the valid permission owners do the rest of the work
                // Every permission owner in x is in y too - and they are identical

                foreach (PermissionOwner permO in permOwnersX)
                {
                    SessionLessPrincipal principal;
                    // For each owner, a synthetic principal is built that matches only that
                    // owner's assignments. Rights are then computed for it in both trees.
                    switch (permO.Type)
                    {
                        case PermissionOwnerType.Group:
                            // For a group owner, the identity name is a placeholder and the group
                            // name is passed as the role list, so IsInRole(permO.Name) matches.
                            principal = new SessionLessPrincipal(new Identity("placeholder"), Guid.Empty, new List<string> { permO.Name }, new Guid[] { Guid.Empty });
                            break;

                        case PermissionOwnerType.User:
                            principal = new SessionLessPrincipal(new Identity(permO.Name), Guid.Empty, new List<string>(), new Guid[0]);
                            break;

                        case PermissionOwnerType.Everyone:
                            principal = new SessionLessPrincipal(new Identity("placeholder"), Guid.Empty, new List<string>(), new Guid[0]);
                            break;

                        default:
                            throw new ArgumentException("Unknown owner type: " + permO.Type);
                    }

                    // Both sides use deny-over-grant and keep empty entries. An object with no
                    // rights in x must still be present in y.
                    IDictionary<object, Permissions> rightsX = CalculateRights(principal, x, true, true);
                    IDictionary<object, Permissions> rightsY = CalculateRights(principal, y, true, true);

                    if (rightsX.Count != rightsY.Count)
                    {
                        throw new System.ArgumentException();
                    }

                    foreach (KeyValuePair<object, Permissions> pair in rightsX)
                    {
                        // We have to search by the keys - we cannot work with identical reference (because we use deserializing and thus
                        // create new objects).
                        object keyY = findByKey(rightsY, pair.Key);

                        // If there is no key in "Y" - throw the exception
                        if (keyY == null)
                        {
                            throw new System.ArgumentException();
                        }

                        Permissions pX = pair.Value;
                        Permissions pY;
                        pY = rightsY[keyY];

                        // Bcs Permission Owner is the same then permissions have to be identical
                        if (!Permissions.AreEqual(pX, pY))
                        {
                            throw new System.ArgumentException();
                        }
                    }
                }
            }
            catch
            {
                // Some exception - no permissions - new base folders at the destination
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compare permissions owner lists
        /// </summary>
        /// <param name="permOwnersX">Exception when "true": x is not the subset of Y</param>
        /// <param name="permOwnersY">Exception when "true": Y is not the superset of X</param>
        /// <remarks>For every owner found in X there is only one owner in Y - otherwise it would not be allowed in the process of assigning permissions in TaggableGroupPermissionCalculation</remarks>
        private static void ComparePermissionOwners_ThrowsIfNotEqual(HashSet<PermissionOwner> permOwnersX, HashSet<PermissionOwner> permOwnersY)
        {
            // Throws if x has an owner that y lacks. Whatever is left in y afterwards is an owner
            // that x lacks, and that throws too. This relies on PermissionOwner equality and
            // hashing.
            foreach (PermissionOwner permOwner in permOwnersX)
            {
                if (!permOwnersY.Contains(permOwner))
                {
                    throw new System.ArgumentException();
                }
                permOwnersY.Remove(permOwner);
            }
            // The list has to be empty in this case = Uncovered permission owners in Y
            if (permOwnersY.Count > 0)
            {
                throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Helper method to extract all permission owners in one shot.
        /// </summary>
        /// <param name="group"></param>
        /// <param name="owners"></param>
        private static void ExtractPermissionOwners(TaggableGroup<T> group, HashSet<PermissionOwner> owners)
        {
            // A group whose Tags is null is skipped together with its whole subtree, because the
            // subgroup recursion sits inside this check.
            if (group.Tags != null)
            {
                foreach (ITag tag in group.Tags)
                {
                    PermissionCollectionTag pcTag = tag as PermissionCollectionTag;
                    if (pcTag != null)
                    {
                        if (pcTag.Assignments.Count > 0)
                        {
                            foreach (PermissionAssignment pa in pcTag.Assignments)
                            {
                                owners.Add(pa.PermissionOwner);
                            }
                        }
                    }
                }

                if (group.SubGroups != null)
                {
                    foreach (TaggableGroup<T> subgroup in group.SubGroups)
                    {
                        ExtractPermissionOwners(subgroup, owners);
                    }
                }
            }
        }

        /// <summary>
        /// Extract permission owners
        /// </summary>
        /// <param name="groups"></param>
        /// <returns></returns>
        private static HashSet<PermissionOwner> ExtractPermissionOwners(IEnumerable<TaggableGroup<T>> groups)
        {
            HashSet<PermissionOwner> owners = new HashSet<PermissionOwner>();
            foreach (TaggableGroup<T> group in groups)
            {
                ExtractPermissionOwners(group, owners);
            }
            return owners;
        }

        private static void ExtractPermissionAssignment(TaggableGroup<T> group, Predicate<IEnumerable<T>> simpleElementsFilter, Dictionary<string, PermissionAssignment> permissions)
        {
            if (group.Tags != null)
            {
                // The filter decides only whether this group's own tags are counted. Subgroups are
                // visited either way.
                if (simpleElementsFilter(group.SimpleElements))
                {
                    foreach (ITag tag in group.Tags)
                    {
                        PermissionCollectionTag pcTag = tag as PermissionCollectionTag;
                        if (pcTag != null)
                        {
                            if (pcTag.Assignments.Count > 0)
                            {
                                foreach (PermissionAssignment pa in pcTag.Assignments)
                                {
                                    if (pa.PermissionOwner != null)
                                    {
                                        PermissionAssignment permAssignment;
                                        // Owners are keyed by their string identification, so the
                                        // output has one assignment per owner. Later matches are
                                        // merged into it with deny-over-grant.
                                        string stringOwner = pa.PermissionOwner.ToStringIdentification();
                                        if (permissions.TryGetValue(stringOwner, out permAssignment))
                                        {
                                            // Override permissions for this owner
                                            Permissions.MergePermissions(permAssignment.Permissions, pa.Permissions, true, true);
                                        }
                                        else
                                        {
                                            // Not included yet ... pocket a copy of it
                                            permissions.Add(stringOwner, new PermissionAssignment(pa.PermissionOwner, new Permissions()));
                                            Permissions.MergePermissions(permissions[stringOwner].Permissions, pa.Permissions, true, true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (group.SubGroups != null)
                {
                    foreach (TaggableGroup<T> subgroup in group.SubGroups)
                    {
                        ExtractPermissionAssignment(subgroup, simpleElementsFilter, permissions);
                    }
                }
            }
        }

        /// <summary>
        /// Extract set of permissions - for the group specified. Add permissions in pre-order. Deep algorithm - no pre-filtering or checking.
        /// Scan only nodes which have something inside - tagged object or another group (optimalization not to iterate over empty sub-structures).
        /// Results are combined - adding new permissions from the children (<seealso cref="Permissions.MergePermissions"/>).
        /// </summary>
        /// <param name="groups">Structure to extract permissions from</param>
        /// <param name="simpleElementsFilter">Predicate to allow group to be processed (to allow filter simple elements - to find only groups which contain required object types)</param>
        /// <returns></returns>
        public static IList<PermissionAssignment> ExtractPermissionAssignment(
            IEnumerable<TaggableGroup<T>> groups, Predicate<IEnumerable<T>> simpleElementsFilter)
        {
            List<PermissionAssignment> assignments = new List<PermissionAssignment>();
            // If the filter or the groups are null, this returns an empty list instead of
            // throwing.
            if (simpleElementsFilter != null && groups != null)
            {
                // use the fact that only one item could be inside (optimalization)
                Dictionary<string, PermissionAssignment> permissionToOwners = new Dictionary<string, PermissionAssignment>();

                foreach (TaggableGroup<T> group in groups)
                {
                    ExtractPermissionAssignment(group, simpleElementsFilter, permissionToOwners);
                }
                assignments.AddRange(System.Linq.Enumerable.ToList(permissionToOwners.Values));
            }
            return assignments;
        }
    }

}
