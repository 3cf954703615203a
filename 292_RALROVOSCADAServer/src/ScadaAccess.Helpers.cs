using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Configuration;
using RALROVO.Core.Persistence.Json;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.RemoteAccess;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.SCADA.Server.Data;
using RALROVO.SCADA.Server.Kernel;
using RALROVO.SCADA.Server.Runtime;
using RALROVO.SCADA.Shared.History.Chart;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Server
{
    /// <summary>
    /// The helpers the ScadaAccess operations share: reading a request (JSON as 014's ScadaClient
    /// sends it, or an XML root), the error answer, the statistics keys, the V2 response tuples, and
    /// the project's chart list (charts.config) the chart operations change.
    /// </summary>
    public partial class ScadaAccess
    {
        private const string ChartsNamespace = "http://dev.jalmedor.eu/scada/charts";

        /// <summary>Event categories of the chart operations.</summary>
        internal const string Category_SetChart = "SET_CHART";
        internal const string Category_CleanChart = "CLEAN_CHART";

        /// <summary>The form fields of the chart upload (api/set/chart).</summary>
        internal static readonly string SetChartFormProjectId = "projectId";
        internal static readonly string SetChartFormChartFile = "chartFile";

        private static readonly JsonSerializationCache m_SerializationCache = new JsonSerializationCache();

        /// <summary>
        /// The folder whose "web" subfolder the web client is served from (app setting
        /// WebDataFileMappingRootPath, else the program's folder).
        /// </summary>
        private static string WebDataFileMappingRootPath
        {
            get { return AppSettingsGetter.GetString("WebDataFileMappingRootPath", AppDomain.CurrentDomain.BaseDirectory); }
        }

        internal ScadaAccess.DeserializerResult<T> CreateDeserializerResult<T>(T request)
        {
            var envelope = request as IServerCredentialsEnvelope;
            return new ScadaAccess.DeserializerResult<T> { Request = request, Credentials = envelope != null ? envelope.Credentials : default(ServerCredentials) };
        }

        /// <summary>
        /// An operation whose request body is JSON (the request's data contract).
        /// </summary>
        private Task<Stream> DoDownloadResponseAsync<TReq>(string text, Stream requestStream, string format, Func<TReq, IWriter, Stream, Task<string>> serializeEngine)
        {
            return TreatRequest<TReq>(text, requestStream, format, stream => CreateDeserializerResult(m_SerializationCache.Deserialize<TReq>(stream)), serializeEngine);
        }

        /// <summary>
        /// An operation whose request body is the XML root name in namespace ns.
        /// </summary>
        private Task<Stream> DoUploadRequestAsync<TReq>(string text, Stream requestStream, string format, string ns, string name,
            Func<TReq, ServerCredentials, Task<string>> serializeEngine) where TReq : IRalrovoSerializable
        {
            ServerCredentials credentials = default(ServerCredentials);
            return TreatRequest<TReq>(text, requestStream, format, stream =>
            {
                var request = new RalrovoXmlSerializer(stream).ReadRoot<TReq>(ns, name);
                var result = CreateDeserializerResult(request);
                credentials = result.Credentials;
                return result;
            }, (request, writer, resultStream) => serializeEngine(request, credentials));
        }

        /// <summary>
        /// The history goes out as text when the caller asks for the txt format and the result
        /// carries its history.
        /// </summary>
        private static bool CanUseTxt(Shared.Data.DPValueProperty result, string format)
        {
            return string.Equals(format, "txt", StringComparison.OrdinalIgnoreCase) && result?.HistoryEnvironment != null;
        }

        private static string GetMethodNameForStatictics(OperationContext context)
        {
            return TreatRequestUtilities.GetMethodNameForStatictics(context);
        }

        /// <summary>
        /// The key a client is counted under in the statistics: its token, else its login, else its
        /// address.
        /// </summary>
        internal static string GetClientKey(ServerCredentials credentials, OperationContext context)
        {
            if (!string.IsNullOrEmpty(credentials.Token))
                return credentials.Token;
            if (!string.IsNullOrEmpty(credentials.Name))
                return credentials.Domain + "\\" + credentials.Name;
            object endpoint = null;
            if (context != null)
                context.IncomingMessageProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out endpoint);
            return (endpoint as RemoteEndpointMessageProperty)?.Address ?? string.Empty;
        }

        /// <summary>
        /// The error answer (root errorResult, in XML or JSON): 401 for bad credentials, 400 for
        /// any other failure.
        /// </summary>
        internal static Stream RespondWithError(OperationContext context, Exception exc, bool xmlFormat)
        {
            var statusCode = exc is InvalidCredentialException ? HttpStatusCode.Unauthorized : HttpStatusCode.BadRequest;
            var respStream = new MemoryStream(256);
            IWriter writer = xmlFormat ? (IWriter)new RalrovoXmlSerializer(respStream, null) { OmitBOM = true } : new RalrovoJsonSerializer(respStream, null) { OmitBOM = true };
            writer.WriteRoot("http://dev.vendor.example/scada/error-reporting", "errorResult", new ErrorResult(exc));
            respStream.Position = 0;
            if (context != null)
            {
                WebServerUtilities.SetWebResponseStatusCode(context, statusCode);
                WebServerUtilities.SetWebResponseMime(context, xmlFormat ? "text/xml; charset=utf-8" : "application/json; charset=utf-8");
            }
            return respStream;
        }

        private static Tuple<GlobalResponse<TResp>, ServerCredentials> CreateResponseTuple_OK<TResp>(TResp data, ServerCredentials? credentials)
        {
            return new Tuple<GlobalResponse<TResp>, ServerCredentials>(GlobalResultPredefined.OkWithData(data), credentials ?? default(ServerCredentials));
        }

        private static Tuple<GlobalResponse<TResp>, ServerCredentials> CreateResponseTuple_InputError<TResp>(string message, ServerCredentials? credentials)
        {
            return new Tuple<GlobalResponse<TResp>, ServerCredentials>(GlobalResultPredefined.InputError<TResp>("{0}", message), credentials ?? default(ServerCredentials));
        }

        #region Charts config

        internal Task<ProjectCharts> GetProjectCharts(KernelImplementation kernel, Guid projectId)
        {
            return kernel.GetProjectsDataCache.GetProjectChartsAsync(kernel, projectId);
        }

        internal async Task<string> GetChartNameAsync(KernelImplementation kernel, Guid projectId, Guid chartId)
        {
            return (await GetProjectCharts(kernel, projectId))?[chartId]?.Name;
        }

        /// <summary>
        /// Stores the project's chart list as charts.config, every chart included (no rights
        /// filter), as ProjectsDataCache reads it.
        /// </summary>
        internal async Task SaveProjectCharts(IRalrovoIdentity identity, KernelImplementation kernel, ProjectCharts projectCharts, Guid projectId)
        {
            if (projectCharts == null)
                return;
            var ms = new MemoryStream();
            var parameters = new SerializationParameters();
            parameters.SetData(ProjectCharts.NoRightsCheckDuringSave, true);
            new RalrovoXmlSerializer(ms, parameters).WriteRoot(ChartsNamespace, "chartConfig", projectCharts);
            await kernel.Storage.SaveFileAsync(KernelData.CreateChartDataId(projectId, "charts", "config"), new ScadaContentSave(ms), new SaveFileOptions { Author = identity?.Fullname });
        }

        internal async Task InsertNewChartToChartsConfig(ScadaConnectedPrincipalState principalState, KernelImplementation kernel, ProjectCharts projectCharts, Guid projectId, Guid chartId, string chartName)
        {
            projectCharts.AddChart(new Chart(chartId, chartName));
            await SaveProjectCharts(principalState?.Principal?.Identity, kernel, projectCharts, projectId);
        }

        internal async Task UpdateChartNameToChartsConfig(IRalrovoIdentity identity, KernelImplementation kernel, ProjectCharts projectCharts, Guid projectId, Guid chartId, string chartName)
        {
            if (projectCharts.RenameChart(chartId, chartName))
                await SaveProjectCharts(identity, kernel, projectCharts, projectId);
        }

        /// <summary>
        /// After the charts changed: the principal's chart rights hashes over the projects it may
        /// view are counted again.
        /// </summary>
        private static void RecountUserRightsChangesHash(ScadaConnectedPrincipalState principalState, KernelImplementation kernel)
        {
            var projectIds = kernel.GetDataCallContexts(principalState, ProjectPermissionItem.ViewProjectRightsCheck, null).Select(c => c.ProjectId).ToArray();
            UserRightsChangesCache.GetInstance.RecountUserRightsChangesHash_ChartsOnly(principalState, projectIds,
                id => kernel.GetProjectsDataCache.GetProjectChartsAsync(kernel, id).Result);
        }

        #endregion
    }
}
