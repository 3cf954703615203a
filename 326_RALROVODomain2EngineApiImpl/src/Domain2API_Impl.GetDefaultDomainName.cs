/*
 * Gets the default domain name from the auth provider through the shared response wrapper, passing
 * checkAuth: false so the wrapper is told to skip its authentication check.
 */
#region

using System.Threading.Tasks;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;

#endregion

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl
    {
        public async Task<GetDefaultDomainNameResponse> GetDefaultDomainNameAsync(GetDefaultDomainNameRequest getDefaultDomainNameRequest)
        {
            var permissionCtx = PermissionContext.GetDefaultDomainName;

            // Of the wrapper's arguments only the audit context is used; the request and caller
            // are ignored.
            return await this.BaseResponseCreator(getDefaultDomainNameRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) => 
                new GetDefaultDomainNameResponse 
                { 
                    DefaultDomainName = await AuthProvider.GetInstance().GetDefaultDomainNameAsync(auditMessageCtx: auditMessageCtx) 
                }, checkAuth: false);
        }
    }
}
