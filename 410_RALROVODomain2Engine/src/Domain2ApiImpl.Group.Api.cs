using System;
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;

namespace RALROVO.Domain2.Engine
{
    /// <summary>
    /// The typed group reads the routes of Domain2ApiImpl.Group.cs call (GetGroupInfoAsync(req, debugDiagnostic),
    /// GetGroupUsersAndGroupsAsync(req, debugDiagnostic)), written as their sibling operations are: BaseResponseCreator
    /// authenticates the caller under the operation's context, and the handler with the caller and the audit context
    /// (Domain2ApiImpl.GroupInfo.cs, .GroupUsersAndAddGroupToDomain.cs) does the work.
    /// </summary>
    public partial class Domain2ApiImpl
    {
        public async Task<GetGroupInfoResponse> GetGroupInfoAsync(GetGroupInfoRequest getGroupInfoRequest, DebugDiagnostic debugDiagnostic)
        {
            return await EngineExtensions.BaseResponseCreator(getGroupInfoRequest, Logger, PermissionDataKeys.PermissionContext.GetGroupInfo, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) => await GetGroupInfoAsync(req, authUser, auditMessageCtx));
        }

        public async Task<GetGroupUsersAndGroupsResponse> GetGroupUsersAndGroupsAsync(GetGroupUsersAndGroupsRequest getGroupUsersAndGroupsRequest, DebugDiagnostic debugDiagnostic)
        {
            return await EngineExtensions.BaseResponseCreator(getGroupUsersAndGroupsRequest, Logger, PermissionDataKeys.PermissionContext.GetGroupUsersAndGroups, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) => await GetGroupUsersAndGroupsAsync(req, authUser, auditMessageCtx));
        }
    }
}
