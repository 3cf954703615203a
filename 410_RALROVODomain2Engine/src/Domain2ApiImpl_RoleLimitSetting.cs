/*
 * Reads and writes role limit settings in the same way as the role default settings. Typed
 * wrappers pass each request through EngineExtensions.BaseResponseCreator with a per-operation
 * permission context, then forward the authenticated user and audit context to four-argument
 * overloads. Stream methods decode JSON for their routes and call those wrappers. One diagnostic
 * id ties together the "Engine.Stream" timer, the nested "Engine.Api" timer and the closing
 * StopWholeParent entry that logs the raw request.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Store;
using Microsoft.AspNetCore.Http;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl
    {
        public async Task<GetRoleLimitSettingResponse> GetRoleLimitSettingAsync(GetRoleLimitSettingRequest getRoleLimitSettingRequest, DebugDiagnostic debugDiagnostic)
        {
             // Choosing GetRoleLimitSetting here means BaseResponseCreator checks the caller
             // against that context before the lambda runs.
             var permissionCtx = PermissionDataKeys.PermissionContext.GetRoleLimitSetting;
             return await EngineExtensions.BaseResponseCreator(getRoleLimitSettingRequest, this.Logger, permissionCtx, debugDiagnostic,
                async (req,authUser,authUserChangeAfter1stLogin,auditMessageCtx) =>
                 {
                    // With four arguments, this resolves to the other GetRoleLimitSettingAsync
                    // overload rather than recursing into this wrapper.
                    return await GetRoleLimitSettingAsync(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx);
                }, true, true, false, false, null);
        }

        /// <summary>
        /// It differs from the get wrapper only in the SetRoleLimitSetting context and in passing
        /// false as the second flag to BaseResponseCreator.
        /// </summary>
        public async Task<SetRoleLimitSettingResponse> SetRoleLimitSettingAsync(SetRoleLimitSettingRequest setRoleLimitSettingRequest, DebugDiagnostic debugDiagnostic)
        {
             var permissionCtx = PermissionDataKeys.PermissionContext.SetRoleLimitSetting;
             return await EngineExtensions.BaseResponseCreator(setRoleLimitSettingRequest, this.Logger, permissionCtx, debugDiagnostic,
                async (req,authUser,authUserChangeAfter1stLogin,auditMessageCtx) =>
                 {
                    // The lambda hands the user, after-first-login user and audit context to the
                    // four-argument SetRoleLimitSettingAsync unchanged.
                    return await SetRoleLimitSettingAsync(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx)
;
                }, true, false, false, false, null);
        }


        public async Task<Stream> GetRoleLimitSettingAsync(Stream streamRequest, HttpContext httpContext)
        {
            // It is declared before the try so the JSON callback can assign it and the finally
            // block can include it in the summary.
            string rawJsonRequest = string.Empty;
            var debugDiagnostic = this.CreateDebugDiagnostic("GetRoleLimitSetting", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<GetRoleLimitSettingRequest, GetRoleLimitSettingResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/get/roleLimitSetting",
                     async (req) =>
                     {
                         // This timer is nested in Engine.Stream and covers only the typed call,
                         // not the work JsonResponseCreator does around it.
                         TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                         try
                         {
                             return await this.GetRoleLimitSettingAsync(req, debugDiagnostic);
                         }
                         finally
                         {
                             // Because it is in a finally, Engine.Api is stopped even if the typed
                             // call throws.
                             TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                         }
                     }, (jsonReq) => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // Engine.Stream is stopped first, then StopWholeParent runs the lambda, which
                // reads rawJsonRequest at that moment.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; }, true);
            }
        }

        /// <summary>
        /// It mirrors the get stream method, using the set route, types and diagnostic name.
        /// </summary>
        public async Task<Stream> SetRoleLimitSettingAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            var debugDiagnostic = this.CreateDebugDiagnostic("SetRoleLimitSetting", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<SetRoleLimitSettingRequest, SetRoleLimitSettingResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/set/roleLimitSetting",
                     async (req) =>
                     {
                         TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                         try
                         {
                             // The handler forwards the decoded request and the shared diagnostic
                             // to the typed set wrapper.
                             return await this.SetRoleLimitSettingAsync(req, debugDiagnostic);
                         }
                         finally
                         {
                             TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                         }
                     }, (jsonReq) => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; }, true);
            }
        }
    }
}
