#nullable enable

using RALROVO.Domain2.Engine.Extensions;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Engine
{
    // Left out of the build (406's csproj). GetTokenInfoAsync (Domain2ApiImpl.cs, its _Internal body)
is the built GetTokenInfo; this inner handler is an alternate no route calls.
    public partial class Domain2ApiImpl
    {
        public async Task<GetTokenInfoResponse> GetTokenInfo(GetTokenInfoRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            #region == Debugging area ==
            req.ForeignToken.CheckInputValue(
                nameof(req.ForeignToken),
                EngineExtensions.CheckInputsNotNullOrEmtyPredicate);
            #endregion

            // Comparing the two tokens decides the permission scope: asking about one's own token
            // is SELF, any other token needs GET. The audit record takes this same value.
            var authenticatedUserPermType = (req.ForeignToken == req.Token) ?
                PermissionTypes.READ_SELF :
                PermissionTypes.READ;
            auditMessageCtx.PermType = authenticatedUserPermType;

            // If this is the case, user must change password
            if (authUserChangeAfter1stLogin && !PermissionHelpers.IsPermissionType_SELF(authenticatedUserPermType))
                throw new DomainException(DomainExceptionType.AUTH_EXPIRED, "User must change his authentication");

            // This request is built only to look up the owner of ForeignToken. It carries the
            // caller's AppId but not the caller's token.
            var foreignAuthRequest = new AuthRequest()
            {
                AppId = req.AppId,
                Token = req.ForeignToken
            };
            // The foreign token is authenticated on its own, so its owner is resolved from that
            // token and not from the caller. A failure on that path ends the request before any
            // response is built.
            var (foreignAuthUser, _, _) = await foreignAuthRequest.CheckBaseInputsGetAuthUserAsync(
                Logger, this.permissionCtx,
                auditMessageCtx: auditMessageCtx);

            // Do not return the computed information:
            // - PermissionInfo_Diff
            // - PermissionInfo_Effective
            foreignAuthUser.PermissionInfo_Diff = null;
            foreignAuthUser.PermissionInfo_Effective = null;

            #region == Debugging area ==
            // The Stop call below uses this same id and label. The two calls must stay paired, or
            // the timing entry for this request stays open.
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Response");
            #endregion

            var res = new GetTokenInfoResponse();

            // Prepare response message and return
            var isReqHasPermissionDenied = false;
            // The response is filled field by field against the caller's permission. The flag is
            // set when at least one piece was refused, and the partial data still goes back along
            // with the Forbidden result.
            res.SetUserBaseInfo_CheckPermission(
                foreignAuthUser, authUser, authenticatedUserPermType, out isReqHasPermissionDenied, permissionCtx);

            // An expired password wins over a permission denial. The password-expired code is set
            // even when isReqHasPermissionDenied is also true. At this point the permission type
            // can only be SELF, because the other case threw above.
            if (authUserChangeAfter1stLogin)
            {
                res.GlobalResult = new GlobalResult()
                {
                    Result = (uint)ResultCodes_And_ErrMess.BadRequest_PasswordExpired.result
                };
            }
            else if (isReqHasPermissionDenied)
            {
                res.GlobalResult = new GlobalResult()
                {
                    Result = (uint)RALROVO.Domain2.Shared.RemoteData.ConstantValues.RequestMessagePolicy.ResultCodes_And_ErrMess.Forbidden_PermissionDenied.result
                };
            }


            #region == Debugging area ==
            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Response");
            #endregion

            return res;
        }
    }
}
