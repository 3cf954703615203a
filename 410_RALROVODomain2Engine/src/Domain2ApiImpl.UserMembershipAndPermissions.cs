/*
 * Implements the engine's operations for user membership and permissions. These are moving a user
 * to another domain, adding a user to a group or removing one from it, and enabling or disabling a
 * user's permissions. Each public method hands EngineExtensions.BaseResponseCreator the request,
 * the logger, a fixed permission context and the diagnostic object, plus a lambda that gets the
 * authenticated user and an audit message context. Inside the lambda, targets are loaded through
 * the Store singleton and checked with PermissionManager.IsPermitted or input validators, and a
 * failed check throws DomainException. Otherwise the Store or ChangeUserPermissionAsync makes the
 * change and an empty response is returned.
 */
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.Permissions;
using static RALROVO.Domain2.Shared.Permissions.InternalDs2PermissionDataBase;
using RALROVO.Domain2.Shared.Permissions.Extension;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using static RALROVO.Domain2.Shared.DataModel.PermissionInfo;
using RALROVO.Domain2.Engine.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {
        /// <summary>
        /// Moves User to another Domain. The authenticated user has to be permitted to remove the User from his current Domain
        /// and to create him in the new Domain.
        /// </summary>
        public async System.Threading.Tasks.Task<MoveUserToAnotherDomainResponse> MoveUserToAnotherDomainAsync(
            MoveUserToAnotherDomainRequest moveUserToAnotherDomainRequest, Shared.DebugDiagnostic.DebugDiagnostic debugDiagnostic)
        {
            // The same context value is passed to BaseResponseCreator and, written out again, to
            // both permission checks below.
            const Shared.Permissions.PermissionDataKeys.PermissionContext permissionCtx = Shared.Permissions.PermissionDataKeys.PermissionContext.MoveUserToAnotherDomain;

            return await EngineExtensions.BaseResponseCreator<MoveUserToAnotherDomainRequest, MoveUserToAnotherDomainResponse>(
                moveUserToAnotherDomainRequest, Logger, permissionCtx, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    // The audit record is tagged with the fixed Context permission type, while the
                    // group methods tag it with the type computed from the group's domain.
                    auditMessageCtx.PermType = PermissionTypes.Context;

                    var store = Store.Store.GetInstance();
                    // Looks the user up only by req.Guid and takes the first entry, so an empty
                    // result makes the indexer throw ArgumentOutOfRangeException before any
                    // permission check.
                    List<UserInfoBase> usersToMove = await store.GetUserInfoBaseAsync(null, req.Guid, null, null, null, null, false, true, false, false, null, auditMessageCtx);
                    UserInfoBase userToMove = usersToMove[0];

                    // The first of two checks that must both pass: the permission type is computed
                    // against the domain that currently owns the user.
                    if (!PermissionManager.IsPermitted(authUser, userToMove, default(UserInfoBase.UserInfoBaseKeys), authUser.DeterminePermissionType(
                            Shared.Permissions.PermissionDataKeys.PermissionContext.MoveUserToAnotherDomain,
                            ctxUserGuid: userToMove.OwnerContext_User, ctxDomainGuid: userToMove.OwnerContext_Domain),
                        Shared.Permissions.PermissionDataKeys.PermissionContext.MoveUserToAnotherDomain))
                    {
                        throw new DomainException(Shared.Exception.DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for delete user from his current domain");
                    }

                    // The second check computes the permission type against req.NewDomain, so the
                    // caller needs rights in the target domain as well as the source one.
                    if (!PermissionManager.IsPermitted(authUser, userToMove, default(UserInfoBase.UserInfoBaseKeys), authUser.DeterminePermissionType(
                            Shared.Permissions.PermissionDataKeys.PermissionContext.MoveUserToAnotherDomain,
                            ctxUserGuid: userToMove.OwnerContext_User, ctxDomainGuid: req.NewDomain),
                        Shared.Permissions.PermissionDataKeys.PermissionContext.MoveUserToAnotherDomain))
                    {
                        throw new DomainException(Shared.Exception.DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for create user in new domain");
                    }


                    // Both permission checks run before this call, so a refused move leaves the
                    // store untouched. The two request flags for moving permissions and removing
                    // old group memberships are passed through unchanged.
                    await Store.Store.GetInstance().MoveUserToAnotherDomainAsync(userToMove, req.NewDomain, req.MoveUserPermissions,
                        req.RemoveUserFromOldDomainGroups, string.Empty, auditMessageCtx);
                    // Runs only after the move succeeds and records the authenticated user against
                    // the moved user's guid; authUser.Guid must have a value or .Value throws.
                    await UpdateUserLastUpdateAsync(authUser.Guid.Value, req.Guid);
                    return new MoveUserToAnotherDomainResponse();

                });

        }

        /// <summary>
        /// Adds a user to a group, naming the user either by guid or by fully qualified name.
        /// </summary>
        public async Task<AssignUserToGroupResponse> AssignUserToGroupAsync(AssignUserToGroupRequest assignUserToGroupRequest, DebugDiagnostic debugDiagnostic)
        {
            #region Inicialization
            const PermissionContext permissionCtx = PermissionContext.AssignUserToGroup;

            return await EngineExtensions.BaseResponseCreator<AssignUserToGroupRequest, AssignUserToGroupResponse>(
                assignUserToGroupRequest, Logger, permissionCtx, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    var store = Store.Store.GetInstance();

                    // The group is loaded first because the permission type depends on the domain
                    // that owns it; an unknown group leaves an empty list and [0] throws.
                    var parentGroups = (await store.GetGroupInfoAsync(null, req.Group, null, null, null, null, false, false, false, false, null, auditMessageCtx));
                    var parentGroup = parentGroups[0];                   

                    // No user guid is given, so the permission type rests only on the group's
                    // owning domain, not on the user being added.
                    var permissionType = authUser.DeterminePermissionType(
                        ctx: permissionCtx,
                        ctxUserGuid: null,
                        ctxDomainGuid: parentGroup.OwnerContext_Domain);

                    auditMessageCtx.PermType = permissionType;


                    UserInfoBase userToAssign = null;
                    // A guid takes precedence. The name is used only when no guid is sent and the
                    // name is non-empty. If neither is present, the user stays null.
                    if (req.User != null)
                    {
                        var usersToAssign = await store.GetUserInfoBaseAsync(null, req.User, null, null, null, null, false, false, false, false, null, auditMessageCtx);

                        userToAssign = usersToAssign[0];
                    }
                    else if (req.User == null && !string.IsNullOrEmpty(req.UserFullyQualifiedName))
                    {
                        userToAssign = await GetUserByFullyQualifiedName(req.UserFullyQualifiedName, null, auditMessageCtx);
                    }

                    // Reached when neither identifier was supplied, and also when the name lookup
                    // returns null.
                    if (userToAssign == null)
                    {
                        throw new DomainException(DomainExceptionType.NO_DATA_FOUND, "User not found in request");
                    }
                    #endregion end of Inicialization

                    // The right checked is on the group's ChildUsers key, that is, the right to
                    // change the group's members. No check is made against the user being added.
                    if (!PermissionManager.IsPermitted(authUser, parentGroup, GroupInfo.GroupInfoKeys.ChildUsers, permissionType, permissionCtx))
                    {
                        throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for assigning user to group");
                    }

                    // The guid comes from the resolved user, so a request that only gave a name
                    // still sends the store a guid.
                    await Store.Store.GetInstance().AssignUserToGroupAsync(userToAssign.Guid.Value,
                        req.Group, string.Empty, auditMessageCtx);
                    return new AssignUserToGroupResponse();
                });
        }

        /// <summary>
        /// Mirrors AssignUserToGroupAsync: the same group lookup, user resolution and ChildUsers
        /// check, under the RemoveUserFromGroup context.
        /// </summary>
        public async Task<RemoveUserFromGroupResponse> RemoveUserFromGroupAsync(RemoveUserFromGroupRequest removeUserFromGroupRequest, DebugDiagnostic debugDiagnostic)
        {
            #region Inicialization            
            const PermissionContext permissionCtx = PermissionContext.RemoveUserFromGroup;

            return await EngineExtensions.BaseResponseCreator<RemoveUserFromGroupRequest, RemoveUserFromGroupResponse>(
                removeUserFromGroupRequest, Logger, permissionCtx, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {                    
                    var store = Store.Store.GetInstance();

                    var parentGroups = await store.GetGroupInfoAsync(null, req.Group, null, null, null, null, false, false, false, false, null, auditMessageCtx);
                    var parentGroup = parentGroups[0];

                    var permissionType = authUser.DeterminePermissionType(
                        ctx: permissionCtx,
                        ctxUserGuid: null,
                        ctxDomainGuid: parentGroup.OwnerContext_Domain);

                    auditMessageCtx.PermType = permissionType;


                    // As in assignment, the guid wins over the fully qualified name, and a request
                    // with neither ends in NO_DATA_FOUND.
                    UserInfoBase userToRemove = null;
                    if (req.User != null)
                    {
                        var usersToRemove = await store.GetUserInfoBaseAsync(null, req.User, null, null, null, null, false, false, false, false, null, auditMessageCtx);

                        userToRemove = usersToRemove[0];
                    }
                    else if (req.User == null && !string.IsNullOrEmpty(req.UserFullyQualifiedName))
                    {
                        userToRemove = await GetUserByFullyQualifiedName(req.UserFullyQualifiedName, null, auditMessageCtx);
                    }

                    if (userToRemove == null)
                    {
                        throw new DomainException(DomainExceptionType.NO_DATA_FOUND, "User not found in request");
                    }
                    #endregion end of Inicialization

                    // The right to remove is the same ChildUsers right on the group that
                    // assignment needs, looked up under a different context.
                    if (!PermissionManager.IsPermitted(authUser, parentGroup, GroupInfo.GroupInfoKeys.ChildUsers, permissionType, permissionCtx))
                    {
                        throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for removing user from group");
                    }

                    await Store.Store.GetInstance().RemoveUserFromGroupAsync(userToRemove.Guid.Value,
                        req.Group, string.Empty, auditMessageCtx);
                    return new RemoveUserFromGroupResponse();
                });
        }

        /// <summary>
        /// Enables the listed permissions for a user within a domain.
        /// </summary>
        public async Task<AddUserPermissionResponse> AddUserPermissionAsync(AddUserPermissionRequest addUserPermissionRequest, DebugDiagnostic debugDiagnostic)
        {
            const PermissionContext permissionCtx = PermissionContext.AddUserPermission;

            return await EngineExtensions.BaseResponseCreator<AddUserPermissionRequest, AddUserPermissionResponse>(
                addUserPermissionRequest, Logger, permissionCtx, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    // The predicate describes invalid input: a null or empty array, or any id
                    // unknown to AllPermissionDataBase. This must run before the domain check,
                    // which reads PermGroup from each looked-up permission.
                    req.Permissions.CheckInputValue(nameof(req.Permissions), permissions => permissions == null || permissions.Length <= 0 ||
                        permissions.Any(y => Shared.Permissions.AllPermissionDataBase.GetPermission(y) == null));
                    // An empty guid for the target user is rejected.
                    req.User.CheckInputValue(nameof(req.User), userId => userId == Guid.Empty);
                    // Domain may be missing only when every requested permission has PermGroup.Key
                    // 0. Keys [0, 0] with no domain pass; keys [0, 3] with no domain are rejected.
                    req.Domain.CheckInputValue(nameof(req.Domain), domain => (domain == null || domain == Guid.Empty) &&
                        req.Permissions.Any(y => Shared.Permissions.AllPermissionDataBase.GetPermission(y).PermGroup.Key != 0));

                    // Only a null domain falls back to the caller's own domain. Guid.Empty is not
                    // null, so it passes through unchanged when all group keys are 0.
                    var domainId = req.Domain ?? authUser.OwnerContext_Domain;
                    // ENABLE is the only difference from RemoveUserPermissionAsync; the
                    // authenticated user and context are passed on for the permission work done
                    // there.
                    await ChangeUserPermissionAsync(
                        authUser, permissionCtx, req.User, domainId, req.Permissions,
                        state: PermissionInfoKeys_State.ENABLE, transactionName: null, auditMessageCtx: auditMessageCtx
                       );
                    return new AddUserPermissionResponse();
                });
        }

        /// <summary>
        /// Disables the listed permissions for a user, with the same validation and domain fallback
        /// as AddUserPermissionAsync.
        /// </summary>
        public async Task<RemoveUserPermissionResponse> RemoveUserPermissionAsync(RemoveUserPermissionRequest removeUserPermissionRequest, DebugDiagnostic debugDiagnostic)
        {
            const PermissionContext permissionCtx = PermissionContext.RemoveUserPermission;

            return await EngineExtensions.BaseResponseCreator<RemoveUserPermissionRequest, RemoveUserPermissionResponse>(
                removeUserPermissionRequest, Logger, permissionCtx, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    // Invalid input is a null or empty array, or an unknown permission id, as in
                    // the add path.
                    req.Permissions.CheckInputValue(nameof(req.Permissions), permissions => permissions == null || permissions.Length <= 0 ||
                        permissions.Any(y => AllPermissionDataBase.GetPermission(y) == null));
                    req.User.CheckInputValue(nameof(req.User), userId => userId == Guid.Empty);
                    // A missing domain is accepted only when every permission's PermGroup.Key is
                    // 0.
                    req.Domain.CheckInputValue(nameof(req.Domain), domain => (domain == null || domain == Guid.Empty) &&
                        req.Permissions.Any(y => AllPermissionDataBase.GetPermission(y).PermGroup.Key != 0));

                    var domainId = req.Domain ?? authUser.OwnerContext_Domain;
                    // The DISABLE state is the only change from the add path.
                    await ChangeUserPermissionAsync(
                        authUser, permissionCtx, req.User, domainId, req.Permissions,
                        state: PermissionInfoKeys_State.DISABLE, transactionName: null, auditMessageCtx: auditMessageCtx
                        );
                    return new RemoveUserPermissionResponse();
                });
        }
    }
}
