/*
 * Handles user metadata writes, moving a user to another domain, adding and removing users in
 * groups, and adding user permissions. Each public method passes its request and a permission
 * context to EngineExtensions.BaseResponseCreator together with a lambda. The lambda receives the
 * request, the authenticated user, a flag and an audit context. Inside it, the code validates the
 * input, loads records from the Store singleton, checks rights through IsPermitted and then calls
 * the matching store operation. Of these methods, only SetMetadataAsync wraps its writes in a
 * named store transaction.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl : I_DS_API
    {
        /// <summary>
        /// User metadata set/update
        /// </summary>
        /// <param name="setMetadataRequest">Set metadata request</param>
        /// <returns>Set metadata response</returns>
        public async Task<SetMetadataResponse> SetMetadataAsync(SetMetadataRequest setMetadataRequest)
        {
            // The context is kept in a local so that the same value drives the base response call
            // and the permission type checks inside the lambda.
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.M_SetUserMetadata;
            return await EngineExtensions.BaseResponseCreator(setMetadataRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // The raw metadata payload is validated before any store access takes place.
                EngineExtensions.CheckInputValue(req.GetMetadataRaw(), "metadata");
                // The predicate marks the input invalid only when both App and AppId are missing,
                // so either one is enough. When both are set, App wins: App=5 and AppId=7 give
                // appId 5.
                EngineExtensions.CheckInputValue(req.App, "app or appId", (x) => (false == x.HasValue && false == req.AppId.HasValue));
                // AppId.Value is reached only when App is null, and the check above has already
                // rejected the case where AppId is null as well.
                uint appId = req.App ?? req.AppId.Value; 
                // Both containers share the same application and owner context. One collects new
                // items to insert, the other existing items to update. The application info is
                // fetched once for each container.
                UserMetadataInfo umi2Ins = new UserMetadataInfo() { ApplicationInfo = await Store.Store.GetInstance().GetApplicationInfoAsync(appId, null, auditMessageCtx), Metadata = new List<UserMetadataInfoData>() { }, OwnerContext_Domain = req.Domain, OwnerContext_User = req.User };
                UserMetadataInfo umi2Upd = new UserMetadataInfo() { ApplicationInfo = await Store.Store.GetInstance().GetApplicationInfoAsync(appId, null, auditMessageCtx), Metadata = new List<UserMetadataInfoData>() { }, OwnerContext_Domain = req.Domain, OwnerContext_User = req.User };
                foreach(UserMetadataInfoData umDataItem in req.GetMetadata(req.Domain, req.User, true))
                {
                    EngineExtensions.CheckInputValue(umDataItem.Key, "key can not be empty", EngineExtensions.CheckInputsNotNullOrEmtyPredicate<string>);
                    // An item whose Guid is null or Guid.Empty counts as new. For example, items
                    // with Guids null, Empty and a real value give two inserts and one update.
                    if(umDataItem.Guid == null || umDataItem.Guid == Guid.Empty)
                    {
                        umi2Ins.Metadata.Add(umDataItem); 
                        continue; 
                    }
                    umi2Upd.Metadata.Add(umDataItem);
                }
                // The random suffix gives each call its own transaction name. That name is passed
                // to the insert, the update, the commit and the rollback.
                string transactionName = "SetMetadata_" + Guid.NewGuid().ToString();
                Store.Store.GetInstance().StartTransaction(transactionName, false);
                try
                {
                    // Each branch runs only when its list is non-empty, so Metadata[0] below
                    // always exists. The item-level permission check is evaluated on that first
                    // item.
                    if (umi2Ins.Metadata.Count > 0)
                    {
                        // The last argument is 0u here and 1u in the update branch, so inserts and
                        // updates can resolve to different permission types for the same user and
                        // domain.
                        PermissionDataKeys.PermissionTypes permType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, req.User, req.Domain, 0u);
                        if (false == authUser.IsPermitted(umi2Ins.Metadata[0], UserMetadataInfoData.UserMetadataInfoDataKeys.Guid, permType, permissionCtx))
                        {
                            throw new DomainException(DomainExceptionType.AccessDenied, "User hasn't rights to create metadata for this user (II)");
                        }
                        // req.Replace is passed only to the insert call; the update call does not
                        // receive it.
                        await Store.Store.GetInstance().InsertUserMetadataInfoAsync(req.User, umi2Ins, req.Replace, transactionName, auditMessageCtx);    
                    }
                    if (umi2Upd.Metadata.Count > 0)
                    {
                        PermissionDataKeys.PermissionTypes permType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, req.User, req.Domain, 1u);
                        // An update must pass two checks: one on the whole container by its Guid
                        // key through PermissionManager, and one on the first data item. If either
                        // fails, the code throws AccessDenied, and the catch below rolls back.
                        if (false == PermissionManager.IsPermitted(authUser, umi2Upd, UserMetadataInfo.UserMetadataInfoKeys.Guid, permType, permissionCtx))
                        {
                            throw new DomainException(DomainExceptionType.AccessDenied, "User hasn't rights to update metadata for this user (I)"); 
                        }
                        if (false == authUser.IsPermitted(umi2Upd.Metadata[0], UserMetadataInfoData.UserMetadataInfoDataKeys.Guid, permType, permissionCtx))
                        {
                            throw new DomainException(DomainExceptionType.AccessDenied, "User hasn't rights to update metadata for this user (II)");
                        }              
                        await Store.Store.GetInstance().UpdateUserMetadataInfoAsync(req.User, umi2Upd, transactionName, auditMessageCtx);    
                    }
                    // This call runs even when both lists are empty. Because it runs before the
                    // commit, a failure here also triggers the rollback.
                    await UpdateUserLastUpdateAsync(authUser.Guid.Value, req.User);
                    Store.Store.GetInstance().CommitTransaction(transactionName);
                }
                catch
                {
                    // Every exception is caught here, including the AccessDenied thrown above. The
                    // transaction is rolled back, and the bare throw rethrows the original
                    // exception with its stack trace intact.
                    Store.Store.GetInstance().RollbackTransaction(transactionName);
                    throw;
                }
                return new SetMetadataResponse() { };
            }, true, false, false, false);
        }

        /// <summary>
        /// Method for moving users from domain to domain
        /// </summary>
        /// <param name="moveUserToAnotherDomainRequest">Move in domain request</param>
        /// <returns>Move in domain response</returns>
        public async Task<MoveUserToAnotherDomainResponse> MoveUserToAnotherDomainAsync(MoveUserToAnotherDomainRequest moveUserToAnotherDomainRequest)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.M_Group_UserToAnotherDomain;
            return await EngineExtensions.BaseResponseCreator(moveUserToAnotherDomainRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // The audit context is set to Edit before the lookup, so the lookup below receives
                // it with that permission type.
                auditMessageCtx.PermType = PermissionDataKeys.PermissionTypes.Edit;
                // Indexing [0] assumes the lookup by req.Guid returned at least one user.
                UserInfoBase user = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, req.Guid, null, null, null, null, false, true, false, false, null, auditMessageCtx, false))[0];

                // based on user permissions and current domain permission [user,current-domain,PermissionContext.M_Group_DeleteUser]
                if (false == authUser.IsPermitted(user, UserInfoBase.UserInfoBaseKeys.Guid, authUser.DeterminePermissionType(PermissionDataKeys.PermissionContext.M_Group_DeleteUser, user.OwnerContext_User, user.OwnerContext_Domain), PermissionDataKeys.PermissionContext.M_Group_DeleteUser))
                {
                    throw new DomainException(DomainExceptionType.PermissionDenied, "User hasn't right for delete user from his current domain");
                }
                // based on user permissions and new domain permission [user,new-domain,PermissionContext.M_Group_CreateUser]
                if (false == authUser.IsPermitted(user, UserInfoBase.UserInfoBaseKeys.Guid, authUser.DeterminePermissionType(PermissionDataKeys.PermissionContext.M_Group_CreateUser, user.OwnerContext_User, req.NewDomain, 0u), PermissionDataKeys.PermissionContext.M_Group_CreateUser))
                {
                    // A move needs two separate rights, both checked against the user's record:
                    // delete in the current domain and create in the target domain. If either is
                    // missing, the code throws PermissionDenied before the store is touched.
                    throw new DomainException(DomainExceptionType.PermissionDenied, "User hasn't right for create user in new domain");
                }

                // The two request flags go straight to the store, which decides whether to carry
                // the permissions over and whether to drop memberships in the old domain's groups.
                await Store.Store.GetInstance().MoveUserToAnotherDomainAsync(user, req.NewDomain, req.MoveUserPermissions, req.RemoveUserFromOldDomainGroups, String.Empty, auditMessageCtx);
                // The last-update marker is written for req.Guid, which is the same user loaded
                // above. It is written only after the move call completes.
                await UpdateUserLastUpdateAsync(authUser.Guid.Value, req.Guid);
                return new MoveUserToAnotherDomainResponse();
            }, true, false, false, false);
        }

        /// <summary>
        /// Assign user to group
        /// </summary>
        /// <param name="assignUserToGroupRequest">Assign user to group request</param>
        /// <returns>Assign user to group response</returns>
        public async Task<AssignUserToGroupResponse> AssignUserToGroupAsync(AssignUserToGroupRequest assignUserToGroupRequest)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.M_Assign_User_To_Group; 
            return await EngineExtensions.BaseResponseCreator(assignUserToGroupRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // The group is loaded first because its owning domain determines the permission
                // type. Indexing [0] assumes the group exists.
                GroupInfo parentGroup = (await Store.Store.GetInstance().GetGroupInfoAsync(null, req.Group, null, null, null, null, false, false, false, false, null, auditMessageCtx))[0];

                // The user argument is null, so the permission type depends only on the group's
                // domain and not on the user being assigned.
                PermissionDataKeys.PermissionTypes permissionType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, parentGroup.OwnerContext_Domain);
                auditMessageCtx.PermType = permissionType;

                UserInfoBase user = null;
                // The Guid takes precedence over the fully qualified name, which is ignored when
                // both are given. When neither is given, user stays null.
                if (req.User.HasValue)
                {
                    user = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, req.User, null, null, null, null, false, false, false, false, null, auditMessageCtx, false))[0];
                }
                else if (false == req.User.HasValue && false == String.IsNullOrEmpty(req.UserFullyQualifiedName))
                {
                    user = await GetUserByFullyQualifiedName(req.UserFullyQualifiedName, null, auditMessageCtx);
                }
                // A null user from either branch, or from neither, is reported as UserNotFound.
                if (user == null)
                {
                    throw new DomainException(DomainExceptionType.UserNotFound, "User not found in request");
                }
                // The right is checked on the target group, not on the user. Because the user
                // lookup runs first, a missing user reports UserNotFound before any
                // PermissionDenied.
                if (false == authUser.IsPermitted(parentGroup, GroupInfo.GroupInfoKeys.Guid, permissionType, permissionCtx))
                {
                    throw new DomainException(DomainExceptionType.PermissionDenied, "User hasn't right for assigning user to group");
                }
                // The Guid comes from the loaded record, so name-based requests also reach the
                // store as a Guid.
                await Store.Store.GetInstance().AssignUserToGroupAsync(user.Guid.Value, req.Group, String.Empty, auditMessageCtx);
                return new AssignUserToGroupResponse();
            }, true, false, false, false);
        }

        /// <summary>
        /// Remove user from group
        /// </summary>
        /// <param name="removeUserFromGroupRequest">Remove user from group request</param>
        /// <returns>Remove user from group response</returns>
        public async Task<RemoveUserFromGroupResponse> RemoveUserFromGroupAsync(RemoveUserFromGroupRequest removeUserFromGroupRequest)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.M_Remove_User_From_Group; 
            return await EngineExtensions.BaseResponseCreator(removeUserFromGroupRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // This method follows the assignment flow above: the group is loaded first, and
                // its owning domain fixes the permission type that is recorded in the audit
                // context.
                GroupInfo parentGroup = (await Store.Store.GetInstance().GetGroupInfoAsync(null, req.Group, null, null, null, null, false, false, false, false, null, auditMessageCtx))[0]; 

                PermissionDataKeys.PermissionTypes permissionType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, parentGroup.OwnerContext_Domain);
                auditMessageCtx.PermType = permissionType;

                UserInfoBase user = null;
                // The user is resolved the same way as in assignment: the Guid first, then the
                // fully qualified name.
                if (req.User.HasValue)
                {
                    user = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, req.User, null, null, null, null, false, false, false, false, null, auditMessageCtx, false))[0];
                }
                else if (false == req.User.HasValue && false == String.IsNullOrEmpty(req.UserFullyQualifiedName))
                {
                    user = await GetUserByFullyQualifiedName(req.UserFullyQualifiedName, null, auditMessageCtx);
                }
                if (user == null)
                {
                    throw new DomainException(DomainExceptionType.UserNotFound, "User not found in request");
                }
                // Only the right on the group is checked. The code does not verify here that the
                // user is actually a member of the group.
                if (false == authUser.IsPermitted(parentGroup, GroupInfo.GroupInfoKeys.Guid, permissionType, permissionCtx))
                {
                    throw new DomainException(DomainExceptionType.PermissionDenied, "User hasn't right for removing user from group");
                }
                // The store receives the resolved user Guid and the group Guid taken from the
                // request.
                await Store.Store.GetInstance().RemoveUserFromGroupAsync(user.Guid.Value, req.Group, String.Empty, auditMessageCtx);
                return new RemoveUserFromGroupResponse();
            }, true, false, false, false);
        }

        /// <summary>
        /// Add user/group permission
        /// </summary>
        /// <param name="addUserPermissionRequest">Add user permission request</param>
        /// <returns>Add user permission response</returns>
        public async Task<AddUserPermissionResponse> AddUserPermissionAsync(AddUserPermissionRequest addUserPermissionRequest)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.M_SetPermissions; 
            return await EngineExtensions.BaseResponseCreator(addUserPermissionRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // The predicate returns true for invalid input: a null or empty array, or any code
                // for which GetPermission returns null.
                EngineExtensions.CheckInputValue(req.Permissions, "Permissions", (x) => (x == null || x.Length == 0 || Array.Exists(x, y=>PermissionDataBase.GetPermission(y) == null)));
                // Only Guid.Empty is rejected for the user.
                EngineExtensions.CheckInputValue(req.User, "User", (x) => (x == Guid.Empty));
                // Domain may be omitted only when every requested permission has PermGroup.Key 0;
                // a single permission with a non-zero key makes a domain mandatory. The check
                // above ensures GetPermission is not null at this point.
                EngineExtensions.CheckInputValue(req.Domain, "Domain", (x) => ((x == null || x == Guid.Empty) && Array.Exists(req.Permissions, y => PermissionDataBase.GetPermission(y).PermGroup.Key != 0)));
                // ?? replaces only null, falling back to the caller's own domain. A Domain of
                // Guid.Empty is passed through unchanged when every permission has PermGroup.Key
                // 0.
                await ChangeUserPermissionAsync(authUser, permissionCtx, req.User, (req.Domain ?? authUser.OwnerContext_Domain), req.Permissions, PermissionInfo.PermissionInfoKeys_State.Add, null, auditMessageCtx);
                return new AddUserPermissionResponse();
            }, true, false, false, false);
        }


    }
}
