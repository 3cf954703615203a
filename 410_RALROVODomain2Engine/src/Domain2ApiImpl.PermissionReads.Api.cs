/*
 * Exposes two permission reads as request-and-diagnostic entry points. Each one passes its
 * request, the logger, its own permission context and the diagnostic object to
 * EngineExtensions.BaseResponseCreator, and gives it a lambda that runs the operation with the
 * caller's user and audit context.
 */
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;

namespace RALROVO.Domain2.Engine
{
    /// <summary>
    /// The typed permission reads the routes call (Domain2ApiImpl.DomainRoutes.cs), handing each request, as the sibling
    /// operations do, to its handler on 261's model: GetDomainUsedPermissionListAsync (Domain2ApiImpl.DomainUsedPermissionList.cs) and
    /// GetDomainPermissionUsersAndGroups (Domain2.GetDomainPermissionUsersAndGroups.cs).
    /// </summary>
    public partial class Domain2ApiImpl
    {
        /// <summary>
        /// Permission context GetDomainUsedPermissionList goes to BaseResponseCreator. The lambda
        /// calls the three-argument overload and drops the after-first-login flag.
        /// </summary>
        public async Task<GetDomainUsedPermissionListResponse> GetDomainUsedPermissionListAsync(GetDomainUsedPermissionListRequest getDomainUsedPermissionListRequest, DebugDiagnostic debugDiagnostic)
        {
            return await EngineExtensions.BaseResponseCreator(getDomainUsedPermissionListRequest, Logger, PermissionDataKeys.PermissionContext.GetDomainUsedPermissionList, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) => await GetDomainUsedPermissionListAsync(req, authUser, auditMessageCtx));
        }

        /// <summary>
        /// Uses the same wrapping as the method above, with context
        /// GetDomainPermissionUsersAndGroups. The flag BaseResponseCreator supplies is not passed
        /// on to the handler.
        /// </summary>
        public async Task<GetDomainPermissionUsersAndGroupsResponse> GetDomainPermissionUsersAndGroupsAsync(GetDomainPermissionUsersAndGroupsRequest getDomainPermissionUsersAndGroupsRequest, DebugDiagnostic debugDiagnostic)
        {
            return await EngineExtensions.BaseResponseCreator(getDomainPermissionUsersAndGroupsRequest, Logger, PermissionDataKeys.PermissionContext.GetDomainPermissionUsersAndGroups, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) => await GetDomainPermissionUsersAndGroups(req, authUser, auditMessageCtx));
        }
    }
}
