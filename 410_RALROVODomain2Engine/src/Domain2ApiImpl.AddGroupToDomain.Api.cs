/*
 * Exposes adding a group to a domain as a request and response call with a DebugDiagnostic, tied
 * to PermissionContext.AddGroupToDomain. The shared wrapper supplies the authenticated user, its
 * first-login flag and the audit context to the four-argument overload that does the work.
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
        /// <summary>
        /// Runs the shared request handling and permission context of BaseResponseCreator and hands the request to the
        /// handler in Domain2ApiImpl.GroupUsersAndAddGroupToDomain.cs.
        /// </summary>
        public async Task<AddGroupToDomainResponse> AddGroupToDomainAsync(AddGroupToDomainRequest addGroupToDomainRequest, DebugDiagnostic debugDiagnostic)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.AddGroupToDomain;
            return await EngineExtensions.BaseResponseCreator(
                addGroupToDomainRequest,
                Logger,
                permissionCtx,
                debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    // The lambda's arguments come from the wrapper, not from the caller, and go on
                    // in the same order to the overload of the same name.
                    return await AddGroupToDomainAsync(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx);
                });
        }
    }
}
