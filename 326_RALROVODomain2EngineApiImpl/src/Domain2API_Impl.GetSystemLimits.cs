/*
 * Returns the system limits as an array of key/value items, converted one by one from the store's
 * limit list.
 */
#region

using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;

#endregion

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl
    {
        public async Task<GetSystemLimitsResponse> GetSystemLimitsAsync(GetSystemLimitsRequest getSystemLimitsRequest)
        {
            var permissionCtx = PermissionContext.GetSystemLimits;

            return await this.BaseResponseCreator(getSystemLimitsRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                var retSysLimitList = await Store.Store.GetInstance().GetSystemLimitListAsync(false, auditMessageCtx);
                // The array is sized to the store list's count first, so an empty list gives an
                // empty array rather than null.
                GetSystemLimitsResponse resp = new GetSystemLimitsResponse { GSLR_KeyValues = new IGSLR_Item[retSysLimitList.Count] };
                // Index i of the response holds the converted limit from index i of the store
                // list, so the store's order is kept.
                for (int i = 0; i < retSysLimitList.Count; i++) resp.GSLR_KeyValues[i] = retSysLimitList[i].SystemLimitInfo_ToIGSLR_Item();

                return resp;
            });
        }
    }
}
