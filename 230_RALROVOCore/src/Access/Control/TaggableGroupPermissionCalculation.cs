/*
 * Works out, for a principal, the Permissions that apply to each object held in a tree of
 * TaggableGroup nodes. A depth-first walk pushes one Permissions per level onto a stack: first the
 * group's tags, then each simple element's own tags. Each level keeps only the assignments whose
 * owner permits the principal. At every element the stack is flattened into one collection and
 * stored in, or merged into, a dictionary keyed by the element's ObjectWithPermission. External
 * system-wide or domain permissions may then be added on top. CompareRights uses this calculation
 * to test whether two group trees grant the same rights to every owner named in them.
 * ExtractPermissionAssignment instead gathers each owner's combined assignments across a tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Extensibility;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Access.Authentication;

namespace RALROVO.Core.Access.Control
{
    /// <summary>
    /// Calculate permissions for keys 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class TaggableGroupPermissionCalculation<T>
        where T : IRalrovoSerializable, ITaggable, IContainerOfObjectWithPermission
    {

        /// <summary>
        /// Calcualte rights
        /// </summary>
        /// <param name="principal"></param>
        /// <param name="groups"></param>
        /// <param name="preferDeny"></param>
        /// <param name="includeObjectsWithNoPermissions"></param>
        /// <returns></returns>
        public static IDictionary<object, Permissions> CalculateRights(PrincipalBase principal, IEnumerable<TaggableGroup<T>> groups, bool preferDeny, bool includeObjectsWithNoPermissions)
        {
            // The same calculation with no seeded objects, no external permissions and no domain
            // lookup, so only objects found in the groups appear.
            return CalculateRightsWithExternalDomainRights(principal, null, groups, preferDeny, includeObjectsWithNoPermissions, null, null);
        }


        /// <summary>
        /// Calculates/extracts rights for one or more objects. Method is in reverse mode than calculating rights on server -  From object up through three to root.
        /// </summary>
        /// <param name="principal"></param>
        /// <param name="objects">Object for which to calculate rights.</param>
        /// <param name="groups"></param>
        /// <param name="preferDeny"></param>
        /// <param name="includeObjectsWithNoPermissions"></param>
        /// <param name="externalPermissions"></param>
        /// <param name="getDomainByRootId"></param>
        /// <returns></returns>
        public static IDictionary<object, Permissions> CalculateRightsWithExternalDomainRights(
            PrincipalBase principal,
            IEnumerable<object> objects, 
            IEnumerable<TaggableGroup<T>> groups,
            bool preferDeny,
            bool includeObjectsWithNoPermissions, 
            Permissions externalPermissions,
            Func<Guid, String> getDomainByRootId = null)
        {
            // foundRights maps each object to its merged permissions. currentStack holds one
            // Permissions per tree level, from the root group down to the element being visited.
            Dictionary<object, Permissions> foundRights = new Dictionary<object, Permissions>();
            Stack<Permissions> currentStack = new Stack<Permissions>();

            // Seeded objects are merged with an empty stack. Each therefore starts with an empty
            // Permissions, plus any matching external items, so it is present in the result even
            // if no group holds it.
            if (objects != null)
            {
                foreach (object key in objects)
                {
                    MergePermissionsToRightsTable(key, currentStack, foundRights, preferDeny, principal, externalPermissions, getDomainByRootId);
                }
            }
            // Each root group starts with the empty stack. AssignPermissions pops everything it
            // pushes, so the stack is empty again after each group.
            foreach (TaggableGroup<T> gr in groups)
            {
                AssignPermissions(principal, currentStack, foundRights, gr, preferDeny, externalPermissions, getDomainByRootId);
            }

            // The empty keys are collected first because a Dictionary cannot be changed while it
            // is being enumerated. This removes seeded objects that received nothing, too.
            if (includeObjectsWithNoPermissions == false)
            {
                // Remove objects without permissions
                List<object> emptyPermissions = new List<object>();
                foreach (KeyValuePair<object, Permissions> kvp in foundRights)
                {
                    if (kvp.Value == null || kvp.Value.Count == 0) emptyPermissions.Add(kvp.Key);
                }
                foreach (object emptyKey in emptyPermissions)
                {
                    foundRights.Remove(emptyKey);
                }
            }

            return foundRights;
        }

        /// <summary>
        /// Calculte rights for all possible nodes in group. If preferDeny is true, then Deny is stronger than Allow on same level. If is false, then Allow is more stronger then Deny on same level.
        /// </summary>
        /// <param name="principal">Principal.</param>
        /// <param name="accumulatedPermissions">Work stack.</param>
        /// <param name="foundPermissions">Work rights dictionary.</param>
        /// <param name="group"></param>
        /// <param name="preferDeny"></param>
        private static void AssignPermissions(IRalrovoPrincipal principal, Stack<Permissions> accumulatedPermissions, IDictionary<object, Permissions> foundPermissions, TaggableGroup<T> group, bool preferDeny, Permissions externalPermissions = null, Func<Guid, String> getDomainByRootId = null)
        {
            // This group's level stays on the stack for its own elements and for every subgroup
            // below it. As a result, tags on an outer group reach all objects nested beneath it.
            Permissions currentGroupLevelPermissions = ExtractPermissionsOnThisLevel(principal, preferDeny, group.Tags);
            accumulatedPermissions.Push(currentGroupLevelPermissions);

            foreach (T simpleElement in group.SimpleElements)
            {
                // The element's own tags form the innermost level. They are pushed only for the
                // merge of this element and popped straight after, so siblings never see them.
                Permissions currentLevelPermissions = ExtractPermissionsOnThisLevel(principal, preferDeny, simpleElement.Tags);

                accumulatedPermissions.Push(currentLevelPermissions);


                MergePermissionsToRightsTable(simpleElement.ObjectWithPermission, accumulatedPermissions, foundPermissions, preferDeny, principal, externalPermissions, getDomainByRootId);

                accumulatedPermissions.Pop();
            }
            // Subgroups are visited after this group's own elements and see the same stack, with
            // this group's level on top.
            foreach (TaggableGroup<T> subGroup in group.SubGroups)
            {
                AssignPermissions(principal, accumulatedPermissions, foundPermissions, subGroup, preferDeny, externalPermissions, getDomainByRootId);
            }

            // Removes this group's level so that the caller's next sibling group starts from the
            // caller's stack.
            accumulatedPermissions.Pop();
        }

        /// <summary>
        /// Return permission collection of one group.
        /// </summary>
        /// <param name="principal"></param>
        /// <param name="preferDeny"></param>
        /// <param name="tags"></param>
        /// <returns></returns>
        private static Permissions ExtractPermissionsOnThisLevel(IRalrovoPrincipal principal, bool preferDeny,IEnumerable<ITag> tags)
        {
            // A new Permissions is built for each level. Items from several tags and assignments
            // are combined with MergePermissions, so each matching item appears once and
            // preferDeny decides between conflicting flags.
            Permissions result = new Permissions();

            foreach (ITag tag in tags)
            {
                // Tags that are not PermissionCollectionTag, and tags with no assignments, add
                // nothing.
                PermissionCollectionTag perTag = tag as PermissionCollectionTag;
                if (perTag == null) continue;
                if (perTag.Assignments == null) continue;
                if (perTag.Assignments.Count == 0) continue;

                for (int iAss = 0; iAss < perTag.Assignments.Count; iAss++)
                {
                    PermissionAssignment assignment = perTag.Assignments[iAss];

                    if (assignment == null) continue;

                    // Only assignments whose owner permits this principal count. Appended items
                    // are cloned (cloneNewItems true), so later merges never change entries held
                    // by the tag.
                    if (assignment.PermissionOwner.IsPermitted(principal))
                    {
                        // Apply permission on this level

                        Permissions.MergePermissions(result, assignment.Permissions, preferDeny, true);
                    }
                }
            }



            return result;
        }


        /// <summary>
        /// Merge permissionsColection from stack to "rights". ReplaceExists when is true and extsts PermissionCollection extending to objectForPermission is replaced with 
        /// founded PermissionCollection from level if level is nadre or add founded PermissionCollection from level if is siblink in actual level.<br />
        /// When false, then ignore existing PermissionColection for objectForPermission.<br />
        /// Method is Clonning Permission from found
        /// </summary>
        /// <param name="foundPermissions"></param>
        /// <param name="objectForPermission">Object for permissions.</param>
        /// <param name="accumulatedLevelPermissions"></param>
        /// <param name="preferDeny"></param>
        /// <param name="principal"></param>
        private static void MergePermissionsToRightsTable(object objectForPermission, Stack<Permissions> accumulatedLevelPermissions, IDictionary<object, Permissions> foundPermissions, bool preferDeny, IRalrovoPrincipal principal, Permissions externalPermissions, Func<Guid, String> getDomainByRootId)
        {
            if (objectForPermission != null)
            {
                Permissions concreteElementAllPermissions;
                // Stack.ToArray lists items in pop order, so the element's own level comes first
                // and the root group's level last. For example, element [Read deny] under a group
                // with [Read allow, Write allow] and preferDeny false gives [Read allow, Write
                // allow]. Depth does not decide a conflict; only preferDeny does.
                Permissions[] arrayOfCollections = accumulatedLevelPermissions.ToArray();

                Permissions mergedGroupPermissions = new Permissions();
                for (int i = 0; i < arrayOfCollections.Length; i++)
                {
                    Permissions.MergePermissions(mergedGroupPermissions, arrayOfCollections[i], preferDeny, false);
                }

                // An object met again, whether in another group, under another parent, or already
                // seeded, gets the new levels merged into its existing entry, again under
                // preferDeny. It is not replaced.
                if (foundPermissions.TryGetValue(objectForPermission, out concreteElementAllPermissions))
                {
                    Permissions.MergePermissions(concreteElementAllPermissions, mergedGroupPermissions, preferDeny, false);
                }
                else
                {
                    // The flattened collection becomes the stored entry, and the external items
                    // below are merged into it.
                    foundPermissions.Add(objectForPermission, mergedGroupPermissions);
                    concreteElementAllPermissions = mergedGroupPermissions;
                }

                var temporaryPermissions = new Permissions();

                // External items are considered only for objects implementing
                // IExternalPermissionElement. The object's domain is resolved through
                // getDomainByRootId and then normalized with FixDomainOfPersistentEntity.
                if (externalPermissions != null && externalPermissions.Count > 0 && objectForPermission is IExternalPermissionElement)
                {
                    var domain = ((IExternalPermissionElement)objectForPermission).GetDomain(getDomainByRootId);
                    domain = DomainEntityKey.FixDomainOfPersistentEntity(domain);

                    foreach (var permissionItem in externalPermissions)
                    {
                        var extPermissionItem = permissionItem as IExternalPermissionItem;
                        var extPermissionInfo = extPermissionItem.ExternalPermissionInfo;

                        if (extPermissionInfo != null)
                        {
                            // System-type items apply to every such object. Domain-type items
                            // apply only when their domain matches the object's domain, as judged
                            // by DomainsEqualsOfPersistentEntities. Items whose info is null are
                            // skipped.
                            if (extPermissionInfo.PermissionType == ExternalPermissionType.System ||
                                (extPermissionInfo.PermissionType == ExternalPermissionType.Domain &&
                                 DomainEntityKey.DomainsEqualsOfPersistentEntities(extPermissionInfo.Domain, domain)))
                            {
                                temporaryPermissions.Add(permissionItem);
                            }
                        }
                    }

                    // The collected items are merged under the same preferDeny rule, so they can
                    // override or extend what the groups granted.
                    if (temporaryPermissions.Count > 0)
                    {
                        Permissions.MergePermissions(concreteElementAllPermissions, temporaryPermissions, preferDeny, false);
                    }
                }
            }
        }




        /// <summary>
        /// Return true if rights from colelction x are equal to groups from y.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="findByKey"></param>
        /// <returns></returns>
        public static bool CompareRights(IEnumerable<TaggableGroup<T>> x, IEnumerable<TaggableGroup<T>> y, Func<IDictionary<object, Permissions>, object, object> findByKey)
        {
            // Null arguments throw before the try block. Every other failure below turns into a
            // false result.
            if (x == null) throw new ArgumentNullException("x");
            if (y == null) throw new ArgumentNullException("y");

            // ArgumentException is used inside as an early exit that means "not equal". The catch
            // also swallows any other exception, including ones thrown by findByKey.
            try
            {
                // Extract all permissionsOwner 
                HashSet<PermissionOwner> permOwnersX = ExtractPermissionOwners(x);
                HashSet<PermissionOwner> permOwnersY = ExtractPermissionOwners(y);

                ComparePermissionOwners_ThrowsIfNotEqual(permOwnersX, permOwnersY);

                foreach (PermissionOwner po in permOwnersX)
                {
                    SessionLessPrincipal sessionLessPrincipal;
                    // Builds a principal that stands for the owner alone. A group owner becomes a
                    // placeholder identity that is a member of that group, and a user owner
                    // becomes that name and domain with no groups. Everyone becomes a placeholder
                    // identity with no groups. Any other owner type ends the comparison with
                    // false.
                    switch (po.Type)
                    {
                        case PermissionOwnerType.Group:
                            sessionLessPrincipal = new SessionLessPrincipal(
                                 new Identity("placeholder", "placeholder", Guid.Empty), Guid.Empty,
                                 new Group[] { new Group(po.Name, Guid.Empty, po.Domain, false) }, null);
                            break;
                        case PermissionOwnerType.User:
                            sessionLessPrincipal = new SessionLessPrincipal(
                                new Identity(po.Name, po.Domain, Guid.Empty), Guid.Empty,
                                new Group[] { }, null);
                            break;
                        case PermissionOwnerType.Everyone:
                            sessionLessPrincipal = new SessionLessPrincipal(
                                 new Identity("placeholder", "placeholder", Guid.Empty), Guid.Empty,
                                 new Group[] {  }, null);
                            break;
                        default:
                            throw new ArgumentException("Unknown owner type: " + po.Type.ToString());
                    }

                    // Both trees are computed with preferDeny true and
                    // includeObjectsWithNoPermissions true, so objects with empty rights must also
                    // appear on both sides.
                    IDictionary<object, Permissions> xPermissions = TaggableGroupPermissionCalculation<T>.CalculateRights(sessionLessPrincipal, x,  true, true);
                    IDictionary<object, Permissions> yPermissions = TaggableGroupPermissionCalculation<T>.CalculateRights(sessionLessPrincipal, y, true, true);
                                      
                    // x keys are walked here; objects present only in y are checked below.
                    foreach (KeyValuePair<object, Permissions> element in xPermissions)
                    {
                        // findByKey maps a key from one result to the matching key in the other,
                        // or returns null. This lets keys differ by instance yet still pair up.
                        object findKey = findByKey(yPermissions, element.Key);
                        if (findKey ==null)
                        {
                            throw new ArgumentException();
                        }

                        Permissions ar = element.Value;
                        Permissions br = yPermissions[findKey];

                        if (Permissions.AreEqual(ar, br) == false)
                        {
                            throw new ArgumentException();
                        }
                    }
                    // A y object with no counterpart in x means the trees hold different objects.
                    foreach (KeyValuePair<object, Permissions> element in yPermissions)
                    {
                        if (findByKey(xPermissions, element.Key) == null)
                        {
                            throw new ArgumentException();
                        }
                    }


                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The check relies on the HashSet equality of PermissionOwner. It removes matched owners
        /// from permOwnersY, so that set is changed; CompareRights passes a local set.
        /// </summary>
        private static void ComparePermissionOwners_ThrowsIfNotEqual(HashSet<PermissionOwner> permOwnersX, HashSet<PermissionOwner> permOwnersY)
        {
            foreach (PermissionOwner po in permOwnersX)
            {
                if (permOwnersY.Contains(po) == false)
                {
                    throw new ArgumentException();
                }
                permOwnersY.Remove(po);
            }
            if (permOwnersY.Count > 0)
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Adds every owner named in this group's permission tags and those of its subgroups.
        /// Simple elements' own tags are not searched, and duplicate owners are folded by the set.
        /// </summary>
        private static void ExtractPermissionOwners(TaggableGroup<T> group, HashSet<PermissionOwner> owners)
        {
            if (group.Tags != null)
            {
                // Extract owners from tags
                foreach (ITag tag in group.Tags)
                {
                    PermissionCollectionTag pt = tag as PermissionCollectionTag;
                    if (pt != null && pt.Assignments.Count > 0)
                    {
                        foreach (PermissionAssignment assignment in pt.Assignments)
                        {
                            owners.Add(assignment.PermissionOwner);
                        }
                    }
                }

                if (group.SubGroups != null)
                {
                    foreach (TaggableGroup<T> sub in group.SubGroups)
                    {
                        ExtractPermissionOwners(sub, owners);
                    }
                }
            }
        }

        /// <summary>
        /// Collects owners from all root groups into one set, which CompareRights then compares
        /// between the two trees.
        /// </summary>
        private static HashSet<PermissionOwner> ExtractPermissionOwners(IEnumerable<TaggableGroup<T>> groups)
        {
            HashSet<PermissionOwner> owners = new HashSet<PermissionOwner>();

            foreach (TaggableGroup<T> group in groups)
            {
                ExtractPermissionOwners(group, owners);
            }
            return owners;
        }


        /// <summary>
        /// Extract all permission owners in groups.
        /// </summary>
        /// <param name="group"></param>
        /// <param name="simpleElementsFilter"></param>
        /// <param name="permissions"></param>
        private static void ExtractPermissionAssignment(TaggableGroup<T> group, Predicate<IEnumerable<T>> simpleElementsFilter, Dictionary<string, PermissionAssignment> permissions)
        {
            // The filter sees the group's SimpleElements and decides only whether this group's own
            // tags count. Subgroups are still walked when it returns false.
            if (group.Tags != null)
            {
                if (simpleElementsFilter(group.SimpleElements))
                {
                    // Extract assignments from tags
                    foreach (ITag tag in group.Tags)
                    {
                        PermissionCollectionTag pt = tag as PermissionCollectionTag;
                        if (pt != null && pt.Assignments.Count > 0)
                        {
                            foreach (PermissionAssignment assignment in pt.Assignments)
                            {
                                if (assignment.PermissionOwner != null)
                                {
                                    // Assignments are combined per owner through
                                    // ToStringIdentification. The PermissionOwner instance of the
                                    // first assignment met for an identification is kept.
                                    String identification = assignment.PermissionOwner.ToStringIdentification();
                                    PermissionAssignment existingPermissions;
                                    if (permissions.TryGetValue(identification, out existingPermissions))
                                    {
                                        // Merges into the stored assignment's own copy, so no
                                        // tag's data is changed.
                                        Permissions.MergePermissions(existingPermissions.Permissions, assignment.Permissions, true, true);
                                    }
                                    else
                                    {
                                        // Each owner gets its own new Permissions, filled by
                                        // merging with preferDeny true and cloning, so later
                                        // merges never change the tag's collection.
                                        permissions.Add(identification, new PermissionAssignment(assignment.PermissionOwner, new Permissions()));
                                        Permissions.MergePermissions(permissions[identification].Permissions, assignment.Permissions, true, true);
                                    }
                                }
                            }
                        }
                    }
                }

                if (group.SubGroups != null)
                {
                    foreach (TaggableGroup<T> sub in group.SubGroups)
                    {
                        TaggableGroupPermissionCalculation<T>.ExtractPermissionAssignment(sub, simpleElementsFilter, permissions);
                    }
                }
            }
        }

        /// <summary>
        /// Extract all permission owners in groups.
        /// </summary>
        /// <param name="groups"></param>
        /// <param name="simpleElementsFilter"></param>
        /// <returns></returns>
        public static IList<PermissionAssignment> ExtractPermissionAssignment(IEnumerable<TaggableGroup<T>> groups, Predicate<IEnumerable<T>> simpleElementsFilter)
        {
            // A null filter or null groups returns an empty list rather than throwing.
            List<PermissionAssignment> resultList = new List<PermissionAssignment>();
            if (simpleElementsFilter != null && groups != null)
            {
                Dictionary<String, PermissionAssignment> permissions = new Dictionary<string, PermissionAssignment>();

                foreach (TaggableGroup<T> group in groups)
                {
                    ExtractPermissionAssignment(group, simpleElementsFilter, permissions);
                }
                // One PermissionAssignment per distinct owner identification, in the dictionary's
                // enumeration order.
                resultList.AddRange(permissions.Values.ToList());
            }
            return resultList;
        }

    }
}
