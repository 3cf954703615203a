/*
 * Three thin entry points, each a single BaseResponseCreator call. Each has its own permission
 * context and a lambda that puts the wrapper's arguments into the order its handler's signature
 * expects.
 */
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;

namespace RALROVO.Domain2.Engine
{
    /// <summary>
    /// The typed domain reads the routes call (Domain2ApiImpl.DomainDeletesAndReadRoutes.cs), handing each request, as the sibling
    /// operations do, to its handler on 261's model: GetDomainInfoDetailAsync (Domain2ApiImpl.DomainInfoReads.cs), GetDomainDefaultSetting
    /// and GetDomainDefaultSettingBasedOnLinkCode (Domain2ApiImpl.DomainDefaultSettingReads.cs).
    /// </summary>
    public partial class Domain2ApiImpl
    {
        /// <summary>
        /// GetDomainInfoDetailAsync takes the audit context before the first-login flag, unlike the
        /// other two handlers, so this lambda swaps those two arguments.
        /// </summary>
        public async Task<GetDomainInfoResponse> GetDomainInfoAsync(GetDomainInfoRequest getDomainInfoRequest, DebugDiagnostic debugDiagnostic)
        {
            return await EngineExtensions.BaseResponseCreator(getDomainInfoRequest, Logger, PermissionDataKeys.PermissionContext.GetDomainInfo, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) => await GetDomainInfoDetailAsync(req, authUser, auditMessageCtx, authUserChangeAfter1stLogin));
        }

        /// <summary>
        /// The handler takes the flag before the audit context, the same order in which the wrapper
        /// supplies them.
        /// </summary>
        public async Task<GetDomainDefaultSettingResponse> GetDomainDefaultSettingAsync(GetDomainDefaultSettingRequest getDomainDefaultSettingRequest, DebugDiagnostic debugDiagnostic)
        {
            return await EngineExtensions.BaseResponseCreator(getDomainDefaultSettingRequest, Logger, PermissionDataKeys.PermissionContext.GetDomainDefaultSetting, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) => await GetDomainDefaultSetting(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx));
        }

        /// <summary>
        /// Only the permission context and the handler differ from the method above.
        /// </summary>
        public async Task<GetDomainDefaultSettingBasedOnLinkCodeResponse> GetDomainDefaultSettingBasedOnLinkCodeAsync(GetDomainDefaultSettingBasedOnLinkCodeRequest getDomainDefaultSettingBasedOnLinkCodeRequest, DebugDiagnostic debugDiagnostic)
        {
            return await EngineExtensions.BaseResponseCreator(getDomainDefaultSettingBasedOnLinkCodeRequest, Logger, PermissionDataKeys.PermissionContext.GetDomainDefaultSettingBasedOnLinkCode, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) => await GetDomainDefaultSettingBasedOnLinkCode(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx));
        }
    }
}
