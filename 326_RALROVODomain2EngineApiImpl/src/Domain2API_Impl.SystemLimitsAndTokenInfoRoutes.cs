/*
 * Serves two request routes. One reports the configured system limits alongside their current
 * usage. The other describes the user behind a token that may differ from the caller's own. Each
 * route records the permission type in the audit context, then fills its response through
 * permission-checked setters that share a by-ref flag. The foreign user is resolved by rerunning
 * the engine's authentication lookup on the foreign token.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    /// <summary>
    /// Domain2API implementation
    /// </summary>
    public partial class Domain2API_Impl : I_DS_API
    {

        private async Task<GetSystemLimitsResponse> RouteMsg_GetSystemLimits(GetSystemLimitsRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            // The permission type is set before the store calls so the audit context already
            // carries it, and the later PermType.Value reads depend on it being non-null.
            auditMessageCtx.PermType = PermissionDataKeys.PermissionTypes.Read;
            bool _noPermission = false;
            GetSystemLimitsResponse ret = new GetSystemLimitsResponse();
            // Both setters share one _noPermission variable by ref, so a denial from either one
            // lands in the same flag.
            ret.SetSystemLimitation_Limit_CheckPermission(
                    (await Store.Store.GetInstance().GetSystemLimitationsAsync(null, auditMessageCtx)).ToArray(),
                    authUser,
                    auditMessageCtx.PermType.Value,
                    ref _noPermission,
                    this.permissionCtx);
            ret.SetSystemLimitation_Used_CheckPermission(
                    (await Store.Store.GetInstance().GetSystemLimitations_UsedAsync(null, null, auditMessageCtx)).ToArray(),
                    authUser,
                    auditMessageCtx.PermType.Value,
                    ref _noPermission,
                    this.permissionCtx);

            return ret;
        }

        private async Task<GetTokenInfoResponse> RouteMsg_GetTokenInfo(GetTokenInfoRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            EngineExtensions.CheckInputValue(req.ForeignToken, nameof(req.ForeignToken), EngineExtensions.CheckInputsNotNullOrEmtyPredicate);

            // When ForeignToken equals the request's own Token, the query counts as Self; any
            // other token needs Read permission.
            PermissionDataKeys.PermissionTypes permType = (req.ForeignToken == ((RequestMessageBase)req).Token) ? PermissionDataKeys.PermissionTypes.Self : PermissionDataKeys.PermissionTypes.Read;

            Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, "TEST ForeignToken received");

            auditMessageCtx.PermType = permType;

            // A user who must change authentication may inspect only their own token; asking about
            // another token throws instead of returning a result code.
            if (authUserChangeAfter1stLogin && !permType.IsPermissionType_SELF())
                throw new DomainException(DomainExceptionType.Auth_MustChangeAuthentication, "User must change his authentication");

            var foreingAuthReq = new AuthRequest
            {
                AppId = req.AppId,
                Token = req.ForeignToken
            };

            // Looks up the foreign token with this request's AppId and keeps only the user from
            // the returned tuple.
            var foreignUser = (await EngineExtensions.CheckBaseInputsGetAuthUserAsync(foreingAuthReq, this.permissionCtx, null, auditMessageCtx, false, false, null)).Item1;
            // Both permission fields are nulled before the user is copied into the response.
            foreignUser.PermissionInfo_Diff = null;
            foreignUser.PermissionInfo_Effective = null;
            GetTokenInfoResponse ret = new GetTokenInfoResponse();
            bool _noPermission = false;
            ret.SetUserBaseInfo_CheckPermission(foreignUser, authUser, permType, ref _noPermission, this.permissionCtx);
            // When both conditions hold, the must-change-authentication code takes precedence over
            // the no-permission code.
            if (authUserChangeAfter1stLogin)
                ret.GlobalResult = new GlobalResult() { Result = 14u };
            else if (_noPermission)
                ret.GlobalResult = new GlobalResult() { Result = 9u };
            return ret;
        }


    }
}
