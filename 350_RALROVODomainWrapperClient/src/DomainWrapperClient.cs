/*
 * Wraps one domain-service client, DS2 or DS3 as chosen by the configuration in the constructor,
 * behind a single API for login, tokens, user info, metadata, capabilities, device registration
 * and V3 user and group management. The login, token, user-info, metadata and Ds2* calls run
 * through DoDsMethodWithStatistics, which times the awaited call and hands the milliseconds to
 * RateIt. RateIt sends a StatServer message only after an InitStatistic overload has enabled
 * statistics, and the DS2 client is also given RateIt as a callback. GetUserInfo adds a
 * short-lived user cache and a once-a-minute log of call counts for login/password credentials,
 * while the V3 user and group methods forward straight to the domain client with no timing. Static
 * converters map credentials, DS2 result codes and V3 responses between the library's types, and
 * the nested classes define the credential, token, user, group and result types with their
 * IReader/IWriter attribute serialization.
 */
using RALROVO.Core.Access.Client;
using RALROVO.Core.Caching;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DomainWrapper.Client.Clients;
using RALROVO.DomainWrapper.Client.Clients.Capabilities;
using RALROVO.DS3.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Authentication;
using System.Threading.Tasks;
using RemoteData = RALROVO.Core.Rest.RemoteData;

namespace RALROVO.DomainWrapper.Client
{
    /// <summary>
    /// One instance owns a single IDomainClient for its whole life, plus the statistics settings
    /// and the GetUserInfo cache and counters; the counters are guarded by a lock, while the
    /// statistics fields are written by InitStatistic without one.
    /// </summary>
    public class DomainWrapperClient
    {
        /// <summary>
        /// NameSpace for XML serialization
        /// </summary>
        public const string DomainWrapperClientXmlNamespace = "http://dev.vendor.example/scada/projects/domainWrapperClient";
        /// <summary>
        /// Attribute namespace for the Ds2* result classes; Credentials, TokenInfo, DomainData and
        /// Metadata use DomainWrapperClientXmlNamespace instead, and every ReadFrom here passes the
        /// same namespace as its matching WriteTo.
        /// </summary>
        public const string DomainWrapperClientDs2XmlNamespace = "http://dev.vendor.example/scada/projects/domainWrapperClientDs2";

        /// <summary>
        /// Core.StatServer path and route definition for monitoring hosting server.
        /// </summary>
        private const string ServerMonitoringPath = "/";

        /// <summary>
        /// Core.StatServer path and route definition for monitoring server HTTP requests.
        /// </summary>
        private const string ServerMonitoringServerApiCallPath = ServerMonitoringPath + "dsApi/";

        /// <summary>
        /// Core.StatServer path and route definition for monitoring total count of processed request.
        /// </summary>
        private const string ServerMonitoringRequestsTotalCountPath = ServerMonitoringServerApiCallPath + "requestsTotalCount";

        /// <summary>
        /// Core.StatServer path and route definition for monitoring request rate per minute.
        /// </summary>
        private const string ServerMonitoringRequestsPerMinuteRatePath = ServerMonitoringServerApiCallPath + "requestsPerMinute";

        /// <summary>
        /// Core.StatServer path and route definition for monitoring the longest elapsed request.
        /// </summary>
        private const string ServerMonitoringMaxRequestTimeRatePath = ServerMonitoringServerApiCallPath + "maxRequestTime";

        /// <summary>
        /// Core.StatServer path and route definition for monitoring the average time of request.
        /// </summary>
        private const string ServerMonitoringAverageRequestTimeRatePath = ServerMonitoringServerApiCallPath + "averageRequestTime";
        /// <summary>
        /// Assigned once in the constructor and never replaced; every domain operation of this
        /// class, timed or not, is forwarded to it.
        /// </summary>
        private IDomainClient m_DomainClient;

        /// <summary>
        /// False after construction and set only by the InitStatistic overloads; RateIt reads it on
        /// every call, so enabling statistics later also affects the RateIt callback already handed
        /// to the DS2 client.
        /// </summary>
        private bool m_StatServerEnabled;
        /// <summary>
        /// Passed as the first argument of every StatServer Message that RateIt builds.
        /// </summary>
        private string m_StatServerMyServerName;
        /// <summary>
        /// Passed as the second Message constructor argument, next to the server name.
        /// </summary>
        private string m_DataSource;
        /// <summary>
        /// Entries appended to every rating message; only the first InitStatistic overload sets
        /// this, so the second overload keeps whatever an earlier call stored.
        /// </summary>
        private ContextData[] m_StatServerContextData;
        /// <summary>
        /// Receives the built messages in SendRatingMessage; the first InitStatistic overload
        /// creates it when enabling, the second one takes it from the caller.
        /// </summary>
        [Obsolete("Nahradit primo IStatisticsService")]
        private IStatServerClient m_StatServerClient;

        /// <summary>
        /// Null when no logger factory is given, in which case GetUserInfo skips its per-minute
        /// counting entirely.
        /// </summary>
        private readonly ILogger m_Logger;

        /// <summary>
        /// UTC minute-of-hour, 0 to 59, in which the current counting window started; -1 until the
        /// first counted GetUserInfo call.
        /// </summary>
        private int m_LastMinuteOfUserInfoCalls_ReqLock = -1;
        /// <summary>
        /// Per (domain, login) count of GetUserInfo calls in the current minute; this dictionary
        /// object is also the lock, so it is cleared in place rather than replaced.
        /// </summary>
        private Dictionary<Tuple<string, string>, int> m_LastMinuteUserInfoCalls_ReqLock = new Dictionary<Tuple<string, string>, int>();
        /// <summary>
        /// Holds User results keyed by (domain, login, password) for GetUserInfo calls that ask for
        /// no groups, metadata or external permissions; the cache is built with a 15-second span,
        /// while entries are stored with 30 seconds.
        /// </summary>
        private SimpleCache<Tuple<string, string, string>, User> m_UserCacheForDomainLoginPassword = new SimpleCache<Tuple<string, string, string>, User>(TimeSpan.FromSeconds(15));

        /// <summary>
        /// Chooses the domain client from config.DSType and leaves statistics off; applicationId
        /// reaches only the DS2 client, while applicationType, applicationInstanceId,
        /// statisticsService and loggerFactory reach only the DS3 client.
        /// </summary>
        public DomainWrapperClient(DomainWrapperClientConfig config, uint applicationId, string applicationType, string applicationInstanceId, IStatisticsService statisticsService, ILoggerFactory loggerFactory)
        {
            this.m_Logger = loggerFactory?.CreateLogger<DomainWrapperClient>();

            // A null config is replaced by a fresh one, but a fresh config has no DomainServerUri,
            // so the check below then throws ArgumentNullException.
            bool configIsNull = config == null;
            if (configIsNull)
            {
                config = new DomainWrapperClientConfig();
            }

            // DSUri just returns DomainServerUri, so a null or empty URI stops construction here,
            // before any client is created.
            bool dsUriNullOrEmpty = String.IsNullOrEmpty(config.DSUri);
            if (dsUriNullOrEmpty)
            {
                throw new ArgumentNullException($"DomainServer or his URL is null");
            }

            // Exactly one client is built; DS1 is the enum's default value, so a config whose
            // DSType was never set lands in the default branch.
            switch (config.DSType)
            {
                // The DS2 client receives this.RateIt as a delegate; anything it reports through
                // it goes through the same enabled check in RateIt and is dropped until
                // InitStatistic turns statistics on.
                case DomainClientType.DS2:
                    this.m_DomainClient = new DomainClientDS2(
                            config.DS2Config,
                            config.DSUri,
                            applicationId,
                            this.RateIt
                        );
                    break;

                // The DS3 client gets the external statistics service and logger factory rather
                // than RateIt, and its third argument is passed as null.
                case DomainClientType.DS3:
                    this.m_DomainClient = new DomainClientDS3(
                            config.DS3Config,
                            config.DSUri,
                            null,
                            applicationType,
                            applicationInstanceId,
                            statisticsService,
                            loggerFactory
                        );
                    break;

                // DS1, marked obsolete, and any value outside the enum end here with
                // NotImplementedException.
                default:
                    throw new NotImplementedException($"This DS is not implemented: {config.DSType}");
            }

            // Statistics stay off until an InitStatistic overload runs, so RateIt returns at once
            // for every call made before that.
            this.m_StatServerEnabled = false;
        }

        /// <summary>
        /// Convert Credentials token format to loginPassword format for Domain Service
        /// </summary>
        /// <param name="tokenCredentials">Credentials in token format for convertion loginPassword</param>
        /// <param name="passwordCredentials">Convert credentials in format loginPassword, when return true or empty result(return false)</param>
        /// <returns>Retruns true when credentials are OK</returns>
        public bool TryConvertPersistentTokenToPassword(CredentialsToken tokenCredentials, out CredentialsLoginPassword passwordCredentials)
        {
            // Synchronous and not timed, so it never reaches RateIt.
            return this.m_DomainClient.TryConvertPersistentTokenToPassword(tokenCredentials, out passwordCredentials);
        }

        /// <summary>
        /// Check validity login and password
        /// </summary>
        /// <param name="credentials"></param>
        /// <returns>Token</returns>
        public async Task<TokenInfo> Login(Credentials credentials)
        {
            // Timed and rated under the name "Login"; the same name becomes the suffix of the
            // per-method StatServer paths, e.g. "/dsApi/requestsTotalCount_Login".
            return await this.DoDsMethodWithStatistics("Login", () =>
                this.m_DomainClient.Login(credentials)
            );
        }

        public async Task<TokenInfo> LoginImperson(Credentials credentials, string userToImpersonate)
        {
            // Rated separately as "LoginImperson", so impersonated logins do not add to the
            // per-method counters of "Login".
            return await this.DoDsMethodWithStatistics("LoginImperson", () =>
                this.m_DomainClient.LoginImperson(credentials, userToImpersonate)
            );
        }

        /// <summary>
        /// Destroy token
        /// </summary>
        /// <param name="credentials">Credentials</param>
        /// <param name="token">Token to destroy</param>
        /// <returns></returns>
        public async Task<bool> Logout(Credentials credentials, string token)
        {
            return await this.DoDsMethodWithStatistics("Logout", () =>
                this.m_DomainClient.Logout(credentials, token)
            );
        }

        /// <summary>
        /// Change password for user by himself
        /// </summary>
        /// <param name="credentials">Credentials of the user</param>
        /// <param name="oldPassword">Old user password</param>
        /// <param name="newPassword">New user password</param>
        /// <returns>True/False whether the password was successfully changed</returns>
        public async Task<bool> ChangePassword(Credentials credentials, string oldPassword, string newPassword)
        {
            // Rated as "ChangePassword"; Ds2ChangePassword further down reaches the domain client
            // through UpdatePassword and is counted under its own name.
            return await this.DoDsMethodWithStatistics("ChangePassword", () =>
                this.m_DomainClient.ChangePassword(credentials, oldPassword, newPassword)
            );
        }

        /// <summary>
        /// Get user info from the User manager
        /// </summary>
        /// <param name="credentials">User credentials</param>
        /// <returns></returns>
        public async Task<User> GetUserInfo(Credentials credentials, bool fillGroups, bool fillMetadata, bool fillExternalPermissions, string externalPermissionsAppName)
        {
            // Both keys stay null unless the credentials are login/password; the cache key
            // includes the password, the counting key does not.
            Tuple<string, string, string> usersCacheKeyForDomainLoginPassword = null;
            Tuple<string, string> countsCacheKeyForDomainLogin = null;
            bool useSimpleUserCache = false;
            // Token, RFID and any other credential types skip both the cache and the per-minute
            // counting and go straight to the domain client.
            if (credentials is CredentialsLoginPassword)
            {
                CredentialsLoginPassword passwordCredentials = (CredentialsLoginPassword)credentials;
                // Only the plain user is cached; a request for groups, metadata or external
                // permissions always goes to the domain client and its result is not stored.
                useSimpleUserCache = !fillGroups && !fillMetadata && !fillExternalPermissions;

                if (useSimpleUserCache)
                {
                    // The key uses the raw Domain, Login and Password fields, not GetFullName, so
                    // ("CORP", "alice") and ("", "CORP\alice") are separate entries, and a changed
                    // password misses the cache.
                    usersCacheKeyForDomainLoginPassword = new Tuple<string, string, string>(passwordCredentials.Domain, passwordCredentials.Login, passwordCredentials.Password);
                    var cachedValue = this.m_UserCacheForDomainLoginPassword.GetItem(usersCacheKeyForDomainLoginPassword);
                    // A hit returns before the counting and before DoDsMethodWithStatistics, so
                    // cached answers are neither logged per minute nor rated to StatServer.
                    if (cachedValue != null)
                        return cachedValue;
                }

                // Vedu statistiku počtu volání DS2.GetUserInfo() pro jednotlivé kombinace domény a loginu.
                // Logování podle položek v Dictionary se provede kazdou minutu jednou: "ReqsPerMinute statistics for Ds2GetUserInfo(domain, login, password)".
                if (this.m_Logger != null && this.m_Logger.IsEnabled(LogLevel.Information))
                {
                    // Counting happens only while Information logging is on; with it off the
                    // dictionary and minute field are never touched.
                    countsCacheKeyForDomainLogin = new Tuple<string, string>(passwordCredentials.Domain, passwordCredentials.Login);

                    // Filled inside the lock only when a minute boundary is crossed; the log is
                    // written after the lock is released, so other callers do not wait on logger
                    // output.
                    List<string> logRows = null;
                    // Concurrent GetUserInfo calls share the dictionary and the minute field; both
                    // are read and updated only inside this lock.
                    lock (this.m_LastMinuteUserInfoCalls_ReqLock)
                    {
                        int reqsPerMinute;
                        // A missing key leaves reqsPerMinute at 0, so the first call for a pair
                        // stores 1.
                        this.m_LastMinuteUserInfoCalls_ReqLock.TryGetValue(countsCacheKeyForDomainLogin, out reqsPerMinute);

                        // The current call is counted before the minute check, so the call that
                        // crosses a boundary is reported with the outgoing minute's rows and the
                        // new minute starts at zero.
                        reqsPerMinute++;
                        this.m_LastMinuteUserInfoCalls_ReqLock[countsCacheKeyForDomainLogin] = reqsPerMinute;

                        // Only the minute-of-hour is compared, so if calls stop at 10:05 and
                        // resume exactly at 11:05 no boundary is seen and the counts keep
                        // accumulating.
                        var dtNowMinute = DateTime.UtcNow.Minute;
                        // The first counted call only opens the window; nothing is logged for it.
                        if (this.m_LastMinuteOfUserInfoCalls_ReqLock < 0)
                        {
                            this.m_LastMinuteOfUserInfoCalls_ReqLock = dtNowMinute;
                        }
                        else if (dtNowMinute != this.m_LastMinuteOfUserInfoCalls_ReqLock)
                        {
                            // Rows are sorted by count descending, each count left-padded to four
                            // characters and the domain left out when empty. Example: three calls
                            // for ("CORP", "alice") in minute 5, then one in minute 6 raise the
                            // count to 4; 6 differs from 5, so the row "   4: CORP\alice" is
                            // produced, while a pair with an empty domain and one call gives "
                            // 1: bob".
                            logRows = this.m_LastMinuteUserInfoCalls_ReqLock.OrderByDescending(o => o.Value).Select(o => o.Value.ToString().PadLeft(4, ' ') + ": " + (String.IsNullOrEmpty(o.Key.Item1) ? o.Key.Item2 : o.Key.Item1 + @"\" + o.Key.Item2)).ToList();
                            // Cleared in place because this same object is the lock; assigning a
                            // new dictionary would let concurrent callers lock different objects.
                            this.m_LastMinuteUserInfoCalls_ReqLock.Clear();
                            this.m_LastMinuteOfUserInfoCalls_ReqLock = dtNowMinute;
                        }

                    }

                    // Non-null only for the call that crossed a minute boundary, so each boundary
                    // yields at most one log entry.
                    if (logRows != null)
                    {
                        this.m_Logger.LogInformation("ReqsPerMinute statistics for DS2.GetUserInfo(domain, login, password):\r\n" + String.Join("\r\n", logRows));
                    }
                }

            }

            // Cache misses and all uncached requests are timed and rated under "GetUserInfo"; an
            // exception from the domain client propagates and nothing is cached.
            var user = await this.DoDsMethodWithStatistics("GetUserInfo", () =>
                this.m_DomainClient.GetUserInfo(credentials, fillGroups, fillMetadata, fillExternalPermissions, externalPermissionsAppName)
            );

            if (useSimpleUserCache)
            {
                // Runs only when the cache was consulted above, and stores under that same key
                // with a 30-second span.
                this.m_UserCacheForDomainLoginPassword.SetItem(usersCacheKeyForDomainLoginPassword, user, TimeSpan.FromSeconds(30));
            }

            return user;
        }

        /// <summary>
        /// Get token info
        /// </summary>
        /// <returns></returns>
        public async Task<TokenInfo> GetTokenInfo(Credentials credentials, string token)
        {
            return await this.DoDsMethodWithStatistics("GetTokenInfo", () =>
                this.m_DomainClient.GetTokenInfo(credentials, token)
            );
        }

        public async Task<IEnumerable<Metadata>> GetUserMetadata(Credentials credentials, string[] keys, string[] values)
        {
            return await this.DoDsMethodWithStatistics("GetUserMetadata", () =>
                this.m_DomainClient.GetUserMetadata(credentials, keys, values)
            );
        }

        public async Task<bool> SetUserMetadata(Credentials credentials, IEnumerable<Metadata> metadata)
        {
            return await this.DoDsMethodWithStatistics("SetUserMetadata", () =>
                 this.m_DomainClient.SetUserMetadata(credentials, metadata)
            );
        }

        public async Task<string> GetDefaultDomain(Credentials credentials)
        {
            return await this.DoDsMethodWithStatistics("GetDefaultDomain", () =>
                this.m_DomainClient.GetDefaultDomain(credentials)
            );
        }

        /// <summary>
        /// Returns the domain client's capabilities as they are, without timing.
        /// </summary>
        public DomainClientCapabilities GetCapabilities()
        {
            var res = this.m_DomainClient.GetCapabilities();

            return res;
        }

        public bool CheckCapabilitiesByMethod(string method)
        {
            var dsCapa = this.m_DomainClient.GetCapabilities();
            // Fetches the capabilities on each call and checks only that the method name is a key
            // of Methods; the value stored under the key is not looked at.
            return dsCapa.Methods.ContainsKey(method);
        }

        //// Methods with V3 setting



        public async Task<ResponseV3<CreateUserResponse>> CreateUser(ServerCredentialsV3 serverCredentials, CreateUserRequest request)
        {
            // The V3 methods forward credentials and request unchanged and return the domain
            // client's response as is; none of them go through DoDsMethodWithStatistics, so they
            // are never rated.
            var res = await this.m_DomainClient.CreateUser(serverCredentials, request);

            return res;
        }

        public async Task<ResponseV3<DeleteUserResponse>> DeleteUser(ServerCredentialsV3 serverCredentials, DeleteUserRequest request)
        {
            var res = await this.m_DomainClient.DeleteUser(serverCredentials, request);

            return res;
        }

        public async Task<ResponseV3<UpdateUserResponse>> UpdateUser(ServerCredentialsV3 serverCredentials, UpdateUserRequest request)
        {
            var res = await this.m_DomainClient.UpdateUser(serverCredentials, request);

            return res;
        }

        public async Task<ResponseV3<GetUserManagedDomainsResponse>> GetUserManagedDomains(ServerCredentialsV3 serverCredentials, GetUserManagedDomainsRequest request)
        {
            var res = await this.m_DomainClient.GetUserManagedDomains(serverCredentials, request);

            return res;
        }

        public async Task<ResponseV3<GetDomainUsersResponse>> GetDomainUsers(ServerCredentialsV3 serverCredentials, GetDomainUsersRequest request)
        {
            var res = await this.m_DomainClient.GetDomainUsers(serverCredentials, request);

            return res;
        }
       

        public async Task<ResponseV3<GetUserBaseResponse>> GetUserBase(ServerCredentialsV3 serverCredentials, GetUserBaseRequest request)
        {
            var res = await this.m_DomainClient.GetUserBase(serverCredentials, request);

            return res;
        }

        public async Task<ResponseV3<UpdateUserPasswordResponse>> UpdateUserPassword(ServerCredentialsV3 serverCredentials, UpdateUserPasswordRequest request)
        {
            var res = await this.m_DomainClient.UpdateUserPassword(serverCredentials, request);

            return res;
        }

        public async Task<ResponseV3<GetGroupIdResponse>> GetGroupId(ServerCredentialsV3 serverCredentials, GetGroupIdRequest request)
        {
            var res = await this.m_DomainClient.GetGroupId(serverCredentials, request);

            return res;
        }

        public async Task<ResponseV3<AddMemberToGroupByFullnameResponse>> AddMemberToGroupByFullname(ServerCredentialsV3 serverCredentials, AddMemberToGroupByFullnameRequest request)
        {
            var res = await this.m_DomainClient.AddMemberToGroupByFullname(serverCredentials, request);

            return res;
        }

        public async Task<ResponseV3<RemoveMemberFromGroupResponse>> RemoveMemberFromGroup(ServerCredentialsV3 serverCredentials, RemoveMemberFromGroupRequest request)
        {
            var res = await this.m_DomainClient.RemoveMemberFromGroup(serverCredentials, request);

            return res;
        }

        public async Task<ResponseV3<CreateGroupResponse>> CreateGroup(ServerCredentialsV3 serverCredentials, CreateGroupRequest request)
        {
            var res = await this.m_DomainClient.CreateGroup(serverCredentials, request);

            return res;
        }

        public async Task<ResponseV3<GetGroupUsersResponse>> GetGroupUsers(ServerCredentialsV3 serverCredentials, GetGroupUsersRequest request)
        {
            var res = await this.m_DomainClient.GetGroupUsers(serverCredentials, request);

            return res;
        }

        // Stats

        /// <summary>
        /// Initialize Core.StatServer setting using a new client for the given host and port
        /// </summary>
        public void InitStatistic(bool statisticEnabled, string statisticServerName, string hostNameOrIpAddress, int port, Int32 statisticMaxMessageSize, ContextData[] statisitcContextData, string dataSource, ILoggerFactory loggerFactory)
        {
            // With statisticEnabled false only the flag is cleared, so a previously stored client,
            // name, data source and context data remain but are unused.
            this.m_StatServerEnabled = statisticEnabled;
            if (statisticEnabled)
            {
                // Each enabling call creates a new client with protocol VERSION_FIVE and the given
                // maximum message size, replacing the stored one.
                this.m_StatServerClient = new StatServerClient(hostNameOrIpAddress, port, statisticMaxMessageSize, ProtocolVersion.VERSION_FIVE, loggerFactory);
                this.m_StatServerMyServerName = statisticServerName;
                this.m_StatServerContextData = statisitcContextData;
                this.m_DataSource = dataSource;
            }
        }

        /// <summary>
        /// Initialize Core.StatServer setting using an existing client.
        /// </summary>
        public void InitStatistic(IStatServerClient statServerClient, string statisticServerName, string dataSource)
        {
            // Enabled exactly when a client is supplied; passing null turns statistics off.
            // Context data is not touched, so entries from an earlier call of the other overload
            // still go into each message.
            this.m_StatServerEnabled = (statServerClient != null);
            this.m_StatServerClient = statServerClient;
            this.m_StatServerMyServerName = statisticServerName;
            this.m_DataSource = dataSource;
        }

        /// <summary>
        /// Wraps one awaited domain call: takes the UTC time before and after, reports the
        /// difference in milliseconds to RateIt under dsMethodName, then returns the call's result
        /// unchanged.
        /// </summary>
        private async Task<T> DoDsMethodWithStatistics<T>(string dsMethodName, Func<Task<T>> dsMethod)
        {
            var start = DateTime.UtcNow;

            // If the call throws, the exception leaves here and RateIt is skipped, so failed calls
            // appear in no counter or timing.
            var result = await dsMethod();

            // Wall-clock time of the whole await; e.g. a start at 12:00:00.100 and an end at
            // 12:00:00.220 gives 120 ms, passed to RateIt as 120.0.
            var duration = DateTime.UtcNow - start;

            this.RateIt(dsMethodName, duration.TotalMilliseconds);
            return result;
        }

        /// <summary>
        /// Builds one StatServer message per rated call: four aggregate entries every time, four
        /// more for the method when a name is given, then any stored context data.
        /// </summary>
        private void RateIt(string dsMethodName, double dsMethodDuration)
        {
            if (!this.m_StatServerEnabled)
                return;

            // Create a rating message for the Core.StatServer...
            Message ratingMessage = new Message(this.m_StatServerMyServerName, this.m_DataSource);

            // Aggregate paths are "/" + "dsApi/" + metric, e.g. "/dsApi/requestsTotalCount"; the
            // count and per-minute rate receive 1, while the max and average receive the duration
            // in milliseconds.
            ratingMessage.MessageData.Add(new MessageData(ServerMonitoringRequestsTotalCountPath, 1d, MessageOperation.INCREMENT, null));
            ratingMessage.MessageData.Add(new MessageData(ServerMonitoringRequestsPerMinuteRatePath, 1d, MessageOperation.RATE, null));
            ratingMessage.MessageData.Add(new MessageData(ServerMonitoringMaxRequestTimeRatePath, dsMethodDuration, MessageOperation.MAX, null));
            ratingMessage.MessageData.Add(new MessageData(ServerMonitoringAverageRequestTimeRatePath, dsMethodDuration, MessageOperation.RATE_AVERAGE, null));

            // With a name such as "GetUserInfo" the same four metrics go again under
            // "/dsApi/requestsTotalCount_GetUserInfo", "/dsApi/requestsPerMinute_GetUserInfo" and
            // so on, so a 120 ms call feeds both the overall and the per-method max and average; a
            // null or empty name leaves only the aggregates.
            if (!String.IsNullOrEmpty(dsMethodName))
            {
                ratingMessage.MessageData.Add(new MessageData(ServerMonitoringServerApiCallPath + "requestsTotalCount_" + dsMethodName, 1d, MessageOperation.INCREMENT, null));
                ratingMessage.MessageData.Add(new MessageData(ServerMonitoringServerApiCallPath + "requestsPerMinute_" + dsMethodName, 1d, MessageOperation.RATE, null));
                ratingMessage.MessageData.Add(new MessageData(ServerMonitoringServerApiCallPath + "maxRequestTime_" + dsMethodName, dsMethodDuration, MessageOperation.MAX, null));
                ratingMessage.MessageData.Add(new MessageData(ServerMonitoringServerApiCallPath + "averageRequestTime_" + dsMethodName, dsMethodDuration, MessageOperation.RATE_AVERAGE, null));
            }

            // Add the context data and send the message...
            if (this.m_StatServerContextData != null)
                ratingMessage.ContextData.AddRange(this.m_StatServerContextData);

            // Only reached while statistics are enabled, because of the early return at the top.
            this.SendRatingMessage(ratingMessage);
        }

        /// <summary>
        /// Send a rating message to the Core.StatServer.
        /// </summary>
        /// <param name="message"></param>
        private void SendRatingMessage(StatServer.Shared.Message message)
        {
            // Checks the same flag RateIt tested; a direct call while disabled throws a plain
            // Exception instead of sending.
            if (!this.m_StatServerEnabled)
                throw new Exception("StatServer is not enabled.");

            // Uses whichever client the latest InitStatistic call stored.
            this.m_StatServerClient.SendMessage(message);
        }

        public async Task<RemoteData.GlobalResponse<Ds2AuthenticateResult>> Ds2Authenticate(Credentials credentials)
        {
            // The Ds2* methods are rated under their own names, not under the name of the
            // IDomainClient method they call; here "Ds2Authenticate" for Authenticate.
            return await this.DoDsMethodWithStatistics("Ds2Authenticate", () =>
                this.m_DomainClient.Authenticate(credentials)
            );
        }

        /// <summary>
        /// Provede impersonovaný login aktuálně přihlášeného uižvatele. 
        /// Kontrola oprávnění (že aktuální uživatel má právo používat impersonation) probíhá na DS2.
        /// </summary>
        /// <param name="credentials">Přihlášení aktuálního uživatele</param>
        /// <param name="userToImpersonate">Nový uživatel vyjádřen v jednom z formatu: GUID UZIV, FDQN UZIV, NAME PASSW</param>
        /// <returns>Informace o VŮBEC prvním již impersonovaném uživateli</returns>
        public async Task<RemoteData.GlobalResponse<Ds2AuthenticateResult>> Ds2AuthenticateImperson(Credentials credentials, string userToImpersonate)
        {
            // Rated as "Ds2AuthenticateImperson", separate from LoginImperson, which calls the
            // domain client's LoginImperson rather than AuthenticateImperson.
            return await this.DoDsMethodWithStatistics("Ds2AuthenticateImperson", () =>
                this.m_DomainClient.AuthenticateImperson(credentials, userToImpersonate)
            );
        }

        public async Task<RemoteData.GlobalResponse<Ds2AuthInfoResult>> Ds2GetAuthInfo(Credentials credentials, AuthInfoType? authInfoType)
        {
            // A null authInfoType is passed on to the domain client as null.
            return await this.DoDsMethodWithStatistics("Ds2GetAuthInfo", () =>
                this.m_DomainClient.GetAuthInfo(credentials, authInfoType)
            );
        }

        /// <summary>
        /// Změna hesla pro aktuálně přihlášeného uživatele
        /// </summary>
        /// <param name="credentials"></param>
        /// <param name="oldPassword"></param>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        public async Task<RemoteData.GlobalResponse<RemoteData.EmptyData>> Ds2ChangePassword(Credentials credentials, string oldPassword, string newPassword)
        {
            // Calls UpdatePassword on the domain client but is rated as "Ds2ChangePassword", apart
            // from the ChangePassword method above.
            return await this.DoDsMethodWithStatistics("Ds2ChangePassword", () =>
                this.m_DomainClient.UpdatePassword(credentials, oldPassword, newPassword)
            );
        }

        public async Task<RemoteData.GlobalResponse<Ds2DomainAuthPolicyResult>> Ds2GetDomainAuthPolicy(Credentials credentials, AuthInfoType? authInfoType, string domainName)
        {
            return await this.DoDsMethodWithStatistics("Ds2GetDomainAuthPolicy", () =>
                this.m_DomainClient.GetDomainAuthPolicy(credentials, authInfoType, domainName)
            );
        }

        public async Task<RemoteData.GlobalResponse<Ds2SetDeviceResponse>> Ds2SetDevice(Credentials credentials, string deviceId, string platform, string deviceName)
        {
            return await this.DoDsMethodWithStatistics("Ds2SetDevice", () =>
                this.m_DomainClient.SetDevice(credentials, deviceId, platform, deviceName)
            );
        }

        public async Task<RemoteData.GlobalResponse<Ds2RemoveDeviceResponse>> Ds2RemoveDevice(Credentials credentials, string deviceId)
        {
            return await this.DoDsMethodWithStatistics("Ds2RemoveDevice", () =>
                this.m_DomainClient.RemoveDevice(credentials, deviceId)
            );
        }
        

        /// <summary>
        /// Konverze credentials na třídu pro DomainWrapper.
        /// </summary>
        /// <param name="credentials"></param>
        /// <returns></returns>
        public static Credentials CredentialsConverter(ServerCredentials credentials)
        {
            // Maps ServerCredentials to a Credentials subtype: a non-empty token wins even when a
            // name and password are also set; otherwise both name and password must be non-empty.
            Credentials sessionCredentials = null;

            if (!String.IsNullOrEmpty(credentials.Token))
            {
                sessionCredentials = new CredentialsToken { Token = credentials.Token };
            }
            else if (!String.IsNullOrEmpty(credentials.Name) && !String.IsNullOrEmpty(credentials.Password))
            {
                // Domain is passed even when null or empty; GetFullName then returns the name as
                // it stands.
                sessionCredentials = CredentialsLoginPassword.Create(credentials.Domain, credentials.Name, credentials.Password);
            }
            else
            {
                // Reached for an empty token together with a missing name or password, e.g. name
                // "alice" with an empty password.
                throw new InvalidCredentialException("Credentials is missing or not supported.");
            }

            return sessionCredentials;
        }

        /// <summary>
        /// Wraps the string without checks, so a null or empty token yields a CredentialsToken
        /// holding that value.
        /// </summary>
        public static Credentials CredentialsTokenConverter(string token)
        {
            Credentials sessionCredentials = new CredentialsToken { Token = token };

            return sessionCredentials;
        }

        /// <summary>
        /// Copies all six fields from the Core2 V3 credentials into the service V3 type; null maps
        /// to null here, unlike the overload below.
        /// </summary>
        public static ServerCredentialsV3 CredentialsConverter(RALROVO.Core2.Rest.RemoteData.ServerCredentialsV3 credentials)
        {
            if (credentials == null)
                return null;

            return new ServerCredentialsV3
            {
                Name = credentials.Name,
                Password = credentials.Password,
                Token = credentials.Token,
                Domain = credentials.Domain,
                UserId = credentials.UserId,
                DomainId = credentials.DomainId,
            };
        }

        /// <summary>
        /// Copies only name, password, token and domain, so UserId and DomainId are not carried
        /// over; null throws ArgumentNullException. The result can be fed to the first
        /// CredentialsConverter overload.
        /// </summary>
        public static ServerCredentials CredentialsConverter(RALROVO.Service.Shared.Rest.V3.ServerCredentialsV3 credentials)
        {
            if (credentials == null)
                throw new ArgumentNullException(nameof(credentials));

            return new ServerCredentials
            {
                Name = credentials.Name,
                Password = credentials.Password,
                Token = credentials.Token,
                Domain = credentials.Domain,
            };
        }

        /// <summary>
        /// Maps a DS2 GlobalResult to a V3 result code and keeps ResultStr as the message; several
        /// DS2 codes share one V3 code, and any code without a case becomes InternalError.
        /// </summary>
        public static ResultV3 ConvertDs2Result(RALROVO.Domain2.Shared.RemoteData.GlobalResult ds2Result)
        {
            
            // A missing result or a missing code becomes an InternalError result with a fixed
            // message rather than an exception.
            if (ds2Result == null || ds2Result.Result == null)
                return new ResultV3(V3BaseResultCode.InternalError, "DS2 return empty result");




            V3BaseResultCode newResultCode;
            // The stored code is cast to the DS2 enum, so a numeric value matching none of the
            // cases falls to the default branch.
            switch ((RALROVO.Domain2.Shared.RemoteData.GlobalResultCode)ds2Result.Result)
            {
                // Canceled and AbortedByUser both map to Cancelled.
                case RALROVO.Domain2.Shared.RemoteData.GlobalResultCode.Canceled:
                case RALROVO.Domain2.Shared.RemoteData.GlobalResultCode.AbortedByUser:
                    newResultCode = V3BaseResultCode.Cancelled;
                    break;
                case RALROVO.Domain2.Shared.RemoteData.GlobalResultCode.ObjectNotFound:
                    newResultCode = V3BaseResultCode.NotExists;
                    break;
                case RALROVO.Domain2.Shared.RemoteData.GlobalResultCode.InvalidInputData: // modelitem nevalidni
                    newResultCode = V3BaseResultCode.InputError;
                    break;
                case RALROVO.Domain2.Shared.RemoteData.GlobalResultCode.Ignored:
                    newResultCode = V3BaseResultCode.Skipped;
                    break;
                case RALROVO.Domain2.Shared.RemoteData.GlobalResultCode.Success:
                    newResultCode = V3BaseResultCode.Ok;
                    break;


                case RALROVO.Domain2.Shared.RemoteData.GlobalResultCode.Exception:
                    newResultCode = V3BaseResultCode.InternalError;
                    break;
                
                case RALROVO.Domain2.Shared.RemoteData.GlobalResultCode.NotAuthorized:
                    newResultCode = V3BaseResultCode.Unauthorized;
                    break;
                
                // All three password-expiration codes collapse to ChangePwdFirst, so the V3 caller
                // cannot tell which of them occurred.
                case RALROVO.Domain2.Shared.RemoteData.GlobalResultCode.UserPasswordExpirationPeriod:
                case RALROVO.Domain2.Shared.RemoteData.GlobalResultCode.UserPasswordExpirationDependency:
                case RALROVO.Domain2.Shared.RemoteData.GlobalResultCode.UserPasswordExpirationRepetition:
                    newResultCode = V3BaseResultCode.ChangePwdFirst;
                    break;
				
                // A general token problem maps to InvalidToken, while the expired variant below
                // stays distinct as TokenExpired.
                case RALROVO.Domain2.Shared.RemoteData.GlobalResultCode.AuthAccessTokenProblem:
                    newResultCode = V3BaseResultCode.InvalidToken;
                    break;
                case RALROVO.Domain2.Shared.RemoteData.GlobalResultCode.AuthAccessTokenProblem_Expired:
                    newResultCode = V3BaseResultCode.TokenExpired;
                    break;
                    
            
				// Shares InternalError with the Exception case above.
				default:
                    newResultCode = V3BaseResultCode.InternalError;
                    break;
            }
            
            

            // ResultStr passes through unchanged, null included.
            return new ResultV3(newResultCode, ds2Result.ResultStr);
        }

		#region Methods for conversion between RALROVO.Core2.Rest.RemoteData.ResponseV3 and RALROVO.Service.Shared.Rest.V3.ResponseV3

		/// <summary>
		/// Rebuilds a service V3 response as the Core2 type field by field; null maps to null, Data
		/// and Trace are assigned directly, and specification, result and segmentation go through
		/// the helpers below, each of which also maps null to null.
		/// </summary>
		public static Core2.Rest.RemoteData.ResponseV3<T> ConvertResponseV3<T>(ResponseV3<T> response)
        {
            if (response == null)
                return null;

            return new Core2.Rest.RemoteData.ResponseV3<T>
            {
                Data = response.Data,
                DataSpecification = ConvertResponseDataSpecification(response.DataSpecification),
                Result = ConvertResultV3(response.Result),
                Segmentation = ConvertRequestResponseSegmentation(response.Segmentation),
                Trace = response.Trace
            };
        }

        /// <summary>
        /// Copies the three state values one to one.
        /// </summary>
        public static Core2.Rest.RemoteData.RequestResponseSegmentation ConvertRequestResponseSegmentation(RequestResponseSegmentation requestResponseSegmentation)
        {
            if (requestResponseSegmentation == null)
                return null;

            return new Core2.Rest.RemoteData.RequestResponseSegmentation
            {
                HistoryState = requestResponseSegmentation.HistoryState,
                RequestState = requestResponseSegmentation.RequestState,
                ServerState = requestResponseSegmentation.ServerState
            };
        }

        public static Core2.Rest.RemoteData.ResponseDataSpecification ConvertResponseDataSpecification(ResponseDataSpecification responseDataSpecification)
        {
            if (responseDataSpecification == null)
                return null;

            return new Core2.Rest.RemoteData.ResponseDataSpecification
            {
                DataVersion = responseDataSpecification.DataVersion,
                Documentation = responseDataSpecification.Documentation
            };
        }

        /// <summary>
        /// Converts recursively: each inner result goes through this same method, so nesting depth
        /// is kept; a null InnerResults stays null and an empty list becomes a new empty list.
        /// </summary>
        public static Core2.Rest.RemoteData.ResultV3 ConvertResultV3(Service.Shared.Rest.V3.ResultV3 resultV3)
        {
            if (resultV3 == null)
                return null;

            List<Core2.Rest.RemoteData.ResultV3> innerResult = null;
            if (resultV3.InnerResults != null)
            {
                innerResult = new List<Core2.Rest.RemoteData.ResultV3>();
                for (int i = 0; i < resultV3.InnerResults.Count; i++)
                {
                    // A null inner entry stays null, since the recursive call returns null for it.
                    innerResult.Add(ConvertResultV3(resultV3.InnerResults[i]));
                }
            }

            Core2.Rest.RemoteData.ModelItemValidationProblem[] validationProblems = null;

            var problems = resultV3.ValidationProblems;
            // Validation problems become an array of the same length and order; null elements stay
            // null through ConvertModelItemValidationProblem.
            if (problems != null)
            {
                validationProblems = new Core2.Rest.RemoteData.ModelItemValidationProblem[problems.Length];

                for (int i = 0; i < problems.Length; i++)
                {
                    validationProblems[i] = ConvertModelItemValidationProblem(problems[i]);
                }
            }

            return new Core2.Rest.RemoteData.ResultV3
            {
                Code = resultV3.Code,
                CodeTxt = resultV3.CodeTxt,
                SubCode = resultV3.SubCode,
                Message = resultV3.Message,
                ValidationProblems = validationProblems,
                InnerResults = innerResult,
                ResultSource = resultV3.ResultSource
            };
        }

        public static Core2.Rest.RemoteData.ModelItemValidationProblem ConvertModelItemValidationProblem(ModelItemValidationProblem modelItemValidationProblem)
        {
            if (modelItemValidationProblem == null)
                return null;

            // Problem is cast by numeric value into the Core2 ValidationProblem enum, so both
            // enums must keep the same numbering for a problem to keep its meaning.
            return new Core2.Rest.RemoteData.ModelItemValidationProblem
            {
                HiLimit = modelItemValidationProblem.HiLimit,
                Item = modelItemValidationProblem.Item,
                LoLimit = modelItemValidationProblem.LoLimit,
                Message = modelItemValidationProblem.Message,
                Problem = (Core2.Rest.RemoteData.ValidationProblem)modelItemValidationProblem.Problem
            };
        }

        #endregion

        /// <summary>
        /// Group names held as static readonly strings rather than constants.
        /// </summary>
        public class Predefined
        {
            public static readonly string ScadaSystemEventViewersGroupName = "ScadaSystemEventViewers";
            public static readonly string ScadaServerAdministratorsGroupName = "ScadaServerAdministrators";
        }

        /// <summary>
        /// Check every time token or login and password
        /// </summary>
        public abstract class Credentials : IRalrovoSerializable
        {
            /// <summary>
            /// Name for serialization element
            /// </summary>
            public string DefaultName
            {
                // Every credential type serializes under the element name "credentials", since
                // this property is not virtual and no subclass declares its own; TypeId tells the
                // concrete types apart.
                get { return "credentials"; }
            }

            /// <summary>
            /// Gets unique guid for object serialization
            /// </summary>
            public Guid TypeId
            {
                // Reads the SerializationGuidAttribute of the runtime type, so each concrete
                // subclass reports the GUID from its own attribute.
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public virtual void ReadFrom(IReader reader)
            {
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public virtual void WriteTo(IWriter writer)
            {
            }
        }

        /// <summary>
        /// Token credentials
        /// </summary>
        [SerializationGuidAttribute("27977A1A-91B9-4741-B942-DF20C0719145")]
        public sealed class CredentialsToken : Credentials
        {
            /// <summary>
            /// Token
            /// </summary>
            public String Token { get; set; }

            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public override void ReadFrom(IReader reader)
            {
                base.ReadFrom(reader);
                // A missing "token" attribute reads as an empty string, not null.
                this.Token = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "token", String.Empty);
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public override void WriteTo(IWriter writer)
            {
                base.WriteTo(writer);
                writer.WriteValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "token", this.Token);
            }

            public override string ToString()
            {
                return string.Format("CredentialsToken: {0}", Token);
            }
        }
        /// <summary>
        /// Login and password will be checked in the DS2 -> User management
        /// </summary>
        [SerializationGuidAttribute("B0CC6A77-523C-4DF4-A671-7100C0A2245E")]
        public sealed class CredentialsLoginPassword : Credentials
        {
            /// <summary>
            /// Login
            /// </summary>
            public String Login { get; set; }

            /// <summary>
            /// Passsword
            /// </summary>
            public String Password { get; set; }

            /// <summary>
            /// Domain name
            /// </summary>
            public String Domain { get; set; }

            /// <summary>
            /// Stores the three values without checks; the login may already carry a domain, which
            /// GetFullName takes into account.
            /// </summary>
            public static CredentialsLoginPassword Create(String domain, String loginOrFullname, String password)
            {
                var newInstance = new CredentialsLoginPassword();
                newInstance.Password = password;

                newInstance.Domain = domain;
                newInstance.Login = loginOrFullname;

                return newInstance;
            }

            /// <summary>
            /// Returns the login qualified by Domain at most once: an empty Domain returns Login as
            /// it is; otherwise the domain part parsed from Login decides between prefixing,
            /// returning Login, or throwing.
            /// </summary>
            public String GetFullName()
            {
                if (String.IsNullOrEmpty(this.Domain))
                    return this.Login;

                // Splits Login into a domain part (Item1) and a login part; only Item1 is used
                // here.
                var domainAndLoginFromFullName = RALROVO.Domain2.Shared.DataModel.DataModelHelpers.GetDomainAndLoginFromFullName(this.Login);
                if (String.IsNullOrEmpty(domainAndLoginFromFullName.Item1))
                {
                    // Example: Domain "CORP" and Login "alice" with an empty parsed domain part
                    // give "CORP\alice".
                    return $"{Domain}\\{Login}";
                }
                else
                {
                    // Compared with ==, which is ordinal and case-sensitive, so a Login whose
                    // parsed domain is "corp" with Domain "CORP" throws instead of matching.
                    if (domainAndLoginFromFullName.Item1 == Domain)
                    {
                        return Login;
                    }
                    else
                    {
                        // Thrown as a plain Exception whose message includes both Login and
                        // Domain.
                        throw new Exception($"Domain is specified in Domain an Login properties, but value does not match, Login={Login}, Domain={Domain}");
                    }
                }
            }

            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public override void ReadFrom(IReader reader)
            {
                base.ReadFrom(reader);
                // Missing attributes read as empty strings, so a deserialized instance has no null
                // fields; WriteTo writes the same three names.
                this.Login = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "login", String.Empty);
                this.Password = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "password", String.Empty);
                this.Domain = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "domain", String.Empty);
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public override void WriteTo(IWriter writer)
            {
                base.WriteTo(writer);
                writer.WriteValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "login", this.Login);
                writer.WriteValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "password", this.Password);
                writer.WriteValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "domain", this.Domain);
            }

            public override string ToString()
            {
                return string.Format("CredentialsLoginPassword: {0}", Login);
            }
        }

        /// <summary>
        /// Check rfid credentials
        /// </summary>
        [SerializationGuidAttribute("3F305A54-53E3-493B-BE92-A2B4B88FDCF5")]
        public sealed class CredentialsRfid : Credentials
        {
            /// <summary>
            /// Rfid chip number
            /// </summary>
            public String RfidChipNumber { get; set; }

            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public override void ReadFrom(IReader reader)
            {
                base.ReadFrom(reader);
                this.RfidChipNumber = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "rfidChipNumber", String.Empty);
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public override void WriteTo(IWriter writer)
            {
                base.WriteTo(writer);
                writer.WriteValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "rfidChipNumber", this.RfidChipNumber);
            }
            public override string ToString()
            {
                return "CredentialsRfid";
            }
        }

        /// <summary>
        /// Information about token
        /// </summary>
        [SerializationGuidAttribute("EBFFBB27-3F03-4279-9B63-3E19E31E0DE3")]
        public class TokenInfo : IRalrovoSerializable
        {
            /// <summary>
            /// Whether the informations in DS2 are OK
            /// </summary>
            public Boolean IsOk { get; set; }

            /// <summary>
            /// Token
            /// </summary>
            public String Token { get; set; }

            /// <summary>
            /// Login for token
            /// </summary>
            public String Login { get; set; }

            /// <summary>
            /// User login
            /// </summary>
            public String Username { get; set; }

            /// <summary>
            /// Fullname of the user
            /// </summary>
            public String FullName { get; set; }

            /// <summary>
            /// Domain ID
            /// </summary>
            public Guid Domain { get; set; }

            /// <summary>
            /// Domain name
            /// </summary>
            public String DomainName { get; set; }

            /// <summary>
            /// User ID
            /// </summary>
            public Guid User { get; set; }

            /// <summary>
            /// Default serialization name
            /// </summary>
            public string DefaultName
            {
                // Serialized under "tokenInfo"; the concrete type is identified by TypeId.
                get { return "tokenInfo"; }
            }

            /// <summary>
            /// Unique ID
            /// </summary>
            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public virtual void ReadFrom(IReader reader)
            {
                // Missing attributes fall back to false, empty strings or Guid.Empty, so an absent
                // isOk reads as not OK.
                this.IsOk = reader.ReadValueAsAttribute<bool>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "isOk", false);
                this.Token = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "token", String.Empty);
                this.Login = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "login", String.Empty);
                this.Username = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "username", String.Empty);
                this.FullName = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "fullName", String.Empty);
                this.Domain = reader.ReadValueAsAttribute<Guid>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "domain", Guid.Empty);
                this.DomainName = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "domainName", String.Empty);
                this.User = reader.ReadValueAsAttribute<Guid>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "user", Guid.Empty);
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public virtual void WriteTo(IWriter writer)
            {
                writer.WriteValueAsAttribute<bool>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "isOk", this.IsOk);
                writer.WriteValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "token", this.Token);
                writer.WriteValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "login", this.Login);
                writer.WriteValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "username", this.Username);
                writer.WriteValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "fullName", this.FullName);
                writer.WriteValueAsAttribute<Guid>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "domain", this.Domain);
                writer.WriteValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "domainName", this.DomainName);
                writer.WriteValueAsAttribute<Guid>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "user", this.User);
            }
        }

        /// <summary>
        /// Data common for group and user
        /// </summary>
        public abstract class DomainData : IRalrovoSerializable
        {
            /// <summary>
            /// Group or user id
            /// </summary>
            public Guid Id { get; set; }

            /// <summary>
            /// Domain id
            /// </summary>
            public Guid Domain { get; set; }

            /// <summary>
            /// Domain name
            /// </summary>
            public string DomainName { get; set; }

            /// <summary>
            /// Name of the group or user
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Description of the group or user
            /// </summary>
            public string Description { get; set; }

            /// <summary>
            /// Name for serialization element
            /// </summary>
            public string DefaultName
            {
                // User, Group and ExternalPermissions all report this same name, because it is not
                // virtual and none of them declares its own; TypeId carries the distinction.
                get { return "domainData"; }
            }

            /// <summary>
            /// Gets unique guid for object serialization
            /// </summary>
            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public virtual void ReadFrom(IReader reader)
            {
                // Subclasses call this first and then read their own attributes from the same
                // element; missing attributes become Guid.Empty or empty strings.
                this.Id = reader.ReadValueAsAttribute<Guid>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "id", Guid.Empty);
                this.Domain = reader.ReadValueAsAttribute<Guid>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "domain", Guid.Empty);
                this.DomainName = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "domainName", String.Empty);
                this.Name = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "name", String.Empty);
                this.Description = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "description", String.Empty);
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public virtual void WriteTo(IWriter writer)
            {
                writer.WriteValueAsAttribute<Guid>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "id", this.Id);
                writer.WriteValueAsAttribute<Guid>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "domain", this.Domain);
                writer.WriteValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "domainName", this.DomainName);
                writer.WriteValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "name", this.Name);
                writer.WriteValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "description", this.Description);
            }
        }

        /// <summary>
        /// User data
        /// </summary>
        [SerializationGuidAttribute("818D46F1-F0F0-43AB-8790-218D44D10EC7")]
        public class User : DomainData
        {
            /// <summary>
            /// Initializes a new instance of the User class
            /// </summary>
            public User()
            {
                // A new User never has null lists; ReadFrom later replaces each one with what the
                // reader returns.
                this.MemberOf = new List<Group>();
                this.UsersMetadata = new List<Metadata>();
                this.ExternalPermissions = new List<ExternalPermissions>();
            }

            /// <summary>
            /// Login of the user
            /// </summary>
            public string Login { get; set; }

            /// <summary>
            /// Verze záznamu user v DS2, supported from 17SR2
            /// </summary>
            public Guid RevisionHash { get; set; }

            /// <summary>
            /// Email of the user
            /// </summary>
            public string Email { get; set; }

            /// <summary>
            /// Phone of the user
            /// </summary>
            public string Phone { get; set; }

            /// <summary>
            /// List of groups the user is member of
            /// </summary>
            public IList<Group> MemberOf { get; set; }

            /// <summary>
            /// List of metadata for the user
            /// </summary>
            public IList<Metadata> UsersMetadata { get; set; }

            /// <summary>
            /// List of external permissions for the user
            /// </summary>
            public IList<ExternalPermissions> ExternalPermissions { get; set; }

            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public override void ReadFrom(IReader reader)
            {
                base.ReadFrom(reader);
                this.Login = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "login", String.Empty);
                // RevisionHash reads as Guid.Empty when the attribute is absent.
                this.RevisionHash = reader.ReadValueAsAttribute<Guid>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "revisionHash", Guid.Empty);
                this.Email = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "email", String.Empty);
                this.Phone = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "phone", String.Empty);
                // Each list is a wrapper element with child elements: "memberOf" with "group",
                // "metadata" with "m", "extPermissions" with "ep"; WriteTo uses the same names.
                this.MemberOf = reader.ReadListOfObjects<Group>(DomainWrapperClientXmlNamespace, "memberOf", "group");
                this.UsersMetadata = reader.ReadListOfObjects<Metadata>(DomainWrapperClientXmlNamespace, "metadata", "m");
                this.ExternalPermissions = reader.ReadListOfObjects<ExternalPermissions>(DomainWrapperClientXmlNamespace, "extPermissions", "ep");
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public override void WriteTo(IWriter writer)
            {
                base.WriteTo(writer);
                writer.WriteValueAsAttribute<string>(DomainWrapperClientXmlNamespace, "login", this.Login);
                writer.WriteValueAsAttribute<Guid>(DomainWrapperClientXmlNamespace, "revisionHash", this.RevisionHash);
                writer.WriteValueAsAttribute<string>(DomainWrapperClientXmlNamespace, "email", this.Email);
                writer.WriteValueAsAttribute<string>(DomainWrapperClientXmlNamespace, "phone", this.Phone);
                writer.WriteListOfObjects<Group>(DomainWrapperClientXmlNamespace, "memberOf", "group", this.MemberOf);
                writer.WriteListOfObjects<Metadata>(DomainWrapperClientXmlNamespace, "metadata", "m", this.UsersMetadata);
                writer.WriteListOfObjects<ExternalPermissions>(DomainWrapperClientXmlNamespace, "extPermissions", "ep", this.ExternalPermissions);
            }
        }

        /// <summary>
        /// Group data
        /// </summary>
        [SerializationGuidAttribute("6977DC12-2603-40FA-AAF6-EC71D72C75CD")]
        public class Group : DomainData
        {
            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public override void ReadFrom(IReader reader)
            {
                // Group adds nothing to DomainData; both overrides only call the base, so a group
                // serializes exactly the five common attributes.
                base.ReadFrom(reader);
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public override void WriteTo(IWriter writer)
            {
                base.WriteTo(writer);
            }
        }

        /// <summary>
        /// External permission data
        /// </summary>
        [SerializationGuidAttribute("BA463444-6D10-4CBE-97BB-7769D7604187")]
        public class ExternalPermissions : DomainData
        {
            /// <summary>
            /// Application name the permission belongs to
            /// </summary>
            public string AppName { get; set; }

            /// <summary>
            /// Is the permission enabled?
            /// </summary>
            public Boolean Enabled { get; set; }

            /// <summary>
            /// Is the Permission dependent on domain?
            /// </summary>
            public Boolean IsPermissionWithDomain { get; set; }

            /// <summary>
            /// Initializes a new instance of the ExternalPermission class
            /// </summary>
            public ExternalPermissions()
            {
            }

            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public override void ReadFrom(IReader reader)
            {
                base.ReadFrom(reader);
                this.AppName = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "appName", String.Empty);
                this.Enabled = reader.ReadValueAsAttribute<bool>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "enabled", false);
                // Unlike enabled, which defaults to false, a missing isPermissionWithDomain reads
                // as true.
                this.IsPermissionWithDomain = reader.ReadValueAsAttribute<bool>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "isPermissionWithDomain", true);
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public override void WriteTo(IWriter writer)
            {
                base.WriteTo(writer);
                writer.WriteValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "appName", this.AppName);
                writer.WriteValueAsAttribute<bool>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "enabled", this.Enabled);
                writer.WriteValueAsAttribute<bool>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "isPermissionWithDomain", this.IsPermissionWithDomain);
            }
        }

        /// <summary>
        /// Metadata data
        /// </summary>
        [SerializationGuidAttribute("4BE2AD4A-2372-4D03-89C6-402BAD5C7863")]
        public class Metadata : IRalrovoSerializable
        {
            /// <summary>
            /// Application name the metadata belongs to
            /// </summary>
            public string App { get; set; }

            /// <summary>
            /// Metadata key
            /// </summary>
            public string Key { get; set; }

            /// <summary>
            /// Metadata value
            /// </summary>
            public string Value { get; set; }

            /// <summary>
            /// Name for serialization element
            /// </summary>
            public string DefaultName
            {
                get { return "metadata"; }
            }

            /// <summary>
            /// Gets unique guid for object serialization
            /// </summary>
            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public void ReadFrom(IReader reader)
            {
                // Missing attributes become empty strings.
                this.App = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "app", String.Empty);
                this.Key = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "key", String.Empty);
                this.Value = reader.ReadValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "value", String.Empty);
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public void WriteTo(IWriter writer)
            {
                writer.WriteValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "app", this.App);
                writer.WriteValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "key", this.Key);
                writer.WriteValueAsAttribute<string>(DomainWrapperClient.DomainWrapperClientXmlNamespace, "value", this.Value);
            }
        }

        [SerializationGuid("1539F18B-3D18-4045-BD8C-5CF2326AEC6E")]
        public class Ds2AuthInfoResult : IRalrovoSerializable
        {
            /// <summary>
            /// The DataMember names match the attribute and element names used in ReadFrom and
            /// WriteTo, "items" here.
            /// </summary>
            [DataMember(Name = "items")]
            public IList<Ds2AuthInfoResultItem> Items { get; set; }

            public Ds2AuthInfoResult()
            {
                // Starts empty so a new result never has a null list; ReadFrom replaces it.
                Items = new List<Ds2AuthInfoResultItem>();
            }

            public string DefaultName
            {
                get { return "ds2AuthInfoResult"; }
            }

            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public void ReadFrom(IReader reader)
            {
                Items = reader.ReadListOfObjects<Ds2AuthInfoResultItem>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "items", "item");
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public void WriteTo(IWriter writer)
            {
                writer.WriteListOfObjects<Ds2AuthInfoResultItem>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "items", "item", Items);
            }
        }

        [SerializationGuidAttribute("CE304E76-F00B-4B8B-A4F9-56AAA95D16AE")]
        public class Ds2AuthInfoResultItem : IRalrovoSerializable
        {
            [DataMember(Name = "guid")]
            public Guid? Guid { get; set; }

            [DataMember(Name = "type")]
            public AuthInfoType? Type { get; set; }

            [DataMember(Name = "validTo")]
            public DateTime? ValidTo { get; set; }

            [DataMember(Name = "validFrom")]
            public DateTime? ValidFrom { get; set; }

            [DataMember(Name = "expireIn")]
            public TimeSpan? ExpireIn { get; set; }

            [DataMember(Name = "changeAfter1stLogin")]
            public Boolean? ChangeAfter1stLogin { get; set; }

            public string DefaultName
            {
                get { return "ds2AuthInfoResultItem"; }
            }

            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public void ReadFrom(IReader reader)
            {
                // No default is given for these nullable reads, so what a missing attribute yields
                // is left to the reader.
                this.Guid = reader.ReadValueAsAttribute<Guid?>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "guid");
                this.Type = reader.ReadValueAsAttribute<AuthInfoType?>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "type");
                this.ValidTo = reader.ReadValueAsAttribute<DateTime?>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "validTo");
                this.ValidFrom = reader.ReadValueAsAttribute<DateTime?>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "validFrom");
                this.ExpireIn = reader.ReadValueAsAttribute<TimeSpan?>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "expireIn");
                this.ChangeAfter1stLogin = reader.ReadValueAsAttribute<Boolean?>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "changeAfter1stLogin");
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public void WriteTo(IWriter writer)
            {
                // Each nullable property is handed to WriteValueAsAttribute with its underlying
                // type as the type argument, under the same names read above.
                writer.WriteValueAsAttribute<Guid>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "guid", this.Guid);
                writer.WriteValueAsAttribute<AuthInfoType>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "type", this.Type);
                writer.WriteValueAsAttribute<DateTime>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "validTo", this.ValidTo);
                writer.WriteValueAsAttribute<DateTime>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "validFrom", this.ValidFrom);
                writer.WriteValueAsAttribute<TimeSpan>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "expireIn", this.ExpireIn);
                writer.WriteValueAsAttribute<Boolean>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "changeAfter1stLogin", this.ChangeAfter1stLogin);
            }
        }

        [SerializationGuidAttribute("34945D89-D9AB-42BE-A0EC-7676745641FB")]
        public class Ds2AuthenticateResult : IRalrovoSerializable
        {
            [DataMember(Name = "token")]
            public String Token { get; set; }

            [DataMember(Name = "login")]
            public String Login { get; set; }

            [DataMember(Name = "username")]
            public String Username { get; set; }

            [DataMember(Name = "domain")]
            public Guid Domain { get; set; }

            [DataMember(Name = "domainName")]
            public String DomainName { get; set; }

            [DataMember(Name = "user")]
            public Guid User { get; set; }

            [DataMember(Name = "clientType")]
            public DomainClientType ClientType { get; set; }

            [DataMember(Name = "fullName")]
            public String FullName { get; set; }

            /// <summary>
            /// Marked IgnoreDataMember and not handled by ReadFrom or WriteTo either, so these four
            /// fields exist only in memory.
            /// </summary>
            [IgnoreDataMember]
            public string AuthUserLogin;
            [IgnoreDataMember]
            public string AuthUserDomain;
            [IgnoreDataMember]
            public string AsUserLogin;
            [IgnoreDataMember]
            public string AsUserDomain;

            public string DefaultName
            {
                get { return "ds2AuthenticateResult"; }
            }

            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            public void ReadFrom(IReader reader)
            {
                // DomainName is neither read nor written here, so it does not survive an
                // IReader/IWriter round trip even though it has a DataMember name.
                Token = reader.ReadValueAsAttribute<String>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "token", String.Empty);
                Login = reader.ReadValueAsAttribute<String>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "login", String.Empty);
                Username = reader.ReadValueAsAttribute<String>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "username", String.Empty);
                User = reader.ReadValueAsAttribute<Guid>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "user", Guid.Empty);
                Domain = reader.ReadValueAsAttribute<Guid>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "domain", Guid.Empty);
                // An absent clientType reads as DS2.
                ClientType = reader.ReadValueAsAttribute<DomainClientType>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "clientType", DomainClientType.DS2);
                FullName = reader.ReadValueAsAttribute<String>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "fullName", String.Empty);
            }

            public void WriteTo(IWriter writer)
            {
                writer.WriteValueAsAttribute<String>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "token", Token);
                writer.WriteValueAsAttribute<String>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "login", Login);
                writer.WriteValueAsAttribute<String>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "username", Username);
                writer.WriteValueAsAttribute<Guid>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "user", User);
                writer.WriteValueAsAttribute<Guid>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "domain", Domain);
                writer.WriteValueAsAttribute<DomainClientType>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "clientType", ClientType);
                writer.WriteValueAsAttribute<String>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "fullName", FullName);
            }
        }

        [SerializationGuidAttribute("D2184BAB-AB3E-403E-8CE0-25B6381FB709")]
        public class Ds2DomainAuthPolicyResult : IRalrovoSerializable
        {
            [DataMember(Name = "items")]
            public IList<Ds2DomainAuthPolicyResultItem> Items { get; set; }

            public Ds2DomainAuthPolicyResult()
            {
                Items = new List<Ds2DomainAuthPolicyResultItem>();
            }

            public string DefaultName
            {
                get { return "ds2DomainAuthPolicyResult"; }
            }

            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public void ReadFrom(IReader reader)
            {
                Items = reader.ReadListOfObjects<Ds2DomainAuthPolicyResultItem>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "items", "item");
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public void WriteTo(IWriter writer)
            {
                writer.WriteListOfObjects<Ds2DomainAuthPolicyResultItem>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "items", "item", Items);
            }
        }

        [SerializationGuidAttribute("D2FB2795-8A77-44CE-AC58-E0C17E71B0CB")]
        public class Ds2DomainAuthPolicyResultItem : IRalrovoSerializable
        {
            [DataMember(Name = "guid")]
            public Guid? Guid { get; set; }

            [DataMember(Name = "type")]
            public AuthInfoType? Type { get; set; }

            [DataMember(Name = "policyType")]
            public AuthPolicyType? PolicyType { get; set; }

            [DataMember(Name = "value")]
            public int? Value { get; set; }

            public string DefaultName
            {
                get { return "ds2domain2AuthPolicyResultItem"; }
            }

            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public void ReadFrom(IReader reader)
            {
                this.Guid = reader.ReadValueAsAttribute<Guid?>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "guid");
                this.Type = reader.ReadValueAsAttribute<AuthInfoType?>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "type");
                this.PolicyType = reader.ReadValueAsAttribute<AuthPolicyType?>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "policyType");
                this.Value = reader.ReadValueAsAttribute<int?>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "value");
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public void WriteTo(IWriter writer)
            {
                writer.WriteValueAsAttribute<Guid>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "guid", this.Guid);
                writer.WriteValueAsAttribute<AuthInfoType>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "type", this.Type);
                writer.WriteValueAsAttribute<AuthPolicyType>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "policyType", this.PolicyType);
                writer.WriteValueAsAttribute<Int32>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "value", this.Value);
            }
        }

        [SerializationGuidAttribute("0686EADF-0649-4403-84F0-9D68D78541C9")]
        public class Ds2GetUserInfoResponse : IRalrovoSerializable
        {
            [DataMember(Name = "users")]
            public IList<User> Users { get; set; }

            public Ds2GetUserInfoResponse()
            {
                Users = new List<User>();
            }

            public string DefaultName
            {
                get { return "ds2GetUserInfoResponse"; }
            }

            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public void ReadFrom(IReader reader)
            {
                // The "users" wrapper and its "u" elements use the DS2 namespace, but each User
                // still reads its own attributes under DomainWrapperClientXmlNamespace.
                Users = reader.ReadListOfObjects<User>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "users", "u");
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public void WriteTo(IWriter writer)
            {
                writer.WriteListOfObjects<User>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "users", "u", Users);
            }
        }

        [SerializationGuidAttribute("33719B94-7B3C-4E90-97D8-E3A8DE7B0BD0")]
        public class Ds2GetGroupInfoResponse : IRalrovoSerializable
        {
            [DataMember(Name = "groups")]
            public IList<Group> Groups { get; set; }

            public Ds2GetGroupInfoResponse()
            {
                Groups = new List<Group>();
            }

            public string DefaultName
            {
                get { return "ds2GetGroupInfoResponse"; }
            }

            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public void ReadFrom(IReader reader)
            {
                // Same layout for groups, with "g" elements under "groups".
                Groups = reader.ReadListOfObjects<Group>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "groups", "g");
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public void WriteTo(IWriter writer)
            {
                writer.WriteListOfObjects<Group>(DomainWrapperClient.DomainWrapperClientDs2XmlNamespace, "groups", "g", Groups);
            }
        }

        [SerializationGuidAttribute("6A018165-9E34-449A-ACD6-74283BFD101D")]
        public class Ds2SetDeviceResponse : IRalrovoSerializable
        {
            /// <summary>
            /// Carries no data; ReadFrom and WriteTo do nothing, so only the type and its GUID
            /// distinguish it from Ds2RemoveDeviceResponse.
            /// </summary>
            public string DefaultName
            {
                get { return "ds2SetDeviceResponse"; }
            }

            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public void ReadFrom(IReader reader)
            {
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public void WriteTo(IWriter writer)
            {
            }
        }

        [SerializationGuidAttribute("CDC0A36D-E8D1-403D-8276-AFD4353F1D3C")]
        public class Ds2RemoveDeviceResponse : IRalrovoSerializable
        {
            public string DefaultName
            {
                get { return "ds2RemoveDeviceResponse"; }
            }

            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            /// <summary>
            /// Read serialized object
            /// </summary>
            /// <param name="reader"></param>
            public void ReadFrom(IReader reader)
            {
            }

            /// <summary>
            /// Serialize to the file
            /// </summary>
            /// <param name="writer"></param>
            public void WriteTo(IWriter writer)
            {
            }
        }

        /// <summary>
        /// The V3 request and response types below subclass the DS3 shared types, some adding
        /// DomainId, NewLogin or UserFullName, and are passed unchanged to the domain client.
        /// </summary>
        public class CreateUserRequest : DS3.Shared.CreateUserRequest
        {

        }

        public class CreateUserResponse : DS3.Shared.CreateUserResponse
        {

        }

        /// <summary>
        /// Adds DomainId to the shared physical-delete request.
        /// </summary>
        public class DeleteUserRequest : DeleteUserPhysicallyRequest
        {
            public Guid DomainId { get; set; }
        }

        public class DeleteUserResponse : RALROVO.DS3.Shared.DeleteUserPhysicallyResponse
        {

        }

        /// <summary>
        /// Adds DomainId and NewLogin to the shared update request.
        /// </summary>
        public class UpdateUserRequest : DS3.Shared.UpdateUserRequest
        {
            public Guid DomainId { get; set; }

            public String NewLogin { get; set; }
        }

        public class UpdateUserResponse : RALROVO.DS3.Shared.UpdateUserResponse
        {

        }

        public class GetUserManagedDomainsRequest
        {
            public Guid UserId { get; set; }

            public Guid DomainId { get; set; }
        }

        public class GetUserManagedDomainsResponse
        {
            /// <summary>
            /// Tuple equality is by value, so the set holds each (Guid, name) pair once.
            /// </summary>
            public HashSet<Tuple<Guid, string>> ManagedDomains { get; set; }

            public bool ManageAnyDomain { get; set; }
        }

        public class GetDomainUsersRequest : DS3.Shared.GetDomainUsersRequest
        {
        }

        public class GetDomainUsersResponse
        {
            public List<AmUser> Users { get; set; }
        }

        public class GetUserBaseRequest
        {
            public String Login { get; set; }

            public String UserFullName { get; set; }

            public Guid DomainId { get; set; }
        }

        public class GetUserBaseResponse : RALROVO.DS3.Shared.AmUserBase
        {
        }

        public class UpdateUserPasswordRequest : DS3.Shared.UpdateUserPasswordAuthDataRequest
        {
            public Guid DomainId { get; set; }
        }

        public class UpdateUserPasswordResponse : DS3.Shared.UpdateUserPasswordAuthDataResponse
        {
        }

        public class GetGroupIdRequest
        {
            public Guid DomainId { get; set; }

            public String DomainName { get; set; }

            public String GroupName { get; set; }
        }

        public class GetGroupIdResponse
        {
            /// <summary>
            /// Nullable, so a response can carry no group id at all.
            /// </summary>
            public Guid? GroupId { get; set; }
        }

        public class AddMemberToGroupByFullnameRequest : RALROVO.DS3.Shared.AddMemberToGroupByFullnameRequest
        {
        }

        public class AddMemberToGroupByFullnameResponse : RALROVO.DS3.Shared.AddMemberToGroupResponse
        {
        }

        public class RemoveMemberFromGroupRequest : DS3.Shared.RemoveMemberFromGroupRequest
        {
            public String UserFullName { get; set; }
        }

        public class RemoveMemberFromGroupResponse : RALROVO.DS3.Shared.RemoveMemberFromGroupResponse
        {
        }

        public class CreateGroupRequest : DS3.Shared.CreateGroupRequest
        {
        }

        public class CreateGroupResponse : DS3.Shared.CreateGroupResponse
        {
        }

        public class GetGroupUsersRequest
        {
            public Guid GroupId { get; set; }

            public Guid DomainId { get; set; }
        }

        public class GetGroupUsersResponse
        {
            public List<AmUser> Users { get; set; }
        }

        /// <summary>
        /// USR_PWD is 0, so a default AuthInfoType value is USR_PWD; USR_PWD_SERVICE_ACCOUNT stands
        /// apart at 1000000.
        /// </summary>
        public enum AuthInfoType
        {
            USR_PWD_SERVICE_ACCOUNT = 1000000,
            USR_PWD = 0,
            USR_PWD_DS1 = 1,
            RFID_SIMPLE = 2,
        }

        /// <summary>
        /// Values are fixed explicitly from 0 to 4.
        /// </summary>
        public enum AuthPolicyType
        {
            Period = 0,
            Complexity = 1,
            Length = 2,
            Repetition = 3,
            ExpirationDependency = 4
        }

        /// <summary>
        /// Unnumbered, so DS1 is 0, DS2 1 and DS3 2; DS1 is the value of any DSType left unset, and
        /// the DomainWrapperClient constructor rejects it.
        /// </summary>
        public enum DomainClientType
        {
            [Obsolete]
            DS1,
            DS2,
            DS3,
        }
    }
}
