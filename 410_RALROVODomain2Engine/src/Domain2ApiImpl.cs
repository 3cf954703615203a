/*
 * Exposes the Domain2 engine's authentication entry points: login, impersonation, logout, and
 * single or batch token lookup. Each public method except GetBatchTokenInfoAsync first checks
 * m_IsTestWithoutLogicAndDB. When that flag is clear, it passes the request and a lambda to
 * EngineExtensions.BaseResponseCreator. The lambda sets the audit context's permission type, gets
 * the auth data, calls the AuthProvider singleton and fills the response. When the flag is set,
 * the method optionally sleeps and returns a fixed response built from m_TestGuid, with no
 * provider or permission calls. The class also holds engine and mail configuration, the monitoring
 * path constants, and the statistics server client state.
 */
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api.Data;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Extensions;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;
using static RALROVO.Domain2.Store.Store;
using RALROVO.StatServer.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {

        #region Properties, members

        bool m_Disposed;

        private readonly EngineConfig m_EngineConfig;

        private SmtpConfig m_SmtpConfig;

        private uint m_MaxIntervalBetweenTwoUnauthenticationCalls = 0; //výchozí hodnota je, že se neprovádí kontrola

        /// <summary>
        /// GetBatchTokenInfoAsync calls GetTokenInfoAsync_Internal directly, so batch token lookups
        /// take the full path even when this flag is set.
        /// </summary>
        private bool m_IsTestWithoutLogicAndDB = false; //jestli se má testovat předchozí Stat. server, bez další logiky a DB
        /// <summary>
        /// Passed to Thread.Sleep as milliseconds in every test-mode branch below; zero or a
        /// negative value means no sleep.
        /// </summary>
        private int m_TestWithoutLogicAndDB_ThreadSleep = 0;

        /// <summary>
        /// Only declared and set to false here; none of the methods in this part read either test
        /// flag.
        /// </summary>
        internal bool IsTest_AdditionalLogging = false; //jestli se má logovat scénář s redukovaným logováním  
        internal bool IsTest_LogTRACEDebug = false;

        private ILoggerFactory m_LoggerFactory;

        private string m_Domain2StepsRegistration_MessageContent = null;

        public const string DataSourceName = "DomainServer2";


        /* Stat Monitoring Server */
        public const string ServerMonitoringPath = "/"; //Root path for Server monitoring
        /* Server status server properties*/
        internal const string ServerMonitoringServerSystemPath = "/system/"; //Root path for properties about the state of hardware server
        /// <summary>
        /// Every constant from here to the domain and group counts shares the
        /// ServerMonitoringServerSystemPath prefix, and each later group shares its own root
        /// constant. When adding a metric, keep its path under the matching root.
        /// </summary>
        internal const string ServerMonitoringProcessPhysicalMemoryUsedPath = "/system/workSetSize"; // //Count physical memory, that is used by Domain2 API
        internal const string ServerMonitoringServerPhysicalMemoryTotalPath = "/system/serverPhysicalMemoryTotal";// Count physical total memory of hardware server
        internal const string ServerMonitoringServerPhysicalMemoryAvailablePath = "/system/serverPhysicalMemoryAvailable";// Count physical available memory of hardware server
        internal const string ServerMonitoringServerPhysicalMemoryLoadPath = "/system/serverPhysicalMemoryLoad";// Physical memory load of hardware server
        internal const string ServerMonitoringDomainsCountPath = "/system/domainsCount";//Count of all Domains registered in Domain2 API
        internal const string ServerMonitoringUsersCountPath = "/system/usersCount";//Count of all Users registered in Domain2 API
        internal const string ServerMonitoringGroupsCountPath = "/system/groupsCount"; //Count of all Groups registered in Domain2 API
        /* Current and unique Principals of Domain2*/
        internal const string ServerMonitoringServerPrincipalsPath = "/authentication/"; //Root path for properties about current and unique Principals (Users)
        /// <summary>
        /// Both authentication metrics sit under ServerMonitoringServerPrincipalsPath, so a reader
        /// of that root sees token-holding and distinct-user counts together.
        /// </summary>
        internal const string ServerMonitoringTokenPrincipalCountPath = "/authentication/tokenCount";// Count of Principals (Users) that has some active Token
        internal const string ServerMonitoringUniquePrincipalCountPath = "/authentication/uniqueCount";// Count of distinct Users in all requests of Api in time interval
        /* Properties about traffic and performance*/
        internal const string ServerMonitoringServerApiCallPath = "/apiCall/"; //Root path for properties about traffic and performance
        /// <summary>
        /// All traffic and timing metrics from here down share the
        /// ServerMonitoringServerApiCallPath prefix.
        /// </summary>
        internal const string ServerMonitoringConcurrentRequestsMaxPerMinutePath = "/apiCall/concurrentRequestsMaxPerMinute";//Count of maximum of request made in the same time
        internal const string ServerMonitoringConcurrentRequestsAvgPerMinutePath = "/apiCall/concurrentRequestsAvgPerMinute";//Count of average of request made in the same time
        internal const string ServerMonitoringRequestsTotalCountPath = "/apiCall/requestsTotalCount";//Count of all requests made by Api calls
        internal const string ServerMonitoringRequestsPerMinuteRatePath = "/apiCall/requestsPerMinute";//Count of requests made by all Api calls per minute
        internal const string ServerMonitoringSessionsPerMinuteRatePath = "/apiCall/sessionsPerMinute";//Count of requests made by Api calls per minute per Session id
        /// <summary>
        /// The constant names say Bytes, while the path segments and comments say kilobytes. Code
        /// refers to these by constant name, so renaming a path changes only the published key.
        /// </summary>
        internal const string ServerMonitoringBytesReceivedTotalCountPath = "/apiCall/kilobytesReceivedTotalCount"; //Count of all kilobytes received by all Api calls (metric used for system load monitoring)
        internal const string ServerMonitoringBytesTransmittedTotalCountPath = "/apiCall/kilobytesTransmittedTotalCount"; //Count of all kilobytes sent by all Api calls in ]KB] (metric used for system load monitoring)
        internal const string ServerMonitoringBytesReceivedPerMinuteRatePath = "/apiCall/kilobytesReceivedPerMinute"; //Count of all kilobytes received per minute by all Api calls
        internal const string ServerMonitoringBytesTransmittedPerMinuteRatePath = "/apiCall/kilobytesTransmittedPerMinute"; //Count of all kilobytes sent per minute by all Api calls
        internal const string ServerMonitoringMaxRequestTimeRatePath = "/apiCall/maxRequestTime"; //Maximum of time of response for all requests of the server
        internal const string ServerMonitoringAverageRequestTimeRatePath = "/apiCall/averageRequestTime"; //Average of time of response for all requests of the server

        /* other members*/
        private bool m_StatServerEnabled = false;
        private string m_StatServerId;
        private ContextData[] m_ContextData;
        private StatServerClient m_StatServerClient;

        private System.Timers.Timer m_RatingSaveTimer;

        #endregion



        #region Authentication

        /// <summary>
        /// Authenticates the caller from the request's auth data and returns token, user GUID and
        /// owning domain. DomainName, Login and FullyQualifiedName are filled only where
        /// PermissionManager allows the just-authenticated user to read them. Failure surfaces as a
        /// DomainException, and the submitted auth data minus the password goes into the audit
        /// message.
        /// </summary>
        public async Task<AuthResponse> AuthenticateAsync(AuthRequest authRequest, DebugDiagnostic debugDiagnostic)
        {
            // The random suffix keeps timing keys of parallel calls apart. Each Start must be
            // matched by a Stop with the identical key, which is why tid is computed once and
            // reused.
            string tid = "__" + CallIdentifier.GetInstance.GetRandomString(); //make unique identifier in case that test calls methods in parralel
            // This outer timer covers the whole call, including the test branch, and is stopped in
            // the outer finally block even when an exception escapes.
            TimePerformance.GetInstance.Start("AuthenticateAsync0" + tid);

            try
            {
                // The same context value is passed to BaseResponseCreator and to every IsPermitted
                // call below, so input checks and field visibility are judged in one context.
                PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.Authenticate;

                if (!m_IsTestWithoutLogicAndDB)
                {
                    // All four trailing flags are false, so BaseResponseCreator skips the
                    // notification-id and domain or group checks on login.
                    return await EngineExtensions.BaseResponseCreator(authRequest, Logger, permissionCtx, debugDiagnostic,
                        async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                        {
                            // Measures only the lambda body; the matching Stop is in the inner
                            // finally, so it runs on success and on failure.
                            TimePerformance.GetInstance.Start("AuthenticateAsync1" + tid);

                            PermissionDataKeys.PermissionTypes permissionType = PermissionDataKeys.PermissionTypes.AUTH;
                            // Set before anything that can throw, so a failed login is still
                            // audited under the AUTH permission type.
                            auditMessageCtx.PermType = permissionType;

                            // Only Item2, the AuthInfo, is kept from the returned tuple; the user
                            // part is not needed because authentication has not happened yet.
                            AuthInfo authInfo = (await EngineExtensions.CheckBaseInputsGetAuthUserAsync(req, Logger,
                                permissionCtx, null, auditMessageCtx, false, false)).Item2;

                            try
                            {
                                // The provider result carries IsSuccess, the token, the user and
                                // IsChangeAfter1stLogin. The user is copied to the audit context
                                // at once, so later failures name the account.
                                InternalAuthResult internalAuthResult = await AuthProvider.GetInstance().AuthenticateAsync(authInfo, auditMessageCtx);
                                auditMessageCtx.AuthUser = internalAuthResult.User;

                                AuthResponse response = new AuthResponse();

                                if (internalAuthResult.IsSuccess)
                                {
                                    response.Token = internalAuthResult.Token.Token;
                                    response.User = internalAuthResult.User.Guid.Value;

                                    // Domain is always returned on success; the three fields below
                                    // stay at their defaults whenever the permission check for
                                    // that field fails.
                                    response.Domain = internalAuthResult.User.OwnerContext_Domain;

                                    bool isPermitted;

                                    // isPermitted is reused for each field check. Every check uses
                                    // the authenticated user as both the subject and the owner of
                                    // the data read.
                                    isPermitted = PermissionManager.IsPermitted<DomainInfoDetail, DomainInfoDetail.DomainInfoDetailKeys>(internalAuthResult.User,
                                        internalAuthResult.User.DomainInfoRole.DomainInfo, DomainInfoDetail.DomainInfoDetailKeys.DomainName, permissionType, permissionCtx);
                                    if (isPermitted)
                                    {
                                        response.DomainName = internalAuthResult.User.DomainInfoRole.DomainInfo.DomainName;
                                    }

                                    isPermitted = PermissionManager.IsPermitted<UserInfoBaseData, UserInfoBaseData.UserInfoBaseDataKeys>(internalAuthResult.User,
                                        internalAuthResult.User.UserInfoBaseData, UserInfoBaseData.UserInfoBaseDataKeys.Login, permissionType, permissionCtx);
                                    if (isPermitted)
                                    {
                                        response.Login = internalAuthResult.User.UserInfoBaseData.Login;
                                    }

                                    isPermitted = PermissionManager.IsPermitted<UserInfoBaseData, UserInfoBaseData.UserInfoBaseDataKeys>(internalAuthResult.User,
                                        internalAuthResult.User.UserInfoBaseData, UserInfoBaseData.UserInfoBaseDataKeys.FullyQualifiedName, permissionType, permissionCtx);
                                    if (isPermitted)
                                    {
                                        response.FullyQualifiedName = internalAuthResult.User.UserInfoBaseData.FullyQualifiedName;
                                    }

                                    // The token and user are still returned, but GlobalResult is
                                    // overwritten with CHANGE_AFTER_1ST_LOGIN. The client then
                                    // gets that code instead of the plain result the response was
                                    // built with.
                                    if (internalAuthResult.IsChangeAfter1stLogin)
                                    {
                                        response.GlobalResult = new GlobalResult { Result = (uint)DomainExceptionType.CHANGE_AFTER_1ST_LOGIN };
                                    }
                                }
                                else
                                {
                                    // An unsuccessful provider result becomes USR_NO_RIGHT, which
                                    // the catch below sees like any other failure.
                                    throw new DomainException(DomainExceptionType.USR_NO_RIGHT);
                                }
                                return response;

                            }
                            catch
                            {
                                //Save authentication data to log message, but not in case of success authentication
                                auditMessageCtx.Message = AuthProvider.GetInstance().GetAuthDataAsStringWithoutPassword(authInfo, auditMessageCtx).Result;
                                // The bare throw keeps the original exception and stack after the
                                // catch has put the auth data minus the password into the audit
                                // message. Failed logins therefore record what was submitted,
                                // while successful ones do not.
                                throw;
                            }
                            finally
                            {
                                TimePerformance.GetInstance.Stop("AuthenticateAsync1" + tid);
                            }

                        },
                    false, //DOnt check that NotificationId is not repeated
                    false, //Dont check that NotificationId is not expired
                    false, //Dont check that User has specified domain
                    false  //Dont check that User has specified usergroup
                );
                }
                else
                {
                    // Thread.Sleep blocks the calling thread for the configured time before the
                    // canned response is built.
                    if (m_TestWithoutLogicAndDB_ThreadSleep > 0)
                    {
                        System.Threading.Thread.Sleep(m_TestWithoutLogicAndDB_ThreadSleep);
                    }

                    // Test response: Result 0, the request's own token echoed back, and m_TestGuid
                    // as both domain and user.
                    AuthResponse responseTest = new AuthResponse
                    {
                        GlobalResult = new GlobalResult { Result = 0 },
                        Domain = this.m_TestGuid,
                        Token = authRequest.Token,
                        User = this.m_TestGuid,
                    };

                    return responseTest;
                }
            }
            finally
            {
                // Stops the timer started at the top with the same tid-suffixed key.
                TimePerformance.GetInstance.Stop("AuthenticateAsync0" + tid);
            }
        }

        /// <summary>
        /// Allows to impersonate some User to selected one - prerequisite is to have permission for selected User (Right for "ImpersonateUser") for Logged User
        /// </summary>
        /// <param name="authRequest"></param>
        /// <param name="debugDiagnostic"></param>
        /// <returns></returns>
        public async Task<AuthImpersonResponse> AuthenticateImpersonAsync(AuthImpersonRequest authRequest, DebugDiagnostic debugDiagnostic)
        {
            // Uses its own permission context, so impersonation rules differ from plain login even
            // though the permission type is also AUTH.
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.AuthenticateImperson;

            //if StatServer testing, then provide simple response
            if (!m_IsTestWithoutLogicAndDB)
            {
                // The trailing flags are false, false, true, false. In the order noted for
                // AuthenticateAsync, this turns on only the check that the user has the specified
                // domain.
                return await EngineExtensions.BaseResponseCreator(authRequest, Logger, permissionCtx, debugDiagnostic,
                    async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                    {
                        // UserToImpersonate is validated as non-null and non-empty before any
                        // authentication work, so a missing target fails without calling the
                        // provider.
                        EngineExtensions.CheckInputValue(req.UserToImpersonate, nameof(req.UserToImpersonate), EngineExtensions.CheckInputsNotNullOrEmtyPredicate);

                        PermissionDataKeys.PermissionTypes permissionType = PermissionDataKeys.PermissionTypes.AUTH;
                        auditMessageCtx.PermType = permissionType;

                        AuthInfo authInfo = (await EngineExtensions.CheckBaseInputsGetAuthUserAsync(req, Logger,
                            permissionCtx, null, auditMessageCtx, false, false)).Item2;

                        try
                        {
                            // The provider authenticates the caller and also resolves the target,
                            // returning both User and ImpersonateUser.
                            InternalAuthImpersonResult internalAuthResult = await AuthProvider.GetInstance().AuthenticateImpersonAsync(authInfo, req.UserToImpersonate, auditMessageCtx);
                            auditMessageCtx.AuthUser = internalAuthResult.User;
                            // The target's name is stored before the permission check. A denial is
                            // then audited with the target, and the catch appends the auth data
                            // after a "; " separator.
                            auditMessageCtx.Message = string.Format(";ImpersonateUser={0}", internalAuthResult.ImpersonateUser.UserInfoBaseData.FullyQualifiedName);

                            //the authUser can impersonate to ImpersonateUser User
                            if (!PermissionManager.IsPermitedToImpersonate(internalAuthResult.User, internalAuthResult.ImpersonateUser, permissionType, permissionCtx))
                            {
                                // On denial, both users' key-value data is logged as JSON on
                                // separate lines together with the permission type and context.
                                Logger.LogError(string.Format("ImpersonateUser NO_DATA_RIGHT: {0}User={1};{0}ImpersonateUser={2};{0}permissionType={3};{0}permissionCtx={4}",
                                    Environment.NewLine,
                                    JsonConvert.SerializeObject(internalAuthResult.User.GetKVData(false)),
                                    JsonConvert.SerializeObject(internalAuthResult.ImpersonateUser.GetKVData(false)),
                                    permissionType, 
                                    permissionCtx));

                                // Denial of impersonation uses USR_NO_DATA_RIGHT, which keeps it
                                // distinct from USR_NO_RIGHT thrown for failed authentication.
                                // Note that this check runs before IsSuccess is examined.
                                throw new DomainException(DomainExceptionType.USR_NO_DATA_RIGHT,
                                    "User hasn't right for impersonate user");
                            }

                            AuthImpersonResponse response = new AuthImpersonResponse();

                            if (internalAuthResult.IsSuccess)
                            {
                                // The token comes from the provider result, but User and Domain
                                // come from ImpersonateUser, so the client acts as the
                                // impersonated user.
                                response.Token = internalAuthResult.Token.Token;
                                response.User = internalAuthResult.ImpersonateUser.Guid.Value;

                                response.Domain = internalAuthResult.ImpersonateUser.OwnerContext_Domain;

                                // As in AuthenticateAsync, the change-after-first-login state is
                                // reported through GlobalResult while the token is still returned.
                                if (internalAuthResult.IsChangeAfter1stLogin)
                                {
                                    response.GlobalResult = new GlobalResult { Result = (uint)DomainExceptionType.CHANGE_AFTER_1ST_LOGIN };
                                }
                            }
                            else
                            {
                                throw new DomainException(DomainExceptionType.USR_NO_RIGHT);
                            }
                            return response;
                        }
                        catch
                        {
                            //Save authentication data to log message, but not in case of success authentication
                            auditMessageCtx.Message += (string.IsNullOrEmpty(auditMessageCtx.Message) ? "" : "; ") 
                                + AuthProvider.GetInstance().GetAuthDataAsStringWithoutPassword(authInfo, auditMessageCtx).Result;
                            // Rethrows unchanged once the audit message has the auth data appended
                            // to any impersonation text already set.
                            throw;
                        }

                    },
                    false,
                    false,
                    true,
                    false);
            }
            else
            {
                // Same optional blocking delay as the other test branches.
                if (m_TestWithoutLogicAndDB_ThreadSleep > 0)
                {
                    System.Threading.Thread.Sleep(m_TestWithoutLogicAndDB_ThreadSleep);
                }

                // Test response: m_TestGuid for domain and user, plus the request token echoed
                // back.
                AuthImpersonResponse responseTest = new AuthImpersonResponse
                {
                    GlobalResult = new GlobalResult { Result = 0 },
                    Domain = this.m_TestGuid,
                    Token = authRequest.Token,
                    User = this.m_TestGuid,
                };

                return responseTest;
            }

        }

        /// <summary>
        /// Invalidates the request's token through AuthProvider and returns an empty
        /// LogoutResponse; test mode returns Result 0 without touching any token.
        /// </summary>
        public async Task<LogoutResponse> LogoutAsync(LogoutRequest logoutRequest, DebugDiagnostic debugDiagnostic)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.Logout;

            if (!m_IsTestWithoutLogicAndDB)
            {
                // Only two flags are passed here: the notification-id repeat check is on and the
                // expiry check is off.
                return await EngineExtensions.BaseResponseCreator(logoutRequest, Logger, permissionCtx, debugDiagnostic,
                    async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                    {
                        PermissionDataKeys.PermissionTypes permissionType = PermissionDataKeys.PermissionTypes.LOGOUT;
                        LogoutResponse resp = new LogoutResponse();

                        auditMessageCtx.PermType = permissionType;

                        // A null or empty token skips the provider call, yet the method still
                        // returns an empty response as if logout had run.
                        if (!string.IsNullOrEmpty(req.Token))
                        {
                            await AuthProvider.GetInstance().LogoutAsync(req.Token, auditMessageCtx);
                        }

                        return resp;
                    },
                    true
                ,
                    false  //Dont check that NotificationId is not expired
                    );
            }
            else
            {
                // Same optional blocking delay as the other test branches.
                if (m_TestWithoutLogicAndDB_ThreadSleep > 0)
                {
                    System.Threading.Thread.Sleep(m_TestWithoutLogicAndDB_ThreadSleep);
                }

                LogoutResponse responseTest = new LogoutResponse
                {
                    GlobalResult = new GlobalResult { Result = 0 },
                };

                return responseTest;

            }
        }

        #endregion


        #region GetTokenInfo

        /// <summary>
        /// Shared body of GetTokenInfoAsync and GetBatchTokenInfoAsync. It resolves the
        /// authenticated user through BaseResponseCreator, optionally records a mobile push token,
        /// and copies the user's base info into the response.
        /// </summary>
        private async Task<GetTokenInfoResponse> GetTokenInfoAsync_Internal(GetTokenInfoRequest getTokenInfoRequest, DebugDiagnostic debugDiagnostic)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.GetTokenInfo;
            // The notification-id repeat check is on and the expiry check is off, as in
            // LogoutAsync.
            return await EngineExtensions.BaseResponseCreator(getTokenInfoRequest, Logger, permissionCtx, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    PermissionDataKeys.PermissionTypes permissionType = PermissionDataKeys.PermissionTypes.READ;
                    auditMessageCtx.PermType = permissionType;

                    //test PushToken
                    if (!string.IsNullOrEmpty(getTokenInfoRequest.MobileDeviceInfo?.PushToken))
                    {
                        // Runs only when the outer request has a non-empty PushToken. It stores
                        // the token and vendor against the authenticated user's GUID before the
                        // response is built.
                        await AuthProvider.GetInstance().UpdateUserMobileDevicePushTokenVendorAsync(authUser.Guid.Value,
                            getTokenInfoRequest.MobileDeviceInfo.PushToken, getTokenInfoRequest.MobileDeviceInfo.PushTokenVendor,
                            auditMessageCtx);
                    }

                    GetTokenInfoResponse resp = new GetTokenInfoResponse();
                    // SetUserBaseInfo fills the response from authUser, the user
                    // BaseResponseCreator resolved from the request.
                    resp.SetUserBaseInfo(authUser);
                    return resp;
                },
                true
            ,
                false  //Dont check that NotificationId is not expired
                );
        }

        public async Task<GetTokenInfoResponse> GetTokenInfoAsync(GetTokenInfoRequest getTokenInfoRequest, DebugDiagnostic debugDiagnostic)
        {
            // Only this single-request entry point honours test mode; the batch method goes
            // straight to the internal method.
            if (!m_IsTestWithoutLogicAndDB)
            {
                return await this.GetTokenInfoAsync_Internal(getTokenInfoRequest, debugDiagnostic);
            }
            else
            {
                if (m_TestWithoutLogicAndDB_ThreadSleep > 0)
                {
                    System.Threading.Thread.Sleep(m_TestWithoutLogicAndDB_ThreadSleep);
                }

                GetTokenInfoResponse response = new GetTokenInfoResponse
                {
                    GlobalResult = new GlobalResult { Result = 0 },
                };
                // Fake user with m_TestGuid, a fixed login, OK state and ForeignToken echoed as
                // Name, so a test can see its own input come back.
                response.SetUserBaseInfo(new UserInfoBase
                {
                    Guid = m_TestGuid,
                    UserInfoBaseData = new UserInfoBaseData
                    {
                        Guid = m_TestGuid,
                        Login = "TestLogin",
                        Name = getTokenInfoRequest.ForeignToken,
                        State = UserInfoBaseData.UserInfoBaseDataKeys_State.OK,
                    }
                });
                return response;
            }
        }

        /// <summary>
        /// Looks up each request in order through GetTokenInfoAsync_Internal. A null request array
        /// gives a null response array, and an empty array gives an empty one; for two requests,
        /// index 0 completes before index 1 starts.
        /// </summary>
        public async Task<GetBatchTokenInfoResponse> GetBatchTokenInfoAsync(GetBatchTokenInfoRequest getBatchTokenInfoRequest, DebugDiagnostic debugDiagnostic)
        {
            GetTokenInfoResponse[] getTokenInfoResponses = null;

            if (getBatchTokenInfoRequest.GetTokenInfoRequests != null)
            {
                getTokenInfoResponses = new GetTokenInfoResponse[getBatchTokenInfoRequest.GetTokenInfoRequests.Length];

                // The awaits run one after another, so responses keep request order and the total
                // time is the sum of the single lookups.
                for (int i = 0; i < getBatchTokenInfoRequest.GetTokenInfoRequests.Length; i++)
                {
                    getTokenInfoResponses[i] = await this.GetTokenInfoAsync_Internal(getBatchTokenInfoRequest.GetTokenInfoRequests[i],
                        debugDiagnostic);
                }
            }

            // Task.FromResult is already complete, so this await returns the new object at once.
            GetBatchTokenInfoResponse response = await Task.FromResult<GetBatchTokenInfoResponse>(new GetBatchTokenInfoResponse
            {
                GetTokenInfoResponses = getTokenInfoResponses
            });

            return response;
        }

        #endregion
    }
}
