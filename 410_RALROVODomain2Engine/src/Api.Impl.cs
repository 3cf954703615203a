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
        public const string DataSourceName = "DomainServer2";

        /// <summary>
        /// The server monitoring process physical memory used path.
        /// </summary>
        internal const string ServerMonitoringProcessPhysicalMemoryUsedPath = "/system/workSetSize";

        /// <summary>
        /// The server monitoring domains count path.
        /// </summary>
        internal const string ServerMonitoringDomainsCountPath = "/system/domainsCount";

        /// <summary>
        /// The server monitoring users count path.
        /// </summary>
        internal const string ServerMonitoringUsersCountPath = "/system/usersCount";

        /// <summary>
        /// The server monitoring groups count path.
        /// </summary>
        internal const string ServerMonitoringGroupsCountPath = "/system/groupsCount";

        /// <summary>
        /// The server monitoring token principal count path.
        /// </summary>
        internal const string ServerMonitoringTokenPrincipalCountPath = "/authentication/tokenCount";

        /// <summary>
        /// The server monitoring unique principal count path.
        /// </summary>
        internal const string ServerMonitoringUniquePrincipalCountPath = "/authentication/uniqueCount";

        /// <summary>
        /// The server monitoring concurrent requests maximum per minute path.
        /// </summary>
        internal const string ServerMonitoringConcurrentRequestsMaxPerMinutePath = "/apiCall/concurrentRequestsMaxPerMinute";

        /// <summary>
        /// The server monitoring concurrent requests average per minute path.
        /// </summary>
        internal const string ServerMonitoringConcurrentRequestsAvgPerMinutePath = "/apiCall/concurrentRequestsAvgPerMinute";

        /// <summary>
        /// The server monitoring requests total count path.
        /// </summary>
        internal const string ServerMonitoringRequestsTotalCountPath = "/apiCall/requestsTotalCount";

        /// <summary>
        /// The server monitoring requests per minute rate path.
        /// </summary>
        internal const string ServerMonitoringRequestsPerMinuteRatePath = "/apiCall/requestsPerMinute";

        /// <summary>
        /// The server monitoring sessions per minute rate path.
        /// </summary>
        internal const string ServerMonitoringSessionsPerMinuteRatePath = "/apiCall/sessionsPerMinute";

        /// <summary>
        /// The server monitoring bytes received total count path.
        /// </summary>
        internal const string ServerMonitoringBytesReceivedTotalCountPath = "/apiCall/kilobytesReceivedTotalCount";

        /// <summary>
        /// The server monitoring bytes transmitted total count path.
        /// </summary>
        internal const string ServerMonitoringBytesTransmittedTotalCountPath = "/apiCall/kilobytesTransmittedTotalCount";

        /// <summary>
        /// The server monitoring bytes received per minute rate path.
        /// </summary>
        internal const string ServerMonitoringBytesReceivedPerMinuteRatePath = "/apiCall/kilobytesReceivedPerMinute";

        /// <summary>
        /// The server monitoring bytes transmitted per minute rate path.
        /// </summary>
        internal const string ServerMonitoringBytesTransmittedPerMinuteRatePath = "/apiCall/kilobytesTransmittedPerMinute";

        /// <summary>
        /// The server monitoring maximum request time rate path.
        /// </summary>
        internal const string ServerMonitoringMaxRequestTimeRatePath = "/apiCall/maxRequestTime";

        /// <summary>
        /// The server monitoring average request time rate path.
        /// </summary>
        internal const string ServerMonitoringAverageRequestTimeRatePath = "/apiCall/averageRequestTime";

        /// <summary>
        /// The m_ engine config
        /// </summary>
        private readonly EngineConfig m_EngineConfig;

        /// <summary>
        /// Indicates whether the Stats Server is available or not
        /// </summary>
        private bool m_StatServerEnabled;

        /// <summary>
        /// The Stats Server id
        /// </summary>
        private string m_StatServerId;

        /// <summary>
        /// The Stats Server context data
        /// </summary>
        private ContextData[] m_ContextData;

        /// <summary>
        /// m_ logger
        /// </summary>
        private ILoggerFactory m_LoggerFactory;

        /// <summary>
        /// The Stats Server client
        /// </summary>
        private StatServerClient m_StatServerClient;

        /// <summary>
        /// The periodical store rating timer
        /// </summary>
        private System.Timers.Timer m_RatingSaveTimer;

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>
        /// The logger.
        /// </value>
        public ILogger Logger { get; }

        /// <summary>
        /// Servidor JSON ante una solicitud GET de Is a Up date sync.
        /// </summary>
        /// <param name="streamRequest">El objeto petición.</param>
        /// <param name="httpContext">The http context.</param>
        /// <returns></returns>
        public async Task<Stream> GetIsChangeAsync(Stream streamRequest, HttpContext httpContext) {
            // Stays empty unless the request-capture callback runs, so the closing performance log
            // can show an empty request when parsing failed early.
            string rawJsonRequest = string.Empty;

            // One diagnostic object per call: its id keys every timing span below, so all spans of
            // this request nest under the same parent.
            DebugDiagnostic debugDiagnostic = this.CreateDebugDiagnostic("GetIsChange", httpContext);
            // The outer "Engine.Stream" span covers reading, parsing, the API work and
            // serialising; it is closed in the finally below so it is stopped on success and on
            // exceptions alike.
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

            try {
                // The typed request is handed to the lambda, which calls the overload taking the
                // request object and the diagnostic; the path string identifies this call to the
                // shared response creator.
                Stream result = await EngineExtensions.JsonResponseCreator<GetIsChangeRequest, GetIsChangeResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/get/isChange", async req => {
                    // The inner "Engine.Api" span measures only the business logic, so the
                    // difference from "Engine.Stream" is the transport and JSON overhead.
                    TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");

                    // The try/finally keeps the inner span balanced even when the logic throws,
                    // before the exception reaches the response creator.
                    try {
                        return await this.GetIsChangeAsync(req, debugDiagnostic);
                    } finally {
                        TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                    }
                }, jsonReq => {
                    // Captures the raw JSON text so the summary logged in the outer finally can
                    // include it; this runs only if the creator reaches that point.
                    rawJsonRequest = jsonReq;
                });

                return result;
            } finally {
                // The outer span must stop before StopWholeParent, because closing the parent
                // while a child is still open would leave an unfinished span.
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

                // Closes the whole timing tree for this request id; the message is built lazily in
                // a delegate, so the string is formatted only when the logger needs it.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic), true);
            }
        }
    }
}
