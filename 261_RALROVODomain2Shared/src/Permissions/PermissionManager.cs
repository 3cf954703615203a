/*
 * Decides whether a user may act on a data object or impersonate another user. The public
 * IsPermitted rejects users not in OK state and applies GUID-key and temporary-record shortcuts.
 * It then narrows the user's effective permissions to enabled DS2 entries relevant to the object's
 * domain through GetUserPermissionsForDomain, and consults the shared cache. On a miss it tries
 * the private IsPermitted up to four times, with the given type, the type without SELF, the enum
 * member named Guid, and both changes, stopping at the first non-null answer. It then stores the
 * boolean result. CheckObjectOwner runs only after a rule has matched positively. Both lookups
 * share the static m_PermissionManagerCache, which the RemoveUsersCachedData overloads clear.
 */
using System;
using System.Collections.Generic;
using RALROVO.Domain2.Shared.DataModel;
using System.Linq;
using RALROVO.Domain2.Shared.Permissions.Extension;

using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.Exception;

namespace RALROVO.Domain2.Shared.Permissions
{
    public static class PermissionManager
    {
        /// <summary>
        /// One process-wide cache holds both the domain-filtered permission lists and the final
        /// check results; its entries stay until a RemoveUsersCachedData overload removes them.
        /// </summary>
        private static PermissionManagerCache m_PermissionManagerCache;

        static PermissionManager()
        {
            m_PermissionManagerCache = new PermissionManagerCache();
        }

        /// <summary>
        /// Only the pair AUTH and AuthenticateImperson is accepted; any other combination throws
        /// DomainException instead of returning false.
        /// </summary>
        public static bool IsPermitedToImpersonate(UserInfoBase userInfo, UserInfoBase userToImpersonate, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext context)
        {

            if (!(type == PermissionDataKeys.PermissionTypes.AUTH && context == PermissionDataKeys.PermissionContext.AuthenticateImperson))
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal server error: IsPermitedToImpersonate: only AUTH and AuthenticateImperson are enabled here");
            }

            if (!(userInfo.UserInfoBaseData.State == UserInfoBaseData.UserInfoBaseDataKeys_State.OK && userToImpersonate.UserInfoBaseData.State == UserInfoBaseData.UserInfoBaseDataKeys_State.OK))
            {
                return false;
            }

            // A system admin is allowed as soon as both users are in OK state, without consulting
            // permissions.
            if (userInfo.IsSystemAdmin())
            {
                return true;
            }


            IEnumerable<PermissionInfo> permissions = GetUserPermissionsForDomain<UserInfoBase, UserInfoBase.UserInfoBaseKeys>(userInfo, userToImpersonate, type, context);
            // True if any enabled permission is SystemAdmin_AuthenticateImperson, or is
            // Domain_AuthenticateImperson bound to the target's owner domain. Example:
            // Domain_AuthenticateImperson bound to domain D1 does not allow impersonating a user
            // owned by D2.
            return permissions.Any(p => p.State == PermissionInfo.PermissionInfoKeys_State.ENABLE &&
                    (p.Permission.Key == PermissionDataKeys.PermissionKeys.SystemAdmin_AuthenticateImperson ||
                        (p.Domain == userToImpersonate.OwnerContext_Domain && p.Permission.Key == PermissionDataKeys.PermissionKeys.Domain_AuthenticateImperson)
                    )
            );
        }



        public static bool IsPermitted<T, TEnumKey>(UserInfoBase userInfo, T objToCheck, TEnumKey key, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null) where T : IKVData<TEnumKey> where TEnumKey : struct, IComparable, IConvertible, IFormattable
        {
            // The generic constraints cannot demand an enum, so the check happens at runtime.
            if (!(typeof(TEnumKey).IsEnum))
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal server error: TEnum type must be Enum");
            }

            if (!(userInfo.UserInfoBaseData.State == UserInfoBaseData.UserInfoBaseDataKeys_State.OK))
            {
                return false;
            }

            #region GUID and self check

            // For CREATE, CREATE_SELF, DELETE and DELETE_SELF, the key's name must pass
            // IsStringGuid, otherwise the answer is false before any permission is read.
            if (type == PermissionDataKeys.PermissionTypes.CREATE || type == PermissionDataKeys.PermissionTypes.CREATE_SELF || type == PermissionDataKeys.PermissionTypes.DELETE || type == PermissionDataKeys.PermissionTypes.DELETE_SELF)
            {
                if (!PermissionHelpers.IsStringGuid(key.ToString()))
                {
                    return false;
                }
            }

            // For UserInfoBaseData, a creator may act on their own temporary user record. The
            // condition accepts any one of the four SELF types.
            if (typeof(T) == typeof(UserInfoBaseData) && (type == PermissionDataKeys.PermissionTypes.CREATE_SELF || type == PermissionDataKeys.PermissionTypes.READ_SELF || type == PermissionDataKeys.PermissionTypes.UPDATE_SELF || type == PermissionDataKeys.PermissionTypes.DELETE_SELF))
            {
                //check isTemp -> if true and creator = current user -> all type SELF are ok
                UserInfoBaseData userInfoToCheck = objToCheck as UserInfoBaseData;
                // A temporary user record may be acted on by its creator with any SELF type; this
                // shortcut returns before the cache is read or written.
                if (userInfoToCheck.Creator != null &&
                    userInfoToCheck.IsTemporary == true &&
                    userInfo.UserInfoBaseData.Guid == userInfoToCheck.Creator
                    )
                {
                    return true;
                }
            }

            #endregion

            // The filtered list is computed before the cache lookup because it is one of the
            // arguments identifying the cached result.
            IEnumerable<PermissionInfo> permissions = GetUserPermissionsForDomain<T, TEnumKey>(userInfo, objToCheck, type, context);

            bool? result = null;
            // Get result from cache if exists
            result = m_PermissionManagerCache.GetCheckPermissionResultIfExists(userInfo, permissions, objToCheck, key, type, context);
            if (result == null)
            {
                // Check permission with parameters
                result = IsPermitted(userInfo, permissions, objToCheck, key, type, context);
                // First fallback: a SELF type is retried as its plain type, with isTypeAdated true
                // so the private method does not switch it back to SELF.
                if (result == null && PermissionHelpers.IsPermissionType_SELF(type))
                {
                    PermissionDataKeys.PermissionTypes typeNoSelf = PermissionHelpers.GetPermissionWithoutSELF(type);
                    result =IsPermitted(userInfo, permissions, objToCheck, key, typeNoSelf, context,true);
                }

                if (result == null && !PermissionHelpers.IsStringGuid(key.ToString()))
                {
                    // Enum.TryParse fails when TEnumKey has no member named Guid, and this
                    // fallback is then skipped.
                    if (Enum.TryParse("Guid", out TEnumKey keyGuid))
                    {
                        result = IsPermitted(userInfo, permissions, objToCheck, keyGuid, type, context);
                    }
                }
                // Last fallback combines both changes: the Guid key and the type without SELF.
                if (result == null && !PermissionHelpers.IsStringGuid(key.ToString()) && PermissionHelpers.IsPermissionType_SELF(type) && Enum.TryParse("Guid", out TEnumKey keyGuid1))
                {
                    PermissionDataKeys.PermissionTypes typeNoSelf = PermissionHelpers.GetPermissionWithoutSELF(type);
                    result = IsPermitted(userInfo, permissions, objToCheck, keyGuid1, typeNoSelf, context,true);
                }

                if (result == null)
                {
                    // No matching rule means denial, and this false is cached too, so an identical
                    // later check returns it without evaluating again.
                    result = false;
                }
                // Result to cache 
                m_PermissionManagerCache.SetCheckPermissionResult(userInfo, permissions, objToCheck, key, type, context, (bool)result);
            }
            return (bool)result;
        }

        /// <summary>
        /// Walks the permissions in order. The first CheckPermission result of true ends the walk
        /// with CheckObjectOwner's answer. A false is remembered while later permissions are still
        /// tried. It returns false if some permission gave false and none gave true, and null when
        /// none decided.
        /// </summary>
        private static bool? IsPermitted<T, TEnumKey>(UserInfoBase userInfo, IEnumerable<PermissionInfo> permissions, T objToCheck, TEnumKey key, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null,bool isTypeAdated=false) where T : IKVData<TEnumKey> where TEnumKey : struct, IComparable, IConvertible, IFormattable
        {
            bool? isPermitted = null;
            if (permissions != null && permissions.Count() > 0)
            {
                foreach (PermissionInfo p in permissions)
                {
                    // typeNotAdated starts as the requested type and may be changed to its SELF
                    // variant, so that a domain-scoped permission is looked up under the SELF
                    // rule.
                    PermissionDataKeys.PermissionTypes typeNotAdated = type;
                    if (p.Permission != null)
                    {
                        // Switches to SELF when the permission needs a domain owner and the object
                        // belongs to the user's non-empty domain but not to the user. The user
                        // must not own it, or it has no owner user. This applies only if the type
                        // is not already SELF or adapted, and the SELF variant does not need a
                        // user owner.
                        if (objToCheck.MustHaveDomainOwnerContext(p, type, context) )
                        { 
                            if(objToCheck.OwnerContext_User == Guid.Empty || objToCheck.OwnerContext_User != userInfo.OwnerContext_User)
                            {
                                if(objToCheck.OwnerContext_Domain!=Guid.Empty && objToCheck.OwnerContext_Domain==userInfo.OwnerContext_Domain)
                                {
                                    if (!PermissionHelpers.IsPermissionType_SELF(type) && !isTypeAdated)
                                    {
                                        PermissionDataKeys.PermissionTypes typeNotAdatedCheck = PermissionHelpers.GetPermissionWithSELF(type);
                                        if(!objToCheck.MustHaveUserOwnerContext(p, typeNotAdatedCheck, context) )
                                        {
                                            typeNotAdated = typeNotAdatedCheck;
                                        }
                                    }
                                }
                            }                          
                        }
                        // Also switches to SELF when the permission needs a domain owner but not a
                        // user owner and the object's domain equals the domain the permission is
                        // bound to.
                        if (objToCheck.MustHaveDomainOwnerContext(p, type, context) && !objToCheck.MustHaveUserOwnerContext(p, type, context))
                        {                         
                            if (objToCheck.OwnerContext_Domain == p.Domain && !PermissionHelpers.IsPermissionType_SELF(type)  && !isTypeAdated)
                            {
                                typeNotAdated = PermissionHelpers.GetPermissionWithSELF(type);
                            }
                        }
                        // For a system admin any SELF adaptation is undone by using the requested
                        // type without SELF; already adapted types from the public fallbacks are
                        // left as they are.
                        if (userInfo.IsSystemAdmin() && !isTypeAdated && PermissionHelpers.IsPermissionType_SELF(typeNotAdated))
                        {
                            typeNotAdated = PermissionHelpers.GetPermissionWithoutSELF(type);
                        }

                        bool? check = PermissionDataRelations.CheckPermission(p.Permission.Key, objToCheck, key, typeNotAdated, context);
                        // A null result from CheckPermission is not a decision, so the loop moves
                        // on to the next permission.
                        if (check != null)
                        {
                            if (check == true)
                            {
                                return CheckObjectOwner(userInfo, p, objToCheck, typeNotAdated, context);
                            }
                            isPermitted = check;
                        }
                    }
                }
            }
            return isPermitted;
        }

        /// <summary>
        /// Runs after a positive rule match and checks ownership. Admins and permissions that need
        /// no domain owner pass. A user without domain role information fails. A domain mismatch is
        /// then resolved by the permission group and binding. Finally, user ownership is checked.
        /// </summary>
        private static bool CheckObjectOwner<T>(UserInfoBase userInfo, PermissionInfo permission, T objToCheck, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null) where T : IKVData
        {
            if (userInfo.IsSystemAdmin() || !objToCheck.MustHaveDomainOwnerContext(permission, type, context))
            {
                return true;
            }

            if (userInfo.DomainInfoRole == null || userInfo.DomainInfoRole.DomainInfo == null)
            {
                return false;
            }

            if (userInfo.DomainInfoRole.DomainInfo.Guid != objToCheck.OwnerContext_Domain)
            {
 
                // When the user's domain differs from the object's, a Domain-group permission
                // passes at once. Otherwise the permission must be bound to the object's domain,
                // and the method falls through to the user check.
                if (permission.Permission.PermGroup.Key == PermissionDataKeys.PermissionGroupKeys.Domain)
                {
                    return true;
                }
                else if (permission.Domain == null || permission.Domain != objToCheck.OwnerContext_Domain)
                {
                    return false;
                }                
            }
            if (objToCheck.MustHaveUserOwnerContext(permission, type, context))
            {
                // A different owner user rejects only SELF types or a user without data; a
                // non-SELF type passes even when another user owns the object.
                if (userInfo.UserInfoBaseData == null || userInfo.UserInfoBaseData.Guid != objToCheck.OwnerContext_User)
                {
                    if (userInfo.UserInfoBaseData == null || PermissionHelpers.IsPermissionType_SELF(type))
                    {
                        return false;
                    }
                }
            }
            return true;

        }

        /// <summary>
        /// Returns the permissions that count for this object, never an empty list, using the cache
        /// when it holds an entry for the same arguments.
        /// </summary>
        private static IEnumerable<PermissionInfo> GetUserPermissionsForDomain<T, TEnumKey>(UserInfoBase userInfo, T objToCheck, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null) where T : IKVData<TEnumKey> where TEnumKey : struct, IComparable, IConvertible, IFormattable
        {
            List<PermissionInfo> permissions = userInfo.PermissionInfo_Effective;
            if(permissions==null)
            {
                permissions = new List<PermissionInfo>();
            }
            // An empty effective list gets the User_PLACEHOLDER_NoRights entry. It is also written
            // back to userInfo, so later calls and the cache see the same one-entry list.
            if (permissions.Count == 0)
            {
                permissions.Add(InternalDs2PermissionDataBase.GetPermission(PermissionDataKeys.PermissionKeys.User_PLACEHOLDER_NoRights).GetPermissionInfo());
                userInfo.PermissionInfo_Effective = permissions;
            }

            List<PermissionInfo> permissionsDomain = null;

            // Get result from cache if exists
            permissionsDomain = m_PermissionManagerCache.GetDomainPermissionstIfExists_OnlyForRead<T, TEnumKey>(userInfo, permissions, objToCheck, type, context);
            if (permissionsDomain == null)
            {
                string domainName = PermissionDataModel.AppNameReserved.DS2.ToString();
                // Keeps enabled DS2 permissions. An object with no domain keeps those not needing
                // a domain owner. A system admin keeps all, and Domain-group permissions are
                // always kept. Any other permission is kept only when bound to the object's
                // domain.
                permissionsDomain = permissions.Where(x => x.AppName == domainName && x.State == PermissionInfo.PermissionInfoKeys_State.ENABLE).Where(x =>
                {
                    Guid targetDomain = objToCheck.OwnerContext_Domain;
                    if (targetDomain == Guid.Empty && !objToCheck.MustHaveDomainOwnerContext(x, type, context))
                    {
                        return true;      
                    }
                    // SYSTEM ADMIN
                    if (userInfo.IsSystemAdmin())
                    {
                        return true;
                    }
                    if (x.Permission.PermGroup.Key == PermissionDataKeys.PermissionGroupKeys.Domain)
                    {
                        return true;
                    }
                    if (x.Domain == null || x.Domain != targetDomain)
                    {
                        return false;
                    }
                    return true;
                }).ToList();

                // The placeholder is also used when filtering leaves nothing, so callers and the
                // cache always receive at least one entry.
                if (permissionsDomain.Count == 0)
                {
                    permissionsDomain.Add(InternalDs2PermissionDataBase.GetPermission(PermissionDataKeys.PermissionKeys.User_PLACEHOLDER_NoRights).GetPermissionInfo());
                }
                m_PermissionManagerCache.SetDomainPermission<T, TEnumKey>(userInfo, permissions, objToCheck, type, context, permissionsDomain);
            }


            return permissionsDomain;
        }

        /// <summary>
        /// Each overload clears cached data for a user, for a user within one domain, or for one
        /// domain, as PermissionManagerCache defines.
        /// </summary>
        public static void RemoveUsersCachedData(UserInfoBase userInfo)
        {
            m_PermissionManagerCache.RemoveCache(userInfo);
        }

        public static void RemoveUsersCachedData(UserInfoBase userInfo, Guid targetDomain)
        {
            m_PermissionManagerCache.RemoveCache(userInfo, targetDomain);
        }

        public static void RemoveUsersCachedData(Guid targetDomain)
        {
            m_PermissionManagerCache.RemoveCache(targetDomain);
        }

    }
}
