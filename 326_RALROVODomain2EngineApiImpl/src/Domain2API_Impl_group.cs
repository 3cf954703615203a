/*
 * Implements the group operations of the API: moving a group to another domain, nesting a group
 * under another group or taking it out, and granting or revoking permissions on a group. Every
 * method passes its request and a permission context to EngineExtensions.BaseResponseCreator and
 * does its work in a lambda that receives the request, the calling user and an audit context, with
 * the same four flag values each time. Inside the lambda, a method either loads the groups it
 * needs from the Store singleton and checks the caller's rights with PermissionManager, or
 * validates the request fields. Only after that does it call the matching write. An empty response
 * object means success; any failure surfaces as a thrown DomainException.
 */
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Cache;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Log;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.Util;
using RALROVO.Domain2.Store;
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl : I_DS_API
    {
        /// <summary>
        /// Moves one group to a new domain after two checks against the same group: the caller must
        /// hold DeleteGroup in the group's current owner domain and CreateGroup in req.NewDomain.
        /// Failing either check throws CodeBehaviourNotPermit before anything is written.
        /// </summary>
        public async Task<MoveGroupToAnotherDomainResponse> MoveGroupToAnotherDomainAsync(MoveGroupToAnotherDomainRequest moveGroupToAnotherDomainRequest)
        {              
            var permissionCtx = PermissionDataKeys.PermissionContext.GroupMove;
            return await EngineExtensions.BaseResponseCreator(moveGroupToAnotherDomainRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) => 
            {
                // Set before any lookup or check, so the audit context already carries the Object
                // permission type if one of them throws.
                auditMessageCtx.PermType = PermissionDataKeys.PermissionTypes.Object;
                var store = Store.Store.GetInstance();
                // Loads the group by req.Guid with justExplicitlyAssignedToThisParent set to true
                // and takes element [0], so the lookup must return at least one group. Its
                // OwnerContext_Domain is the "current" domain used in the DeleteGroup check.
                var group = (await store.GetGroupInfoAsync(groupGuid: null,
                                                groupGuidList: req.Guid,
                                                eavGetFilter: null,
                                                eavGetPagingInfo: null,
                                                offset: null,
                                                maxItem: null,
                                                onlyPermittedStuff: false,
                                                justExplicitlyAssignedToThisParent: true,
                                                fullyLoadUsersGroups: false,
                                                isBlocked: false,
                                                fullTextSearch: null,
                                                auditMessageCtx: auditMessageCtx))[0];

                // kontrola domain práv ve stávající doméně
                if (!PermissionManager.IsPermitted(authUser,
                        group,
                        GroupInfo.GroupInfoKeys.ParentsByParentGroup,
                        authUser.DeterminePermissionType(PermissionDataKeys.PermissionContext.DeleteGroup, domain: group.OwnerContext_Domain),
                        PermissionDataKeys.PermissionContext.DeleteGroup))
                {
                    throw new RALROVO.Domain2.Shared.Exception.DomainException(DomainExceptionType.CodeBehaviourNotPermit, "User hasn't right for delete group from his current domain");
                }

                // kontrola domain práv v nové doméně
                if (!PermissionManager.IsPermitted(authUser,
                        group,
                        GroupInfo.GroupInfoKeys.ParentsByParentGroup,
                        authUser.DeterminePermissionType(PermissionDataKeys.PermissionContext.CreateGroup, null, req.NewDomain, 0u),
                        PermissionDataKeys.PermissionContext.CreateGroup))
                {
                    throw new RALROVO.Domain2.Shared.Exception.DomainException(DomainExceptionType.CodeBehaviourNotPermit, "User hasn't right for create group in new domain");
                }

                // Runs only after both permission checks pass. The request's MoveGroupPermissions
                // and RemoveGroupFromOldDomainGroups flags go straight to the store. The
                // last-update refresh that follows keys on authUser.Guid.Value, so the caller must
                // have a Guid at that point.
                await Store.Store.GetInstance().MoveGroupToAnotherDomainAsync(group, req.NewDomain, req.MoveGroupPermissions, req.RemoveGroupFromOldDomainGroups, String.Empty, auditMessageCtx);

                // update groupupdated prvni-domena-nazevgroupy.domena
                await UpdateGroupLastUpdateAsync(authUser.Guid.Value, req.Guid);
                // The response carries no data; reaching this line without an exception is the
                // success signal.
                return new MoveGroupToAnotherDomainResponse();
            }, includeCryptoKeys: false, onlyJobCryptoKeys: false, renewDateOfUse: true, fullyLoadUser: false);
        }


        /// <summary>
        /// Nests a child group under a target parent group. The parent's owner domain decides the
        /// permission type, and the caller's rights are checked on the parent's ChildGroups rather
        /// than on the child.
        /// </summary>
        public async Task<AssignGroupToGroupResponse> AssignGroupToGroupAsync(AssignGroupToGroupRequest assignGroupToGroupRequest)
        {
            // Ma mit uzivatel pravo pridavat skupinu do jine
            var permissionCtx = PermissionDataKeys.PermissionContext.AssignGroupToGroup_ObjectGroup;
            return await EngineExtensions.BaseResponseCreator(assignGroupToGroupRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                var store = Store.Store.GetInstance();
                // Loads the parent from GroupTarget and keeps only the first result. The same
                // GroupTarget value is passed again to the store call at the end.
                var parentGroup = (await store.GetGroupInfoAsync(null, assignGroupToGroupRequest.GroupTarget, null, null, null, null, false, false, false, false, null,
                    auditMessageCtx: auditMessageCtx))[0];
                // The permission type comes from the parent's domain, not the child's. It is
                // written to the audit context before the child is resolved.
                var permissionType = authUser.DeterminePermissionType(permissionCtx, domain: parentGroup.OwnerContext_Domain);
                auditMessageCtx.PermType = permissionType;

                GroupInfo group = null;
                // Resolution order for the child: a Guid in req.Group wins. The fully qualified
                // name is tried only when no Guid is given and the name is non-empty. If neither
                // is supplied, group stays null.
                if (req.Group.HasValue)
                    group = (await store.GetGroupInfoAsync(groupGuid: null,
                                groupGuidList: req.Group,
                                eavGetFilter: null,
                                eavGetPagingInfo: null,
                                offset: null,
                                maxItem: null,
                                onlyPermittedStuff: false,
                                justExplicitlyAssignedToThisParent: false,
                                fullyLoadUsersGroups: false,
                                isBlocked: false,
                                fullTextSearch: null,
                                auditMessageCtx: auditMessageCtx))[0];
                else if (!req.Group.HasValue && !string.IsNullOrEmpty(req.GroupFullyQualifiedName))
                    group = await GetGroupByFullyQualifiedName(req.GroupFullyQualifiedName, null, auditMessageCtx);

                // Reached with null when the request names no child at all, or when the name
                // lookup yields null. Either way, nothing is written.
                if (group == null)
                {
                    throw new DomainException(DomainExceptionType.EavEntityNotFound, "Child group not found in request");
                }


                // Only the caller's right over the parent's ChildGroups is checked. For example, a
                // user allowed to edit parent P may attach any resolvable group C under it.
                if (!PermissionManager.IsPermitted(authUser,
                                                        parentGroup, 
                                                        GroupInfo.GroupInfoKeys.ChildGroups,
                                                        permissionType,
                                                        permissionCtx))
                {
                    throw new DomainException(DomainExceptionType.CodeBehaviourNotPermit, "User hasn't right for assign/remove members");
                }

                // The child is always passed by its Guid, even when it was found by name, so a
                // name-resolved child ends up addressed the same way as one given by Guid.
                await Store.Store.GetInstance().AssignGroupToGroupAsync(group.Guid.Value, assignGroupToGroupRequest.GroupTarget, String.Empty, auditMessageCtx);
                return new AssignGroupToGroupResponse();
            }, includeCryptoKeys: false, onlyJobCryptoKeys: false, renewDateOfUse: true, fullyLoadUser: false);     
        }

        /// <summary>
        /// Mirrors AssignGroupToGroupAsync step for step: parent lookup, child resolution by Guid
        /// or name, and a ChildGroups check on the parent. The one difference is that PermType is
        /// recorded only after the child has been resolved.
        /// </summary>
        public async Task<RemoveGroupFromGroupResponse> RemoveGroupFromGroupAsync(RemoveGroupFromGroupRequest removeGroupFromGroupRequest)
        {
            var permissionCtx = PermissionDataKeys.PermissionContext.RemoveGroupFromGroup_ObjectGroup;
            return await EngineExtensions.BaseResponseCreator(removeGroupFromGroupRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                var store = Store.Store.GetInstance();
                // Parent lookup by GroupTarget, first result only. The parent's owner domain
                // drives the permission type below.
                var parentGroup = (await store.GetGroupInfoAsync(null, req.GroupTarget, null, null, null, null, false, false, false, false, null,
                    auditMessageCtx: auditMessageCtx))[0];
                var permissionType = authUser.DeterminePermissionType(permissionCtx, domain: parentGroup.OwnerContext_Domain);

                // Same resolution rule as in AssignGroupToGroupAsync: Guid first, then a non-empty
                // fully qualified name, otherwise null.
                GroupInfo group = null;
                if (req.Group.HasValue)
                    group = (await store.GetGroupInfoAsync(groupGuid: null,
                                groupGuidList: req.Group,
                                eavGetFilter: null,
                                eavGetPagingInfo: null,
                                offset: null,
                                maxItem: null,
                                onlyPermittedStuff: false,
                                justExplicitlyAssignedToThisParent: false,
                                fullyLoadUsersGroups: false,
                                isBlocked: false,
                                fullTextSearch: null,
                                auditMessageCtx: auditMessageCtx))[0];
                else if (!req.Group.HasValue && !string.IsNullOrEmpty(req.GroupFullyQualifiedName))
                    group = await GetGroupByFullyQualifiedName(req.GroupFullyQualifiedName, null, auditMessageCtx);

                if (group == null)
                {
                    throw new DomainException(DomainExceptionType.EavEntityNotFound, "Child group not found in request");
                }

                // Set here, after the child lookup. If the child is missing, the exception above
                // leaves PermType unset.
                auditMessageCtx.PermType = permissionType;
                if (!PermissionManager.IsPermitted(
                   authUser,
                   parentGroup,
                   GroupInfo.GroupInfoKeys.ChildGroups,
                   permissionType,
                   permissionCtx))
                {
                    throw new DomainException(DomainExceptionType.CodeBehaviourNotPermit, "User hasn't right for assign/remove members");
                }

                // Unlinks the child, identified by its Guid, from the target group. The checks
                // above have already confirmed that both groups exist.
                await Store.Store.GetInstance().RemoveGroupFromGroupAsync(group.Guid.Value, removeGroupFromGroupRequest.GroupTarget, string.Empty, auditMessageCtx);
                return new RemoveGroupFromGroupResponse();
            }, includeCryptoKeys: false, onlyJobCryptoKeys: false, renewDateOfUse: true, fullyLoadUser: false);
        }

        /// <summary>
        /// Grants a list of permissions to a group. Each CheckInputValue predicate returns true for
        /// a bad value, and the three checks run in order before ChangeGroupPermissionAsync is
        /// called with the Create state.
        /// </summary>
        public async Task<AddGroupPermissionResponse> AddGroupPermissionAsync(AddGroupPermissionRequest addGroupPermissionRequest)
        {
            var permissionCtx = PermissionDataKeys.PermissionContext.AddPermissionToGroup_ObjectGroup;
            return await EngineExtensions.BaseResponseCreator(addGroupPermissionRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // kontrola, zda existuji prava
                EngineExtensions.CheckInputValue(req.Permissions, nameof(req.Permissions),
                                        (x) => { if ((x == null || x.Length == 0 || x.Any(y => PermissionDataBase.GetPermission(y) == null))) return true; else return false; });
                // kontrola, zda jsou vyplněna group a domaina
                EngineExtensions.CheckInputValue(req.Group, nameof(req.Group), (x) => x == Guid.Empty);
                // Domain may be omitted only if every listed permission belongs to the Object
                // permission group. Example: all permissions are Object-group and Domain is null,
                // so the predicate is false and the domain falls back to the caller's. If one
                // permission is from another group and Domain is null or Guid.Empty, the predicate
                // is true. This predicate reads GetPermission(y).PermGroup, so it relies on the
                // Permissions check above having already rejected unknown ids.
                EngineExtensions.CheckInputValue(req.Domain, nameof(req.Domain), (x) => ((x == null || x == Guid.Empty) && req.Permissions.Any(y => PermissionDataBase.GetPermission(y).PermGroup.Key == PermissionDataKeys.Group.Object ? false : true)));

                // A missing Domain becomes the caller's own OwnerContext_Domain. The check above
                // only allows that when all permissions are Object-group ones.
                await ChangeGroupPermissionAsync(authUser, 
                    permissionCtx, 
                    req.Group, 
                    req.Domain ?? authUser.OwnerContext_Domain, 
                    req.Permissions,
                    PermissionInfo.PermissionInfoKeys_State.Create, 
                    null, auditMessageCtx);

                return new AddGroupPermissionResponse();

            }, includeCryptoKeys: false, onlyJobCryptoKeys: false, renewDateOfUse: true, fullyLoadUser: false);
        }

        /// <summary>
        /// Revokes a list of permissions from a group. It uses the same three input checks and
        /// domain fallback as AddGroupPermissionAsync, but passes the Delete state to
        /// ChangeGroupPermissionAsync.
        /// </summary>
        public async Task<RemoveGroupPermissionResponse> RemoveGroupPermissionAsync(RemoveGroupPermissionRequest removeGroupPermissionRequest)
        {
            var permissionCtx = PermissionDataKeys.PermissionContext.RemovePermissionFromGroup_ObjectGroup;
            return await EngineExtensions.BaseResponseCreator(removeGroupPermissionRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // kontrola, zda existuji prava
                EngineExtensions.CheckInputValue(req.Permissions, nameof(req.Permissions),
                                        (x) => { if ((x == null || x.Length == 0 || x.Any(y => PermissionDataBase.GetPermission(y) == null))) return true; else return false; });
                // kontrola, zda jsou vyplněna group a domaina
                EngineExtensions.CheckInputValue(req.Group, nameof(req.Group), (x) => x == Guid.Empty);
                // Same rule as in AddGroupPermissionAsync: a null or empty Domain is rejected as
                // soon as any permission lies outside the Object group. It also depends on the
                // earlier check having ruled out unknown permission ids.
                EngineExtensions.CheckInputValue(req.Domain, nameof(req.Domain), (x) => ((x == null || x == Guid.Empty) && req.Permissions.Any(y => PermissionDataBase.GetPermission(y).PermGroup.Key == PermissionDataKeys.Group.Object ? false : true)));

                // Shares ChangeGroupPermissionAsync with the add path; only the Delete state and
                // the RemovePermissionFromGroup context differ.
                await ChangeGroupPermissionAsync(authUser,
                    permissionCtx,
                    req.Group,
                    req.Domain ?? authUser.OwnerContext_Domain,
                    req.Permissions,
                    PermissionInfo.PermissionInfoKeys_State.Delete,
                    null, auditMessageCtx);

                return new RemoveGroupPermissionResponse();

            }, includeCryptoKeys: false, onlyJobCryptoKeys: false, renewDateOfUse: true, fullyLoadUser: false);
        }
    }
}
