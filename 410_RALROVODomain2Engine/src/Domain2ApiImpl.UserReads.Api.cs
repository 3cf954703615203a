/*
 * Exposes three user reads as request-and-diagnostic entry points. Each passes its request, the
 * logger, a matching permission context and the diagnostic object to
 * EngineExtensions.BaseResponseCreator. BaseResponseCreator then calls the given lambda with the
 * authenticated user, the after-first-login flag and the audit context, and the lambda forwards
 * all four to the handler.
 */
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;

namespace RALROVO.Domain2.Engine
{
    /// <summary>
    /// The typed user reads the routes call (Domain2ApiImpl.DomainDeletesAndReadRoutes.cs / 406's controllers), handing each request, as
    /// the sibling operations do, to its handler on 261's model: DoGetUserBaseInfo (Domain2ApiImpl.UserBaseInfo.cs), GetUserFullInfo
    /// (Domain2ApiImpl_User.cs) and GetUserPermissionListForDomainAync (Domain2ApiImpl.UserPermissionListForDomain.cs).
    /// </summary>
    public partial class Domain2ApiImpl
    {
        /// <summary>
        /// Wraps DoGetUserBaseInfo under the GetUserBaseInfo context, passing every argument
        /// BaseResponseCreator supplies.
        /// </summary>
        public async Task<GetUserBaseInfoResponse> GetUserBaseInfoAsync(GetUserBaseInfoRequest getUserBaseInfo, DebugDiagnostic debugDiagnostic)
        {
            return await EngineExtensions.BaseResponseCreator(getUserBaseInfo, Logger, PermissionDataKeys.PermissionContext.GetUserBaseInfo, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) => await DoGetUserBaseInfo(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx));
        }

        /// <summary>
        /// Wraps GetUserFullInfo under the GetUserFullInfo context. The flag is passed through, so
        /// the handler decides how to treat a user who must still change their authentication.
        /// </summary>
        public async Task<GetUserFullInfoResponse> GetUserFullInfoAsync(GetUserFullInfoRequest getUserFullInfo, DebugDiagnostic debugDiagnostic)
        {
            return await EngineExtensions.BaseResponseCreator(getUserFullInfo, Logger, PermissionDataKeys.PermissionContext.GetUserFullInfo, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) => await GetUserFullInfo(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx));
        }

        /// <summary>
        /// Has the same name as the four-argument handler. The lambda's argument list selects that
        /// overload, so this does not call itself.
        /// </summary>
        public async Task<GetUserPermissionListForDomainResponse> GetUserPermissionListForDomainAync(GetUserPermissionListForDomainRequest getUserPermissionListForDomain, DebugDiagnostic debugDiagnostic)
        {
            return await EngineExtensions.BaseResponseCreator(getUserPermissionListForDomain, Logger, PermissionDataKeys.PermissionContext.GetUserPermissionListForDomain, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) => await GetUserPermissionListForDomainAync(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx));
        }
    }
}
