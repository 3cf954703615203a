/*
 * Exposes deleting a group and removing a group from a domain as JSON endpoints that take a
 * request stream and return a response stream. Each method creates a debug diagnostic and starts
 * an outer "Engine.Stream" timer. It then passes the stream to
 * EngineExtensions.JsonResponseCreator with its route, a handler and a callback that stores the
 * raw JSON text. The handler times the typed overload under a nested "Engine.Api" timer. The
 * finally block closes the outer timer and then calls StopWholeParent with a message that includes
 * the captured request.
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
        /// <summary>
        /// The handler calls the typed DeleteGroupAsync overload with this request's diagnostic, so
        /// both timers and the closing summary share one DebugDiagnosticId.
        /// </summary>
        public async Task<Stream> DeleteGroupAsync(Stream streamRequest, HttpContext httpContext)
        {
            // It is declared before the try so the JSON callback can assign it and the finally
            // block can still read it. If the callback never runs, it keeps its initial value.
            string rawJsonRequest = string.Empty;
            var debugDiagnostic = this.CreateDebugDiagnostic("DeleteGroup", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<DeleteGroupRequest, DeleteGroupResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/delete/group",
                     async (req) =>
                     {
                         // This timer is nested inside Engine.Stream and covers only the typed
                         // call. The difference between the two timings is the time spent outside
                         // that call.
                         TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                         try
                         {
                             return await this.DeleteGroupAsync(req, debugDiagnostic);
                         }
                         finally
                         {
                             // Because this is in a finally, a handler that throws still closes
                             // Engine.Api before the outer finally runs.
                             TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                         }
                     }, (jsonReq) => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // The message is built by a lambda, so rawJsonRequest is read only when
                // StopWholeParent invokes it, after the callback has had its chance to assign it.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; }, true);
            }
        }
        /// <summary>
        /// It has the same shape as DeleteGroupAsync, with its own diagnostic name, route and
        /// request/response types.
        /// </summary>
        public async Task<Stream> RemoveGroupFromDomainAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            var debugDiagnostic = this.CreateDebugDiagnostic("RemoveGroupFromDomain", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<RemoveGroupFromDomainRequest, RemoveGroupFromDomainResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/set/removeGroupFromDomain",
                     async (req) =>
                     {
                         TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                         try
                         {
                             return await this.RemoveGroupFromDomainAsync(req, debugDiagnostic);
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
