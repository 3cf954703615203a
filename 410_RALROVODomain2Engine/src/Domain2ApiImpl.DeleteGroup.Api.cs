/*
 * Deletes a group after checking that the caller has the right to do so. The permission type is
 * derived from the requested domain and recorded in the audit context. The group is loaded by
 * domain and Guid and checked with PermissionManager, then deleted by Guid without a transaction.
 */
using System;
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl
    {
        public async Task<DeleteGroupResponse> DeleteGroupAsync(DeleteGroupRequest deleteGroupRequest, DebugDiagnostic debugDiagnostic)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.DeleteGroup;
            return await EngineExtensions.BaseResponseCreator(
                deleteGroupRequest,
                Logger,
                permissionCtx,
                debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    // The permission type is computed from the request's domain, not from the
                    // loaded group's domain.
                    PermissionDataKeys.PermissionTypes permissionType = Shared.Permissions.Extension.PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, req.Domain, null);
                    auditMessageCtx.PermType = permissionType;
                    // Only the first returned record is used, and the permission check below is
                    // made against that record.
                    GroupInfo groupInfo = (await Store.Store.GetInstance().GetGroupInfoAsync(req.Domain, req.Guid, null, null, null, null, false, true, false, false, null, auditMessageCtx))[0];
                    // A failed check throws before any deletion, so an unauthorized call leaves
                    // the store unchanged.
                    if (!PermissionManager.IsPermitted<GroupInfo, GroupInfo.GroupInfoKeys>(authUser, groupInfo, GroupInfo.GroupInfoKeys.Guid, permissionType, permissionCtx))
                        throw new DomainException(Shared.Exception.DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for deleting group");

                    //No transaction is used
                    //Business Logic begins here
                    await Store.Store.GetInstance().DeleteGroupAsync(req.Guid, String.Empty, auditMessageCtx);

                    //Business Logic ends here

                    return new DeleteGroupResponse() { };
                });
        }
    }
}
