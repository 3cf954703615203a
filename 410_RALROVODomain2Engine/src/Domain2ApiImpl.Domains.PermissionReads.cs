using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Engine.Extensions;

namespace RALROVO.Domain2.Engine
{
    // Moved out of Domain2ApiImpl.Domains.cs and left out of the build: two typed permission reads written against another
    // model (UserInfoBase.UserID, GetDomainPermissionUsersAndGroupsRequest.ID/Name, store GetDomainPermissionsAsync/
    // GetDomainPermissionUsersAndGroupsAsync); Domain2ApiImpl.PermissionReads.Api.cs hands the requests to the handlers on 261's
    // model (.DomainUsedPermissionList.cs, Domain2.GetDomainPermissionUsersAndGroups.cs)
    public partial class Domain2ApiImpl
    {
        public async Task<GetDomainUsedPermissionListResponse> GetDomainUsedPermissionListAsync(GetDomainUsedPermissionListRequest getDomainUsedPermissionListRequest, DebugDiagnostic debugDiagnostic)
        {
            PermissionContext permissionCtx = PermissionContext.GetDomainUsedPermissionList;

            return await EngineExtensions.BaseResponseCreator(getDomainUsedPermissionListRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // The caller's own user and domain are used, not any domain given in the request.
                return new GetDomainUsedPermissionListResponse
                {
                    Permissions = await Store.Store.GetInstance().GetDomainPermissionsAsync(authUser.UserID, authUser.OwnerContext_Domain, auditMessageCtx),
                };
            });
        }

        public async Task<GetDomainPermissionUsersAndGroupsResponse> GetDomainPermissionUsersAndGroupsAsync(GetDomainPermissionUsersAndGroupsRequest getDomainPermissionUsersAndGroupsRequest, DebugDiagnostic debugDiagnostic)
        {
            PermissionContext permissionCtx = PermissionContext.GetDomainPermissionUsersAndGroups;

            return await EngineExtensions.BaseResponseCreator(getDomainPermissionUsersAndGroupsRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                return new GetDomainPermissionUsersAndGroupsResponse
                {
                    Data = await Store.Store.GetInstance().GetDomainPermissionUsersAndGroupsAsync(req.Domain, req.ID, req.Name, auditMessageCtx),
                };
            });
        }
    }
}
