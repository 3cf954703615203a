using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using System;
using System.Linq;

namespace RALROVO.Domain2.Shared.Permissions.Extension
{
    /// <summary>
    /// Decides which owning context (domain or user) a request must carry, and maps a request
    /// context to a permission type that is either for all data or only for one's own.
    /// </summary>
    public static class PermissionExtension
    {
        /// <summary>
        /// return a permission information
        /// 2018.01.10 : create
        /// </summary>
        /// <param name="perm"></param>
        /// <returns></returns>
        public static PermissionInfo GetPermissionInfo(this PermissionDataModel.Permission perm)
        {
            // Copies only the group's name, so PermGroup must be loaded on perm or this line
            // throws.
            return new PermissionInfo
            {
                Guid = perm.Guid,
                Name = perm.Name,
                PermGroup = perm.PermGroup.Name
            };
        }

        /// <summary>
        /// this method check if for input combination of model and context, the domain owner context should exists
        /// 2018.10.14 : create
        /// </summary>
        /// <param name="model"></param>
        /// <param name="permission"></param>
        /// <param name="type"></param>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public static bool MustHaveDomainOwnerContext
            (this IKVData model, PermissionInfo permission, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? ctx = null)
        {
            // These two models never need a domain owner, whatever the permission or context.
            if (model is ApplicationInfo || model is SystemLimitation)
                return false;

            // A permission list request has no owning domain. Other contexts with a PermissionInfo
            // model still fall through to the checks below.
            if (model is PermissionInfo && ctx == PermissionDataKeys.PermissionContext.GetPermissionList)
                return false;

            // While a domain is being created or registered it has no Guid yet, so no owning
            // domain can be given. When ctx is null, every comparison here is false and the method
            // returns true.
            if (permission.Permission.Key == PermissionDataKeys.PermissionKeys.Domain_CreateDomain &&
                (ctx == PermissionDataKeys.PermissionContext.SetDomain || 
                ctx == PermissionDataKeys.PermissionContext.RegisterDomain_phase1 ||
                ctx == PermissionDataKeys.PermissionContext.RegisterDomain_phase2)
               ) 
            {
                // Only these domain and user models are exempt during creation. Any other model in
                // these contexts still needs a domain owner.
                if (model is DomainInfoFull || model is DomainInfoDetail || model is DomainInfoRole ||
                    model is UserInfoFull || model is UserInfoBase || model is AuthInfo ||
                    model is UserInfoBaseData || model is UserInfoDetail)
                {
                    return false;
                }
            }
            // Domain ownership is required by default, so a new model type is checked unless it is
            // listed above.
            return true;
        }

        /// <summary>
        /// this method check if for input combination of model and context, the user owner context should exists
        /// 2018.10.14 : create
        /// </summary>
        /// <param name="model"></param>
        /// <param name="permission"></param>
        /// <param name="type"></param>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public static bool MustHaveUserOwnerContext
            (this IKVData model, PermissionInfo permission, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? ctx = null)
        {
            // we don't check these models at all
            if ((model is ApplicationInfo || model is DomainInfoDetail || model is DomainInfoFull ||
                model is DomainLimitation || model is SystemLimitation || model is DomainInfoRole ||
                model is AuthTypePolicyInfo || model is GroupDetail || model is GroupInfo ||
                model is ContactInfo || model is ContactInfoData || model is AddressInfo)
               )
            {
                // These models are exempt from any user owner check, before the context is looked
                // at.
                return false;
            }
            
            // Domain, role, group and permission-list settings belong to a domain, not to one
            // user.
            if (model is PermissionInfo)
            {
                if (ctx == PermissionDataKeys.PermissionContext.GetDomainDefaultSetting ||
                        ctx == PermissionDataKeys.PermissionContext.SetDomainDefaultSetting ||
                        ctx == PermissionDataKeys.PermissionContext.GetRoleDefaultSetting ||
                        ctx == PermissionDataKeys.PermissionContext.SetRoleDefaultSetting ||
                        ctx == PermissionDataKeys.PermissionContext.GetRoleLimitSetting ||
                        ctx == PermissionDataKeys.PermissionContext.SetRoleLimitSetting ||
                        ctx == PermissionDataKeys.PermissionContext.GetGroupInfo ||
                        ctx == PermissionDataKeys.PermissionContext.GetPermissionList ||
                        ctx == PermissionDataKeys.PermissionContext.GetDomainUsedPermissionList
                    )
                {
                    // Other contexts with a PermissionInfo model fall through and still need a
                    // user owner.
                    return false;
                }
            }

            // Only user-related models reach this check. Any other model not excluded above always
            // needs a user owner.
            if (model is UserInfoBaseData || model is UserInfoBase || model is UserInfoDetail || model is AuthInfo)
            {
                // check first if the context is for creating or deleting a user
                // then owner_context_user is uesless (it is empty)
                if (ctx == PermissionDataKeys.PermissionContext.SetUser && (type == PermissionDataKeys.PermissionTypes.CREATE || type == PermissionDataKeys.PermissionTypes.CREATE_SELF) ||
                    ctx == PermissionDataKeys.PermissionContext.DeleteUser && (type == PermissionDataKeys.PermissionTypes.DELETE || type == PermissionDataKeys.PermissionTypes.DELETE_SELF) ||
                    ctx == PermissionDataKeys.PermissionContext.AddUserToDomain ||
                    ctx == PermissionDataKeys.PermissionContext.ChangeUserDomainRole ||
                    ctx == PermissionDataKeys.PermissionContext.RemoveUserFromDomain)
                {
                    // Create and delete are exempt only when paired with the matching permission
                    // type. The three domain-membership contexts are exempt for any type. With a
                    // null ctx none of these match, so the method returns true.
                    return false;
                }
            }
            return true;

        }

        /// <summary>
        /// generally in all the methods, the request should hold the permission type.
        /// but incase if it is neccessary for an method to handle different types of permission,
        /// this method could help to determine the real permission type.
        /// 2018.07.135 : 
        /// Note: the input is UserInfoBase (as parent of UserInfoBaseData and ...) becuase we need to access only some
        ///  data and not all
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="operType"></param>
        /// <returns></returns>
        /// <remarks>
        /// 2019.10.14 changed from Domain2.UserInfoBase to Domain2.UserInfoBaseData
        /// 2019.11.19 changed from Domain2.UserInfoBaseData to DataModel.UserInfoBase
        /// with introduction of new work flow processor, we don't give 2 permission (self & all) in permission context
        /// so in some contexts, regardless of if the ownerContext_user/ownerContext_domain exists or not, we return ALL.
        /// Reminder: READ_ALL/UPDATE_ALL/DELETE_ALL/CREATE_ALL -> return regardless of ctx
        ///           READ_SELF/UPDATE_SELF/DELETE_SELF/CREATE_SELF -> return regardless of ctx
        ///           READ_ALL/UPDATE_ALL/DELETE_ALL/CREATE_ALL -> ctx=ME return README1 of below switch case < user.OwnerContext_User != Guid.Empty && user.Guid != ctxUserGuid >
        ///           READ_SELF/UPDATE_SELF/DELETE_SELF/CREATE_SELF -> ctx=ME return README2 of below switch case < user.OwnerContext_User != Guid.Empty && user.Guid != ctxUserGuid >
        /// </remarks>

        public static PermissionDataKeys.PermissionTypes DeterminePermissionType(this UserInfoBase user, PermissionDataKeys.PermissionContext ctx, Guid? ctxUserGuid = null, Guid? ctxDomainGuid = null, uint? operType = null)
        {
            // The _SELF result is chosen only when the target (ctxDomainGuid or ctxUserGuid)
            // matches the caller's own context. Otherwise the caller needs the for-everything
            // type. Any context not listed here throws.
            switch (ctx)
            {
                case PermissionDataKeys.PermissionContext.GetDomainDefaultSetting:
                case PermissionDataKeys.PermissionContext.GetRoleDefaultSetting:
                case PermissionDataKeys.PermissionContext.GetRoleLimitSetting:
                case PermissionDataKeys.PermissionContext.GetDomainUsedPermissionList:
                case PermissionDataKeys.PermissionContext.GetDomainPermissionUsersAndGroups:
                case PermissionDataKeys.PermissionContext.GetDomainDefaultSettingBasedOnLinkCode:
                case PermissionDataKeys.PermissionContext.GetDomainInfo:
                case PermissionDataKeys.PermissionContext.GetDomainExternalGroups:
                case PermissionDataKeys.PermissionContext.GetGroupInfo:
                case PermissionDataKeys.PermissionContext.GetGroupUsersAndGroups:
                    // Domain-scoped reads compare against the domain. A null ctxDomainGuid always
                    // gives READ.
                    if (!CheckContextDomainGuidForDeterminePermissionType(user, ctxDomainGuid))
                    {
                        return PermissionDataKeys.PermissionTypes.READ;  // README1
                    }
                    return PermissionDataKeys.PermissionTypes.READ_SELF;    // README2
                
                case PermissionDataKeys.PermissionContext.GetUserBaseInfo:
                case PermissionDataKeys.PermissionContext.GetUserFullInfo:
                case PermissionDataKeys.PermissionContext.GetUserPermissionListForDomain:
                case PermissionDataKeys.PermissionContext.GetUserDevices:
                    // User-scoped reads compare against the user. A null ctxUserGuid always gives
                    // READ.
                    if (!CheckContextUserGuidForDeterminePermissionType(user, ctxUserGuid))
                    {
                        return PermissionDataKeys.PermissionTypes.READ;   // README1
                    }
                    return PermissionDataKeys.PermissionTypes.READ_SELF;      // README2

                case PermissionDataKeys.PermissionContext.SetDomainDefaultSetting:
                case PermissionDataKeys.PermissionContext.SetRoleDefaultSetting:
                case PermissionDataKeys.PermissionContext.SetRoleLimitSetting:
                case PermissionDataKeys.PermissionContext.AssignUserToGroup:
                case PermissionDataKeys.PermissionContext.RemoveUserFromGroup:
                case PermissionDataKeys.PermissionContext.AddUserPermission:
                case PermissionDataKeys.PermissionContext.RemoveUserPermission:
                case PermissionDataKeys.PermissionContext.ChangeUsersPermission:
                case PermissionDataKeys.PermissionContext.ChangeUserDomainRole:
                case PermissionDataKeys.PermissionContext.SetGroupUsersAndGroups:
                case PermissionDataKeys.PermissionContext.AssignGroupToGroup:
                case PermissionDataKeys.PermissionContext.RemoveGroupFromGroup:
                case PermissionDataKeys.PermissionContext.AddGroupPermission:
                case PermissionDataKeys.PermissionContext.RemoveGroupPermission:
                case PermissionDataKeys.PermissionContext.ChangeGroupsPermission:
                case PermissionDataKeys.PermissionContext.ChangeGroupDomainRole:
                    // When a user Guid is given, it decides the result alone and the domain is not
                    // checked. Without one, the domain Guid decides.
                    if (!ctxUserGuid.HasValue)
                    {
                        if (!CheckContextDomainGuidForDeterminePermissionType(user, ctxDomainGuid))
                        {
                            return PermissionDataKeys.PermissionTypes.UPDATE;
                        }
                        return PermissionDataKeys.PermissionTypes.UPDATE_SELF;
                    }
                    else
                    {
                        if (!CheckContextUserGuidForDeterminePermissionType(user, ctxUserGuid))
                        {
                            return PermissionDataKeys.PermissionTypes.UPDATE;
                        }
                        return PermissionDataKeys.PermissionTypes.UPDATE_SELF;
                    }

                case PermissionDataKeys.PermissionContext.SetMetadata:
                case PermissionDataKeys.PermissionContext.SetDevice:
                    // Here operType 0 means create and 1 means update. A null operType or any
                    // other value falls through to the throw below.
                    if (operType.HasValue)
                    {
                        switch (operType.Value)
                        {
                            case 0:
                                if (!CheckContextUserGuidForDeterminePermissionType(user, ctxUserGuid))
                                {
                                    return PermissionDataKeys.PermissionTypes.CREATE;
                                }
                                return PermissionDataKeys.PermissionTypes.CREATE_SELF;
                            case 1:
                                if (!CheckContextUserGuidForDeterminePermissionType(user, ctxUserGuid))
                                {
                                    return PermissionDataKeys.PermissionTypes.UPDATE;
                                }
                                return PermissionDataKeys.PermissionTypes.UPDATE_SELF;

                        }
                    }
                    // Reached only when operType is null or not 0 or 1.
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, $"System couldn't determine permission type for ctx={ctx} and operType={operType}");

                case PermissionDataKeys.PermissionContext.SetDomain:
                case PermissionDataKeys.PermissionContext.SetContactInfo:
                case PermissionDataKeys.PermissionContext.SetAddressInfo:
                case PermissionDataKeys.PermissionContext.SetGroup:
                case PermissionDataKeys.PermissionContext.AddGroupToDomain:
                    // The same 0 = create, 1 = update rule applies, but matching is done on the
                    // domain.
                    if (operType.HasValue)
                    {
                        switch (operType.Value)
                        {
                            case 0:
                                if (!CheckContextDomainGuidForDeterminePermissionType(user, ctxDomainGuid))
                                {
                                    return PermissionDataKeys.PermissionTypes.CREATE;
                                }
                                return PermissionDataKeys.PermissionTypes.CREATE_SELF;
                            case 1:
                                if (!CheckContextDomainGuidForDeterminePermissionType(user, ctxDomainGuid))
                                {
                                    return PermissionDataKeys.PermissionTypes.UPDATE;
                                }
                                return PermissionDataKeys.PermissionTypes.UPDATE_SELF;
                        }
                    }
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, $"System couldn't determine permission type for ctx={ctx} and operType={operType}");

                case PermissionDataKeys.PermissionContext.SetUser:
                case PermissionDataKeys.PermissionContext.AddUserToDomain:
                    if (operType.HasValue)
                    {
                        switch (operType.Value)
                        {
                            // Creating a user has no user Guid yet, so the domain decides.
                            // Updating targets an existing user, so the user Guid decides.
                            case 0:
                                if (!CheckContextDomainGuidForDeterminePermissionType(user, ctxDomainGuid))
                                {
                                    return PermissionDataKeys.PermissionTypes.CREATE;
                                }
                                return PermissionDataKeys.PermissionTypes.CREATE_SELF;
                            case 1:
                                if (!CheckContextUserGuidForDeterminePermissionType(user, ctxUserGuid))
                                {
                                    return PermissionDataKeys.PermissionTypes.UPDATE;
                                }
                                return PermissionDataKeys.PermissionTypes.UPDATE_SELF;
                        }
                    }
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, $"System couldn't determine permission type for ctx={ctx} and operType={operType}");
                
                case PermissionDataKeys.PermissionContext.DeleteDomain:
                case PermissionDataKeys.PermissionContext.DeleteContactInfo:
                case PermissionDataKeys.PermissionContext.DeleteAddressInfo:
                case PermissionDataKeys.PermissionContext.DeleteUser:
                case PermissionDataKeys.PermissionContext.RemoveUserFromDomain:
                case PermissionDataKeys.PermissionContext.DeleteGroup:
                case PermissionDataKeys.PermissionContext.RemoveGroupFromDomain:
                    // All of these deletes, including DeleteUser, are matched on the domain and
                    // not on the user Guid.
                    if (!CheckContextDomainGuidForDeterminePermissionType(user, ctxDomainGuid))
                    {
                        return PermissionDataKeys.PermissionTypes.DELETE;
                    }
                    return PermissionDataKeys.PermissionTypes.DELETE_SELF;

                case PermissionDataKeys.PermissionContext.DeleteMetadata:
                case PermissionDataKeys.PermissionContext.RemoveDevice:
                    // Metadata and devices belong to a user, so removing them is matched on the
                    // user Guid.
                    if (!CheckContextUserGuidForDeterminePermissionType(user, ctxUserGuid))
                    {
                        return PermissionDataKeys.PermissionTypes.DELETE;
                    }
                    return PermissionDataKeys.PermissionTypes.DELETE_SELF;


                default:
                    // Every new PermissionContext value must be added to one of the groups above,
                    // or calls with it fail at runtime.
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, $"Context {ctx} is not yet defined in DeterminePermissionType method");
            }
        }

        /// <summary>
        /// *Notes :
        /// In some cases, when ctxUserGuid is not empty(ctxUserGuid.HasValue -> it has value), then we need
        /// to check if user.Data.OwnerContext_User is not empty and is equal to ctxUserGuid. if it does, we want
        /// to to return UPDATE_SELF type because user is somehow trying to update his own data not all. For instance,
        /// user may request AssignUserToGroup or  etc action. Obviusly, we should check for exsitance of user.Data.OwnerContext_User
        /// which equals to user.Guid. if those condition is const, we return * XXX_SELF* and not * XXX_ALL* types.
        /// for example: ctxUserGuid=xxxx-xxxx-xxxx
        ///   *** CASE 1
        ///      user.Guid=1111-1111-1111
        ///      user.Data.OwnerContext_User=1111-1111-1111
        ///   => Output=UPDATE_SELF
        ///   *** CASE 2
        ///      user.Guid=1111-1111-1111
        ///      user.Data.OwnerContext_User=PATATO
        ///   => Output=UPDATE_ALL
        /// </summary>
        /// <param name="user"></param>
        /// <param name="userCtxGuid"></param>
        /// <returns></returns>
        /// <remarks>
        ///  2019.01.10 : rename from isUserCtxGuidMatched to CheckContextUserGuidForDeterminePermissionType
        /// </remarks>
        private static bool CheckContextUserGuidForDeterminePermissionType(this UserInfoBase user, Guid? userCtxGuid)
        {
            // True only when a context Guid is given, the caller's OwnerContext_User is set, and
            // the two are equal. user.Guid itself is not compared.
            if (userCtxGuid.HasValue && user.OwnerContext_User != Guid.Empty &&
                userCtxGuid == user.OwnerContext_User)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if ctxDomainGuid is self and also must be in domains list
        ///  it is enough to check only owner_context_domain or permission list.
        ///  but I want to be sure
        /// </summary>
        /// <param name="user"></param>
        /// <param name="domainCtxGuid"></param>
        /// <returns></returns>
        /// <remarks>
        ///  2019.01.10 : rename from isDomainCtxGuidMatched to CheckContextDomainGuidForDeterminePermissionType
        /// </remarks>
        private static bool CheckContextDomainGuidForDeterminePermissionType(this UserInfoBase user, Guid? domainCtxGuid)
        {
            // A null domain Guid never matches, so callers fall back to the for-everything type.
            if (domainCtxGuid.HasValue)
            {   
                // A match on either the caller's owning domain or the domain of any effective
                // permission is enough. A null PermissionInfo_Effective is treated as having no
                // domains.
                if (domainCtxGuid == user.OwnerContext_Domain ||
                    (user.PermissionInfo_Effective != null &&
                        user.PermissionInfo_Effective.Any(p => p.OwnerContext_Domain == domainCtxGuid))
                   )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// this method will transmutate a predetermined permission type to the same with delete flag
        /// currently, it is used in groups but may be extended for everywhere 
        /// 2019.01.04 : create
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static PermissionDataKeys.PermissionTypes TransmutatePermissionToDelete(this PermissionDataKeys.PermissionTypes type)
        {
            // Only the SELF/ALL scope of the input is kept. Any other input type becomes DELETE.
            if (PermissionHelpers.IsPermissionType_SELF(type))
                return PermissionDataKeys.PermissionTypes.DELETE_SELF;
            else
                return PermissionDataKeys.PermissionTypes.DELETE;
        }

        /// <summary>
        /// Keeps the SELF/ALL scope of the input and turns it into a create type. Any type that is
        /// not SELF gives CREATE.
        /// </summary>
        public static PermissionDataKeys.PermissionTypes TransmutatePermissionToCreate(this PermissionDataKeys.PermissionTypes type)
        {
            if (PermissionHelpers.IsPermissionType_SELF(type))
                return PermissionDataKeys.PermissionTypes.CREATE_SELF;
            else
                return PermissionDataKeys.PermissionTypes.CREATE;
        }

    }
}
