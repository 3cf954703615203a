/*
 * Handles requests that move a group to another domain, nest or un-nest groups, and enable or
 * disable permissions held by a group. Each public method wraps its work in a delegate passed to
 * EngineExtensions.BaseResponseCreator, along with the request, Logger, a permission context and
 * the debug diagnostic; the delegate receives the authenticated user and an AuditMessageCtx. The
 * membership and move handlers load groups from the Store singleton, check the caller's rights
 * with PermissionManager.IsPermitted, record the permission type on the audit context, then call
 * the matching Store operation. Refused checks surface as DomainException with USR_NO_RIGHT. The
 * permission handlers validate input and delegate to ChangeGroupPermissionAsync with an ENABLE or
 * DISABLE state.
 */
using Microsoft.Extensions.Logging;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

#region [RALROVO Domain2 Engine Namespace]
namespace RALROVO.Domain2.Engine
{
    #region [Domain2ApiImpl Class]
    public partial class Domain2ApiImpl : IDisposable
    {
        #region [Domain2Api Interface]

        /// <summary>
        /// Moves the group identified by req.Guid into req.NewDomain. Two rights checks must both
        /// pass before anything changes: one against the group's current owner domain and one
        /// against the target domain. After the store move, the group's last-update record is
        /// refreshed using the caller's Guid.
        /// </summary>
        public async Task<MoveGroupToAnotherDomainResponse> MoveGroupToAnotherDomainAsync(MoveGroupToAnotherDomainRequest moveGroupToAnotherDomainRequest, Shared.DebugDiagnostic.DebugDiagnostic debugDiagnostic)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.MoveGroupToAnotherDomain;
            return await Engine.Extensions.EngineExtensions.BaseResponseCreator<MoveGroupToAnotherDomainRequest, MoveGroupToAnotherDomainResponse>(
                    moveGroupToAnotherDomainRequest,
                    Logger,
                    permissionCtx,
                    debugDiagnostic,
                    async delegate (MoveGroupToAnotherDomainRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
                    {
                        // The audited permission type is fixed to DELETE here, independent of the
                        // types that DeterminePermissionType works out for the two checks below.
                        PermissionDataKeys.PermissionTypes permissionType = PermissionDataKeys.PermissionTypes.DELETE;

                        auditMessageCtx.PermType = permissionType;

                        // Only the first entry of the returned collection is used. This lookup
                        // passes true in the eighth argument, where the lookups in the other
                        // handlers pass false.
                        var groupData = (await RALROVO.Domain2.Store.Store.GetInstance().GetGroupInfoAsync(null, req.Guid, null, null, null, null, false, true, false, false, null, auditMessageCtx))[0];

                        // The first check asks for the permission type that applies in the group's
                        // present owner domain, so the caller must be allowed to take the group
                        // out of it.
                        if (!PermissionManager.IsPermitted<GroupInfo, GroupInfo.GroupInfoKeys>(
                            authUser,
                            groupData,
                            GroupInfo.GroupInfoKeys.DomainInfoRole,
                            PermissionExtension.DeterminePermissionType(authUser, PermissionDataKeys.PermissionContext.MoveGroupToAnotherDomain, null, groupData.OwnerContext_Domain),
                            PermissionDataKeys.PermissionContext.MoveGroupToAnotherDomain))
                        {
                            throw new DomainException(Shared.Exception.DomainExceptionType.USR_NO_RIGHT, "User hasn't right for delete group from his current domain");
                        }

                        // The second check evaluates the same group and DomainInfoRole key against
                        // a permission type worked out for req.NewDomain (with an extra 0
                        // argument). The caller must therefore also hold rights in the destination
                        // domain.
                        if (!PermissionManager.IsPermitted<GroupInfo, GroupInfo.GroupInfoKeys>(
                            authUser,
                            groupData,
                            GroupInfo.GroupInfoKeys.DomainInfoRole,
                            PermissionExtension.DeterminePermissionType(authUser, PermissionDataKeys.PermissionContext.MoveGroupToAnotherDomain, null, req.NewDomain, 0),
                            PermissionDataKeys.PermissionContext.MoveGroupToAnotherDomain))
                        {
                            throw new DomainException(Shared.Exception.DomainExceptionType.USR_NO_RIGHT, "User hasn't right for create group in new domain");
                        }

                        // Whether the group's permissions travel with it and whether it is dropped
                        // from groups of the old domain come straight from the request flags.
                        await RALROVO.Domain2.Store.Store.GetInstance().MoveGroupToAnotherDomainAsync(
                            groupData,
                            req.NewDomain,
                            req.MoveGroupPermissions,
                            req.RemoveGroupFromOldDomainGroups,
                            string.Empty,
                            auditMessageCtx);

                        // Guid is nullable here; .Value throws InvalidOperationException if the
                        // authenticated user has no Guid, and that happens after the move has
                        // already been stored.
                        await this.UpdateGroupLastUpdateAsync(authUser.Guid.Value, req.Guid);

                        // The response carries no data; success is signalled by returning without
                        // an exception.
                        return new MoveGroupToAnotherDomainResponse();
                    },
                    true,
                    false,
                    false
                    );
        }

        #endregion

        #region Groups

        /// <summary>
        /// Makes a child group a member of req.GroupTarget. The parent is resolved first because
        /// the rights check and the audited permission type both depend on it. The child can be
        /// named either by Guid or by fully qualified name.
        /// </summary>
        public async Task<AssignGroupToGroupResponse> AssignGroupToGroupAsync(AssignGroupToGroupRequest assignGroupToGroupRequest, Shared.DebugDiagnostic.DebugDiagnostic debugDiagnostic)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.AssignGroupToGroup;
            return await Engine.Extensions.EngineExtensions.BaseResponseCreator<AssignGroupToGroupRequest, Shared.RemoteData.AssignGroupToGroupResponse>(
                    assignGroupToGroupRequest,
                    Logger,
                    permissionCtx,
                    debugDiagnostic,
                    async delegate (AssignGroupToGroupRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
                    {
                        // First get the group using the global ID.  For domain control, the group can be from any domain
                        // in the system, because the domain admin can manage groups in other domains
                        var parentGroup = (await Store.Store.GetInstance().GetGroupInfoAsync(null, req.GroupTarget, null, null, null, null, false, false, false, false, null, auditMessageCtx))[0];

                        // The permission type comes from the parent group's owner domain, so the
                        // caller's rights over the target's domain govern the operation.
                        var permissionType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, parentGroup.OwnerContext_Domain);

                        auditMessageCtx.PermType = permissionType;

                        GroupInfo groupInfo = null;

                        // A Guid takes precedence over the name. The name is tried only when Group
                        // is null and the name is non-empty. If neither is supplied, groupInfo
                        // stays null and the request fails below.
                        if (req.Group.HasValue)
                        {
                            groupInfo = (await Store.Store.GetInstance().GetGroupInfoAsync(null, req.Group, null, null, null, null, false, false, false, false, null, auditMessageCtx))[0];
                        }
                        else if (req.Group == null && !string.IsNullOrEmpty(req.GroupFullyQualifiedName))
                        {
                            // preference is to pass in the Guid, but if its not provided, we can also try a fully qualified path.
                            groupInfo = await GetGroupByFullyQualifiedName(req.GroupFullyQualifiedName, null, auditMessageCtx);
                        }

                        // This catches both a missing identifier and a fully qualified name lookup
                        // that returned null.
                        if (groupInfo == null)
                        {
                            throw new DomainException(Shared.Exception.DomainExceptionType.NO_DATA_FOUND, "Child group not found in request");
                        }

                        // Only the parent group is checked, on its ChildGroups key; the child
                        // group's own domain is not checked by this handler.
                        if (!PermissionManager.IsPermitted<GroupInfo, GroupInfo.GroupInfoKeys>(authUser, parentGroup, GroupInfo.GroupInfoKeys.ChildGroups, permissionType, permissionCtx))
                        {
                            throw new DomainException(Shared.Exception.DomainExceptionType.USR_NO_RIGHT, "User hasn't right for assign/remove members");
                        }

                        // The child's Guid is taken from the loaded record, so a child resolved by
                        // name is stored by its Guid.
                        await RALROVO.Domain2.Store.Store.GetInstance().AssignGroupToGroupAsync(groupInfo.Guid.Value, req.GroupTarget, string.Empty, auditMessageCtx);

                        return new Shared.RemoteData.AssignGroupToGroupResponse();
                    },
                    true,
                    false,
                    false);
        }

        /// <summary>
        /// Reverses AssignGroupToGroupAsync: detaches the child group from req.GroupTarget after
        /// the same lookups and the same ChildGroups check on the parent.
        /// </summary>
        public async Task<RemoveGroupFromGroupResponse> RemoveGroupFromGroupAsync(RemoveGroupFromGroupRequest removeGroupFromGroupRequest, Shared.DebugDiagnostic.DebugDiagnostic debugDiagnostic)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.RemoveGroupFromGroup;
            return await Engine.Extensions.EngineExtensions.BaseResponseCreator<RemoveGroupFromGroupRequest, Shared.RemoteData.RemoveGroupFromGroupResponse>(
             removeGroupFromGroupRequest,
             Logger,
             permissionCtx,
             debugDiagnostic,
             async delegate (RemoveGroupFromGroupRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
             {
                 // First get the group using the global ID.  For domain control, the group can be from any domain
                 // in the system, because the domain admin can manage groups in other domains
                 var parentGroup = (await Store.Store.GetInstance().GetGroupInfoAsync(null, req.GroupTarget, null, null, null, null, false, false, false, false, null, auditMessageCtx))[0];

                 // As in the assign handler, the parent's owner domain decides the permission
                 // type.
                 var permissionType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, parentGroup.OwnerContext_Domain);

                 GroupInfo groupInfo = null;

                 // Same resolution order as the assign handler: a Guid is used if present,
                 // otherwise a non-empty fully qualified name.
                 if (req.Group.HasValue)
                 {
                     groupInfo = (await Store.Store.GetInstance().GetGroupInfoAsync(null, req.Group, null, null, null, null, false, false, false, false, null, auditMessageCtx))[0];
                 }
                 else if (req.Group == null && !string.IsNullOrEmpty(req.GroupFullyQualifiedName))
                 {
                     // preference is to pass in the Guid, but if its not provided, we can also try a fully qualified path.
                     groupInfo = await GetGroupByFullyQualifiedName(req.GroupFullyQualifiedName, null, auditMessageCtx);
                 }

                 // Because this runs before the audit context is updated, a missing child fails
                 // without PermType set on the audit context.
                 if (groupInfo == null)
                 {
                     throw new DomainException(Shared.Exception.DomainExceptionType.NO_DATA_FOUND, "Child group not found in request");
                 }

                 // Set only once both groups are resolved, unlike the assign handler, which sets
                 // it straight after loading the parent.
                 auditMessageCtx.PermType = permissionType;

                 // The same ChildGroups right on the parent covers both adding and removing
                 // members, hence the shared message.
                 if (!PermissionManager.IsPermitted<GroupInfo, GroupInfo.GroupInfoKeys>(authUser, parentGroup, GroupInfo.GroupInfoKeys.ChildGroups, permissionType, permissionCtx))
                 {
                     throw new DomainException(Shared.Exception.DomainExceptionType.USR_NO_RIGHT, "User hasn't right for assign/remove members");
                 }

                 // Argument order matches the assign call: child Guid first, then the parent
                 // target.
                 await RALROVO.Domain2.Store.Store.GetInstance().RemoveGroupFromGroupAsync(groupInfo.Guid.Value, req.GroupTarget, string.Empty, auditMessageCtx);

                 return new Shared.RemoteData.RemoveGroupFromGroupResponse();
             },
             true,
             false,
             false);
        
        }
        #endregion

        #region Permissions

        /// <summary>
        /// Grants one or more permissions to a group in a domain after validating the request. The
        /// actual change is made by ChangeGroupPermissionAsync with the ENABLE state.
        /// </summary>
        public async Task<AddGroupPermissionResponse> AddGroupPermissionAsync(AddGroupPermissionRequest addGroupPermissionRequest, Shared.DebugDiagnostic.DebugDiagnostic debugDiagnostic)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.AddGroupPermission; 
            return await Engine.Extensions.EngineExtensions.BaseResponseCreator<AddGroupPermissionRequest, Shared.RemoteData.AddGroupPermissionResponse>(
                    addGroupPermissionRequest,
                    Logger,
                    permissionCtx,
                    debugDiagnostic,
                    async delegate (AddGroupPermissionRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
                    {
                        // The predicate describes the invalid case: a null or empty array, or any
                        // entry that AllPermissionDataBase.GetPermission does not recognise.
                        Engine.Extensions.EngineExtensions.CheckInputValue(req.Permissions, "Permissions", x => (x == null || x.Length == 0
                        || (x.Any(y => AllPermissionDataBase.GetPermission(y) == null))
                        ));

                        // An empty Guid for the group is rejected.
                        Engine.Extensions.EngineExtensions.CheckInputValue(req.Group, "Group", x => x == Guid.Empty);

                        // A domain may be omitted or empty only when every requested permission
                        // belongs to the SystemAdmin permission group. For example, a single
                        // SystemAdmin permission with no domain passes, but adding any
                        // non-SystemAdmin permission requires a domain. This reads PermGroup from
                        // every entry and relies on the Permissions check above having already
                        // rejected unknown ones.
                        Engine.Extensions.EngineExtensions.CheckInputValue(req.Domain, "Domain", x => (x == null || x == Guid.Empty) &&
                            (req.Permissions.Any(y => AllPermissionDataBase.GetPermission(y).PermGroup.Key != PermissionDataKeys.PermissionGroupKeys.SystemAdmin)));

                        // A null domain falls back to the caller's own owner domain. A Guid.Empty
                        // domain that passed the SystemAdmin-only rule is not null, so it is
                        // passed on unchanged. If the fallback domain is itself null, .Value below
                        // throws InvalidOperationException.
                        Guid? domainOk = req.Domain == null ? authUser.OwnerContext_Domain : req.Domain;

                        // ENABLE marks the listed permissions as active for the group in the
                        // chosen domain.
                        await ChangeGroupPermissionAsync(authUser, permissionCtx, req.Group, domainOk.Value, req.Permissions, PermissionInfo.PermissionInfoKeys_State.ENABLE, null, auditMessageCtx);

                         // An empty response; errors are reported only through exceptions.
                         return new AddGroupPermissionResponse();
                    },
                    true,
                    false,
                    false
                    );
        }

        /// <summary>
        /// Mirror of AddGroupPermissionAsync: the same validation and domain fallback, but the
        /// permissions are passed to ChangeGroupPermissionAsync with the DISABLE state.
        /// </summary>
        public async Task<RemoveGroupPermissionResponse> RemoveGroupPermissionAsync(RemoveGroupPermissionRequest removeGroupPermissionRequest, Shared.DebugDiagnostic.DebugDiagnostic debugDiagnostic)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.RemoveGroupPermission;
            return await Engine.Extensions.EngineExtensions.BaseResponseCreator<RemoveGroupPermissionRequest, Shared.RemoteData.RemoveGroupPermissionResponse>(
                    removeGroupPermissionRequest,
                    Logger,
                    permissionCtx,
                    debugDiagnostic,
                    async delegate (RemoveGroupPermissionRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin,AuditMessageCtx auditMessageCtx )
                    {
                        // The same invalid case as the add handler: a null or empty array, or any
                        // entry AllPermissionDataBase does not know.
                        Engine.Extensions.EngineExtensions.CheckInputValue(req.Permissions, "Permissions", x => (x == null || x.Length == 0
                        || (x.Any(y => AllPermissionDataBase.GetPermission(y) == null))
                        ));

                        // An empty Guid for the group is rejected.
                        Engine.Extensions.EngineExtensions.CheckInputValue(req.Group, "Group", x => x == Guid.Empty);

                        // The domain may be left out only if every permission is in the
                        // SystemAdmin group. This depends on the unknown-permission check above,
                        // because PermGroup is read for each entry.
                        Engine.Extensions.EngineExtensions.CheckInputValue(req.Domain, "Domain", x => (x == null || x == Guid.Empty) &&
                            (req.Permissions.Any(y => AllPermissionDataBase.GetPermission(y).PermGroup.Key != PermissionDataKeys.PermissionGroupKeys.SystemAdmin)));

                        // When no domain is given, the caller's own owner domain is used; an
                        // explicit Guid.Empty is kept as is.
                        Guid? domainOk = req.Domain == null ? authUser.OwnerContext_Domain : req.Domain;

                        // DISABLE turns the listed permissions off for the group rather than
                        // deleting them through a separate store call.
                        await ChangeGroupPermissionAsync(authUser, permissionCtx, req.Group, domainOk.Value, req.Permissions,PermissionInfo.PermissionInfoKeys_State.DISABLE, null, auditMessageCtx);

                        // No data is returned; a normal return means the permissions were
                        // disabled.
                        return new RemoveGroupPermissionResponse();
                    },
                    true,
                    false,
                    false
                    );
        }

        #endregion

    }
    #endregion

}
#endregion
