/*
 * Reads and writes role default settings. Each operation has a typed method that runs the request
 * through EngineExtensions.BaseResponseCreator under its own permission context. That method
 * forwards the authenticated user and audit context to a four-argument overload. Each operation
 * also has a stream method that decodes JSON for its route and calls the typed method. The stream
 * methods share one diagnostic between an outer "Engine.Stream" timer and an inner "Engine.Api"
 * timer, and end by logging the raw request through StopWholeParent.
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
        public async Task<GetRoleDefaultSettingResponse> GetRoleDefaultSettingAsync(GetRoleDefaultSettingRequest getRoleDefaultSettingRequest, DebugDiagnostic debugDiagnostic)
        {
             // The get wrapper uses the GetRoleDefaultSetting context, and the set wrapper below
             // uses SetRoleDefaultSetting. That context is the only thing here that ties a request
             // to its permission.
             var permissionCtx = PermissionDataKeys.PermissionContext.GetRoleDefaultSetting;
             return await EngineExtensions.BaseResponseCreator(getRoleDefaultSettingRequest, this.Logger, permissionCtx, debugDiagnostic,
                async (req,authUser,authUserChangeAfter1stLogin,auditMessageCtx) =>
                 {
                    // Overload resolution on four arguments sends this call to the other
                    // GetRoleDefaultSettingAsync, not back into this two-argument wrapper.
                    return await GetRoleDefaultSettingAsync(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx);
                }, true, true, false, false, null);
        }

        /// <summary>
        /// It matches the get wrapper except for the SetRoleDefaultSetting context and passing
        /// false as the second flag to BaseResponseCreator.
        /// </summary>
        public async Task<SetRoleDefaultSettingResponse> SetRoleDefaultSettingAsync(SetRoleDefaultSettingRequest setRoleDefaultSettingRequest, DebugDiagnostic debugDiagnostic)
        {
             var permissionCtx = PermissionDataKeys.PermissionContext.SetRoleDefaultSetting;
             return await EngineExtensions.BaseResponseCreator(setRoleDefaultSettingRequest, this.Logger, permissionCtx, debugDiagnostic,
                async (req,authUser,authUserChangeAfter1stLogin,auditMessageCtx) =>
                 {
                    // The call resolves to the four-argument SetRoleDefaultSettingAsync, so the
                    // wrapper does not call itself.
                    return await SetRoleDefaultSettingAsync(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx)
;
                }, true, false, false, false, null);
        }


        public async Task<Stream> GetRoleDefaultSettingAsync(Stream streamRequest, HttpContext httpContext)
        {
            // It is declared outside the try so both the JSON callback and the finally block can
            // reach it.
            string rawJsonRequest = string.Empty;
            var debugDiagnostic = this.CreateDebugDiagnostic("GetRoleDefaultSetting", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<GetRoleDefaultSettingRequest, GetRoleDefaultSettingResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/get/roleDefaultSetting",
                     async (req) =>
                     {
                         // This timer is nested in Engine.Stream and measures only the typed call.
                         TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                         try
                         {
                             return await this.GetRoleDefaultSettingAsync(req, debugDiagnostic);
                         }
                         finally
                         {
                             // It stops in a finally, so a throwing call still closes Engine.Api
                             // before Engine.Stream.
                             TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                         }
                     }, (jsonReq) => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // The summary lambda runs inside StopWholeParent and reads rawJsonRequest at that
                // moment, not when the lambda is created.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; }, true);
            }
        }

        /// <summary>
        /// It mirrors the get stream method, using the set route, types and diagnostic name.
        /// </summary>
        public async Task<Stream> SetRoleDefaultSettingAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            var debugDiagnostic = this.CreateDebugDiagnostic("SetRoleDefaultSetting", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<SetRoleDefaultSettingRequest, SetRoleDefaultSettingResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/set/roleDefaultSetting",
                     async (req) =>
                     {
                         TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                         try
                         {
                             // The handler passes the decoded request and the shared diagnostic to
                             // the typed set wrapper above.
                             return await this.SetRoleDefaultSettingAsync(req, debugDiagnostic);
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
