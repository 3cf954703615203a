/*
 * Turns application permission entries into effective rights per object.
 * CalculateRightsWithAppRights resolves each entry's conditions through a caller callback into a
 * set of objects with priorities. It maps the entry's own rights through the permission mapping
 * and tags each right with the entry's owner type and the object's priority. MergePermissions then
 * keeps one winning right per permission name and object. GetObjectByCondition runs the same
 * condition intersection without rights, listing the objects reached by entries that hold any
 * supported right.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Extensions;
using RALROVO.Core.Nt.Access.Authentication;

namespace RALROVO.Core.Nt.Access.Control
{
    public class AppPermissionCalculation
    {
        public static bool UseNewApplicationRights = false;

        /// <summary>
        /// One target object paired with the rights that one matching permission entry grants on
        /// it; several instances may name the same object and are grouped in MergePermissions.
        /// </summary>
        private class PermObjectAndAppPerms<TPermItem>
        {
            public object PermObject { get; set; }
            public List<AppPermWithPriority<TPermItem>> Perms { get; set; }
        }

        /// <summary>
        /// Ds3Priority is the entry's owner type and decides first; AppPriority is the object's
        /// priority from the condition callback, raised by 10000 when the entry was reverted.
        /// </summary>
        private class AppPermWithPriority<TPermItem>
        {
            public TPermItem Permission { get; set; }
            public AmExtendedMemberTypeCopy Ds3Priority { get; set; }
            public int AppPriority { get; set; }
        }

        public static IDictionary<object, Permissions> CalculateRightsWithAppRights<TPerm, TPermItem>(IEnumerable<AmAppPermissionsCopy> permissions,
            ApplicationPermissionsMapping<TPerm, TPermItem> permNameToAppPermNameMapping,
            Func<string, string, bool, Dictionary<object, int>> getObjByAppPermCondition,
            string appNameFilter, Func<IDictionary<object, Permissions>> getOldPermmisionThatNotExistInNew, bool onlyNewAppRights,
            Action<TimeSpan, string> statsFuncToRateRightCalcDuration, bool canPropagateUp)
            where TPerm : Enum
            where TPermItem : PermissionItem
        {
            var objectRights = new List<PermObjectAndAppPerms<TPermItem>>();

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            foreach (var appPerm in permissions.OrderBy((mt) => mt.OwnerType))
            {

                Dictionary<object, int> accessableTestObject = new Dictionary<object, int>();

                var revert = false;
                if (appPerm.Application == appNameFilter)
                {
                    // The object set is the intersection over all conditions, keeping the highest
                    // priority per object. A non-null but empty callback result neither seeds nor
                    // narrows the set.
                    if (appPerm?.Conditions?.Count > 0)
                    {
                        var first = true;
                        foreach (var condition in appPerm.Conditions)
                        {
                            var objectsWithPriority = getObjByAppPermCondition.Invoke(condition.Key, condition.Value, false);

                            if (objectsWithPriority != null)
                            {
                                if (objectsWithPriority.Count > 0)
                                {
                                    if (first)
                                    {
                                        foreach (var item in objectsWithPriority)
                                        {
                                            accessableTestObject.Add(item.Key, item.Value);
                                        }
                                        first = false;
                                    }
                                    else
                                    {
                                        // Drops objects the current condition did not return, then
                                        // raises each kept object's priority to the condition's
                                        // value if that is higher: {A:2, B:5} followed by {A:4,
                                        // C:1} gives {A:4}.
                                        accessableTestObject.RemoveRange(accessableTestObject.Where((x) => !objectsWithPriority.ContainsKey(x.Key)));

                                        //intersect
                                        foreach (var item in accessableTestObject)
                                        {

                                            var prio = objectsWithPriority[item.Key];
                                            if (item.Value < prio)
                                            {
                                                accessableTestObject[item.Key] = prio;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // condition not fullfillable - if option which checks for revert 
                                if (canPropagateUp)
                                {
                                    // A null result means the condition cannot be met; here the
                                    // objects gathered so far keep their rights, but the entry is
                                    // marked reverted.
                                    revert = true;
                                }
                                else
                                {
                                    // Without propagation an unmet condition leaves the entry with
                                    // no objects at all.
                                    accessableTestObject.Clear(); // No rights should be assigned
                                }
                                // Conditions after an unmet one are not evaluated, so earlier
                                // intersections stand as they are.
                                break;
                            }
                        }
                    }
                    else
                    {
                        // With no conditions the callback, called with the flag true, supplies the
                        // whole object set, and its dictionary replaces the empty one.
                        accessableTestObject = getObjByAppPermCondition.Invoke(null, null, true);
                    }


                    var ds3Rights = new List<(TPermItem, AmExtendedMemberTypeCopy)>();
                    // Rights with no application mapping are ignored; the allow flag of each kept
                    // right comes from whether the value is Allow.
                    foreach (var perm in appPerm.OwnPerms)
                    {
                        var appPermr = permNameToAppPermNameMapping.GetApplicationPermission(perm.Key);
                        if (appPermr.itemFound)
                        {
                            // A reverted entry keeps only its allowed rights; its denials are
                            // dropped.
                            if (!revert || perm.Value == AmEffectivePermissionValueCopy.Allow)
                            {
                                ds3Rights.Add((permNameToAppPermNameMapping.CreatePerm(appPermr.apName, perm.Value == AmEffectivePermissionValueCopy.Allow), appPerm.OwnerType));
                            }
                        }
                    }

                    foreach (var objWithPrio in accessableTestObject)
                    {
                        // Objects get entries only if at least one right survived mapping.
                        if (ds3Rights.Count > 0)
                        {
                            var rights = new List<AppPermWithPriority<TPermItem>>();
                            foreach (var right in ds3Rights)
                            {
                                rights.Add(new AppPermWithPriority<TPermItem>()
                                {
                                    Permission = right.Item1,
                                    Ds3Priority = right.Item2,
                                    AppPriority = objWithPrio.Value + (revert ? 10000 : 0)
                                });
                            }
                            objectRights.Add(new PermObjectAndAppPerms<TPermItem>()
                            {
                                PermObject = objWithPrio.Key,
                                Perms = rights
                            });
                        }
                    }
                }
            }


            var result = MergePermissions(objectRights);



            stopwatch.Stop();
            // The first report times condition resolution and merging, and carries a null label.
            statsFuncToRateRightCalcDuration?.Invoke(stopwatch.Elapsed, null);

            if (getOldPermmisionThatNotExistInNew != null && !onlyNewAppRights)
            {
                // Stopwatch.Start resumes without resetting, so the second report's elapsed time
                // includes the first phase.
                stopwatch.Start();
                var oldPerms = getOldPermmisionThatNotExistInNew.Invoke();
                foreach (var item in oldPerms)
                {
                    // Old rights overwrite the whole merged Permissions value of any object they
                    // name.
                    result[item.Key] = item.Value;
                }
                stopwatch.Stop();
                statsFuncToRateRightCalcDuration?.Invoke(stopwatch.Elapsed, "OldWithNew");
            }

            return result;
        }

        /// <summary>
        /// Only entries for the filtered application that hold at least one supported right count,
        /// and entries without conditions contribute no objects.
        /// </summary>
        public static (List<T> result, bool isIncoherent) GetObjectByCondition<T>(IReadOnlyList<AmAppPermissionsCopy> appPermissions, Func<string, string, List<T>> GetObjByAppPermCondition, string appNameFilter, IList<string> supportedRightNames)
        {
            var result = new List<T>();
            bool isIncoherent = false;

            foreach (var appPerm in appPermissions)
            {
                List<T> resultPerPermission = new List<T>();
                if (appPerm.Application == appNameFilter && appPerm.OwnPerms.Any((p) => supportedRightNames.Contains(p.Key)))
                {
                    if (appPerm?.Conditions?.Count > 0)
                    {
                        bool first = true;
                        foreach (var condition in appPerm.Conditions)
                        {
                            var objectsWithPriority = GetObjByAppPermCondition.Invoke(condition.Key, condition.Value);

                            // Unlike CalculateRightsWithAppRights, a null result here only skips
                            // that condition, so it neither empties nor narrows the set.
                            if (objectsWithPriority != null)
                            {
                                if (objectsWithPriority.Count > 0)
                                {
                                    if (first)
                                    {
                                        foreach (var item in objectsWithPriority)
                                        {
                                            resultPerPermission.Add(item);
                                        }
                                        first = false;
                                    }
                                    else
                                    {
                                        // Intersection keeps the order of the newer list: a seed
                                        // of [a,b,c] followed by [c,d,a] gives [c,a].
                                        resultPerPermission = objectsWithPriority.Where(x => resultPerPermission.Contains(x)).ToList();
                                    }
                                }
                                else
                                {
                                    // there is no matching object - empty list - continue to next condition
                                }
                            }
                            else
                            {
                                // condition not fullfillable - continue to next condition
                                continue;
                            }
                        }
                        result.AddRange(resultPerPermission);
                    }
                    else
                    {
                        // permissino which matches all objects? or incoherent data? ignored
                    }
                }
            }

            // Objects reached by several entries appear once, by default equality.
            return (result.Distinct().ToList(), isIncoherent);
        }

        /// <summary>
        /// Groups the collected rights by object, reusing and extending the first instance's list.
        /// It then keeps one winner per permission name, and objects left without any right are
        /// omitted.
        /// </summary>
        private static IDictionary<object, Permissions> MergePermissions<TPermItem>(List<PermObjectAndAppPerms<TPermItem>> objectRights) where TPermItem : PermissionItem
        {
            var joinedPerObjectPerms = new Dictionary<object, List<AppPermWithPriority<TPermItem>>>();

            var permissions = new Dictionary<object, Permissions>();

            foreach (var permObj in objectRights)
            {
                if (joinedPerObjectPerms.ContainsKey(permObj.PermObject))
                {
                    joinedPerObjectPerms[permObj.PermObject].AddRange(permObj.Perms);
                }
                else
                {
                    joinedPerObjectPerms.Add(permObj.PermObject, permObj.Perms);
                }
            }

            foreach (var objectPerms in joinedPerObjectPerms)
            {
                var mergedObjectPermission = new Dictionary<string, (AmExtendedMemberTypeCopy, int, TPermItem)>();

                // Sorting by owner type, then object priority, means the first right seen per name
                // has the lowest owner type, and later rights with a higher owner type never
                // replace it. At equal owner type, a later right wins if its AppPriority is
                // higher, or if the kept right allows and the new one denies. Example for Read:
                // Allow@3, Deny@3 and Allow@7 at type 1, plus Deny@20 at type 2. Deny@3 replaces
                // Allow@3, then Allow@7 replaces that, and type 2 is ignored, so the result is
                // Allow.
                foreach (var perms in objectPerms.Value.OrderBy((r) => r.Ds3Priority).ThenBy((r) => r.AppPriority))
                {
                    var perm = perms.Permission;

                    if (perm is not null)
                    {
                        if (mergedObjectPermission.ContainsKey(perm.Name))
                        {
                            if (mergedObjectPermission[perm.Name].Item1 > perms.Ds3Priority)
                            {
                                mergedObjectPermission[perm.Name] = (perms.Ds3Priority, perms.AppPriority, perm);
                            }
                            else if (mergedObjectPermission[perm.Name].Item1 == perms.Ds3Priority && (!(!mergedObjectPermission[perm.Name].Item3.Allow || perm.Allow) || mergedObjectPermission[perm.Name].Item2 < perms.AppPriority))
                            {
                                mergedObjectPermission[perm.Name] = (perms.Ds3Priority, perms.AppPriority, perm);
                            }
                        }
                        else
                        {
                            mergedObjectPermission.Add(perm.Name, (perms.Ds3Priority, perms.AppPriority, perm));
                        }
                    }
                }

                if (mergedObjectPermission.Count > 0)
                {
                    var newObjectPermission = new Permissions();

                    foreach (var objPerm in mergedObjectPermission)
                    {
                        newObjectPermission.Add(objPerm.Value.Item3);
                    }

                    permissions.Add(objectPerms.Key, newObjectPermission);
                }
            }

            return permissions;
        }
    }
}
