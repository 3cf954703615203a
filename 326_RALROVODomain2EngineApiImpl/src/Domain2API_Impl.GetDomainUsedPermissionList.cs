/*
 * Returns the permissions in use in a domain, narrowed by the optional group, user and object
 * fields of the request.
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
        public async Task<GetDomainUsedPermissionListResponse>
            GetDomainUsedPermissionListAsync(GetDomainUsedPermissionListRequest getDomainUsedPermissionListRequest)
        {
            var permissionCtx = PermissionContext.GetDomainUsedPermissionList;

            return await this.BaseResponseCreator(getDomainUsedPermissionListRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // All four request filters go to the store unchanged.
                var retPermList = await Store.Store.GetInstance().GetPermissionListExtAsync(req.Domain, req.Group, req.User, req.SpecifiedObject, true, auditMessageCtx);
                // Each store entry is converted with the same four filters, so one converter can
                // handle results for any mix of filters.
                return new GetDomainUsedPermissionListResponse { Permissions = retPermList.Select(x => x.KVData_ToIPermission(req.Domain, req.Group, req.User, req.SpecifiedObject)).ToArray() };
            });
        }
    }
}
