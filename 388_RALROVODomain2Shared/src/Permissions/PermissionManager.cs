/*
 * Decides whether a user may perform an operation type on an object by combining the user's
 * effective permissions, filtered to the object's owner domain, with the permission relation table
 * queried through PermissionDataRelations.CheckPermission. The public IsPermitted runs early exits
 * first (user not in OK state, non-Guid key for create or delete, temporary-user creator
 * shortcut). It then reads the filtered permissions and a cached result, and otherwise evaluates
 * the permissions with up to three fallback lookups. Both the filtered lists and the final results
 * live in one static PermissionManagerCache, which the RemoveUsersCachedData overloads clear when
 * permissions change.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions.Extension;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Domain2.Shared.Permissions
{
    public static class PermissionManager
    {
        /// <summary>
        /// Creates the single cache instance that every permission check in the process reads and
        /// writes.
        /// </summary>
        static PermissionManager()
        {
            m_PermissionManagerCache = new PermissionManagerCache();
        }


        private static PermissionManagerCache m_PermissionManagerCache;

        public static bool IsPermitedToImpersonate(UserInfoBase userInfo, UserInfoBase userToImpersonate, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext context)
        {
            // Any other type or context throws instead of returning false, so a wrong call is not
            // mistaken for a denial.
            if (type != PermissionDataKeys.PermissionTypes.AUTH ||
                context != PermissionDataKeys.PermissionContext.AuthenticateImperson)
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal server error: IsPermitedToImpersonate: only AUTH and AuthenticateImperson are enabled here");

            // Both users must be in OK state; this runs before the admin shortcut, so even a
            // system admin cannot impersonate, or impersonate as, a non-OK user.
            if (userInfo.UserInfoBaseData.State != UserInfoBaseData.UserInfoBaseDataKeys_State.OK ||
                userToImpersonate.UserInfoBaseData.State != UserInfoBaseData.UserInfoBaseDataKeys_State.OK)
                return false;

            if (userInfo.IsSystemAdmin())
                return true;

            // The target user is passed as the checked object, so the filter keeps permissions for
            // the target's owner domain; access is granted only by an enabled
            // Domain_AuthenticateImperson permission whose Domain equals that exact domain.
            return GetUserPermissionsForDomain<UserInfoBase, UserInfoBase.UserInfoBaseKeys>(userInfo, userToImpersonate, type, context).Any(p => p.Domain == userToImpersonate.OwnerContext_Domain
                                                                                                    && p.Permission.Key == PermissionDataKeys.PermissionKeys.Domain_AuthenticateImperson
                                                                                                    && p.State == PermissionInfo.PermissionInfoKeys_State.ENABLE);
        }

        /// <summary>
        /// Returns a definite true or false and caches the outcome, except that the early exits
        /// below return without touching the cache.
        /// </summary>
        public static bool IsPermitted<T, TEnumKey>(UserInfoBase userInfo, T objToCheck, TEnumKey key, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null) where T : IKVData<TEnumKey> where TEnumKey : struct, IComparable, IConvertible, IFormattable
        {
            //ensure that TEnumKey is an enum
            //this is important to avoid null reference crash, because we don't have compiler "unmanaged" generic check(static reflection)
            if (!typeof(TEnumKey).IsEnum)
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal server error: TEnum type must be Enum");

            // Checked before any cache lookup, so a user who leaves OK state is denied even if an
            // earlier cached result was true.
            if (userInfo.UserInfoBaseData.State != UserInfoBaseData.UserInfoBaseDataKeys_State.OK)
            {
                return false;
            }



            // For create and delete, the name of the enum key must pass IsStringGuid; otherwise
            // the result is false without consulting any permission.
            if (type == PermissionDataKeys.PermissionTypes.CREATE ||
                type == PermissionDataKeys.PermissionTypes.CREATE_SELF ||
                type == PermissionDataKeys.PermissionTypes.DELETE ||
                type == PermissionDataKeys.PermissionTypes.DELETE_SELF)
            {
                if (!PermissionHelpers.IsStringGuid(key.ToString()))
                {
                    return false;
                }
            }
            // SELF operations on user data have a shortcut: a temporary user is fully handled by
            // the user whose Guid equals its Creator, bypassing the permission tables and the
            // cache.
            if (typeof(T) == typeof(UserInfoBaseData) &&
                (type == PermissionDataKeys.PermissionTypes.CREATE_SELF ||
                type == PermissionDataKeys.PermissionTypes.READ_SELF ||
                type == PermissionDataKeys.PermissionTypes.UPDATE_SELF ||
                type == PermissionDataKeys.PermissionTypes.DELETE_SELF))
            {
                // The typeof check above ensures the cast matches T, so the result is null only
                // when objToCheck itself is null.
                UserInfoBaseData userForCreation = objToCheck as UserInfoBaseData;
                if (userForCreation.Creator.HasValue)
                {
                    if (userForCreation.IsTemporary == true)
                    {
                        if ((userInfo.UserInfoBaseData.Guid == userForCreation.Creator))
                        {
                            return true;
                        }
                    }
                }
            }




            // The filtered list must exist before the cache lookup because it is one of the
            // arguments that select the cached result.
            var userPermissions = GetUserPermissionsForDomain<T, TEnumKey>(userInfo, objToCheck, type, context);

            bool? isPermitted = null;

            // A null result means nothing is cached for this combination, so the full evaluation
            // below runs.
            isPermitted = m_PermissionManagerCache.GetCheckPermissionResultIfExists(userInfo, userPermissions, objToCheck, key, type, context);

            if (!isPermitted.HasValue)
            {
                // Null here means no permission produced a relation verdict; only null triggers
                // the fallbacks below, which are tried in order and stop at the first definite
                // answer.
                isPermitted = IsPermitted(userInfo, userPermissions, objToCheck, key, type, context);

                //if permission "SELF" on certain type is not found, check also for the permission without SELF
                if (!isPermitted.HasValue &&
                    PermissionHelpers.IsPermissionType_SELF(type))
                {
                    // The retry passes isTypeAdated as true, so the private overload will not
                    // convert the plain type back into a SELF type.
                    isPermitted = IsPermitted(userInfo, userPermissions, objToCheck, key, PermissionHelpers.GetPermissionWithoutSELF(type), context, true);
                }

                //if key is not a Guid and permission is not found, search again by the Guid enum, this is case when we want to grant user permission to certain domain
                if (!isPermitted.HasValue && !PermissionHelpers.IsStringGuid(key.ToString()))
                {
                    // Works only when TEnumKey has a member named Guid; if not, TryParse fails and
                    // this fallback is skipped.
                    if (Enum.TryParse("Guid", out TEnumKey guidKey))
                    {
                        isPermitted = IsPermitted(userInfo, userPermissions, objToCheck, guidKey, type, context);
                    }
                }
                //if key is not a Guid and type is "SELF", search again by the Guid enum with the permission without SELF
                if (!isPermitted.HasValue && !PermissionHelpers.IsStringGuid(key.ToString()))
                {
                    // Last fallback, combining the Guid key with the plain type derived from a
                    // SELF type.
                    if (Enum.TryParse("Guid", out TEnumKey guidKeySELF) &&
                        PermissionHelpers.IsPermissionType_SELF(type))
                    {
                        isPermitted = IsPermitted(userInfo, userPermissions, objToCheck, guidKeySELF, PermissionHelpers.GetPermissionWithoutSELF(type), context, true);
                    }
                }


                //if permission for domain entry is not allowed, return false
                if (!isPermitted.HasValue)
                {
                    // An undecided result becomes a denial, and that denial is cached like any
                    // other result.
                    isPermitted = false;
                }

                // The final value is stored under the same arguments used for the lookup, so later
                // identical calls skip the evaluation until one of the RemoveUsersCachedData
                // overloads clears the entry.
                m_PermissionManagerCache.SetCheckPermissionResult(userInfo, userPermissions, objToCheck, key, type, context, (bool)isPermitted);
            }

            return (bool)isPermitted;
        }



        /// <summary>
        /// MUST call this method every time user perm. has changed
        /// Used to remove user permission cache data(clean it)
        /// For now it is defined so that it removes all users cached data, per each domain
        /// </summary>
        /// <param name="userInfo"></param>
        public static void RemoveUsersCachedData(UserInfoBase userInfo)
        {
            m_PermissionManagerCache.RemoveCache(userInfo);
        }

        /// <summary>
        /// Narrower overload that passes the target domain along with the user to the cache.
        /// </summary>
        public static void RemoveUsersCachedData(UserInfoBase userInfo, Guid targetDomain)
        {
            m_PermissionManagerCache.RemoveCache(userInfo, targetDomain);
        }

        /// <summary>
        /// Removes cached data for all users in domain - "targetDomain" var
        /// </summary>
        /// <param name="targetDomain"></param>
        public static void RemoveUsersCachedData(Guid targetDomain)
        {
            m_PermissionManagerCache.RemoveCache(targetDomain);
        }

        /// <summary>
        /// Walks the permissions in order. The first one whose relation grants access returns at
        /// once, with CheckObjectOwner deciding the final result. A false verdict is only
        /// remembered, so a later permission can still grant. Null is returned when no permission
        /// produced a verdict.
        /// </summary>
        private static bool? IsPermitted<T, TEnumKey>(UserInfoBase userInfo, IEnumerable<PermissionInfo> permissions, T objToCheck, TEnumKey key, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, bool isTypeAdated = false) where T : IKVData<TEnumKey> where TEnumKey : struct, IComparable, IConvertible, IFormattable
        {
            bool? isPermitted = null;

            if (permissions != null && permissions.Count() > 0)
            {
                foreach (var currPermission in permissions)
                {
                    // Reset for each permission so that a SELF adaptation made for one permission
                    // does not carry over to the next.
                    PermissionDataKeys.PermissionTypes checkedType = type;
                    if (currPermission.Permission != null)
                    {
                        // First adaptation: the object needs domain context and has no user owner
                        // or belongs to another user's context, but sits in the caller's own
                        // domain; if the SELF variant needs no user owner context, the check uses
                        // the SELF variant.
                        if (PermissionExtension.MustHaveDomainOwnerContext(objToCheck, currPermission, type, context))
                        {
                            if (objToCheck.OwnerContext_User == Guid.Empty ||
                                objToCheck.OwnerContext_User != userInfo.OwnerContext_User)
                            {
                                if (objToCheck.OwnerContext_Domain != Guid.Empty &&
                                    objToCheck.OwnerContext_Domain == userInfo.OwnerContext_Domain &&
                                    !PermissionHelpers.IsPermissionType_SELF(type) &&
                                    !isTypeAdated)
                                {
                                    PermissionDataKeys.PermissionTypes checkedTypeSELF = PermissionHelpers.GetPermissionWithSELF(type);
                                    //------ Doesn't must have user owner context, and type is with SELF... ... we are adding SELF("UpdateSELF", ...) to the type...
                                    //------ Because is not user that is updated, it is domain(if domain GUIDS are same)
                                    if (!PermissionExtension.MustHaveUserOwnerContext(objToCheck, currPermission, checkedTypeSELF, context))
                                    {
                                        checkedType = checkedTypeSELF;
                                    }
                                }
                            }
                        }

                        // Second adaptation: with domain context required but no user context, a
                        // permission whose Domain equals the object's domain is checked as the
                        // SELF variant, whoever owns the object.
                        if (PermissionExtension.MustHaveDomainOwnerContext(objToCheck, currPermission, type, context))
                        {
                            if (!PermissionExtension.MustHaveUserOwnerContext(objToCheck, currPermission, type, context))
                            {
                                Guid domainGuidOwnerContextToCheck = objToCheck.OwnerContext_Domain;
                                if (currPermission.Domain == domainGuidOwnerContextToCheck)
                                {
                                    if (!PermissionHelpers.IsPermissionType_SELF(type) &&
                                        !isTypeAdated)
                                    {
                                        checkedType = PermissionHelpers.GetPermissionWithSELF(type);
                                    }
                                }
                            }
                        }

                        //if user is system admin, SELF is removed from the type ("UpdateSELF","DeleteSELF",... become "Update","Delete",...)
                        if (userInfo.IsSystemAdmin())
                        {
                            // Adapted retries keep their type. Otherwise a SELF checkedType
                            // reverts to GetPermissionWithoutSELF of the originally requested
                            // type.
                            if (!isTypeAdated)
                            {
                                if (PermissionHelpers.IsPermissionType_SELF(checkedType))
                                {
                                    checkedType = PermissionHelpers.GetPermissionWithoutSELF(type);
                                }
                            }

                        }

                        // The relation lookup uses this permission's key; a null result means the
                        // relation has no verdict for this combination.
                        bool? hasPermission = PermissionDataRelations.CheckPermission(currPermission.Permission.Key, objToCheck, key, checkedType, context);
                        if (hasPermission.HasValue)
                        {
                            if (hasPermission == true)
                            {
                                //technical debt: there is an unnecessary double checking of obj owner context(two permissions)
                                hasPermission = CheckObjectOwner(userInfo, currPermission, objToCheck, checkedType, context);
                                // A relation grant can still become false in CheckObjectOwner, and
                                // the loop ends here without examining any remaining permissions.
                                return hasPermission;
                            }
                            else
                            {
                                isPermitted = hasPermission;
                            }
                        }
                    }
                }
            }
            return isPermitted;
        }

        /// <summary>
        /// Ownership check applied after a relation grant, in this order: system admins pass,
        /// objects needing no domain context pass, callers without DomainInfoRole or DomainInfo
        /// fail, then the domain and user owner rules below are applied.
        /// </summary>
        private static bool CheckObjectOwner<T>(UserInfoBase userInfo, PermissionInfo permission, T objToCheck, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null) where T : IKVData
        {
            if (userInfo.IsSystemAdmin())
                return true;

            if (!PermissionExtension.MustHaveDomainOwnerContext(objToCheck, permission, type, context))
                return true;

            if (userInfo.DomainInfoRole == null || userInfo.DomainInfoRole.DomainInfo == null)
            {
                return false;
            }

            // When the caller's domain differs from the object's, permissions in the NoRight group
            // pass, and any other permission must itself belong to the object's domain.
            if (userInfo.DomainInfoRole.DomainInfo.Guid != objToCheck.OwnerContext_Domain)
            {
                //if permission group is NoRight, return true
                if (permission.Permission.PermGroup.Key == PermissionDataKeys.PermissionGroupKeys.NoRight)
                    return true;

                if (permission.Domain != objToCheck.OwnerContext_Domain)
                    return false;
            }

            //if domain check is passed, continue with checking if current obj. must have guid owner guid Context
            if (PermissionExtension.MustHaveUserOwnerContext(objToCheck, permission, type, context) &&
                (userInfo.UserInfoBaseData == null ||
                (userInfo.UserInfoBaseData.Guid != objToCheck.OwnerContext_User &&
                PermissionHelpers.IsPermissionType_SELF(type))))
                return false;

            //if passes both test return true
            return true;
        }

        /// <summary>
        /// Returns user effective permissions that apply to the checked object
        /// </summary>
        private static IEnumerable<PermissionInfo> GetUserPermissionsForDomain<T, TEnumKey>(UserInfoBase userInfo, T objToCheck, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null) where T : IKVData<TEnumKey> where TEnumKey : struct, IComparable, IConvertible, IFormattable
        {
            // This is the user's own list, so the placeholder added below is written back to the
            // user and later calls find it non-empty.
            List<PermissionInfo> permissions = userInfo.PermissionInfo_Effective;

            if (permissions == null)
                permissions = new List<PermissionInfo>();

            if (permissions.Count == 0)
            {
                // A user without effective permissions gets the User_PLACEHOLDER_NoRights
                // permission, so filtering and caching always work on at least one entry.
                permissions.Add(PermissionDataBase.GetPermission(PermissionDataKeys.PermissionKeys.User_PLACEHOLDER_NoRights).GetPermissionInfo());
                userInfo.PermissionInfo_Effective = permissions;
            }

            List<PermissionInfo> permissionsForReturn = null;


            // A cached filtered list for this user, permission list, object, type and context is
            // reused. Null means the filter must be computed.
            permissionsForReturn = m_PermissionManagerCache.GetDomainPermissionstIfExists_OnlyForRead<T, TEnumKey>(userInfo, permissions, objToCheck, type, context);

            if (permissionsForReturn == null)
            {
                // Filter order: disabled permissions are dropped. Objects with no owner domain
                // whose permission needs no domain context are kept. System admins keep every
                // enabled permission, as do NoRight-group permissions. Any other permission must
                // have a Domain equal to the object's owner domain, and one with a null Domain is
                // dropped.
                permissionsForReturn = permissions.Where(x =>
                {
                    if (x.State != PermissionInfo.PermissionInfoKeys_State.ENABLE)
                    {
                        return false;
                    }

                    //if permission have no domain info...take it without checks
                    if (objToCheck.OwnerContext_Domain == Guid.Empty && !PermissionExtension.MustHaveDomainOwnerContext(objToCheck, x, type, context))
                    {
                        return true;
                    }

                    //2017.06.11. - sysadmin have rights to operate over all his users in all perm. contexts
                    if (userInfo.IsSystemAdmin())
                    {
                        return true;
                    }
                    if (x.Permission.PermGroup.Key == PermissionDataKeys.PermissionGroupKeys.NoRight)
                    {
                        return true;
                    }
                    //if permission has a domain, its domain must be same as obj. owner context domain
                    if (x.Domain != null)
                    {
                        if (x.Domain != objToCheck.OwnerContext_Domain)
                            return false;

                        if (x.Domain == objToCheck.OwnerContext_Domain)
                            return true;
                    }


                    return false;
                }
                ).ToList();

                //------ if user has no permissions left, "NoRights" permission must be added
                if (permissionsForReturn.Count == 0)
                {
                    // Keeps the returned list non-empty. Without it the private IsPermitted would
                    // skip its loop because of the Count check and return null.
                    permissionsForReturn.Add(PermissionDataBase.GetPermission(PermissionDataKeys.PermissionKeys.User_PLACEHOLDER_NoRights).GetPermissionInfo());
                }


                // Stores the filtered list under the same arguments used for the lookup above.
                m_PermissionManagerCache.SetDomainPermission<T, TEnumKey>(userInfo, permissions, objToCheck, type, context, permissionsForReturn);
            }

            return permissionsForReturn;
        }
    }
}
