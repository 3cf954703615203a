/*
 * Handles the admin "/admin/json/get/isChange" request by passing the request stream to the shared
 * JSON helper `EngineExtensions.JsonResponseCreator`, along with a typed handler that calls the
 * `GetIsChangeAsync(request, debugDiagnostic)` overload. Two nested timers, "Engine.Stream" for
 * the whole call and "Engine.Api" for the handler alone, are keyed by the request's diagnostic id.
 * The parent timing entry is closed with a log line that includes the raw request JSON.
 */
namespace RALROVO.Domain2.Engine {
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using Extensions;
    using Microsoft.AspNetCore.Http;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Linq;
    using RALROVO.Domain2.Shared;
    using RALROVO.Domain2.Shared.Audit;
    using RALROVO.Domain2.Shared.Config;
    using RALROVO.Domain2.Shared.DataModel;
    using RALROVO.Domain2.Shared.DebugDiagnostic;
    using RALROVO.Domain2.Shared.Exception;
    using RALROVO.Domain2.Shared.RemoteData;
    using RALROVO.Domain2.Store;
    using RALROVO.StatServer.Shared;

    /// <summary>
    /// Define the implementación de todas las acciones del API RESTFul del servicio de Domain 2.
    /// </summary>
    public partial class Domain2ApiImpl : IDisposable {
        /// <summary>
        /// The name of the rating data source
        /// </summary>

        /// <summary>
        /// Servidor JSON ante una solicitud GET de Is a Up date sync.
        /// </summary>
        /// <param name="streamRequest">El objeto petición.</param>
        /// <param name="httpContext">The http context.</param>
        /// <returns></returns>
        public async Task<Stream> GetIsChangeAsync(Stream streamRequest, HttpContext httpContext) {
            // Starts empty so the final log line still has a value when the helper fails before it
            // reports the raw JSON.
            string rawJsonRequest = string.Empty;

            DebugDiagnostic debugDiagnostic = this.CreateDebugDiagnostic("GetIsChange", httpContext);
            // The outer timer covers all the stream handling and is stopped in the finally block,
            // so it closes even when an exception is thrown.
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

            try {
                Stream result = await EngineExtensions.JsonResponseCreator<GetIsChangeRequest, GetIsChangeResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/get/isChange", async req => {
                    // The inner timer measures only the typed handler, leaving out the work the
                    // helper does around it.
                    TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");

                    try {
                        return await this.GetIsChangeAsync(req, debugDiagnostic);
                    } finally {
                        TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                    }
                }, jsonReq => {
                    // The helper hands back the raw request JSON through this callback, and the
                    // finally block uses it in its log message.
                    rawJsonRequest = jsonReq;
                });

                return result;
            } finally {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

                // The message is passed as a delegate, so it reads rawJsonRequest when it is
                // invoked rather than when this call is made.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic), true);
            }
        }
    }
}
