/*
 * Exposes the group domain-role change as a request and response call under
 * PermissionContext.ChangeGroupDomainRole. The shared wrapper supplies the authenticated user, the
 * first-login flag and the audit context to ChangeGroupDomainRole.
 */
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Permissions;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;
using System;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl
    {
        /// <summary>
        /// Runs the shared request handling and permission context of BaseResponseCreator and hands the request to the
        /// handler in Domain2ApiImpl.GroupDomainRoleAndPermissionList.cs.
        /// </summary>
        public async Task<ChangeGroupDomainRoleResponse> ChangeGroupDomainRoleAsync(ChangeGroupDomainRoleRequest ChangeGroupDomainRoleRequest, DebugDiagnostic debugDiagnostic)
        {
            // BaseResponseCreator receives this as the permission context of the call.
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.ChangeGroupDomainRole;
            return await EngineExtensions.BaseResponseCreator(
                ChangeGroupDomainRoleRequest,
                Logger,
                permissionCtx,
                debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    // The handler sees the request that the wrapper passes back as req. It never
                    // uses the outer parameter directly.
                    return await ChangeGroupDomainRole(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx);
                });
        }
    }
}
