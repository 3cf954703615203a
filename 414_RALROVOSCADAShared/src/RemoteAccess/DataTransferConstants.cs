/*
 * Relative URI strings of the server's web API, so that code using an endpoint refers to one
 * spelling of it. Plain constants name paths under api/, api/v2/ and api/v3/, and wildcard
 * prefixes cover whole groups of them. The region at the end repeats most of these strings as
 * templates with a format query placeholder. A few entries are XML namespace strings, result ids
 * or a directory name rather than paths. All members are const, so assemblies that reference them
 * embed the values at compile time and must be rebuilt after a change.
 */
namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public static class DataTransferConstants
    {
        /// <summary>
        /// XML namespace string for V3 request bodies; the V2 counterpart appears further down.
        /// </summary>
        public const string RequestV3XmlNamespace = "http://dev.vendor.example/scada/request/v3";
        /// <summary>
        /// Directory name; the web route prefixes below begin with the same segment.
        /// </summary>
        public const string WebDataDirName = "web";
        /// <summary>
        /// Wildcard route pattern; every admin path below, for example api/admin/set/projectData,
        /// begins with its literal part api/admin/.
        /// </summary>
        public const string AdminApiDataRelativeUriPrefix = "api/admin/*";
        /// <summary>
        /// Route pattern whose trailing * wildcard stands for anything under web/.
        /// </summary>
        public const string WebDataRelativeUriPrefix = "web/*";
        /// <summary>
        /// The same web route in ASP.NET Core template syntax, where {**path} is a catch-all
        /// parameter that captures the rest of the path, slashes included.
        /// </summary>
        public const string WebDataRelativeUriPrefix_NetCore = "web/{**path}"; //PLATFORM
        /// <summary>
        /// Its literal part api/ begins every path below, admin and versioned ones included, so a
        /// match against this pattern alone does not tell those groups apart.
        /// </summary>
        public const string GeneralApiDataRelativeUriPrefix = "api/*";
        /// <summary>
        /// V3 endpoints carry an explicit v3 segment; the api/... paths without a version below
        /// have none.
        /// </summary>
        public const string V3PingRelativeUri = "api/v3/ping";
        public const string V3GetHistoryRelativeUri = "api/v3/get/history";
        public const string V3GetLicenceInfo = "api/v3/get/licenceInfo";
        public const string V3GetNewVersionInfoInfo = "api/v3/get/newVersionInfo";
        public const string V3GetFavoritesRelativeUri = "api/v3/get/favorites";
        /// <summary>
        /// This path has no _WithFormat twin in the region below.
        /// </summary>
        public const string V3ResolveShortUrlRelativeUri = "api/v3/resolve/shorturl";
        public const string V3ModifyFavoritesRelativeUri = "api/v3/modify/favorites";
        /// <summary>
        /// The credential paths sit directly under api/ with no get/ or set/ segment.
        /// </summary>
        public const string CheckCredentialsRelativeUri = "api/checkCredentials";
        public const string CheckCredentialsImpersonRelativeUri = "api/checkCredentialsImperson";
        public const string LogoutRelativeUri = "api/logout";
        public const string ChangePasswordRelativeUri = "api/changePassword";
        public const string InvalidateCredentialsRelativeUri = "api/invalidateCredentials";
        public const string GetServerStatsRelativeUri = "api/get/serverStats";
        public const string GetProjectListRelativeUri = "api/get/projectList";
        public const string GetProjectsRelativeUri = "api/get/projects";
        /// <summary>
        /// INotificationAccessor.GetProjectDataByParts names this path as its target; projectList
        /// and projects are separate endpoints.
        /// </summary>
        public const string GetProjectByPartsRelativeUri = "api/get/projectByParts";
        /// <summary>
        /// Setting and getting project data both live under api/admin/, so they fall under
        /// AdminApiDataRelativeUriPrefix.
        /// </summary>
        public const string SetProjectDataRelativeUri = "api/admin/set/projectData";
        public const string GetProjectDataRelativeUri = "api/admin/get/projectData";
        /// <summary>
        /// History paths follow a verb-then-noun pattern: get, set, replace and remove each come
        /// before history.
        /// </summary>
        public const string GetHistoryRelativeUri = "api/get/history";
        public const string SetHistoryRelativeUri = "api/set/history";
        public const string ReplaceHistoryRelativeUri = "api/replace/history";
        public const string RemoveHistoryRelativeUri = "api/remove/history";

        /// <summary>
        /// This segment uses hyphens, unlike the camelCase segments elsewhere.
        /// </summary>
        public const string GetHistPStepRelativeUri = "api/get/hist-p-tester";

        /// <summary>
        /// The specific and transformed reads add one segment to get/history, for example
        /// api/get/history/specific.
        /// </summary>
        public const string GetHistorySpecificRelativeUri = "api/get/history/specific";
        public const string GetHistoryTransformedRelativeUri = "api/get/history/transformed";
        /// <summary>
        /// The three result ids are bare identifiers, not paths; by name each one matches one of
        /// the three history reads above.
        /// </summary>
        public const string GetHistoryResultId = "getHistoryResult";
        public const string GetHistorySpecificResultId = "getHistorySpecificResult";
        public const string GetHistoryTransformedResultId = "getHistoryTransformedResult";
        public const string GetValuesRelativeUri = "api/get/values";
        public const string GetAlarmsRelativeUri = "api/get/alarms";
        public const string GetDataPointsFilterByRelativeUri = "api/get/dataPoints/filterBy";
        public const string GetAlarmHistoryRelativeUri = "api/get/alarmHistory";
        public const string GetEventHistoryRelativeUri = "api/get/eventHistory";
        public const string GetProjectStatsRelativeUri = "api/get/projectStats";
        /// <summary>
        /// Write-side operations use the set/ verb even where the noun is an action, for example
        /// api/set/executeActions.
        /// </summary>
        public const string ExecuteActionsRelativeUri = "api/set/executeActions";
        /// <summary>
        /// This constant's value is api/set/values.
        /// </summary>
        public const string SetPropertiesDirectlyRelativeUri = "api/set/values";
        public const string ExecuteAlarmOperationsRelativeUri = "api/set/executeAlarmOps";
        /// <summary>
        /// These two constants end in Uri instead of RelativeUri but are relative paths too; the
        /// project state path sits under api/admin/.
        /// </summary>
        public const string SetProjectPriorityRefreshUri = "api/set/projectPriorityRefresh";
        public const string SetProjectStateUri = "api/admin/set/projectState";
        public const string SetOnlineChangesRelativeUri = "api/set/onlineChanges";
        public const string GetDiagnosticDataRelativeUri = "api/get/diagnosticData";
        /// <summary>
        /// Chart endpoints: get one, set one, remove one and remove all.
        /// </summary>
        public const string GetChartRelativeUri = "api/get/chart";
        public const string SetChartRelativeUri = "api/set/chart";
        public const string RemoveChartRelativeUri = "api/remove/chart";
        public const string RemoveAllChartsRelativeUri = "api/remove/allCharts";
        /// <summary>
        /// User store paths put the userStore noun before the verb, the reverse of the api/get/...
        /// order.
        /// </summary>
        public const string UserStoreSetRecordsUri = "api/userStore/set/records";
        public const string UserStoreGetRecordsUri = "api/userStore/get/records";

        /// <summary>
        /// Template with an mkey query placeholder instead of format; it has no _WithFormat twin.
        /// </summary>
        public const string GetAppManifestForSelfHostingRelativeUri = "api/get-manifest.ashx?mkey={mkey}";
        /// <summary>
        /// Its twin, SetStatisticRecordsUri_WithFormat, closes the group without a version in the
        /// region below.
        /// </summary>
        public const string SetStatisticRecordsUri = "api/set/statisticRecords";


        //V2 API
        public const string RequestV2XmlNamespace = "http://dev.vendor.example/scada/request/v2";

        // API - authentication
        public const string V2AuthenticateRelativeUri = "api/v2/get/authenticate";
        public const string V2AuthenticateImpersonRelativeUri = "api/v2/get/authenticateImperson";
        /// <summary>
        /// In V2 the password change sits under get/, unlike the api/changePassword path without a
        /// version.
        /// </summary>
        public const string V2ChangePasswordRelativeUri = "api/v2/get/changePassword";
        /// <summary>
        /// Auth info and the domain auth policy are separate V2 reads.
        /// </summary>
        public const string V2GetAuthInfoRelativeUri = "api/v2/get/authInfo";

        // API - GetDomainAuthPolicy
        public const string V2GetDomainAuthPolicyRelativeUri = "api/v2/get/domainAuthPolicy";

        // API - GetHistoryState
        public const string V2GetHistoryRelativeUri = "api/v2/get/history";

        // API - Download UserStore Records
        public const string V2DownloadUserStoreRecordsRelativeUri = "api/v2/userStore/get/records";

        // API - Project Statistics
        public const string V2ProjectStatsRelativeUri = "api/v2/get/projectStats";

        //API - set project data
        public const string V2StopProjectRelativeUri = "api/v2/admin/stopproject";
        /// <summary>
        /// Reloading is split into two endpoints, one for properties and one for data.
        /// </summary>
        public const string V2ReloadProjectPropertiesRelativeUri = "api/v2/admin/reloadprojectproperties";
        public const string V2ReloadProjectDataRelativeUri = "api/v2/admin/reloadprojectdata";

        /// <summary>
        /// All V2 admin paths are lowercase: stopproject, reloadprojectproperties,
        /// reloadprojectdata, startproject and unloadproject.
        /// </summary>
        public const string V2StartProjectRelativeUri = "api/v2/admin/startproject";
        public const string V2UnloadProjectRelativeUri = "api/v2/admin/unloadproject";


        #region with format
        /// <summary>
        /// Each entry in this region is its base constant plus ?format={format}, where {format} is
        /// a placeholder to be replaced before sending; for example, api/v3/ping becomes
        /// api/v3/ping?format={format}.
        /// </summary>
        public const string V3PingRelativeUri_WithFormat = "api/v3/ping?format={format}";
        public const string V3GetHistoryRelativeUri_WithFormat = "api/v3/get/history?format={format}";
        public const string V3GetLicenceInfo_WithFormat = "api/v3/get/licenceInfo?format={format}";
        public const string V3GetNewVersionInfoInfo_WithFormat = "api/v3/get/newVersionInfo?format={format}";
        public const string V3GetFavoritesRelativeUri_WithFormat = "api/v3/get/favorites?format={format}";
        public const string V3ModifyFavoritesRelativeUri_WithFormat = "api/v3/modify/favorites?format={format}";
        public const string CheckCredentialsRelativeUri_WithFormat = "api/checkCredentials?format={format}";
        public const string CheckCredentialsImpersonRelativeUri_WithFormat = "api/checkCredentialsImperson?format={format}";
        public const string LogoutRelativeUri_WithFormat = "api/logout?format={format}";
        public const string ChangePasswordRelativeUri_WithFormat = "api/changePassword?format={format}";
        public const string InvalidateCredentialsRelativeUri_WithFormat = "api/invalidateCredentials?format={format}";
        public const string GetServerStatsRelativeUri_WithFormat = "api/get/serverStats?format={format}";
        public const string GetProjectListRelativeUri_WithFormat = "api/get/projectList?format={format}";
        public const string GetProjectsRelativeUri_WithFormat = "api/get/projects?format={format}";
        public const string GetProjectByPartsRelativeUri_WithFormat = "api/get/projectByParts?format={format}";
        public const string SetProjectDataRelativeUri_WithFormat = "api/admin/set/projectData?format={format}";
        public const string GetProjectDataRelativeUri_WithFormat = "api/admin/get/projectData?format={format}";
        /// <summary>
        /// This block follows the same order as the plain constants above, so a path changed there
        /// must be changed here too.
        /// </summary>
        public const string GetHistoryRelativeUri_WithFormat = "api/get/history?format={format}";
        public const string SetHistoryRelativeUri_WithFormat = "api/set/history?format={format}";
        public const string ReplaceHistoryRelativeUri_WithFormat = "api/replace/history?format={format}";
        public const string RemoveHistoryRelativeUri_WithFormat = "api/remove/history?format={format}";

        public const string GetHistPStepRelativeUri_WithFormat = "api/get/hist-p-tester?format={format}";

        public const string GetHistorySpecificRelativeUri_WithFormat = "api/get/history/specific?format={format}";
        public const string GetHistoryTransformedRelativeUri_WithFormat = "api/get/history/transformed?format={format}";
        /// <summary>
        /// The result ids take the same suffix as the paths.
        /// </summary>
        public const string GetHistoryResultId_WithFormat = "getHistoryResult?format={format}";
        public const string GetHistorySpecificResultId_WithFormat = "getHistorySpecificResult?format={format}";
        public const string GetHistoryTransformedResultId_WithFormat = "getHistoryTransformedResult?format={format}";
        public const string GetValuesRelativeUri_WithFormat = "api/get/values?format={format}";
        public const string GetAlarmsRelativeUri_WithFormat = "api/get/alarms?format={format}";
        public const string GetDataPointsFilterByRelativeUri_WithFormat = "api/get/dataPoints/filterBy?format={format}";
        public const string GetAlarmHistoryRelativeUri_WithFormat = "api/get/alarmHistory?format={format}";
        public const string GetEventHistoryRelativeUri_WithFormat = "api/get/eventHistory?format={format}";
        public const string GetProjectStatsRelativeUri_WithFormat = "api/get/projectStats?format={format}";
        public const string ExecuteActionsRelativeUri_WithFormat = "api/set/executeActions?format={format}";
        public const string SetPropertiesDirectlyRelativeUri_WithFormat = "api/set/values?format={format}";
        public const string ExecuteAlarmOperationsRelativeUri_WithFormat = "api/set/executeAlarmOps?format={format}";
        public const string SetProjectPriorityRefreshUri_WithFormat = "api/set/projectPriorityRefresh?format={format}";
        public const string SetProjectStateUri_WithFormat = "api/admin/set/projectState?format={format}";
        public const string SetOnlineChangesRelativeUri_WithFormat = "api/set/onlineChanges?format={format}";
        public const string GetDiagnosticDataRelativeUri_WithFormat = "api/get/diagnosticData?format={format}";
        public const string GetChartRelativeUri_WithFormat = "api/get/chart?format={format}";
        public const string SetChartRelativeUri_WithFormat = "api/set/chart?format={format}";
        public const string RemoveChartRelativeUri_WithFormat = "api/remove/chart?format={format}";
        public const string RemoveAllChartsRelativeUri_WithFormat = "api/remove/allCharts?format={format}";
        public const string UserStoreSetRecordsUri_WithFormat = "api/userStore/set/records?format={format}";
        public const string UserStoreGetRecordsUri_WithFormat = "api/userStore/get/records?format={format}";

        /// <summary>
        /// This entry ends the group without a version; the V2 templates follow.
        /// </summary>
        public const string SetStatisticRecordsUri_WithFormat = "api/set/statisticRecords?format={format}";

        //V2 API
        // API - authentication
        public const string V2AuthenticateRelativeUri_WithFormat = "api/v2/get/authenticate?format={format}";
        /// <summary>
        /// The V2 templates keep the order of the plain V2 block above.
        /// </summary>
        public const string V2AuthenticateImpersonRelativeUri_WithFormat = "api/v2/get/authenticateImperson?format={format}";
        public const string V2ChangePasswordRelativeUri_WithFormat = "api/v2/get/changePassword?format={format}";
        public const string V2GetAuthInfoRelativeUri_WithFormat = "api/v2/get/authInfo?format={format}";

        // API - GetDomainAuthPolicy
        public const string V2GetDomainAuthPolicyRelativeUri_WithFormat = "api/v2/get/domainAuthPolicy?format={format}";

        // API - GetHistoryState
        public const string V2GetHistoryRelativeUri_WithFormat = "api/v2/get/history?format={format}";

        // API - Download UserStore Records
        public const string V2DownloadUserStoreRecordsRelativeUri_WithFormat = "api/v2/userStore/get/records?format={format}";

        // API - Project Statistics
        public const string V2ProjectStatsRelativeUri_WithFormat = "api/v2/get/projectStats?format={format}";

        //API - set project data
        public const string V2StopProjectRelativeUri_WithFormat = "api/v2/admin/stopproject?format={format}";
        /// <summary>
        /// Twin of V2ReloadProjectPropertiesRelativeUri with the format placeholder.
        /// </summary>
        public const string V2ReloadProjectPropertiesRelativeUri_WithFormat = "api/v2/admin/reloadprojectproperties?format={format}";
        public const string V2ReloadProjectDataRelativeUri_WithFormat = "api/v2/admin/reloadprojectdata?format={format}";

        /// <summary>
        /// The V2 start and unload templates close the region; their bases are the last two plain
        /// V2 constants.
        /// </summary>
        public const string V2StartProjectRelativeUri_WithFormat = "api/v2/admin/startproject?format={format}";
        public const string V2UnloadProjectRelativeUri_WithFormat = "api/v2/admin/unloadproject?format={format}";
        #endregion

    }
}
