/*
 * Returns the users and groups permitted in a domain for a given permission, as the store reports
 * them.
 */
#region

using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;

#endregion

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl
    {
        public async Task<GetDomainPermissionUsersAndGroupsResponse > GetDomainPermissionUsersAndGroupsAsync(GetDomainPermissionUsersAndGroupsRequest getDomainPermissionUsersAndGroupsRequest)
        {
            var permissionCtx = PermissionContext.GetDomainPermissionUsersAndGroups;

            return await this.BaseResponseCreator(getDomainPermissionUsersAndGroupsRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // The domain and permission filter come straight from the request, and the
                // wrapper's audit context goes with the store call.
                var retPermList = await Store.Store.GetInstance().GetPermittedUsersAndGroupsAsync(req.Domain, req.PermissionInfo, auditMessageCtx);
                // Each store entry is converted with the request's domain as context, so results
                // keep the order the store returned them in.
                return new GetDomainPermissionUsersAndGroupsResponse { UserGroup = retPermList.Select(x => x.KVData_ToIUserGroup(req.Domain)).ToArray() };
            });
        }
    }
}
