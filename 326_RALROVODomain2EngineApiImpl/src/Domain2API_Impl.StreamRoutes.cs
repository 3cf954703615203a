/*
 * Gives the service class its JSON stream entry points, its monitoring route names and the fields
 * its other parts use. Each public method passes the raw request body, the service instance, a
 * route path and a lambda to the JsonResponseCreator extension. That call's two generic arguments
 * name the request and response types, and the lambda forwards the typed request to the method of
 * the same name taking that type. The ServiceBehavior attribute makes this a WCF singleton with
 * multiple concurrency, so one instance serves every call at once and every field here is shared
 * across concurrent requests.
 */
namespace RALROVO.Domain2.Engine.ApiImpl
{
	using System;
	using System.Linq;

	using RALROVO.Domain2.Engine.Extensions;

    using RALROVO.Domain2.Shared.RemoteData;
    using System.IO;
    using Newtonsoft.Json;
    using System.Text.RegularExpressions;
    using System.ServiceModel.Web;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Collections.Concurrent;
    using System.Configuration;
    using RALROVO.Domain2.Shared.Config;
    using RALROVO.StatServer.Shared;
    using System.IO.Compression;
    using System.Timers;
    using System.Web;

    //----------------------------------------------------------------------------------------
    //----------------------------------------------------------------------------------------
    //----------------------------------------------------------------------------------------
    [ServiceBehavior(Namespace = "http://api.example/DS_API_REST", ConcurrencyMode = ConcurrencyMode.Multiple, InstanceContextMode = InstanceContextMode.Single, UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]
    public partial class Domain2API_Impl: RALROVO.Domain2.Shared.Api.I_DS_API
	{
		//----------------------------------------------------------------------------------------
		#region Server Monitoring URI Syntax definition

		public const string ServerMonitoringPath = "/";

		/// <summary>
		/// Prefix for the system-level monitoring paths. It starts and ends with a slash, so each
		/// leaf below is appended with no slash of its own. All the operands are constants, so each
		/// concatenation is folded at compile time.
		/// </summary>
		internal const string ServerMonitoringServerSystemPath="/system/";
		/// <summary>
		/// Resolves to "/system/workSetSize": the prefix "/system/" followed directly by the leaf
		/// text.
		/// </summary>
		internal const string ServerMonitoringProcessPhysicalMemoryUsedPath= ServerMonitoringServerSystemPath+"workSetSize";
		/// <summary>
		/// Resolves to "/system/serverPhysicalMemoryTotal". Changing the prefix above moves this
		/// path and every other system path with it, because they are all built from the same
		/// constant.
		/// </summary>
		internal const string ServerMonitoringServerPhysicalMemoryTotalPath = ServerMonitoringServerSystemPath+"serverPhysicalMemoryTotal";
		/// <summary>
		/// Resolves to "/system/serverPhysicalMemoryAvailable". Only the leaf text reaches the
		/// path, not the constant's name, so a new sibling must pick its own unique leaf.
		/// </summary>
		internal const string ServerMonitoringServerPhysicalMemoryAvailablePath = ServerMonitoringServerSystemPath+"serverPhysicalMemoryAvailable";
		/// <summary>
		/// Resolves to "/system/serverPhysicalMemoryLoad". A leaf that began with a slash would
		/// produce a double slash after the prefix, so the leaves stay bare.
		/// </summary>
		internal const string ServerMonitoringServerPhysicalMemoryLoadPath = ServerMonitoringServerSystemPath+"serverPhysicalMemoryLoad";
		/// <summary>
		/// Resolves to "/system/domainsCount". This is a plain string concatenation, so nothing
		/// checks that two leaves differ; duplicates would compile without complaint.
		/// </summary>
		internal const string ServerMonitoringDomainsCountPath = ServerMonitoringServerSystemPath+"domainsCount";
		/// <summary>
		/// Resolves to "/system/usersCount", built the same way as the other system paths.
		/// </summary>
		internal const string ServerMonitoringUsersCountPath = ServerMonitoringServerSystemPath+"usersCount";
		/// <summary>
		/// Resolves to "/system/groupsCount". The spaces around the plus sign do not change the
		/// result, which is still the prefix directly joined to the leaf.
		/// </summary>
		internal const string ServerMonitoringGroupsCountPath = ServerMonitoringServerSystemPath + "groupsCount";

		/// <summary>
		/// Prefix for the authentication monitoring paths. Like the system prefix, it carries both
		/// slashes itself, so its leaves are appended bare.
		/// </summary>
		internal const string ServerMonitoringServerPrincipalsPath="/authentication/";
		/// <summary>
		/// Resolves to "/authentication/tokenCount".
		/// </summary>
		internal const string ServerMonitoringTokenPrincipalCountPath = ServerMonitoringServerPrincipalsPath+"tokenCount";
		/// <summary>
		/// Resolves to "/authentication/uniqueCount". It sits beside the token count under the same
		/// prefix, so both move together if the prefix changes.
		/// </summary>
		internal const string ServerMonitoringUniquePrincipalCountPath = ServerMonitoringServerPrincipalsPath+"uniqueCount";

		/// <summary>
		/// Prefix for the API-call monitoring paths. It is the third prefix of this kind and
		/// follows the same slash convention as "/system/" and "/authentication/".
		/// </summary>
		internal const string ServerMonitoringServerApiCallPath="/apiCall/";
		/// <summary>
		/// Resolves to "/apiCall/requestsTotalCount".
		/// </summary>
		internal const string ServerMonitoringRequestsTotalCountPath=ServerMonitoringServerApiCallPath+"requestsTotalCount";
		/// <summary>
		/// Resolves to "/apiCall/requestsPerMinute". The constant name ends in RatePath, but only
		/// the leaf text "requestsPerMinute" appears in the path.
		/// </summary>
		internal const string ServerMonitoringRequestsPerMinuteRatePath = ServerMonitoringServerApiCallPath+"requestsPerMinute";
		/// <summary>
		/// Resolves to "/apiCall/sessionsPerMinute".
		/// </summary>
		internal const string ServerMonitoringSessionsPerMinuteRatePath = ServerMonitoringServerApiCallPath+"sessionsPerMinute";
		/// <summary>
		/// Resolves to "/apiCall/kilobytesReceivedTotalCount". Clients see only this path text, so
		/// match it against a caller by this string rather than by the constant name.
		/// </summary>
		internal const string ServerMonitoringBytesReceivedTotalCountPath = ServerMonitoringServerApiCallPath+"kilobytesReceivedTotalCount";
		/// <summary>
		/// Resolves to "/apiCall/kilobytesTransmittedTotalCount", the counterpart of the received
		/// total above.
		/// </summary>
		internal const string ServerMonitoringBytesTransmittedTotalCountPath = ServerMonitoringServerApiCallPath+"kilobytesTransmittedTotalCount";
		/// <summary>
		/// Resolves to "/apiCall/kilobytesReceivedPerMinute". It pairs with the
		/// transmitted-per-minute path below.
		/// </summary>
		internal const string ServerMonitoringBytesReceivedPerMinuteRatePath = ServerMonitoringServerApiCallPath+"kilobytesReceivedPerMinute";
		/// <summary>
		/// Resolves to "/apiCall/kilobytesTransmittedPerMinute".
		/// </summary>
		internal const string ServerMonitoringBytesTransmittedPerMinuteRatePath = ServerMonitoringServerApiCallPath+"kilobytesTransmittedPerMinute";
		/// <summary>
		/// Resolves to "/apiCall/maxRequestTime". It is the last but one of the API-call paths and
		/// is built with the same prefix.
		/// </summary>
		internal const string ServerMonitoringMaxRequestTimeRatePath = ServerMonitoringServerApiCallPath+"maxRequestTime";
		/// <summary>
		/// Resolves to "/apiCall/averageRequestTime". Each constant in this region is internal, so
		/// code anywhere in the assembly can use these paths without going through the class's
		/// public surface.
		/// </summary>
		internal const string ServerMonitoringAverageRequestTimeRatePath = ServerMonitoringServerApiCallPath+"averageRequestTime";

		#endregion
		//----------------------------------------------------------------------------------------

		#region StatisticServer Logging values

		private Boolean m_StatServerEnabled;
		/// <summary>
		/// Identifier string kept for statistics-server logging. Because the service instance is a
		/// singleton, one value serves every request.
		/// </summary>
		private String m_StatServerId;
		/// <summary>
		/// Array of ContextData entries held by the single service instance. Any request that reads
		/// or replaces it sees the same array as every concurrent request.
		/// </summary>
		private ContextData[] m_ContextData;
		/// <summary>
		/// Client object for the statistics server. With multiple concurrency on a single instance,
		/// calls through it can come from several request threads at the same moment.
		/// </summary>
		private StatServerClient m_StatServerClient;
		/// <summary>
		/// Resolves to System.Timers.Timer, since System.Timers is imported and System.Threading is
		/// not. That timer raises its Elapsed event on thread-pool threads, concurrently with
		/// request handling.
		/// </summary>
		private Timer m_RatingSaveTimer;

		/// <summary>
		/// Holds the SMTP settings section type from the shared config namespace, stored once per
		/// service instance.
		/// </summary>
		private SmtpConfigSection m_SmtpConfigSection;

		/// <summary>
		/// Unsigned, so it can never be negative, and zero is its smallest value.
		/// </summary>
		private uint m_MaxIntervalBetweenTwoUnauthenticationCalls;		
		/// <summary>
		/// Test switch stored per instance. Because the instance is a singleton, one value applies
		/// to every incoming call.
		/// </summary>
		private Boolean m_IsTestWithoutLogicAndDB;
		/// <summary>
		/// Signed 32-bit value paired with the test switch above; its name refers to a thread
		/// sleep.
		/// </summary>
		private Int32 m_TestWithoutLogicAndDB_ThreadSleep;
		/// <summary>
		/// Internal rather than private, so other code in this assembly can read or set it
		/// directly; any change is seen by all concurrent calls.
		/// </summary>
		internal Boolean IsTest_AdditionalLogging;
		/// <summary>
		/// Also internal, like the flag above, and shared the same way across every request the
		/// singleton serves.
		/// </summary>
		internal Boolean IsTest_LogTRACEDebug;
		/// <summary>
		/// String stored for the Domain2 steps registration message content, held once for the
		/// whole service.
		/// </summary>
		private String m_Domain2StepsRegistration_MessageContent;

		/// <summary>
		/// A System.Configuration.Configuration object kept on the instance, so all requests share
		/// the same loaded configuration.
		/// </summary>
		private Configuration m_Configuration;

		#endregion
		//----------------------------------------------------------------------------------------
		#region Authentication API

		/// <summary>
		/// Request authentication
		/// </summary>
		/// <param name="streamRequest">AuthRequest json stream</param>
		/// <returns>AuthResponse json stream</returns>		
		public async System.Threading.Tasks.Task<System.IO.Stream> AuthenticateAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<AuthRequest, AuthResponse>(this, "/admin/json/get/authenticate", (req)=> AuthenticateAsync(req)); }

		//----------------------------------------------------------------------------------------

		/// <summary>
		/// Request authentication
		/// </summary>
		/// <param name="streamRequest">AuthImpersonRequest json stream</param>
		/// <returns>AuthImpersonResponse json stream</returns>		
		public async System.Threading.Tasks.Task<System.IO.Stream> AuthenticateImpersonAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<AuthImpersonRequest, AuthImpersonResponse>(this, "/admin/json/get/authenticateImperson", (req)=> AuthenticateImpersonAsync(req)); }

		//----------------------------------------------------------------------------------------

		/// <summary>
		/// Logout overall
		/// </summary>
		/// <param name="streamRequest">LogoutRequest json stream</param>
		/// <returns>LogoutResponse json stream</returns>		
		public async System.Threading.Tasks.Task<System.IO.Stream> LogoutAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<LogoutRequest, LogoutResponse>(this, "/admin/json/get/logout", (req) => LogoutAsync(req)); }

		//----------------------------------------------------------------------------------------
		/// <summary>
		/// Get token info
		/// </summary>
		/// <param name="streamRequest">GetTokenInfoRequest json stream</param>
		/// <returns>GetTokenInfoResponse json stream</returns>
		public async System.Threading.Tasks.Task<System.IO.Stream> GetTokenInfoAsync(System.IO.Stream streamRequest) {
			// Same pattern as the one-line methods, written as a block body. The lambda's
			// parameter takes the first generic type, GetTokenInfoRequest, so it calls the
			// overload taking that type rather than this stream method. Changing the generic
			// arguments changes which overload the lambda calls.
			return await streamRequest.JsonResponseCreator<GetTokenInfoRequest, GetTokenInfoResponse>(this, "/admin/json/get/tokenInfo", (req) => GetTokenInfoAsync(req));
		}

		//----------------------------------------------------------------------------------------
		/// <summary>
		/// Reset password first phase
		/// </summary>
		/// <param name="streamRequest">ResetPassword_phase1_Request json stream</param>
		/// <returns>ResetPassword_phase1_Response json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> ResetPassword_phase1_Async(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<ResetPassword_phase1_Request, ResetPassword_phase1_Response>(this, "/admin/json/set/resetPassword_phase1", (req)=> ResetPassword_phase1_Async(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// Reset password second phase
		/// </summary>
		/// <param name="streamRequest">ResetPassword_phase2_Request json stream</param>
		/// <returns>ResetPassword_phase2_Response json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> ResetPassword_phase2_Async(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<ResetPassword_phase2_Request, ResetPassword_phase2_Response>(this, "/admin/json/set/resetPassword_phase2", (req)=> ResetPassword_phase2_Async(req)); }

		#endregion
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// GetDomainInfo
		/// </summary>
		/// <param name="streamRequest">GetDomainInfoRequest json stream</param>
		/// <returns>GetDomainInfoResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> GetDomainInfoAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<GetDomainInfoRequest, GetDomainInfoResponse>(this, "/admin/json/get/domain", (req) => GetDomainInfoAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// GetDomainDefaultSetting
		/// </summary>
		/// <param name="streamRequest">GetDomainDefaultSettingRequest json stream</param>
		/// <returns>GetDomainDefaultSettingResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> GetDomainDefaultSettingAsync(System.IO.Stream streamRequest)
		{
			// Split across lines, but the same call shape as the others: this instance, the route
			// "/admin/json/get/domainDefaultSetting", and a lambda that forwards the deserialized
			// GetDomainDefaultSettingRequest to the typed overload. The awaited task's stream is
			// returned as the response body.
			return await streamRequest.JsonResponseCreator<GetDomainDefaultSettingRequest, GetDomainDefaultSettingResponse>(
				this,
				"/admin/json/get/domainDefaultSetting",
				(req) => GetDomainDefaultSettingAsync( req )
			);
		}
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// GetDomainDefaultSettingBasedOnLinkCode
		/// </summary>
		/// <param name="streamRequest">GetDomainDefaultSettingBasedOnLinkCodeRequest json stream</param>
		/// <returns>GetDomainDefaultSettingBasedOnLinkCodeResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> GetDomainDefaultSettingBasedOnLinkCodeAsync( System.IO.Stream streamRequest )
		{
			// Forwards a GetDomainDefaultSettingBasedOnLinkCodeRequest the same way. The route
			// follows the read pattern "/admin/json/get/name" used by the other read methods,
			// while write and removal methods use set and delete in that segment.
			return await streamRequest.JsonResponseCreator<GetDomainDefaultSettingBasedOnLinkCodeRequest, GetDomainDefaultSettingBasedOnLinkCodeResponse>(
				this,
				"/admin/json/get/domainDefaultSettingBasedOnLinkCode",
				(req) => GetDomainDefaultSettingBasedOnLinkCodeAsync( req )
			);
		}

		//----------------------------------------------------------------------------------------
		/// <summary>
		/// GetDomainExternalUsers
		/// </summary>
		/// <param name="streamRequest">GetDomainExternalUsersRequest json stream</param>
		/// <returns>GetDomainExternalUsersResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> GetDomainExternalUsersAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<GetDomainExternalUsersRequest, GetDomainExternalUsersResponse>(this, "/admin/json/get/domainExternalUsers", (req) => GetDomainExternalUsersAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// GetDomainExternalGroups
		/// </summary>
		/// <param name="streamRequest">GetDomainExternalGroupsRequest json stream</param>
		/// <returns>GetDomainExternalGroupsResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> GetDomainExternalGroupsAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<GetDomainExternalGroupsRequest, GetDomainExternalGroupsResponse>(this, "/admin/json/get/domainExternalGroups", (req) => GetDomainExternalGroupsAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// GetDomainUsedPermissionList
		/// </summary>
		/// <param name="streamRequest">GetDomainUsedPermissionListRequest json stream</param>
		/// <returns>GetDomainUsedPermissionListResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> GetDomainUsedPermissionListAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<GetDomainUsedPermissionListRequest, GetDomainUsedPermissionListResponse>(this, "/admin/json/get/domainUsedPermissionList", (req) => GetDomainUsedPermissionListAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// GetDomainPermissionUsersAndGroups
		/// </summary>
		/// <param name="streamRequest">GetDomainPermissionUsersAndGroupsRequest json stream</param>
		/// <returns>GetDomainPermissionUsersAndGroupsResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> GetDomainPermissionUsersAndGroupsAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<GetDomainPermissionUsersAndGroupsRequest, GetDomainPermissionUsersAndGroupsResponse>(this, "/admin/json/get/domainPermissionUsersAndGroups", (req) => GetDomainPermissionUsersAndGroupsAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// GetDefaultDomainName
		/// </summary>
		/// <param name="streamRequest">GetDefaultDomainNameRequest json stream</param>
		/// <returns>GetDefaultDomainNameResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> GetDefaultDomainNameAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<GetDefaultDomainNameRequest, GetDefaultDomainNameResponse>(this, "/admin/json/get/defaultDomainName", (req) => GetDefaultDomainNameAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// GetSystemLimits
		/// </summary>
		/// <param name="streamRequest">GetSystemLimitsRequest json stream</param>
		/// <returns>GetSystemLimitsResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> GetSystemLimitsAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<GetSystemLimitsRequest, GetSystemLimitsResponse>(this, "/admin/json/get/systemLimits", (req) => GetSystemLimitsAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// setDomainDefaultSettings
		/// </summary>
		/// <param name="streamRequest">SetDomainDefaultSettingRequest json stream</param>
		/// <returns>SetDomainDefaultSettingResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> SetDomainDefaultSettingAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<SetDomainDefaultSettingRequest, SetDomainDefaultSettingResponse>(this, "/admin/json/set/domainDefaultSetting", (req) => SetDomainDefaultSettingAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// SetDomain
		/// </summary>
		/// <param name="streamRequest">SetDomainRequest json stream</param>
		/// <returns>SetDomainResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> SetDomainAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<SetDomainRequest, SetDomainResponse>(this, "/admin/json/set/domain", (req) => SetDomainAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// RegisterDomain_phase1
		/// </summary>
		/// <param name="streamRequest">RegisterDomain_phase1_Request json stream</param>
		/// <returns>RegisterDomain_phase1_Response json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> RegisterDomain_phase1_Async(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<RegisterDomain_phase1_Request, RegisterDomain_phase1_Response>(this, "/admin/json/set/registerDomain_phase1", (req) => RegisterDomain_phase1_Async(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// RegisterDomain_phase2
		/// </summary>
		/// <param name="streamRequest">RegisterDomain_phase2_Request json stream</param>
		/// <returns>RegisterDomain_phase2_Response json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> RegisterDomain_phase2_Async(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<RegisterDomain_phase2_Request, RegisterDomain_phase2_Response>(this, "/admin/json/set/registerDomain_phase2", (req) => RegisterDomain_phase2_Async(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// SetContactInfo
		/// </summary>
		/// <param name="streamRequest">SetContactInfoRequest json stream</param>
		/// <returns>SetContactInfoResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> SetContactInfoAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<SetContactInfoRequest, SetContactInfoResponse>(this, "/admin/json/set/contact", (req) => SetContactInfoAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// SetAddressInfo
		/// </summary>
		/// <param name="streamRequest">SetAddressInfoRequest json stream</param>
		/// <returns>SetAddressInfoResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> SetAddressInfoAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<SetAddressInfoRequest, SetAddressInfoResponse>(this, "/admin/json/set/address", (req) => SetAddressInfoAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// SetSystemLimits
		/// </summary>
		/// <param name="streamRequest">SetSystemLimitsRequest json stream</param>
		/// <returns>SetSystemLimitsResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> SetSystemLimitsAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<SetSystemLimitsRequest, SetSystemLimitsResponse>(this, "/admin/json/set/systemLimits", (req) => SetSystemLimitsAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// DeleteDomain
		/// </summary>
		/// <param name="streamRequest">DeleteDomainRequest json stream</param>
		/// <returns>DeleteDomainResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> DeleteDomainAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<DeleteDomainRequest, DeleteDomainResponse>(this, "/admin/json/delete/domain", (req) => DeleteDomainAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// DeleteContactInfo
		/// </summary>
		/// <param name="streamRequest">DeleteContactInfoRequest json stream</param>
		/// <returns>DeleteContactInfoResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> DeleteContactInfoAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<DeleteContactInfoRequest, DeleteContactInfoResponse>(this, "/admin/json/delete/contact", (req) => DeleteContactInfoAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// DeleteAddressInfo
		/// </summary>
		/// <param name="streamRequest">DeleteAddressInfoRequest json stream</param>
		/// <returns>DeleteAddressInfoResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> DeleteAddressInfoAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<DeleteAddressInfoRequest, DeleteAddressInfoResponse>(this, "/admin/json/delete/address", (req) => DeleteAddressInfoAsync(req)); }

		#region Group API

		//----------------------------------------------------------------------------------------
		/// <summary>
		/// GetGroupInfo
		/// </summary>
		/// <param name="streamRequest">GetGroupInfoRequest json stream</param>
		/// <returns>GetGroupInfoResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> GetGroupInfoAsync( System.IO.Stream streamRequest )
		{
			// Entry point for the group methods that follow, using the same helper and call shape.
			// The "/admin/json/get/group" route, this instance and the typed lambda are passed in,
			// and exceptions from the typed call surface here through the await. Removal methods
			// in this region such as removeGroupFromGroup still use the set segment, not delete.
			return await streamRequest.JsonResponseCreator<GetGroupInfoRequest,GetGroupInfoResponse>(
				this,
				"/admin/json/get/group",
				(req) => GetGroupInfoAsync( req )
			);
		}
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// GetGroupUsersAndGroups
		/// </summary>
		/// <param name="streamRequest">GetGroupUsersAndGroupsRequest json stream</param>
		/// <returns>GetGroupUsersAndGroupsResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> GetGroupUsersAndGroupsAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<GetGroupUsersAndGroupsRequest, GetGroupUsersAndGroupsResponse>(this, "/admin/json/get/groupUsersAndGroups", (req) => GetGroupUsersAndGroupsAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// SetGroup
		/// </summary>
		/// <param name="streamRequest">SetGroupRequest json stream</param>
		/// <returns>SetGroupResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> SetGroupAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<SetGroupRequest, SetGroupResponse>(this, "/admin/json/set/group", (req) => SetGroupAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// SetGroupUsersAndGroups
		/// </summary>
		/// <param name="streamRequest">SetGroupUsersAndGroupsRequest json stream</param>
		/// <returns>SetGroupUsersAndGroupsResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> SetGroupUsersAndGroupsAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<SetGroupUsersAndGroupsRequest, SetGroupUsersAndGroupsResponse>(this, "/admin/json/set/groupUsersAndGroups", (req) => SetGroupUsersAndGroupsAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// AssignGroupToGroup
		/// </summary>
		/// <param name="streamRequest">AssignGroupToGroupRequest json stream</param>
		/// <returns>AssignGroupToGroupResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> AssignGroupToGroupAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<AssignGroupToGroupRequest, AssignGroupToGroupResponse>(this, "/admin/json/set/assignGroupToGroup", (req) => AssignGroupToGroupAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// RemoveGroupFromGroup
		/// </summary>
		/// <param name="streamRequest">RemoveGroupFromGroupRequest json stream</param>
		/// <returns>RemoveGroupFromGroupResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> RemoveGroupFromGroupAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<RemoveGroupFromGroupRequest, RemoveGroupFromGroupResponse>(this, "/admin/json/set/removeGroupFromGroup", (req) => RemoveGroupFromGroupAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// AddGroupPermission
		/// </summary>
		/// <param name="streamRequest">AddGroupPermissionRequest json stream</param>
		/// <returns>AddGroupPermissionResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> AddGroupPermissionAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<AddGroupPermissionRequest, AddGroupPermissionResponse>(this, "/admin/json/set/addGroupPermission", (req) => AddGroupPermissionAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// RemoveGroupPermission
		/// </summary>
		/// <param name="streamRequest">RemoveGroupPermissionRequest json stream</param>
		/// <returns>RemoveGroupPermissionResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> RemoveGroupPermissionAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<RemoveGroupPermissionRequest, RemoveGroupPermissionResponse>(this, "/admin/json/set/removeGroupPermission", (req) => RemoveGroupPermissionAsync(req)); }
		//----------------------------------------------------------------------------------------
		/// <summary>
		/// ChangeGroupsPermission
		/// </summary>
		/// <param name="streamRequest">ChangeGroupsPermissionRequest json stream</param>
		/// <returns>ChangeGroupsPermissionResponse json stream</returns>	
		public async System.Threading.Tasks.Task<System.IO.Stream> ChangeGroupsPermissionAsync(System.IO.Stream streamRequest)
			{ return await streamRequest.JsonResponseCreator<ChangeGroupsPermissionRequest, ChangeGroupsPermissionResponse>(this, "/admin/json/set/changeGroupsPermission", (req) => ChangeGroupsPermissionAsync(req)); }

		#endregion
	}
}
//----------------------------------------------------------------------------------------
//----------------------------------------------------------------------------------------
//----------------------------------------------------------------------------------------
