using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Configuration;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Extensions.Iis
{
    /// <summary>
    /// The cluster front end of one site: the routing tables over the cluster configuration named in
    /// the site's appSettings, and the API calls it serves. The call name is the request's path
    /// below the application, which stands for the servers' "api/" (the forwarder strips the
    /// application path the same way).
    /// </summary>
    public class ServerEnvironment : IServerAppSink
    {
        /// <summary>
        /// Calls whose JSON request carries the project id; they are forwarded to the server holding
        /// that project.
        /// </summary>
        private static readonly string[] ProjectIdApiCalls =
        {
            "get/values", "get/projectByParts", "get/chart", "get/alarmHistory", "get/history/specific",
            "get/history/transformed", "get/diagnosticData", "remove/chart", "remove/allCharts",
            "set/projectPriorityRefresh", "set/onlineChanges", "admin/get/projectData", "admin/set/projectState"
        };

        internal static string AuthenticationServerUri { get; private set; }
        internal static string DomainServerNegotiationUserName { get; private set; }
        internal static string DomainServerNegotiationPassword { get; private set; }

        private RoutingTables m_RoutingTables;
        private Dictionary<string, ForwardingActionDelegate> m_ApiCalls;

        public ServerEnvironment()
        {
            // The SCADA trace source the routing writes to, set up as the SCADA server's start
            // does: its licence check refuses without a licence.
            ScadaServerTraceSource.Initialize(new LoggerFactory());

            Configure();
        }

        private void Configure()
        {
            AuthenticationServerUri = AppSettingsGetter.GetString("AuthenticationServerUri", null);
            DomainServerNegotiationUserName = AppSettingsGetter.GetString("DomainServerNegotiationUserName", null);
            DomainServerNegotiationPassword = AppSettingsGetter.GetString("DomainServerNegotiationPassword", null);

            string configFile = Path.Combine(HttpRuntime.AppDomainAppPath, AppSettingsGetter.GetString("ClusterConfigFile", "cluster.config"));
            m_RoutingTables = new RoutingTables(ClusterConfig.Load(configFile));

            // The site's own calls (modules named by type in ExtensionModules) come first.
            m_ApiCalls = new Dictionary<string, ForwardingActionDelegate>(StringComparer.OrdinalIgnoreCase);
            foreach (string typeName in AppSettingsGetter.GetString("ExtensionModules", "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var module = (IExtensionModule)Activator.CreateInstance(Type.GetType(typeName.Trim(), true));
                foreach (var mapping in module.GetApiCallsMapping())
                    m_ApiCalls[mapping.Item1] = mapping.Item2;
            }

            AddApiCall("get/projectList", GetProjectList);
            AddApiCall("get/serverStats", GetServerStats);
            AddApiCall("get/projectStats", GetProjectStats);
            AddApiCall("invalidateCredentials", InvalidateCredentials);
            foreach (string call in ProjectIdApiCalls)
                AddApiCall(call, ProcessRequestWithProjectId);
        }

        private void AddApiCall(string name, ForwardingActionDelegate action)
        {
            if (!m_ApiCalls.ContainsKey(name))
                m_ApiCalls.Add(name, action);
        }

        public async Task ProcessRequestAsync(HttpContext context)
        {
            string apiCall = context.Request.Path.Substring(context.Request.ApplicationPath.Length).TrimStart('/');
            try
            {
                await m_RoutingTables.ReconfigureTables();

                ForwardingActionDelegate action;
                if (!m_ApiCalls.TryGetValue(apiCall, out action))
                    throw new ArgumentException("Unknown API call: " + apiCall);

                await action(context);
            }
            catch (Exception exc)
            {
                // Answered as the serialization support answers a failed response: errorResult in
                // the requested format, 401 for bad credentials, 400 otherwise.
                SerializationSupport.WriteResponse(context, false, (writer, stream) => { throw exc; });
            }
        }

        public Task ProcessRequestWithProjectId(HttpContext context)
        {
            return SerializationSupport.PreprocessRequest<RequestWithProjectId>(context, async (ctx, requestStream, request) =>
            {
                var access = await GetScadaServerAccess(request.Credentials, request.ProjectId);
                await access.Forwarder.ForwardRequest(requestStream, ctx);
            });
        }

        public Task<ScadaServerAccess> GetScadaServerAccess(ServerCredentials credentials, Guid projId)
        {
            return m_RoutingTables.GetScadaServerAccess(credentials, projId);
        }

        private Task GetProjectList(HttpContext context)
        {
            return SerializationSupport.PreprocessRequest<GetProjectListRequest>(context, (ctx, requestStream, request) =>
            {
                var result = m_RoutingTables.FillProjectList(request.Credentials);
                SerializationSupport.WriteResponse(ctx, true, (writer, stream) => writer.WriteRoot("http://dev.vendor.example/scada/projects", "getProjectListResult", result));
                return Task.CompletedTask;
            });
        }

        private Task GetServerStats(HttpContext context)
        {
            return SerializationSupport.PreprocessRequest<GetServerStatsRequest>(context, async (ctx, requestStream, request) =>
            {
                var result = await m_RoutingTables.FillServerStats(request.Credentials, request.IncludeServerMonitoring);
                SerializationSupport.WriteResponse(ctx, true, (writer, stream) => writer.WriteRoot("http://dev.vendor.example/scada/srv-stats", "getServerStatsResult", result));
            });
        }

        private Task InvalidateCredentials(HttpContext context)
        {
            return SerializationSupport.PreprocessRequest<InvalidateCredentialsRequest>(context, (ctx, requestStream, request) =>
                m_RoutingTables.InvalidateCredentials(request.Credentials));
        }

        /// <summary>
        /// The stats of the caller's projects, paged across the servers in cluster order, as one
        /// server pages its own.
        /// </summary>
        private Task GetProjectStats(HttpContext context)
        {
            return SerializationSupport.PreprocessRequest<GetProjectStatsRequest>(context, async (ctx, requestStream, request) =>
            {
                var accesses = await m_RoutingTables.GetScadaServerAccesses(request.Credentials, 0, request.ProjectIds, true);
                var result = await AggregateOffsetAndCount(request, accesses, new ProjectStats(-1, null), RetrieveProjectStats);

                int total = accesses.Sum(a => a.AvailableFilteredProjectsAtThisClient.Count);
                int next = request.Offset + result.Stats.Count;
                result.NextOffset = next < total ? next : -1;
                result.ServerState = request.ServerState;
                SerializationSupport.WriteResponse(ctx, true, (writer, stream) => writer.WriteRoot(ProjectStats.ProjectStatsFileXmlNamespace, "getProjectStatsResult", result));
            });
        }

        private static async Task<OffsetAndCountDataRetrievalResult<ProjectStats>> RetrieveProjectStats(GetProjectStatsRequest request,
            ScadaServerAccess currentDistribution, ProjectStats completeResponse)
        {
            var page = await currentDistribution.Client.DownloadProjectStatsAsync(request);
            completeResponse.Stats.AddRange(page.Stats);
            return new OffsetAndCountDataRetrievalResult<ProjectStats>
            {
                CompleteResult = completeResponse,
                // What is left of the offset past this server's projects.
                NextOffset = Math.Max(0, request.Offset - currentDistribution.AvailableFilteredProjectsAtThisClient.Count),
                RequestItemCount = page.Stats.Count
            };
        }

        /// <summary>
        /// Asks the servers in turn, each for the selected projects it holds, until the count is
        /// filled; the offset runs across their lists one after another.
        /// </summary>
        private static async Task<TRES> AggregateOffsetAndCount<TREQ, TRES>(TREQ request, ScadaServerAccess[] accesses, TRES completeResponse,
            OffsetAndCountDataRetrievalAndCompletionCallback<TREQ, TRES> retrieve) where TREQ : OffsetAndCountRequest
        {
            int offset = request.Offset;
            int remaining = request.Count;
            foreach (var access in accesses)
            {
                if (remaining <= 0)
                    break;

                var serverRequest = request.Copy<TREQ>();
                serverRequest.ProjectIds = access.AvailableFilteredProjectsAtThisClient.ToArray();
                serverRequest.Offset = offset;
                serverRequest.Count = remaining;

                var result = await retrieve(serverRequest, access, completeResponse);
                completeResponse = result.CompleteResult;
                offset = result.NextOffset;
                remaining -= result.RequestItemCount;
            }
            return completeResponse;
        }
    }
}
