/*
 * Serves the permission list. The typed method runs the request through
 * EngineExtensions.BaseResponseCreator under the GetPermissionList permission context. The stream
 * method decodes JSON for its route and calls the typed method, timing the whole call as
 * "Engine.Stream" and the typed call as "Engine.Api". It then logs the captured raw request
 * through StopWholeParent.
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
        public async Task<GetPermissionListResponse> GetPermissionListAsync(GetPermissionListRequest getPermissionListRequest, DebugDiagnostic debugDiagnostic)
        {
             // The permission context is chosen per operation and handed to BaseResponseCreator
             // along with the request, logger and diagnostic.
             var permissionCtx = PermissionDataKeys.PermissionContext.GetPermissionList;
             return await EngineExtensions.BaseResponseCreator(getPermissionListRequest, this.Logger, permissionCtx, debugDiagnostic,
                async (req,authUser,authUserChangeAfter1stLogin,auditMessageCtx) =>
                 {
                    // The lambda forwards the user, after-first-login user and audit context it
                    // receives from BaseResponseCreator to GetPermissionList unchanged.
                    return await GetPermissionList(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx)
;
                }, true, false, false, false, null);
        }


        /// <summary>
        /// This is the stream entry point for /admin/json/get/permissionList. Its handler calls the
        /// typed overload above with the same diagnostic.
        /// </summary>
        public async Task<Stream> GetPermissionListAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            var debugDiagnostic = this.CreateDebugDiagnostic("GetPermissionList", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<GetPermissionListRequest, GetPermissionListResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/get/permissionList",
                     async (req) =>
                     {
                         // The nested timer covers only the typed call. It is closed in the
                         // finally even if that call throws.
                         TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                         try
                         {
                             return await this.GetPermissionListAsync(req, debugDiagnostic);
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
                // The message lambda reads rawJsonRequest at call time, so it holds whatever the
                // JSON callback stored.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; }, true);
            }
        }
    }
}
