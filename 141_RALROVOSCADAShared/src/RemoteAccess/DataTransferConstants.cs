namespace RALROVO.SCADA.Shared.RemoteAccess
{
	public static class DataTransferConstants
	{
		/// <summary>
		/// Namespace for version 3 request payloads; version 2 has RequestV2XmlNamespace, and
		/// unversioned requests use RequestBase.RequestXmlNamespace.
		/// </summary>
		public const string RequestV3XmlNamespace = "http://dev.jalmedor.eu/scada/request/v3";

		public const string V3PingRelativeUri = "api/v3/ping?format={format}";

		public const string V3GetHistoryRelativeUri = "api/v3/get/history?format={format}";

		public const string V3GetLicenceInfo = "api/v3/get/licenceInfo?format={format}";

		public const string V3GetNewVersionInfoInfo = "api/v3/get/newVersionInfo?format={format}";

		/// <summary>
		/// A plain directory name, not a URI; WebDataRelativeUriPrefix is the matching route
		/// prefix.
		/// </summary>
		public const string WebDataDirName = "web";

		public const string WebDataRelativeUriPrefix = "web/*";

		public const string GeneralApiDataRelativeUriPrefix = "api/*";

		public const string CheckCredentialsRelativeUri = "api/checkCredentials?format={format}";

		public const string CheckCredentialsImpersonRelativeUri = "api/checkCredentialsImperson?format={format}";

		public const string LogoutRelativeUri = "api/logout?format={format}";

		public const string ChangePasswordRelativeUri = "api/changePassword?format={format}";

		public const string InvalidateCredentialsRelativeUri = "api/invalidateCredentials?format={format}";

		public const string GetServerStatsRelativeUri = "api/get/serverStats?format={format}";

		public const string GetProjectListRelativeUri = "api/get/projectList?format={format}";

		public const string GetProjectsRelativeUri = "api/get/projects?format={format}";

		public const string GetProjectByPartsRelativeUri = "api/get/projectByParts?format={format}";

		public const string GetHistoryRelativeUri = "api/get/history?format={format}";

		public const string SetHistoryRelativeUri = "api/set/history?format={format}";

		public const string RemoveHistoryRelativeUri = "api/remove/history?format={format}";

		public const string GetHistPStepRelativeUri = "api/get/hist-p-stepan?format={format}";

		public const string GetHistorySpecificRelativeUri = "api/get/history/specific?format={format}";

		public const string GetHistoryTransformedRelativeUri = "api/get/history/transformed?format={format}";

		public const string GetValuesRelativeUri = "api/get/values?format={format}";

		public const string GetAlarmsRelativeUri = "api/get/alarms?format={format}";

		public const string GetDataPointsFilterByRelativeUri = "api/get/dataPoints/filterBy?format={format}";

		public const string GetAlarmHistoryRelativeUri = "api/get/alarmHistory?format={format}";

		public const string GetEventHistoryRelativeUri = "api/get/eventHistory?format={format}";

		public const string GetProjectStatsRelativeUri = "api/get/projectStats?format={format}";

		public const string ExecuteActionsRelativeUri = "api/set/executeActions?format={format}";

		public const string SetPropertiesDirectlyRelativeUri = "api/set/values?format={format}";

		public const string ExecuteAlarmOperationsRelativeUri = "api/set/executeAlarmOps?format={format}";

		public const string SetProjectPriorityRefreshUri = "api/set/projectPriorityRefresh?format={format}";

		public const string SetOnlineChangesRelativeUri = "api/set/onlineChanges?format={format}";

		public const string GetDiagnosticDataRelativeUri = "api/get/diagnosticData?format={format}";

		public const string GetChartRelativeUri = "api/get/chart?format={format}";

		public const string SetChartRelativeUri = "api/set/chart?format={format}";

		public const string RemoveChartRelativeUri = "api/remove/chart?format={format}";

		public const string UserStoreSetRecordsUri = "api/userStore/set/records?format={format}";

		public const string UserStoreGetRecordsUri = "api/userStore/get/records?format={format}";

		public const string SetStatisticRecordsUri = "api/set/statisticRecords?format={format}";

		public const string UserManagementGetUsersAndGroups = "api/userMgmnt/get/usersAndGroups?format={format}";

		/// <summary>
		/// Unlike the other templates, this one takes an mkey query value instead of format.
		/// </summary>
		public const string GetAppManifestForSelfHostingRelativeUri = "api/get-manifest.ashx?mkey={mkey}";

		/// <summary>
		/// Result ids naming the history result payloads; these are identifiers, not URIs.
		/// </summary>
		public const string GetHistoryResultId = "getHistoryResult";

		public const string GetHistorySpecificResultId = "getHistorySpecificResult";

		public const string GetHistoryTransformedResultId = "getHistoryTransformedResult";

		/// <summary>
		/// Prefix for admin routes; the three templates after it fall under it.
		/// </summary>
		public const string AdminApiDataRelativeUriPrefix = "api/admin/*";

		public const string SetProjectDataRelativeUri = "api/admin/set/projectData?format={format}";

		public const string GetProjectDataRelativeUri = "api/admin/get/projectData?format={format}";

		public const string SetProjectStateUri = "api/admin/set/projectState?format={format}";

		public const string RequestV2XmlNamespace = "http://dev.jalmedor.eu/scada/request/v2";

		/// <summary>
		/// Version 2 routes; the admin ones use lower-case action names under api/v2/admin.
		/// </summary>
		public const string V2AuthenticateRelativeUri = "api/v2/get/authenticate?format={format}";

		public const string V2AuthenticateImpersonRelativeUri = "api/v2/get/authenticateImperson?format={format}";

		public const string V2ChangePasswordRelativeUri = "api/v2/get/changePassword?format={format}";

		public const string V2GetAuthInfoRelativeUri = "api/v2/get/authInfo?format={format}";

		public const string V2GetDomainAuthPolicyRelativeUri = "api/v2/get/domainAuthPolicy?format={format}";

		public const string V2GetHistoryRelativeUri = "api/v2/get/history?format={format}";

		public const string V2DownloadUserStoreRecordsRelativeUri = "api/v2/userStore/get/records?format={format}";

		public const string V2ProjectStatsRelativeUri = "api/v2/get/projectStats?format={format}";

		public const string V2StopProjectRelativeUri = "api/v2/admin/stopproject?format={format}";

		public const string V2ReloadProjectPropertiesRelativeUri = "api/v2/admin/reloadprojectproperties?format={format}";

		public const string V2ReloadProjectDataRelativeUri = "api/v2/admin/reloadprojectdata?format={format}";

		public const string V2StartProjectRelativeUri = "api/v2/admin/startproject?format={format}";

		public const string V2UnloadProjectRelativeUri = "api/v2/admin/unloadproject?format={format}";

		/// <summary>
		/// Returns the part of url before the first '?', or url itself when there is none;
		/// "api/get/values?format={format}" gives "api/get/values". A null url throws
		/// NullReferenceException from IndexOf.
		/// </summary>
		public static string StripUrlParams(string url)
		{
			int index = url.IndexOf('?');
			// IndexOf returns -1 when no '?' is present, so there is nothing to strip.
			if (index < 0)
			{
				return url;
			}
			// Substring(0, index) leaves out the '?' itself; a url that starts with '?' gives an
			// empty string.
			return url.Substring(0, index);
		}
	}
}
