using System.ServiceModel;
using System.ServiceModel.Web;
using System;
using RALROVO.SCADA.Shared.RemoteAccess;
using System.IO;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Server.RemoteAccess
{
    /// <summary>
    /// Defines the webservice interface to receive SCADA live data via the SCADA Data Transfer Protocol
    /// during the webservice communication.
    /// </summary>
    [ServiceContract(Namespace = "http://dev.vendor.example/scada/scada-data-access-service", SessionMode = SessionMode.NotAllowed)]
    public interface IScadaDataTransferAccess
    {
        /// <summary>
        /// Wildcard GET over the web/ prefix: every path beneath it, however many segments deep,
        /// reaches this one method, and since no template variable carries the matched path the
        /// implementation has to read it from the current request context.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "web/*")]
        Task<Stream> GetWebData();

        /// <summary>
        /// The request Stream is the unparsed POST body, not a deserialized object. format is bound
        /// from the query string and arrives as null, not an empty string, when a caller leaves the
        /// format query off the URL.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/checkCredentials?format={format}")]
        Task<Stream> DownloadCheckCredentialsAsync(Stream request, string format);

        /// <summary>
        /// Same signature as the credential check above on its own literal path; WCF treats the two
        /// as unrelated operations, so whatever sets them apart lives only in the implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/checkCredentialsImperson?format={format}")]
        Task<Stream> DownloadCheckCredentialsImpersonAsync(Stream request, string format);

        /// <summary>
        /// With sessions disallowed, nothing from the login call is held for this channel, so the
        /// logout request itself (body, query or headers) has to identify what is being ended.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/logout?format={format}")]
        Task<Stream> DownloadLogoutAsync(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/changePassword?format={format}")]
        Task<Stream> DownloadChangePasswordAsync(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/invalidateCredentials?format={format}")]
        Task<Stream> DownloadInvalidateCredentialsAsync(Stream request, string format);

        /// <summary>
        /// Read routes under api/get/ use POST rather than GET, so request parameters travel in the
        /// body Stream instead of the URL; a GET to the same path falls to the GET wildcard
        /// instead.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/get/projectList?format={format}")]
        Task<Stream> DownloadProjectList(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/get/serverStats?format={format}")]
        Task<Stream> DownloadServerStats(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/get/projects?format={format}")]
        Task<Stream> DownloadProjects(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/get/projectByParts?format={format}")]
        Task<Stream> DownloadProjectByParts(Stream request, string format);

        //***Archive module provide historical and transformed data as well
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/get/history?format={format}")]
        Task<Stream> DownloadHistoryAsync(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/get/hist-p-step?format={format}")]
        Task<Stream> DownloadHistPStepAsync(Stream request, string format);

        /// <summary>
        /// A third literal segment makes api/get/history/specific and api/get/history/transformed
        /// routes distinct from api/get/history, so the path selects which of the three methods
        /// runs.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/get/history/specific?format={format}")]
        Task<Stream> DownloadHistorySpecificAsync(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/get/history/transformed?format={format}")]
        Task<Stream> DownloadHistoryTransformedAsync(Stream request, string format);

        /// <summary>
        /// The api/set/ prefix marks the write side; like the reads, uploads still return a Stream,
        /// which carries the reply to the caller.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/set/history?format={format}")]
        Task<Stream> UploadHistoryAsync(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/remove/history?format={format}")]
        Task<Stream> DownloadRemoveHistoryAsync(Stream request, string format);

        /// <summary>
        /// Replacing history has its own route apart from api/set/history, so a caller chooses
        /// between the two operations by path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/replace/history?format={format}")]
        Task<Stream> UploadReplaceHistoryAsync(Stream request, string format);
        //***End history module methods

        //***Archive module begin for alarm/event history
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/get/alarmHistory?format={format}")]
        Task<Stream> DownloadAlarmHistoryAsync(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/get/eventHistory?format={format}")]
        Task<Stream> DownloadEventHistoryAsync(Stream request, string format);
        //***End archive module methods

        //***Diagnostic Module
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/get/projectStats?format={format}")]
        Task<Stream> DownloadProjectStatsAsync(Stream request, string format);
        //***End diagnostic module methods

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/get/values?format={format}")]
        Task<Stream> DownloadValues(Stream request, string format);

        //***Chart module methods begin
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/get/chart?format={format}")]
        Task<Stream> DownloadChartAsync(Stream request, string format);

        /// <summary>
        /// Chart routes form a get, set and remove set; api/remove/allCharts is a separate literal
        /// path, so clearing every chart does not go through the single-chart remove operation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/set/chart?format={format}")]
        Task<Stream> UploadChartAsync(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/remove/chart?format={format}")]
        Task<Stream> RemoveChartAsync(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/remove/allCharts?format={format}")]
        Task<Stream> RemoveAllChartsAsync(Stream request, string format);
        //***Chart module methods end

        //***Alarm module methods begin
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/get/alarms?format={format}")]
        Task<Stream> DownloadAlarms(Stream request, string format);
        //***Alarm module methods end

        //***Filter module methods begin
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/get/dataPoints/filterBy?format={format}")]
        Task<Stream> DownloadDataPointsFilterBy(Stream request, string format);
        //***Filter module methods end

        //***UserStore module methods begin
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/userStore/get/records?format={format}")]
        Task<Stream> DownloadUserStoreRecords(Stream data, string format);
        //***UserStore module methods end

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/get/diagnosticData?format={format}")]
        Task<Stream> DownloadDiagnosticDataAsync(Stream request, string format);

        /// <summary>
        /// Catch-all for POSTs under api/: WCF prefers a template with literal segments over a
        /// wildcard, so only paths that no other POST template here matches land here. Without a
        /// format parameter, any query string must be read from the request context.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/*")]
        Task<Stream> PostGeneralApiData(Stream data);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/set/executeActions?format={format}")]
        Task<Stream> UploadExecuteActions(Stream data, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/set/values?format={format}")]
        Task<Stream> UploadSetPropertiesDirectly(Stream data, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/set/executeAlarmOps?format={format}")]
        Task<Stream> UploadExecuteAlarmOperations(Stream data, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/set/projectPriorityRefresh?format={format}")]
        Task<Stream> UploadSetProjectPriorityRefresh(Stream data, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/userStore/set/records?format={format}")]
        Task<Stream> UploadUserStoreSetRecords(Stream data, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/set/onlineChanges?format={format}")]
        Task<Stream> UploadOnlineChanges(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/set/statisticRecords?format={format}")]
        Task<Stream> UploadStatisticRecords(Stream data, string format);

        /// <summary>
        /// GET counterpart of the POST catch-all. Verbs are matched separately, so a GET to a path
        /// such as api/get/values lands here rather than in DownloadValues, which accepts POST
        /// only.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/*")]
        Task<Stream> GetGeneralApiData();

        /// <summary>
        /// The only synchronous operation in the contract, returning a Stream rather than a Task.
        /// Its literal path takes precedence over the GET wildcard, and mkey comes from the query
        /// string, null when absent.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/get-manifest.ashx?mkey={mkey}")]
        Stream GetAppManifestForSelfHosting(string mkey);

        /// <summary>
        /// The api/admin/ prefix groups project administration routes, but nothing in the contract
        /// restricts callers, so any access check for them lives in the implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/admin/get/projectData?format={format}")]
        Task<Stream> DownloadProjectData(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/admin/set/projectData?format={format}")]
        Task<Stream> UploadProjectData(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/admin/set/projectState?format={format}")]
        Task<Stream> UploadSetProjectState(Stream data, string format);

        //V2 authentication process
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v2/get/authenticate?format={format}")]
        Task<Stream> V2AuthenticateAsync(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v2/get/authenticateImperson?format={format}")]
        Task<Stream> V2AuthenticateImpersonAsync(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v2/get/changePassword?format={format}")]
        Task<Stream> V2ChangePasswordAsync(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v2/get/authInfo?format={format}")]
        Task<Stream> V2GetAuthInfoAsync(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v2/get/domainAuthPolicy?format={format}")]
        Task<Stream> V2GetDomainAuthPolicyAsync(Stream request, string format);
        //V2 authentication process end

        //***Archive module begin
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v2/get/history?format={format}")]
        Task<Stream> V2DownloadHistoryAsync(Stream request, string format);
        //***End archive module methods

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v2/get/projectStats?format={format}")]
        Task<Stream> V2DownloadProjectStatsAsync(Stream request, string format);

        /// <summary>
        /// The v2 admin lifecycle routes (stop, reload properties, reload data, start, unload) are
        /// separate operations with no ordering between them in the contract, so any required
        /// sequence is left to the implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v2/admin/stopproject?format={format}")]
        Task<Stream> V2StopProjectAsync(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v2/admin/reloadprojectproperties?format={format}")]
        Task<Stream> V2ReloadProjectPropertiesAsync(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v2/admin/reloadprojectdata?format={format}")]
        Task<Stream> V2ReloadProjectDataAsync(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v2/admin/startproject?format={format}")]
        Task<Stream> V2StartProjectAsync(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v2/admin/unloadproject?format={format}")]
        Task<Stream> V2UnloadProjectAsync(Stream request, string format);

        /// <summary>
        /// Versioned user-store read alongside the unversioned api/userStore/get/records; both
        /// accept a body Stream and format, so the version segment in the path is what separates
        /// them.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v2/userStore/get/records?format={format}")]
        Task<Stream> V2DownloadUserStoreRecords(Stream request, string format);

        /// <summary>
        /// v2 and v3 are plain literal path segments, so api/v3/get/history, api/v2/get/history and
        /// api/get/history are three independent operations that can change without affecting one
        /// another.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v3/ping?format={format}")]
        Task<Stream> V3PingAsync(Stream request, string format);

        //***Archive module begin
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v3/get/history?format={format}")]
        Task<Stream> V3DownloadHistoryAsync(Stream request, string format);
        //***End archive module methods

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v3/get/licenceInfo?format={format}")]
        Task<Stream> V3GetLicenceInfo(Stream request, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v3/get/newVersionInfo?format={format}")]
        Task<Stream> V3GetNewVersionInfoInfo(Stream request, string format);

        /// <summary>
        /// Favorites have one read route and one modify route, so every kind of change goes through
        /// a single operation and is told apart by the request's content.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v3/get/favorites?format={format}")]
        Task<Stream> V3DownloadGetFavoritesAsync(Stream requestStream, string format);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/v3/modify/favorites?format={format}")]
        Task<Stream> V3UploadModifyFavoritesAsync(Stream requestStream, string format);

    }
}
