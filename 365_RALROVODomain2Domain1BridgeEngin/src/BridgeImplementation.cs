/*
 * Maps an older user, group and token API onto a Domain2 service client. Each operation draws a
 * call id, builds a Domain2 request authenticated either by token or by login and password, waits
 * on the client's async call, and converts Domain2 users and groups into the older UserInfo and
 * GroupInfo shapes. Four static caches, shared by every instance, map tokens, logins and
 * persistent tokens to user identities and track revision hashes, so repeated calls avoid round
 * trips. The constructor must run before anything else: it reads app settings, waits for Domain2
 * to answer, sets thread-pool minimums, starts the stat-server client and creates the caches. The
 * CallMethodWithRatings wrappers append a line to a rotating request log and send counters and
 * timings for each API call.
 */
using RALROVO.Core.Access.Client;
using RALROVO.Core.Caching;
using RALROVO.Core.Configuration;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Auth.RfidSimple.Shared.DataModel;
using RALROVO.Domain2.Auth.UsrPwd.DS1.Shared.DataModel;
using RALROVO.Domain2.Auth.UsrPwd.Shared.DataModel;
using RALROVO.Domain2.ServerAccess;
using RALROVO.JalmeDor.Domain.Shared;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using RALROVO.StatServer.Shared;
using RALROVO.StatServer.Shared.Configuration;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GroupInfo = RALROVO.JalmeDor.Domain.Shared.RemoteAccess.GroupInfo;
using UserInfo = RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo;
using TokenInfo = RALROVO.JalmeDor.Domain.Shared.RemoteAccess.TokenInfo;
using AuthInfo = RALROVO.Domain2.Shared.DataModel.AuthInfo;
using Message = RALROVO.StatServer.Shared.Message;

namespace RALROVO.Domain2.Domain1Bridge.Engine
{
    /// <summary>
    /// Instance state is configuration and the Domain2 client. The caches and the availability
    /// flags are static, so they are shared by every instance in the process.
    /// </summary>
    public class BridgeImplementation
    {
        //DS2 Client implementation
        private readonly static object m_constructorLock = new object();
        /// <summary>
        /// App id stamped on every Domain2 request built in this class.
        /// </summary>
        private const uint DS1_BRIDGE_APP_ID = 1;
        /// <summary>
        /// Created in the constructor from the Bridge.Engine.Ds2Url setting. Every Domain2 round
        /// trip goes through it; all calls except SetMetadataAsync block the calling thread on
        /// .Result.
        /// </summary>
        private Domain2Client m_Domain2Client;

        //Caching
        // KEY : User.Guid => Tuple<userHash, revision>
        private static SimpleCache<Guid, Tuple<int, Guid>> m_UserRevisionsCache;
        // KEY : Token => User.Guid)
        private static SimpleCache<string, Guid> m_TokenUserGuidCache;
        // KEY : Token => UserId, UserName, login
        private static SimpleCache<string, Tuple<Guid, string, string>> m_PersistentTokenCache;
        // KEY : Login => User.Guid)
        private static SimpleCache<string, Guid> m_LoginToUserGuidCache;
        /// <summary>
        /// Static and volatile so that the outcome of the first instance's availability probe is
        /// visible to instances built later. Once it is true, later constructors skip the wait
        /// loop.
        /// </summary>
        private static volatile bool m_IsDS2Listen = false;
        /// <summary>
        /// Set on the first failed probe and never cleared, even if a later probe succeeds. Later
        /// constructors that see it set go to the else branch and log an error instead of probing.
        /// </summary>
        private static volatile bool m_IsDS2ListenError = false;
        /// <summary>
        /// Lifetime given to each cache entry on SetItem. Read in milliseconds from
        /// CacheElementValidity.
        /// </summary>
        private TimeSpan m_CacheElementValidity;
        /// <summary>
        /// Passed to each SimpleCache constructor. Read in milliseconds from
        /// CacheCheckElementsValidity.
        /// </summary>
        private TimeSpan m_CacheCheckElementsValidity;

        #region DS1 bridge configuration parameters
        /// <summary>
        /// Tokens that IsTokenPersistent recognises. It stays null when the setting is empty, and
        /// then no token counts as persistent.
        /// </summary>
        private string[] m_DS1PersistentTokens;
        /// <summary>
        /// One password shared by both persistent-token service accounts and by the EDITOR
        /// listings.
        /// </summary>
        private string m_DS1PersistentTokensPassword;
        /// <summary>
        /// Service-account login used for the "iis_frontend" persistent token and for GetAllUsers
        /// and GetAllGroups.
        /// </summary>
        private string m_DS1PersistentTokensUser_IisFrontend;
        /// <summary>
        /// Service-account login used for the "short_url" persistent token.
        /// </summary>
        private string m_DS1PersistentTokensUser_ShortUrl;
        /// <summary>
        /// Sent as Domain on requests that address a user by guid: SetMetadata, SetUser, and the
        /// user reads in AuthenticateUserInternal.
        /// </summary>
        private Guid m_DS2DomainGuid;
        /// <summary>
        /// Sent as Domain inside every login-and-password AuthData built here.
        /// </summary>
        private string m_DS2DomainName;
        #endregion

        #region API client requests logging
        /// <summary>
        /// Base path of the request log. When it is empty, CallMethodWithRatings skips logging.
        /// Files are named base + "." + index.
        /// </summary>
        private string m_ClientRequestsLog;
        /// <summary>
        /// Suffix of the file currently written. It runs from 0 to MaxFiles-1 and then wraps to 0.
        /// </summary>
        private uint m_ClientRequestsLogIndex;
        /// <summary>
        /// Size in bytes checked after each append. The file can therefore exceed it by the last
        /// line before rotation happens.
        /// </summary>
        private int m_ClientRequestsLogMaxLength;
        /// <summary>
        /// Number of rotating files. With 3, suffixes go 0, 1, 2 and back to 0.
        /// </summary>
        private int m_ClientRequestsLogMaxFiles;
        /// <summary>
        /// Guards the append, size check and rotation sequence in both CallMethodWithRatings
        /// variants.
        /// </summary>
        private static object m_ClientRequestsLogLock;
        /// <summary>
        /// Set while a log write is under way and cleared in finally. A caller that finds it set
        /// skips its log line instead of waiting.
        /// </summary>
        private static volatile bool m_IsClientRequestsLogLock = false;
        #endregion

        #region Testing params
        /// <summary>
        /// When true, ManageToken, GetTokenInfo and AuthenticateUser return fixed results without
        /// contacting Domain2, and the constructor skips the availability probe.
        /// </summary>
        private bool m_IsTestWithoutDS2;
        /// <summary>
        /// Milliseconds to sleep before returning a fixed test result. 0 means no delay.
        /// </summary>
        private int m_TestWithoutDS2_ThreadSleep;
        /// <summary>
        /// When true, "_" plus the call id is appended to logins, tokens and foreign tokens sent to
        /// Domain2, so every call sends a distinct value.
        /// </summary>
        private bool m_Engine_TestWithoutLogicAndDB;
        /// <summary>
        /// Enables the numbered DEBUG trace markers and the progress callbacks passed to the
        /// Domain2 client.
        /// </summary>
        private bool m_IsTest_LogTRACEDebug;
        /// <summary>
        /// When true, some requests carry the call id in MarkToLog.
        /// </summary>
        private bool m_IsTest_AdditionalLogging;
        #endregion

        /// <summary>
        /// The steps run in a fixed order: read settings, create the client, probe Domain2, set
        /// thread minimums, start ratings, and finally create the shared caches. A required key
        /// that is missing makes .Value throw, and the catch below wraps that error.
        /// </summary>
        public BridgeImplementation()
        {
            // Reads the config file of the running executable. All settings below come from its
            // appSettings section.
            Configuration oConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            try
            {
                // call ids are drawn for every API call; the identifier reads its settings from Init
                CallIdentifier.GetInstance.Init(null, new Shared.Config.CallIdentifierConfig());

                #region Cache init
                // The value is in milliseconds, so "60000" gives a one-minute entry life.
                // int.Parse throws if the key's value is not an integer.
                m_CacheElementValidity = new TimeSpan(0, 0, 0, 0, int.Parse(oConfig.AppSettings.Settings["CacheElementValidity"].Value));
                m_CacheCheckElementsValidity = new TimeSpan(0, 0, 0, 0, int.Parse(oConfig.AppSettings.Settings["CacheCheckElementsValidity"].Value));
                #endregion

                #region Domain2Client init
                // The value must be an absolute URI, or the Uri constructor throws.
                m_Domain2Client = new Domain2Client(new Uri(oConfig.AppSettings.Settings["Bridge.Engine.Ds2Url"].Value));
                #endregion

                #region DS1 bridge configuration parameters init

                m_DS1PersistentTokensPassword = oConfig.AppSettings.Settings["Bridge.Engine.PersistentTokens.DS2Passsword"].Value;
                m_DS1PersistentTokensUser_IisFrontend = oConfig.AppSettings.Settings["Bridge.Engine.PersistentTokens.DS2User.IisFrontend"].Value;
                m_DS1PersistentTokensUser_ShortUrl = oConfig.AppSettings.Settings["Bridge.Engine.PersistentTokens.DS2User.ShortUrl"].Value;
                // A value that is not a valid guid string makes the Guid constructor throw.
                m_DS2DomainGuid = new Guid(oConfig.AppSettings.Settings["Bridge.Engine.DS2DomainGuid"].Value);
                m_DS2DomainName = oConfig.AppSettings.Settings["Bridge.Engine.DS2DomainName"].Value;
                #endregion

                #region API client requests logging init
                m_ClientRequestsLog = oConfig.AppSettings.Settings["Bridge.Engine.ClientRequestsLog"].Value;
                m_ClientRequestsLogMaxLength = int.Parse(oConfig.AppSettings.Settings["Bridge.Engine.ClientRequestsLogMaxLength"].Value);
                m_ClientRequestsLogMaxFiles = int.Parse(oConfig.AppSettings.Settings["Bridge.Engine.ClientRequestsLogMaxFiles"].Value);
                // Every new instance restarts log rotation at file .0.
                m_ClientRequestsLogIndex = 0;
                m_ClientRequestsLogLock = new object();
                #endregion

                #region CFG - Persistent tokens init

                // An empty value leaves m_DS1PersistentTokens null. A missing key throws like the
                // other required settings.
                string strPersistentTokens = oConfig.AppSettings.Settings["Bridge.Engine.PersistentTokens"].Value;
                if (!string.IsNullOrEmpty(strPersistentTokens))
                {
                    // For example, "iis_frontend,short_url" gives two entries. Entries are not
                    // trimmed, so a space after a comma becomes part of the token.
                    m_DS1PersistentTokens = strPersistentTokens.Split(new char[] { ',' });
                }
                #endregion

                #region Testing DS2 availability
                m_IsTestWithoutDS2 = false;
                m_TestWithoutDS2_ThreadSleep = 0;
                // The test keys are optional. If a key is absent, its default stays. If a value
                // cannot be parsed, TryParse sets the field to false.
                if (oConfig.AppSettings.Settings["TestWithoutDS2"] != null)
                {
                    bool.TryParse(oConfig.AppSettings.Settings["TestWithoutDS2"].Value, out m_IsTestWithoutDS2);
                    if (oConfig.AppSettings.Settings["TestWithoutDS2.ThreadSleep"] != null)
                    {
                        // Read only when TestWithoutDS2 is present. A non-numeric value throws and
                        // aborts construction.
                        m_TestWithoutDS2_ThreadSleep = int.Parse(oConfig.AppSettings.Settings["TestWithoutDS2.ThreadSleep"].Value);
                    }
                }

                if (oConfig.AppSettings.Settings["Engine.TestWithoutLogicAndDB"] != null)
                {
                    bool.TryParse(oConfig.AppSettings.Settings["Engine.TestWithoutLogicAndDB"].Value, out m_Engine_TestWithoutLogicAndDB);
                }

                if (oConfig.AppSettings.Settings["Test_AdditionalLogging"] != null)
                {
                    bool.TryParse(oConfig.AppSettings.Settings["Test_AdditionalLogging"].Value, out m_IsTest_AdditionalLogging);
                }

                if (oConfig.AppSettings.Settings["Test_LogTRACEDebug"] != null)
                {
                    bool.TryParse(oConfig.AppSettings.Settings["Test_LogTRACEDebug"].Value, out m_IsTest_LogTRACEDebug);
                }
                #endregion

                if (!m_IsTestWithoutDS2)
                {
                    #region DS2 service listening state test
                    // Probes only while neither flag is set: the first instance, or any later one
                    // after a success with no earlier failure.
                    if (!m_IsDS2Listen && !m_IsDS2ListenError)
                    {
                        // The wait counter grows by 2000 ms after each failed probe. The loop
                        // continues while it is at most 60000, so 31 failed probes (about 62 s of
                        // sleep) end the loop.
                        int nWaitMillisec = 0;
                        do
                        {
                            if (!m_Domain2Client.CheckServerListens())
                            {
                                m_IsDS2ListenError = true;
                                BridgeTraceSource.Engine.TraceEvent(TraceEventType.Warning, Thread.CurrentThread.ManagedThreadId, " >> RALROVO.Domain2.Domain1Bridge is waiting for Domain2 service ... ");

                                Thread.Sleep(2000);
                                nWaitMillisec += 2000;
                                // In a do-while, continue jumps to the while condition, so the
                                // loop keeps probing until the time limit.
                                continue;
                            }
                            else
                            {
                                m_IsDS2Listen = true;
                            }

                            // Reached only after a successful probe.
                            break;
                        }
                        while (nWaitMillisec <= 60 * 1000);
                        if (!m_IsDS2Listen)
                        {
                            // Thrown inside the try block, so the catch below wraps it with the
                            // CFG message.
                            throw new Exception("RALROVO.Domain2.Domain1Bridge can't create connection to Domain2 service. Operation timeout.");
                        }
                    }
                    else if (m_IsDS2ListenError)
                    {
                        // No exception here: construction continues even though Domain2 was found
                        // unavailable before.
                        BridgeTraceSource.Engine.TraceEvent(TraceEventType.Error, Thread.CurrentThread.ManagedThreadId, " >> RALROVO.Domain2.Domain1Bridge: DS2 service not available.");
                    }
                    #endregion
                }

                #region Engine threads configuration init
                var engThreads = oConfig.AppSettings.Settings["Bridge.Engine.MinWorkerThreads"];
                var engComplThreads = oConfig.AppSettings.Settings["Bridge.Engine.MinCompletitionPortThreads"];
                if (engThreads != null && engComplThreads != null)
                {
                    // Changes the process-wide thread-pool minimums. Applied only when both keys
                    // exist, and int.Parse throws on a non-numeric value.
                    ThreadPool.SetMinThreads(int.Parse(engThreads.Value), int.Parse(engComplThreads.Value));
                }
                #endregion

                #region Ratings store init
                // Throws DomainException on a bad stat-server setting, which the catch below wraps
                // like any other failure.
                InitializeRatingsStore();
                #endregion
            }
            catch (Exception ex)
            {
                // Every failure above, including the Domain2 timeout, reaches the caller as this
                // exception with the original as InnerException.
                throw new Exception("Error during BridgeImplementation init (Domain2Client instance) - check CFG parameters", ex);
            }

            // The caches are static. The lock keeps two concurrent constructors from each creating
            // one, so only the first instance's CacheCheckElementsValidity is used.
            lock (m_constructorLock)
            {
                // Only a null cache is replaced, so entries already cached survive when later
                // instances are constructed.
                var usrRevCache = m_UserRevisionsCache;
                if (usrRevCache == null)
                {
                    m_UserRevisionsCache = new SimpleCache<Guid, Tuple<int, Guid>>(m_CacheCheckElementsValidity);
                }

                var tokenUsrGuidCache = m_TokenUserGuidCache;
                if (tokenUsrGuidCache == null)
                {
                    m_TokenUserGuidCache = new SimpleCache<string, Guid>(m_CacheCheckElementsValidity);
                }

                var persistentTokenCache = m_PersistentTokenCache;
                if (persistentTokenCache == null)
                {
                    m_PersistentTokenCache = new SimpleCache<string, Tuple<Guid, string, string>>(m_CacheCheckElementsValidity);
                }

                var loginToUsrGuidCache = m_LoginToUserGuidCache;
                if (loginToUsrGuidCache == null)
                {
                    m_LoginToUserGuidCache = new SimpleCache<string, Guid>(m_CacheCheckElementsValidity);
                }
            }
        }

        #region EDITOR methods

        /// <summary>
        /// Logs in as the iis-frontend service account, lists users, and logs out. On a non-OK
        /// result it returns an empty list after tracing; on any exception, including a failed
        /// login or logout, it returns null.
        /// </summary>
        public List<UserInfo> GetAllUsers()
        {
            var callId = CallIdentifier.GetInstance.GetRandomString();

            TraceInfo($"Domain1Bridge EDITOR Method called: GetAllUsers, {callId}");

            var users = new List<UserInfo>();
            try
            {
                // The token it returns is owned by this method and is released by LogoutToken
                // below.
                var authResp = this.GetTokenForUserPwdInternal(m_DS1PersistentTokensUser_IisFrontend, m_DS1PersistentTokensPassword, callId);

                var GetUserBaseInfoRequest = new GetUserBaseInfoRequest
                {
                    AppId = DS1_BRIDGE_APP_ID,
                    Token = authResp.Token,
                    Domain = authResp.Domain,
                };

                var getUsrResp = m_Domain2Client.GetUserBaseInfoAsync(GetUserBaseInfoRequest).Result;
                // USR_PART_DATA_RIGHT is accepted as success, so a response holding only the
                // fields the account may read still yields users.
                if (getUsrResp.GlobalResult != null && (getUsrResp.GlobalResult.Result == (uint)DomainExceptionType.OK
                    || getUsrResp.GlobalResult.Result == (uint)DomainExceptionType.USR_PART_DATA_RIGHT))
                {
                    foreach (var usr in getUsrResp.GetUserInfo())
                    {
                        // Users without base data or detail data keep UserInfo's default Name,
                        // Description, phone and mail.
                        users.Add(this.ConvertDS2UserToDS1USer(usr));
                    }
                }
                else
                {
                    TraceError(" >> RALROVO.Domain2.Domain1Bridge EDITOR GetUserBaseInfo failed({3}): user={0}, Result={1}({2})", authResp.User, getUsrResp.GlobalResult.Result, getUsrResp.GlobalResult.ResultStr, callId);
                }

                // Runs after a successful listing too. A logout failure throws, which turns the
                // whole result into null.
                this.LogoutToken(authResp.Token, callId);

                TraceInfo($" >> OK, {callId}");
                return users;
            }
            catch (Exception ex)
            {
                TraceError(" >> RALROVO.Domain2.Domain1Bridge EDITOR Server Exception({1}): {0}", ex.ToString(), callId);
                return null;
            }
        }

        /// <summary>
        /// Groups are keyed by guid. When includeMembers is set, a second call fetches every user
        /// with only their group guids, and each user is added to each group it lists. Returns null
        /// on any exception.
        /// </summary>
        public IList<GroupInfo> GetAllGroups(bool includeMembers)
        {
            var callId = CallIdentifier.GetInstance.GetRandomString();

            TraceInfo($"Domain1Bridge EDITOR Method called: GetAllGroups, {callId}");

            var grps = new Dictionary<Guid, GroupInfo>();
            try
            {
                var authResp = this.GetTokenForUserPwdInternal(m_DS1PersistentTokensUser_IisFrontend, m_DS1PersistentTokensPassword, callId);

                var GetGroupInfoRequest = new GetGroupInfoRequest
                {
                    AppId = DS1_BRIDGE_APP_ID,
                    Token = authResp.Token,
                    Domain = authResp.Domain,
                };

                var getGrpResp = m_Domain2Client.GetGroupInfoAsync(GetGroupInfoRequest).Result;
                if (getGrpResp.GlobalResult != null && (getGrpResp.GlobalResult.Result == (uint)DomainExceptionType.OK
                    || getGrpResp.GlobalResult.Result == (uint)DomainExceptionType.USR_PART_DATA_RIGHT))
                {
                    foreach (var grp in getGrpResp.GetGroupInfo())
                    {
                        var u = this.ConvertDS2GroupToDS1Group(grp);
                        // Members is set to an empty list even when includeMembers is false, so
                        // returned groups never have null Members.
                        u.Members = new List<UserInfo>();
                        // Dictionary.Add throws on a duplicate guid, and .Value throws on a null
                        // guid. Either makes the method return null.
                        grps.Add(grp.Guid.Value, u);
                    }
                }
                else
                {
                    TraceError(" >> RALROVO.Domain2.Domain1Bridge EDITOR GetGroupInfoAsync failed({3}): user={0}, Result={1}({2})", authResp.User, getGrpResp.GlobalResult.Result, getGrpResp.GlobalResult.ResultStr, callId);
                }

                if (includeMembers)
                {
                    // IncludingGroupGuidsOnly asks only for group guids, which is all the
                    // dictionary lookup below needs.
                    var getUsrResp = m_Domain2Client.GetUserFullInfoAsync(new GetUserFullInfoRequest
                    {
                        AppId = DS1_BRIDGE_APP_ID,
                        Token = authResp.Token,
                        Domain = authResp.Domain,
                        IncludingGroupInfo = true,
                        IncludingGroupGuidsOnly = true,
                    }, null).Result;

                    if (getUsrResp.GlobalResult != null && (getUsrResp.GlobalResult.Result == (uint)DomainExceptionType.OK
                        || getUsrResp.GlobalResult.Result == (uint)DomainExceptionType.USR_PART_DATA_RIGHT))
                    {
                        foreach (var usrInfo in getUsrResp.GetUserInfoFull())
                        {
                            if (usrInfo.GroupInfo != null && usrInfo.UserInfoBase != null)
                            {
                                var u = this.ConvertDS2UserToDS1USer(usrInfo.UserInfoBase);
                                foreach (var grpInfo in usrInfo.GroupInfo)
                                {
                                    // The indexer throws KeyNotFoundException if a user lists a
                                    // group absent from the first response, and the method then
                                    // returns null. The same UserInfo instance is shared by all of
                                    // that user's groups.
                                    grps[grpInfo.Guid.Value].Members.Add(u);
                                }
                            }
                        }
                    }
                    else
                    {
                        TraceError(" >> RALROVO.Domain2.Domain1Bridge EDITOR GetUserFullInfo failed({3}): user={0}, Result={1}({2})", authResp.User, getUsrResp.GlobalResult.Result, getUsrResp.GlobalResult.ResultStr, callId);
                    }
                }

                this.LogoutToken(authResp.Token, callId);

                TraceInfo($" >> OK, {callId}");
                // The array order follows the dictionary's enumeration, not any sort.
                return grps.Values.ToArray();
            }
            catch (Exception ex)
            {
                TraceError(" >> RALROVO.Domain2.Domain1Bridge EDITOR Server Exception({1}): {0}", ex.ToString(), callId);
                return null;
            }
        }

        #endregion

        #region Logging and performance utilities

        /// <summary>
        /// String.Format fills {0}-style placeholders from parameters. Any other brace in the
        /// message text makes String.Format throw FormatException.
        /// </summary>
        void TraceError(string message, params object[] parameters)
        {
            BridgeTraceSource.Engine.TraceEvent(TraceEventType.Error, Thread.CurrentThread.ManagedThreadId, String.Format($"{message}", parameters));
        }

        void TraceInfo(string message, params object[] parameters)
        {
            BridgeTraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, String.Format($"{message}", parameters));
        }

        /// <summary>
        /// The token value is never written to logs, only whether it was present.
        /// </summary>
        private static string MaskToken(string token)
        {
            return string.IsNullOrEmpty(token) ? "EMPTY" : "***";
        }

        #endregion

        #region Model utils

        /// <summary>
        /// .Value throws if the Domain2 user has no guid. Only Phone and Mail are copied, into
        /// TelephoneNumber1 and Email1; null strings become empty strings.
        /// </summary>
        private UserInfo ConvertDS2UserToDS1USer(UserInfoBase ds2User)
        {
            var u = new UserInfo() { Id = ds2User.Guid.Value };

            if (ds2User.UserInfoBaseData != null)
            {
                u.Name = ds2User.UserInfoBaseData.Login ?? string.Empty;
                u.Description = ds2User.UserInfoBaseData.Description ?? string.Empty;
            }

            if (ds2User.UserInfoDetail != null)
            {
                u.TelephoneNumber1 = ds2User.UserInfoDetail.Phone ?? string.Empty;
                u.Email1 = ds2User.UserInfoDetail.Mail ?? string.Empty;
            }
            return u;
        }

        /// <summary>
        /// .Value throws if the group has no guid. Without GroupDetail, Name and Description keep
        /// GroupInfo's defaults.
        /// </summary>
        private GroupInfo ConvertDS2GroupToDS1Group(Shared.DataModel.GroupInfo ds2Group)
        {
            var g = new GroupInfo() { Id = ds2Group.Guid.Value };

            if (ds2Group.GroupDetail != null)
            {
                g.Name = ds2Group.GroupDetail.Name ?? string.Empty;
                g.Description = ds2Group.GroupDetail.Description ?? string.Empty;
            }
            return g;
        }

        #endregion

        #region API implementation

        /// <summary>
        /// Register authenticates the user with DS1-style auth carrying the caller's token id and
        /// lifetime, then caches the token's user guid. Unregister logs out and blanks the cache
        /// entry. Any other operation value falls through and reports Ok=true without doing
        /// anything.
        /// </summary>
        internal ManageTokenResult ManageToken(string name, string password, ManageTokenOperation operation, TokenInfo tokenInfo)
        {
            var callId = CallIdentifier.GetInstance.GetRandomString();

            TraceInfo("Domain1Bridge Method called: ManageToken({1}): login={0}", name, callId);

            if (!m_IsTestWithoutDS2)
            {
                try
                {
                    switch (operation)
                    {
                        case ManageTokenOperation.Register:
                            {
                                // The expiry must lie in the future; an expiry equal to now is
                                // rejected too.
                                if (tokenInfo.Expiration <= DateTime.UtcNow)
                                {
                                    throw new Exception($"TokenInfo.Expiration mut be greater then DateTime.UtcNow, {callId}");
                                }

                                var authReq = new AuthRequest()
                                {
                                    AppId = DS1_BRIDGE_APP_ID,
                                    Token = null
                                };
                                // Validity is the whole seconds left: an expiry 90.7 s ahead gives
                                // 90. ValidityShift converts RenewOnTokenAuth, so 5 minutes gives
                                // 300. Convert.ToInt32 throws beyond about 68 years.
                                authReq.SetAuthInfo(new AuthInfo
                                {
                                    Type = AuthInfo.AuthInfoKeys_Type.USR_PWD_DS1,
                                    AuthData = new AuthDataDS1
                                    {
                                        Login = name + (m_Engine_TestWithoutLogicAndDB ? "_" + callId : ""),
                                        Password = password,
                                        Token = tokenInfo.Id,
                                        Validity = Convert.ToInt32(Math.Floor((tokenInfo.Expiration - DateTime.UtcNow).TotalSeconds)),
                                        ValidityShift = Convert.ToInt32(Math.Floor(tokenInfo.RenewOnTokenAuth.TotalSeconds))
                                    }
                                });

                                if (m_IsTest_AdditionalLogging)
                                {
                                    // Tags the request with the call id so Domain2-side logs can
                                    // be matched with this call.
                                    authReq.MarkToLog = callId;
                                }

                                // Blocks the current thread until Domain2 answers.
                                var authResp = m_Domain2Client.AuthenticateAsync(authReq).Result;
                                if (authResp.GlobalResult == null || authResp.GlobalResult.Result != (uint)DomainExceptionType.OK)
                                {
                                    throw new Exception($"Auth failed({callId}): login={name}, Result={authResp.GlobalResult.Result}({authResp.GlobalResult.ResultStr})");
                                }

                                // Caches the returned user under the caller's token id, so a later
                                // AuthenticateToken skips its GetTokenInfo round trip until the
                                // entry expires.
                                m_TokenUserGuidCache.SetItem(tokenInfo.Id, authResp.User, m_CacheElementValidity, true);
                            }
                            break;

                        case ManageTokenOperation.Unregister:
                            // If logout throws, the cache entry is left as it was and the result
                            // is Ok=false.
                            LogoutToken(tokenInfo.Id, callId);
                            // Guid.Empty with zero validity makes the next lookup of this token
                            // count as a miss.
                            m_TokenUserGuidCache.SetItem(tokenInfo.Id, Guid.Empty, TimeSpan.Zero, true);
                            break;
                    }

                    TraceInfo($" >> OK, {callId}");
                    return new ManageTokenResult { Ok = true };
                }
                catch (Exception ex)
                {
                    TraceError(" >> RALROVO.Domain2.Domain1Bridge Server Exception({1}): {0}", ex.ToString(), callId);
                    return new ManageTokenResult { Ok = false };
                }
            }
            else
            {
                // Test mode: no Domain2 call, only the optional delay.
                if (m_TestWithoutDS2_ThreadSleep > 0)
                {
                    Thread.Sleep(m_TestWithoutDS2_ThreadSleep);
                }
                return new ManageTokenResult { Ok = true };
            }
        }

        /// <summary>
        /// Persistent tokens go through the cached service-account path. Other tokens are resolved
        /// to a user guid and read with metadata. Any exception gives a result with null User and
        /// Groups.
        /// </summary>
        internal AuthenticateTokenResult AuthenticateToken(string tokenId, bool fillGroups, string[] tokenMetadataApps, out string login)
        {
            var callId = CallIdentifier.GetInstance.GetRandomString();

            TraceInfo("Domain1Bridge Method called: AuthenticateToken({1}): token={0}", MaskToken(tokenId), callId);

            // Assigned first so the out parameter has a value even when an exception is caught
            // below.
            login = string.Empty;

            try
            {
                if (this.IsTokenPersistent(tokenId))
                {
                    if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 1, {callId}");
                    var res = this.AuthenticatePersistentTokenInternal(tokenId, out login, callId);
                    if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 1.1, {callId}");

                    TraceInfo($" >> OK, {callId}");
                    return res;
                }

                if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 1.2, {callId}");
                // fillMetadata is true, so TokenMetadata carries the user's application, key and
                // value items. revId comes from the revision cache.
                var user = this.AuthenticateUserInternal(new ServerCredentials(tokenId), fillGroups, true, false, out List<GroupInfo> userGroups, out List<TokenMetadataItem> metadata, out List<AuthInfo> authInfo, out Guid revId, out login, callId);
                // AuthenticateUserInternal returns null when Domain2 gave no user or no base data.
                // That case becomes an exception here, so the caller gets the null result.
                if (user == null)
                {
                    throw new Exception($"userInfo is null, probably user authentication problem, {callId}");
                }
                if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 1.3, {callId}");

                TraceInfo($" >> OK, {callId}");
                return new AuthenticateTokenResult { User = user, Groups = userGroups, TokenMetadata = metadata, RevisionHash = revId };
            }
            catch (Exception ex)
            {
                TraceError(" >> RALROVO.Domain2.Domain1Bridge Server Exception({1}): {0}", ex.ToString(), callId);
                return new AuthenticateTokenResult { User = null, Groups = null };
            }
        }

        /// <summary>
        /// When isSelfTokenInfo is false, the caller authenticates with login and password and asks
        /// about foreignToken. When it is true, foreignToken is both the auth token and the token
        /// asked about. Either way the login is returned.
        /// </summary>
        internal GetTokenInfoResult GetTokenInfo(string name, string password, string foreignToken, bool isSelfTokenInfo)
        {
            var callId = CallIdentifier.GetInstance.GetRandomString();
            
            TraceInfo("Domain1Bridge Method called: GetTokenInfo({2}): user={0}, token={1}", name, MaskToken(foreignToken), callId);

            if (!m_IsTestWithoutDS2)
            {
                try
                {
                    GetTokenInfoRequest tokInfoReq = null;

                    if (!isSelfTokenInfo)
                    {
                        tokInfoReq = new GetTokenInfoRequest
                        {
                            AppId = DS1_BRIDGE_APP_ID,
                        };

                        tokInfoReq.SetAuthInfo(new AuthInfo
                        {
                            Type = AuthInfo.AuthInfoKeys_Type.USR_PWD,
                            AuthData = new AuthData
                            {
                                Login = name + (m_Engine_TestWithoutLogicAndDB ? "_" + callId : ""),
                                Password = password,
                                Domain = m_DS2DomainName
                            }
                        });

                        // In test mode the suffix is added to the subject token as well.
                        tokInfoReq.ForeignToken = foreignToken + (m_Engine_TestWithoutLogicAndDB ? "_" + callId : "");
                    }
                    else
                    {
                        tokInfoReq = new GetTokenInfoRequest
                        {
                            AppId = DS1_BRIDGE_APP_ID,
                            Token = foreignToken,
                        };

                        tokInfoReq.ForeignToken = foreignToken + (m_Engine_TestWithoutLogicAndDB ? "_" + callId : "");
                    }

                    if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 2, {callId}");
                    if (m_IsTest_AdditionalLogging)
                    {
                        tokInfoReq.MarkToLog = callId;
                    }
                    GetTokenInfoResponse tokInfoResp;
                    if (m_IsTest_LogTRACEDebug)
                    {
                        // The callback lets the client report progress steps as DEBUG trace lines
                        // tagged with this call id.
                        tokInfoResp = m_Domain2Client.GetTokenInfoAsync(tokInfoReq, (s) => TraceInfo($"DEBUG {s}, {callId}")).Result;
                    }
                    else
                    {
                        tokInfoResp = m_Domain2Client.GetTokenInfoAsync(tokInfoReq, null).Result;
                    }
                    if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 2.1, {callId}");
                    // Only a plain OK is accepted here. USR_PART_DATA_RIGHT counts as failure,
                    // unlike in the user reads.
                    if (tokInfoResp.GlobalResult == null || tokInfoResp.GlobalResult.Result != (uint)DomainExceptionType.OK)
                    {
                        throw new Exception($"Get token info failed({callId}): token={MaskToken(foreignToken)}, Result={tokInfoResp.GlobalResult.Result}({tokInfoResp.GlobalResult.ResultStr})");
                    }

                    var userBaseInfo = tokInfoResp.GetUserBaseInfo();
                    // A user without base data has no login to return, so this counts as a
                    // failure.
                    if (userBaseInfo == null || userBaseInfo.UserInfoBaseData == null)
                    {
                        throw new Exception($"Get token info failed: data about user missing, {callId}");
                    }

                    TraceInfo($" >> OK, {callId}");
                    // UserName carries the login as well; no separate display name is read.
                    return new GetTokenInfoResult { Login = userBaseInfo.UserInfoBaseData.Login, UserName = userBaseInfo.UserInfoBaseData.Login };
                }
                catch (Exception ex)
                {
                    TraceError(" >> RALROVO.Domain2.Domain1Bridge Server Exception({1}): {0}", ex.ToString(), callId);
                    // On failure both fields are null. RegisterTokenForRfidAuthentication passes
                    // this on as a null Login.
                    return new GetTokenInfoResult { Login = null, UserName = null };
                }
            }
            else
            {
                if (m_TestWithoutDS2_ThreadSleep > 0)
                {
                    Thread.Sleep(m_TestWithoutDS2_ThreadSleep);
                }
                // Fixed values used in TestWithoutDS2 mode.
                return new GetTokenInfoResult { Login = "TestLogin", UserName = "TestUsername" };
            }
        }

        /// <summary>
        /// A cache hit returns at once. On a miss (Guid.Empty), the token authenticates itself in a
        /// GetTokenInfo request about itself, and the resulting guid is cached. A non-OK result or
        /// a missing user guid throws.
        /// </summary>
        private Guid GetUserGuidFromTokenInternal(string tokenId, string callId)
        {
            if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 5, {callId}");
            var usrGuid = m_TokenUserGuidCache.GetItem(tokenId);
            if (usrGuid == Guid.Empty)
            {
                if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 5.1, {callId}");
                var tokInfoReq = new GetTokenInfoRequest
                {
                    AppId = DS1_BRIDGE_APP_ID,
                    Token = tokenId,
                    ForeignToken = tokenId
                };

                var tokInfoResp = m_Domain2Client.GetTokenInfoAsync(tokInfoReq, null).Result;
                if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 5.2, {callId}");

                if (tokInfoResp.GlobalResult == null || tokInfoResp.GlobalResult.Result != (uint)DomainExceptionType.OK)
                {
                    throw new Exception($"Get token info failed({callId}): token={MaskToken(tokenId)}, Result={tokInfoResp.GlobalResult.Result}({tokInfoResp.GlobalResult.ResultStr})");
                }

                var userBaseInfo = tokInfoResp.GetUserBaseInfo();
                if (userBaseInfo == null || userBaseInfo.Guid == null)
                {
                    throw new Exception($"Get token info failed: data about user missing, {callId}");
                }

                usrGuid = userBaseInfo.Guid.Value;
                m_TokenUserGuidCache.SetItem(tokenId, usrGuid, m_CacheElementValidity, true);
            }
            if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 5.3, {callId}");
            return usrGuid;
        }

        /// <summary>
        /// Opens a fresh Domain2 session for this login. The caller owns the returned token and
        /// must release it with LogoutToken. A non-OK result throws.
        /// </summary>
        private AuthResponse GetTokenForUserPwdInternal(string login, string password, string callId)
        {
            AuthRequest authReq = new AuthRequest()
            {
                AppId = DS1_BRIDGE_APP_ID,
                Token = null
            };
            authReq.SetAuthInfo(new AuthInfo
            {
                Type = AuthInfo.AuthInfoKeys_Type.USR_PWD,
                AuthData = new AuthData
                {
                    Login = login,
                    Password = password,
                    Domain = m_DS2DomainName
                }
            });

            var authResp = m_Domain2Client.AuthenticateAsync(authReq).Result;
            if (authResp.GlobalResult == null || authResp.GlobalResult.Result != (uint)DomainExceptionType.OK)
            {
                throw new Exception($" >> RALROVO.Domain2.Domain1Bridge Auth failed({callId}): login={login}, Result={authResp.GlobalResult.Result}({authResp.GlobalResult.ResultStr})");
            }
            return authResp;
        }

        /// <summary>
        /// Same as the login-and-password variant but authenticates with an RFID chip number. The
        /// caller owns the returned token.
        /// </summary>
        private AuthResponse GetTokenForRFIDInternal(string chipNumber, string callId)
        {
            AuthRequest authReq = new AuthRequest()
            {
                AppId = DS1_BRIDGE_APP_ID,
                Token = null
            };
            authReq.SetAuthInfo(new AuthInfo
            {
                Type = AuthInfo.AuthInfoKeys_Type.RFID_SIMPLE,
                AuthData = new AuthDataRfidSimple
                {
                    ChipNumber = chipNumber,
                }
            });

            var authResp = m_Domain2Client.AuthenticateAsync(authReq).Result;
            if (authResp.GlobalResult == null || authResp.GlobalResult.Result != (uint)DomainExceptionType.OK)
            {
                throw new Exception($" >> RALROVO.Domain2.Domain1Bridge Auth failed({callId}): login=RFID, Result={authResp.GlobalResult.Result}({authResp.GlobalResult.ResultStr})");
            }
            return authResp;
        }

        /// <summary>
        /// A non-OK result throws. Callers that log out last therefore fail the whole operation
        /// when logout fails.
        /// </summary>
        private void LogoutToken(string token, string callId)
        {
            LogoutRequest logoutReq = new LogoutRequest { AppId = DS1_BRIDGE_APP_ID, Token = token };
            var logoutResp = m_Domain2Client.LogoutAsync(logoutReq).Result;
            if (logoutResp.GlobalResult == null || logoutResp.GlobalResult.Result != (uint)DomainExceptionType.OK)
            {
                throw new Exception($" >> RALROVO.Domain2.Domain1Bridge Logout failed({callId}): token={MaskToken(token)}, Result={logoutResp.GlobalResult.Result}({logoutResp.GlobalResult.ResultStr})");
            }
        }

        /// <summary>
        /// Linear scan, ignoring case. With no configured list, every token is non-persistent.
        /// </summary>
        private bool IsTokenPersistent(string token)
        {
            if (m_DS1PersistentTokens != null)
            {
                foreach (var t in m_DS1PersistentTokens)
                {
                    if (t.Equals(token, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only these two literal names map to service accounts. Any other configured persistent
        /// token yields an empty login, which is sent to Domain2 unchanged.
        /// </summary>
        private string GetUserForPersistentToken(string token)
        {
            if ("iis_frontend".Equals(token, StringComparison.InvariantCultureIgnoreCase))
            {
                return m_DS1PersistentTokensUser_IisFrontend;
            }
            if ("short_url".Equals(token, StringComparison.InvariantCultureIgnoreCase))
            {
                return m_DS1PersistentTokensUser_ShortUrl;
            }
            return string.Empty;
        }

        /// <summary>
        /// On a cache hit, the identity is returned without contacting Domain2. On a miss, the
        /// method logs in as the mapped service account, reads its base info, logs out and caches
        /// the identity. Groups is an empty list on a hit but null on a miss, because the read does
        /// not request groups.
        /// </summary>
        private AuthenticateTokenResult AuthenticatePersistentTokenInternal(string persistentTokenId, out string login, string callId)
        {
            List<GroupInfo> userGroups = new List<GroupInfo>();

            var persistentTokenData = m_PersistentTokenCache.GetItem(persistentTokenId);
            if (persistentTokenData == null)
            {
                // login & auth
                var authResp = GetTokenForUserPwdInternal(GetUserForPersistentToken(persistentTokenId), m_DS1PersistentTokensPassword, callId);
                // get userinfo
                var user = this.AuthenticateUserInternal(new ServerCredentials(authResp.Token), false, false, false, out userGroups, out _, out _, out _, out login, callId);
                //logout
                this.LogoutToken(authResp.Token, callId);

                // Item1 is the user guid, Item2 is the converted Name (the login from base data),
                // Item3 is the login.
                persistentTokenData = new Tuple<Guid, string, string>(user.Id, user.Name, login);
                m_PersistentTokenCache.SetItem(persistentTokenId, persistentTokenData, m_CacheElementValidity, true);
            }

            if (persistentTokenData != null)
            {
                login = persistentTokenData.Item3;
                // The description is always empty for persistent-token users.
                return new AuthenticateTokenResult { User = new UserInfo(persistentTokenData.Item1, persistentTokenData.Item2, string.Empty), Groups = userGroups };
            }
            else
            {
                throw new Exception($" >> RALROVO.Domain2.Domain1Bridge AuthenticatePersistentToken failed, user not found({callId}): token={MaskToken(persistentTokenId)}");
            }
        }

        /// <summary>
        /// Authenticates by login and password and returns the converted user, or null after
        /// tracing any exception. revisionHash comes from the revision cache.
        /// </summary>
        internal UserInfo AuthenticateUser(string name, string password, bool fillGroups, out List<GroupInfo> groups, out Guid revisionHash)
        {
            groups = null;
            revisionHash = Guid.Empty;
            var callId = CallIdentifier.GetInstance.GetRandomString();

            TraceInfo("Domain1Bridge Method called: AuthenticateUser({1}): login={0}", name, callId);

            if (!m_IsTestWithoutDS2)
            {
                try
                {
                    // The user guid comes from the login cache, or from a full login on a miss.
                    // The read request then carries the login and password itself.
                    var user = this.AuthenticateUserInternal(new ServerCredentials() { Name = name, Password = password }, fillGroups, false, false, out groups, out _, out _, out revisionHash, out _, callId);

                    TraceInfo($" >> OK, {callId}");

                    return user;
                }
                catch (Exception ex)
                {
                    TraceError(" >> RALROVO.Domain2.Domain1Bridge Server Exception({1}): {0}", ex.ToString(), callId);
                    return null;
                }
            }
            else
            {
                if (m_TestWithoutDS2_ThreadSleep > 0)
                {
                    Thread.Sleep(m_TestWithoutDS2_ThreadSleep);
                }
                // Test mode returns a user with Guid.Empty and fixed strings.
                return new UserInfo(Guid.Empty, "TestUsername", "TestDescription");
            }
        }

        /// <summary>
        /// Authenticates by chip number and then calls GetTokenInfo in self mode to learn the
        /// login. The new token is returned to the caller without logout, so the caller owns it.
        /// </summary>
        internal RegisterTokenForRfidAuthenticationResult RegisterTokenForRfidAuthentication(string chipNumber)
        {
            var callId = CallIdentifier.GetInstance.GetRandomString();

            // The chip number is not logged, only whether it was given.
            TraceInfo($"Domain1Bridge Method called: RegisterTokenForRfidAuthentication({callId}): chipNum={(string.IsNullOrEmpty(chipNumber) ? "EMPTY" : "NotEmty")}");
                //login logic
            try
            {
                var authResp = this.GetTokenForRFIDInternal(chipNumber, callId);
                // GetTokenInfo draws its own call id and swallows its own errors, so this can
                // succeed with Login null. In TestWithoutDS2 mode it returns "TestLogin".
                var tokenInfo = this.GetTokenInfo(string.Empty, string.Empty, authResp.Token, true);

                TraceInfo($" >> OK, {callId}");
                return new RegisterTokenForRfidAuthenticationResult { TokenId = authResp.Token, Login = tokenInfo.Login };
            }
            catch (Exception ex)
            {
                TraceError(" >> RALROVO.Domain2.Domain1Bridge Server Exception({1}): {0}", ex.ToString(), callId);
                return new RegisterTokenForRfidAuthenticationResult();
            }
        }

        /// <summary>
        /// A persistent token is swapped for service-account credentials. The user's metadata is
        /// then read and filtered by keys and values. Exceptions are traced and rethrown.
        /// </summary>
        internal async Task<GetUserStoreDataResult> GetUserStoreData(ServerCredentials credentials, string[] keys, string[] values)
        {
            var callId = CallIdentifier.GetInstance.GetRandomString();

            TraceInfo($"Domain1Bridge Method called: GetUserStoreData, {callId}");

            try
            {
                var credentialsParam = credentials;
                if (!string.IsNullOrEmpty(credentials.Token) && this.IsTokenPersistent(credentials.Token))
                {
                    // Replaces the persistent token with the mapped service-account login and a
                    // clear-text password entry, so the read authenticates by password.
                    credentialsParam = new ServerCredentials(this.GetUserForPersistentToken(credentials.Token), new Core.Access.Server.PasswordEntry(Core.Access.Server.PasswordEncoding.ClearText, m_DS1PersistentTokensPassword));
                }

                // Only the metadata out value is used. When no user or base data comes back, md
                // stays null and Data stays an empty list.
                AuthenticateUserInternal(credentialsParam, false, true, false, out _, out var md, out _, out _, out _, callId);

                var res = new GetUserStoreDataResult()
                {
                    Data = new List<RALROVO.Core.Persistence.Remote.SimpleKeyValuePair>()
                };
                if (md != null && md.Count > 0)
                {
                    if (keys?.Length > 0)
                    {
                        // Both filters apply together. With keys ["a"] and values ["1"], only
                        // items whose Id is "a" and Value is "1" remain. The application name is
                        // not checked, so equal keys from two applications both pass.
                        md = md.Where(x => keys.Contains(x.Id)).ToList();
                    }

                    if (values?.Length > 0)
                    {
                        md = md.Where(x => values.Contains(x.Value)).ToList();
                    }

                    // Data receives a deferred LINQ projection that is evaluated when enumerated.
                    res.Data = md.Select(x => new RALROVO.Core.Persistence.Remote.SimpleKeyValuePair(x.Id, x.Value));
                }

                TraceInfo($" >> OK, {callId}");
                return await Task.FromResult(res);
            }
            catch (Exception ex)
            {
                TraceError(" >> RALROVO.Domain2.Domain1Bridge Server Exception({1}): {0}", ex.ToString(), callId);
                throw ex;
            }
        }

        /// <summary>
        /// The target user guid is resolved before the try block from the persistent cache, the
        /// login cache or the token cache, so failures there propagate without a trace line. The
        /// given keys are then written with Replace=true.
        /// </summary>
        internal async Task<SetUserStoreDataResult> SetUserStoreData(ServerCredentials credentials, Core.Persistence.Remote.SimpleKeyValuePair[] data)
        {
            var callId = CallIdentifier.GetInstance.GetRandomString();

            TraceInfo($"Domain1Bridge Method called: SetUserStoreData, {callId}");

            var credentialsParam = credentials;
            var userGuid = Guid.Empty;
            if (!string.IsNullOrEmpty(credentials.Token) && this.IsTokenPersistent(credentials.Token))
            {
                // Also fills the persistent-token cache if the entry was missing.
                var pers = AuthenticatePersistentTokenInternal(credentials.Token, out _, callId);
                userGuid = pers.User.Id;
                credentialsParam = new ServerCredentials(this.GetUserForPersistentToken(credentials.Token), new Core.Access.Server.PasswordEntry(Core.Access.Server.PasswordEncoding.ClearText, m_DS1PersistentTokensPassword));
            }else
            {
                // A request without a token resolves the guid by login (which logs in on a cache
                // miss); otherwise it resolves the guid by token.
                userGuid = string.IsNullOrEmpty(credentials.Token) ? this.GetUserGuidFromLoginInternal(credentials.Name, credentials.Password, callId): this.GetUserGuidFromTokenInternal(credentials.Token, callId);
            }

            try
            {
                // An empty or null array is rejected before any Domain2 call.
                if (data == null || data.Length == 0)
                {
                    throw new Exception($"data are not set, {callId}");
                }

                // Token is null for login-and-password credentials; the auth info attached below
                // authenticates the request instead.
                var setMetadataRequest = new SetMetadataRequest
                {
                    AppId = DS1_BRIDGE_APP_ID,
                    Token = string.IsNullOrEmpty(credentialsParam.Token)? null: credentialsParam.Token,
                    Domain = m_DS2DomainGuid,
                    User = userGuid,
                    Replace = true
                };

                if (string.IsNullOrEmpty(credentialsParam.Token))
                {
                    setMetadataRequest.SetAuthInfo(new AuthInfo
                    {
                        Type = AuthInfo.AuthInfoKeys_Type.USR_PWD,
                        AuthData = new AuthData
                        {
                            Login = credentialsParam.Name,
                            Password = credentialsParam.Password,
                            Domain = m_DS2DomainName
                        }
                    });
                }

                // Each pair becomes one UserMetadataInfoData with the same key and value.
                setMetadataRequest.SetMetadata(data.Select(x => new UserMetadataInfoData
                {
                    Key = x.Key,
                    Value = x.Value
                }).ToArray());

                // The only Domain2 call in this class that is awaited instead of blocked on.
                var smResp = await m_Domain2Client.SetMetadataAsync(setMetadataRequest);

                if (smResp.GlobalResult != null && smResp.GlobalResult.Result == (uint)DomainExceptionType.OK)
                {
                    TraceInfo($" >> OK, {callId}");
                    return new SetUserStoreDataResult { };
                }
                else
                {
                    throw new Exception($"SetMetadata failed({callId}): user={userGuid}, Result={smResp.GlobalResult.Result}({smResp.GlobalResult.ResultStr})");
                }
            }
            catch (Exception ex)
            {
                TraceError(" >> RALROVO.Domain2.Domain1Bridge Server Exception({1}): {0}", ex.ToString(), callId);
                throw ex;
            }
        }

        /// <summary>
        /// Logs in with the old password, reads the user's auth entries, and updates the first
        /// password entry with new and old data of the same type. It then logs out and reports Ok.
        /// Every failure returns Ok=false.
        /// </summary>
        internal ChangePasswordResult ChangePassword(string name, string password, string newPassword)
        {
            var callId = CallIdentifier.GetInstance.GetRandomString();

            TraceInfo($"Domain1Bridge Method called: ChangePassword, {callId}");
            //login logic
            try
            {
                //LOGIN!
                var authResp = GetTokenForUserPwdInternal(name, password, callId);
                var userGuid = authResp.User;
                var token = authResp.Token;

                //get user
                var user = AuthenticateUserInternal(new ServerCredentials(token), false, false, true, out _, out _, out var authInfoList, out Guid revId, out string login, callId);
                // Needs both the user and at least one auth entry; fillAuthInfo was set so Domain2
                // returns them.
                if (user == null || authInfoList == null || authInfoList.Count == 0)
                {
                    throw new Exception($"userInfo or authInfo is null, probably user authentication/permission problem, {callId}");
                }

                // The first DS1 or plain password entry in Domain2's order is the one changed.
                var oldAuthInfoOld = authInfoList.FirstOrDefault(x => x.Type == AuthInfo.AuthInfoKeys_Type.USR_PWD_DS1 || x.Type == AuthInfo.AuthInfoKeys_Type.USR_PWD);
                if (oldAuthInfoOld == null)
                {
                    throw new Exception($"authInfoPwd is null, user probably hasn't this type of authentication, {callId}");
                }

                var upadteAuthReq = new SetUserRequest
                {
                    AppId = DS1_BRIDGE_APP_ID,
                    OperType = 1u, // Domain2 SetUser: 1 edits an existing user
                    Token = token,
                    Domain = m_DS2DomainGuid,
                    Guid = userGuid,
                };

                upadteAuthReq.SetUserInfo(new UserInfoFull()
                {
                    AuthInfo = new List<AuthInfo>(1) 
                    {
                        new AuthInfo
                        {
                            // Keeping the type and guid targets that exact auth entry. DS1 entries
                            // get AuthDataDS1 and plain entries get AuthData, for both new and old
                            // data.
                            Type = oldAuthInfoOld.Type, 
                            Guid = oldAuthInfoOld.Guid, 
                            AuthData = oldAuthInfoOld.Type == AuthInfo.AuthInfoKeys_Type.USR_PWD_DS1 ? (IKVData) new AuthDataDS1 { Password = newPassword } : new AuthData { Password = newPassword },
                            OldAuthData = oldAuthInfoOld.Type == AuthInfo.AuthInfoKeys_Type.USR_PWD_DS1 ? (IKVData)new AuthDataDS1 { Password = password } : new AuthData { Password = password },
                        }
                    }
                });

                // Uses the same session token that was opened for this change.
                var changeAuthResp = m_Domain2Client.SetUserAsync(upadteAuthReq).Result;
                // Runs before the result check. If logout throws, the method reports Ok=false even
                // when SetUser succeeded.
                this.LogoutToken(token, callId);
                if (changeAuthResp.GlobalResult != null && changeAuthResp.GlobalResult.Result == (uint)DomainExceptionType.OK)
                {
                    TraceInfo($" >> OK, {callId}");
                    return new ChangePasswordResult { Ok = true };
                }
                else
                {
                    TraceError("SetUserFullInfo failed({3}): user={0}, Result={1}({2})", userGuid, changeAuthResp.GlobalResult.Result, changeAuthResp.GlobalResult.ResultStr, callId);
                    return new ChangePasswordResult() { Ok = false };
                }
            }
            catch (Exception ex)
            {
                TraceError(" >> RALROVO.Domain2.Domain1Bridge Server Exception({1}): {0}", ex.ToString(), callId);
                return new ChangePasswordResult() { Ok = false };
            }
        }

        /// <summary>
        /// Logs in as the caller and looks up one user: by guid when partialInformation.Id is set,
        /// otherwise by a filter built from the filled fields. The first match is converted.
        /// Exceptions are traced and rethrown; a missing user or missing base data returns null.
        /// </summary>
        internal UserInfo GetUserFromPartialInformation(string name, string password, UserInfo partialInformation, bool fillGroups, out List<GroupInfo> groups, out Guid revisionHash)
        {
            var callId = CallIdentifier.GetInstance.GetRandomString();

            TraceInfo($"Domain1Bridge Method called: GetUserFromPartialInformation, {callId}");

            groups = null;
            revisionHash = Guid.Empty;
            try
            {
                //LOGIN!
                var authResp = GetTokenForUserPwdInternal(name, password, callId);
                var domain = authResp.Domain;
                var token = authResp.Token;

                // "smith" becomes "%smith%", a pattern with % on both ends.
                Func<string, string> addWildcards = (s) => string.Format("%{0}%", s);

                // build filter
                var serverFilter = new List<KeyValuePair<string, object>>();
                // Filter keys are "Type.Field" strings built with nameof, such as
                // "UserInfoBaseData.Description" or "UserInfoDetail.Mail".
                if (!string.IsNullOrEmpty(partialInformation.Description))
                {
                    serverFilter.Add(new KeyValuePair<string, object>($"{nameof(UserInfoBaseData)}.{nameof(UserInfoBaseData.UserInfoBaseDataKeys.Description)}", addWildcards(partialInformation.Description)));
                }
                // Email1 is preferred. Email2 is used only when Email1 is empty, so at most one
                // mail condition is added.
                if (!string.IsNullOrEmpty(partialInformation.Email1))
                {
                    serverFilter.Add(new KeyValuePair<string, object>($"{nameof(UserInfoDetail)}.{nameof(UserInfoDetail.UserInfoDetailKeys.Mail)}", addWildcards(partialInformation.Email1)));
                }
                else if (!string.IsNullOrEmpty(partialInformation.Email2))
                {
                    serverFilter.Add(new KeyValuePair<string, object>($"{nameof(UserInfoDetail)}.{nameof(UserInfoDetail.UserInfoDetailKeys.Mail)}", addWildcards(partialInformation.Email2)));
                }
                // The partial Name is matched against the Domain2 login.
                if (!string.IsNullOrEmpty(partialInformation.Name))
                {
                    serverFilter.Add(new KeyValuePair<string, object>($"{nameof(UserInfoBaseData)}.{nameof(UserInfoBaseData.UserInfoBaseDataKeys.Login)}", addWildcards(partialInformation.Name)));
                }
                // As with mail, TelephoneNumber2 is used only when TelephoneNumber1 is empty.
                if (!string.IsNullOrEmpty(partialInformation.TelephoneNumber1))
                {
                    serverFilter.Add(new KeyValuePair<string, object>($"{nameof(UserInfoDetail)}.{nameof(UserInfoDetail.UserInfoDetailKeys.Phone)}", addWildcards(partialInformation.TelephoneNumber1)));
                }
                else if (!string.IsNullOrEmpty(partialInformation.TelephoneNumber2))
                {
                    serverFilter.Add(new KeyValuePair<string, object>($"{nameof(UserInfoDetail)}.{nameof(UserInfoDetail.UserInfoDetailKeys.Phone)}", addWildcards(partialInformation.TelephoneNumber2)));
                }

                UserInfoBase user = null;
                var dsGroups = new List<Shared.DataModel.GroupInfo>();
                // The lighter base-info call is used unless groups are wanted.
                if (!fillGroups)
                {
                    //get user
                    var getUsrResp = m_Domain2Client.GetUserBaseInfoAsync(new GetUserBaseInfoRequest
                    {
                        AppId = DS1_BRIDGE_APP_ID,
                        Token = token,
                        Domain = domain,
                        Guid = partialInformation.Id == Guid.Empty ? (Guid?)null : partialInformation.Id,
                        Filter = partialInformation.Id == Guid.Empty ? serverFilter : null
                    }).Result;
                    if (getUsrResp.GlobalResult != null && (getUsrResp.GlobalResult.Result == (uint)DomainExceptionType.OK
                        || getUsrResp.GlobalResult.Result == (uint)DomainExceptionType.USR_PART_DATA_RIGHT))
                    {
                        // Only the first matching user is used. An empty list throws, and the
                        // exception is rethrown.
                        user = getUsrResp.GetUserInfo()[0];
                    }
                    else
                    {
                        TraceError(" >> RALROVO.Domain2.Domain1Bridge GetUserFromPartialInformation failed({3}): filter={0}, Result={1}({2})", serverFilter, getUsrResp.GlobalResult.Result, getUsrResp.GlobalResult.ResultStr, callId);
                    }
                }
                else
                {
                    //get user full
                    var getUsrFullResp = m_Domain2Client.GetUserFullInfoAsync(new GetUserFullInfoRequest
                    {
                        AppId = DS1_BRIDGE_APP_ID,
                        Token = token,
                        Domain = domain,
                        Guid = partialInformation.Id == Guid.Empty ? (Guid?)null : partialInformation.Id,
                        Filter = partialInformation.Id == Guid.Empty ? serverFilter : null,
                        IncludingGroupInfo = fillGroups,
                        IncludingMetadataInfo = true
                    }, null).Result;
                    if (getUsrFullResp.GlobalResult != null && (getUsrFullResp.GlobalResult.Result == (uint)DomainExceptionType.OK
                        || getUsrFullResp.GlobalResult.Result == (uint)DomainExceptionType.USR_PART_DATA_RIGHT))
                    {
                        // Same rule as the base path: only the first full record is used.
                        var retUser = getUsrFullResp.GetUserInfoFull()[0];
                        user = retUser.UserInfoBase;
                        if (retUser.GroupInfo != null)
                        {
                            dsGroups = retUser.GroupInfo;
                        }
                    }
                    else
                    {
                        TraceError(" >> RALROVO.Domain2.Domain1Bridge GetUserFromPartialInformation failed({3}): filter={0}, Result={1}({2})", serverFilter, getUsrFullResp.GlobalResult.Result, getUsrFullResp.GlobalResult.ResultStr, callId);
                    }
                }

                //logout
                this.LogoutToken(token, callId);

                // groups stays null when fillGroups is false or no user was found.
                if (user != null)
                {
                    if (fillGroups)
                    {
                        groups = new List<GroupInfo>();
                        foreach (var g in dsGroups)
                        {
                            if (g.GroupDetail != null)
                            {
                                groups.Add(this.ConvertDS2GroupToDS1Group(g));
                            }
                            else
                            {
                                // A group without details is skipped after tracing and is missing
                                // from the returned list.
                                TraceError(" >> RALROVO.Domain2.Domain1Bridge: Unexpected error - DS2 return OK, but GetUserFromPartialInformation is not set({2}): user={0}, Guid={1}", user.Guid, g.Guid, callId);
                            }
                        }
                    }

                    if (user.UserInfoBaseData != null)
                    {
                        var ret = this.ConvertDS2UserToDS1USer(user);

                        TraceInfo($" >> OK, {callId}");
                        return ret;
                    }
                    else
                    {
                        TraceError(" >> RALROVO.Domain2.Domain1Bridge: Unexpected error - DS2 return OK, but UserBaseData is not set, probably user hasn't full rights for this({1}): user={0}", name, callId);
                    }
                }
                else
                {
                    TraceError(" >> RALROVO.Domain2.Domain1Bridge: Unexpected error - DS2 return OK, but user is not set, probably user hasn't full rights for this({1}): user={0}", name, callId);
                }

            }
            catch (Exception ex)
            {
                TraceError(" >> RALROVO.Domain2.Domain1Bridge Server Exception({1}): {0}", ex.ToString(), callId);
                throw ex;
            }
            // Reached when Domain2 gave no user or no base data; both cases were traced above.
            return null;
        }

        /// <summary>
        /// Resolves the user guid through the caches, then requests either base info alone or full
        /// info with the requested extras. It converts groups and metadata, updates the revision
        /// hash, and returns the converted user, or null when the user or base data is missing.
        /// Exceptions inside the try are traced and rethrown.
        /// </summary>
        private UserInfo AuthenticateUserInternal(ServerCredentials credentials, bool fillGroups, bool fillMetadata, bool fillAuthInfo, out List<GroupInfo> groups, out List<TokenMetadataItem> metadata, out List<AuthInfo> authInfo, out Guid revisionHash, out string login, string callId)
        {
            // Needs a token or a login; a password alone is not enough.
            if (string.IsNullOrEmpty(credentials.Token) && string.IsNullOrEmpty(credentials.Name))
            {
                throw new Exception($"RALROVO.Domain2.Domain1Bridge internal ERROR: AuthenticateUserInternal called without credentials parameter, {callId}");
            }

            if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 3, {callId}");
            // A token takes precedence when both are given. A guid lookup failure propagates
            // before the out values are assigned.
            var userGuid = string.IsNullOrEmpty(credentials.Token) ? this.GetUserGuidFromLoginInternal(credentials.Name, credentials.Password, callId) : this.GetUserGuidFromTokenInternal(credentials.Token, callId);
            if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 3.1, {callId}");

            // Out values are reset here, so every return path after this point has defined
            // outputs.
            groups = null;
            metadata = null;
            authInfo = null;
            revisionHash = Guid.Empty;
            login = string.Empty;

            try
            {
                if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 3.2, {callId}");
                UserInfoBase user = null;
                var dsGroups = new List<Shared.DataModel.GroupInfo>();
                var dsMetadata = new List<UserMetadataInfo>();
                var dsAuthInfo = new List<AuthInfo>();

                // With no extras requested, the lighter base-info call is used.
                if (!fillGroups && !fillMetadata && !fillAuthInfo)
                {
                    //get user
                    var getUsrReq = new GetUserBaseInfoRequest
                    {
                        AppId = DS1_BRIDGE_APP_ID,
                        Token = string.IsNullOrEmpty(credentials.Token) ? null : credentials.Token + (m_Engine_TestWithoutLogicAndDB ? "_" + callId : ""),
                        Domain = m_DS2DomainGuid,
                        Guid = userGuid,
                    };
                    // Without a token, the request carries the login and password as its own
                    // authentication.
                    if (string.IsNullOrEmpty(credentials.Token))
                    {
                        getUsrReq.SetAuthInfo(new AuthInfo
                        {
                            Type = AuthInfo.AuthInfoKeys_Type.USR_PWD,
                            AuthData = new AuthData
                            {
                                Login = credentials.Name + (m_Engine_TestWithoutLogicAndDB ? "_" + callId : ""),
                                Password = credentials.Password,
                                Domain = m_DS2DomainName
                            }
                        });
                    }
                    if (m_IsTest_AdditionalLogging)
                    {
                        getUsrReq.MarkToLog = callId;
                    }
                    var getUsrResp = m_Domain2Client.GetUserBaseInfoAsync(getUsrReq).Result;
                    if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 3.3, {callId}");
                    if (getUsrResp.GlobalResult != null && (getUsrResp.GlobalResult.Result == (uint)DomainExceptionType.OK
                        || getUsrResp.GlobalResult.Result == (uint)DomainExceptionType.USR_PART_DATA_RIGHT))
                    {
                        // Takes the first user returned. An empty list throws and is rethrown by
                        // the catch.
                        user = getUsrResp.GetUserInfo()[0];
                    }
                    else
                    {
                        TraceError(" >> RALROVO.Domain2.Domain1Bridge GetUserBaseInfo failed({3}): user={0}, Result={1}({2})", userGuid, getUsrResp.GlobalResult.Result, getUsrResp.GlobalResult.ResultStr, callId);
                    }
                }
                else
                {
                    //get user full
                    var getUsrFullReq = new GetUserFullInfoRequest
                    {
                        AppId = DS1_BRIDGE_APP_ID,
                        Token = string.IsNullOrEmpty(credentials.Token) ? null : credentials.Token + (m_Engine_TestWithoutLogicAndDB ? "_" + callId : ""),
                        Domain = m_DS2DomainGuid,
                        Guid = userGuid,
                        IncludingGroupInfo = fillGroups,
                        IncludingMetadataInfo = fillMetadata,
                        IncludingAuthInfo = fillAuthInfo,
                    };
                    // Same rule as the base path: login-and-password auth is attached only when
                    // there is no token.
                    if (string.IsNullOrEmpty(credentials.Token))
                    {
                        getUsrFullReq.SetAuthInfo(new AuthInfo
                        {
                            Type = AuthInfo.AuthInfoKeys_Type.USR_PWD,
                            AuthData = new AuthData
                            {
                                Login = credentials.Name + (m_Engine_TestWithoutLogicAndDB ? "_" + callId : ""),
                                Password = credentials.Password,
                                Domain = m_DS2DomainName
                            }
                        });
                    }
                    if (m_IsTest_AdditionalLogging)
                    {
                        getUsrFullReq.MarkToLog = callId;
                    }
                    GetUserFullInfoResponse getUsrFullResp;
                    if (m_IsTest_LogTRACEDebug)
                    {
                        getUsrFullResp = m_Domain2Client.GetUserFullInfoAsync(getUsrFullReq, (s) => TraceInfo($"DEBUG {s}, {callId}")).Result;
                    }
                    else
                    {
                        getUsrFullResp = m_Domain2Client.GetUserFullInfoAsync(getUsrFullReq, null).Result;
                    }
                    if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 3.4, {callId}");
                    // Partial-rights answers count as success; any part not returned stays as the
                    // empty list created above.
                    if (getUsrFullResp.GlobalResult != null && (getUsrFullResp.GlobalResult.Result == (uint)DomainExceptionType.OK
                        || getUsrFullResp.GlobalResult.Result == (uint)DomainExceptionType.USR_PART_DATA_RIGHT))
                    {
                        // Takes the first full record returned. An empty list throws and is
                        // rethrown by the catch.
                        var retUser = getUsrFullResp.GetUserInfoFull()[0];
                        user = retUser.UserInfoBase;
                        if (retUser.GroupInfo != null)
                        {
                            dsGroups = retUser.GroupInfo;
                        }
                        if (retUser.UserMetadataInfo != null)
                        {
                            dsMetadata = retUser.UserMetadataInfo;
                        }
                        if (retUser.AuthInfo != null)
                        {
                            dsAuthInfo = retUser.AuthInfo;
                        }
                    }
                    else
                    {
                        TraceError(" >> RALROVO.Domain2.Domain1Bridge GetUserFullInfo failed({3}): user={0}, Result={1}({2})", userGuid, getUsrFullResp.GlobalResult.Result, getUsrFullResp.GlobalResult.ResultStr, callId);
                    }
                }

                if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 3.5, {callId}");
                // All conversion and caching below needs a user; otherwise outputs keep their
                // reset values.
                if (user != null)
                {
                    if (fillGroups)
                    {
                        // Groups without GroupDetail are left out after an error trace.
                        groups = new List<GroupInfo>();
                        foreach (var g in dsGroups)
                        {
                            if (g.GroupDetail != null)
                            {
                                groups.Add(this.ConvertDS2GroupToDS1Group(g));
                            }
                            else
                            {
                                TraceError(" >> RALROVO.Domain2.Domain1Bridge: Unexpected error - DS2 return OK, but GroupDetail is not set({2}): user={0}, Guid={1}", userGuid, g.Guid, callId);
                            }
                        }
                    }


                    // Created whenever a user is found, so metadata is an empty list rather than
                    // null even when fillMetadata is false.
                    metadata = new List<TokenMetadataItem>();
                    foreach (var ums in dsMetadata)
                    {
                        if (ums.ApplicationInfo != null && ums.Metadata != null)
                        {
                            foreach (var md in ums.Metadata)
                            {
                                // An item needs an application name, a key and a non-null value;
                                // otherwise it is skipped with an error trace.
                                if (!string.IsNullOrEmpty(ums.ApplicationInfo.Name) && !string.IsNullOrEmpty(md.Key) && md.Value != null)
                                {
                                    TokenMetadataItem item = new TokenMetadataItem
                                    {
                                        Application = ums.ApplicationInfo.Name,
                                        Id = md.Key,
                                        Value = md.Value
                                    };
                                    metadata.Add(item);
                                }
                                else
                                {
                                    TraceError(" >> RALROVO.Domain2.Domain1Bridge: Unexpected error - DS2 return OK, but App, Key or Value is not set({1}): user={0}", userGuid, callId);
                                }
                            }
                        }
                        else
                        {
                            TraceError(" >> RALROVO.Domain2.Domain1Bridge: Unexpected error - DS2 return OK, but UserMetadata is not set({1}): user={0}", userGuid, callId);
                        }
                    }

                    // An empty list when auth info was not requested or not returned.
                    authInfo = dsAuthInfo;


                    // build rev hash
                    var userHash = user.GetHashCode();
                    // Each group hash is XORed into the user's hash. For example, 1010 ^ 0011 ^
                    // 0101 gives 1100. Group order does not change the result, and two equal group
                    // hashes cancel out. What changes the hash depends on how these types
                    // implement GetHashCode.
                    foreach (var g in dsGroups)
                    {
                        userHash ^= g.GetHashCode();
                    }

                    //compare rev hash - rev hash for connected token/user for reporting system
                    var usrRevCacheItem = m_UserRevisionsCache.GetItem(user.Guid.Value);
                    // A missing entry or a changed hash issues a new revision guid and stores it
                    // with a fresh lifetime. An equal hash reuses the stored guid without
                    // resetting its lifetime.
                    if (usrRevCacheItem == null || (usrRevCacheItem != null && usrRevCacheItem.Item1 != userHash))
                    {
                        revisionHash = Guid.NewGuid();
                        m_UserRevisionsCache.SetItem(user.Guid.Value, new Tuple<int, Guid>(userHash, revisionHash), m_CacheElementValidity, true);
                    }
                    else if (usrRevCacheItem != null)
                    {
                        revisionHash = usrRevCacheItem.Item2;
                    }

                    // The revision cache is already updated at this point, even when base data is
                    // missing and null is returned.
                    if (user.UserInfoBaseData != null)
                    {
                        //result
                        login = user.UserInfoBaseData.Login;
                        var ret = this.ConvertDS2UserToDS1USer(user);

                        if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 3.6, {callId}");

                        return ret;
                    }
                    else
                    {
                        TraceError(" >> RALROVO.Domain2.Domain1Bridge: Unexpected error - DS2 return OK, but UserBaseData is not set, probably user hasn't full rights for this({1}): user={0}", userGuid, callId);
                    }
                }
                else
                {
                    TraceError(" >> RALROVO.Domain2.Domain1Bridge: Unexpected error - DS2 return OK, but user is not set, probably user hasn't full rights for this({1}): user={0}", userGuid, callId);
                }

            }
            catch (Exception ex)
            {
                TraceError(" >> RALROVO.Domain2.Domain1Bridge Server Exception({1}): {0}", ex.ToString(), callId);
                throw ex;
            }
            return null;
        }

        /// <summary>
        /// A cache hit returns the guid without contacting Domain2. A miss performs a full login,
        /// caches the user guid under the login, and logs out.
        /// </summary>
        private Guid GetUserGuidFromLoginInternal(string login, string password, string callId)
        {
            if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 4, {callId}");
            var usrGuid = m_LoginToUserGuidCache.GetItem(login);
            if (usrGuid == Guid.Empty)
            {
                var authResp = GetTokenForUserPwdInternal(login, password, callId);

                // Cached before logout, so the guid stays cached even if the logout below throws.
                m_LoginToUserGuidCache.SetItem(login, authResp.User, m_CacheElementValidity, true);

                this.LogoutToken(authResp.Token, callId);

                usrGuid = authResp.User;
            }
            if (m_IsTest_LogTRACEDebug) TraceInfo($"DEBUG 4.1, {callId}");
            return usrGuid;
        }

        #endregion

        #region Persistent tokens - SSO support

        /// <summary>
        /// Returns the shared service-account password read from
        /// Bridge.Engine.PersistentTokens.DS2Passsword.
        /// </summary>
        public string GetPersistentTokensDS2Passsword()
        {
            return m_DS1PersistentTokensPassword;
        }
        #endregion

        #region Ratings store

        /// <summary>
        /// Read by InitializeRatingsStore. When false, RateIt does nothing and no stat-server
        /// client exists.
        /// </summary>
        private bool m_StatServerEnabled;
        private string m_StatServerId;
        /// <summary>
        /// Context entries attached to every rating message when non-null.
        /// </summary>
        private ContextData[] m_ContextData;
        /// <summary>
        /// Created only when ratings are enabled; SendRatingMessage checks the flag before using
        /// it.
        /// </summary>
        private StatServerClient m_StatServerClient;

        private void InitializeRatingsStore()
        {
            try
            {
                m_StatServerEnabled = AppSettingsGetter.GetBool("SaveMonitoringToStatServer", false);
                m_StatServerId = AppSettingsGetter.GetString("ServerMonitoringServerName", "DS1Bridge");
                int mtrsDestinationPort = AppSettingsGetter.GetInt32("ServerMonitoringUdpPort", 6000, 0, Int32.MaxValue);
                string mtrsDestinationIP = AppSettingsGetter.GetString("ServerMonitoringIpAddressOrHostname", "127.0.0.1");
                int mtrsMaxMessageSize = AppSettingsGetter.GetInt32("ServerMonitoringMaxMessageSize", 1024, 50, 1536);

                if (m_StatServerEnabled)
                {
                    // Uses protocol version five with the configured host, port and maximum
                    // message size.
                    m_StatServerClient = new StatServerClient(mtrsDestinationIP, mtrsDestinationPort, mtrsMaxMessageSize, ProtocolVersion.VERSION_FIVE);
                }

                //Configuration
                // monitoring contexts come from a Microsoft.Extensions configuration section, which this host has not
                m_ContextData = new MonitoringContextConfig(new Microsoft.Extensions.Configuration.ConfigurationBuilder().Build().GetSection("monitoring")).GetContextConfigAllValues;
            }
            catch (Exception ex)
            {
                // The constructor catches this and wraps it again with its own CFG message.
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Error during Domain2API_Impl init!", ex);
            }
        }

        /// <summary>
        /// Root of every counter path below; each path is built by string concatenation from it.
        /// </summary>
        public const string ServerMonitoringPath = "/"; // Mandatory - dont change
        /// <summary>
        /// Evaluates to "/apiCall/", the prefix shared by all the counters below.
        /// </summary>
        internal const string ServerMonitoringServerApiCallPath = ServerMonitoringPath + "apiCall/";
        internal const string ServerMonitoringRequestsTotalCountPath = ServerMonitoringServerApiCallPath + "requestsTotalCount"; //count 
        internal const string ServerMonitoringRequestsPerMinuteRatePath = ServerMonitoringServerApiCallPath + "requestsPerMinute"; //count/min - MOST IMPORTANT!
        internal const string ServerMonitoringSessionsPerMinuteRatePath = ServerMonitoringServerApiCallPath + "sessionsPerMinute"; //count/min - MOST IMPORTANT!
        internal const string ServerMonitoringBytesReceivedTotalCountPath = ServerMonitoringServerApiCallPath + "kilobytesReceivedTotalCount"; //kb 
        internal const string ServerMonitoringBytesTransmittedTotalCountPath = ServerMonitoringServerApiCallPath + "kilobytesTransmittedTotalCount";  //kb 
        internal const string ServerMonitoringBytesReceivedPerMinuteRatePath = ServerMonitoringServerApiCallPath + "kilobytesReceivedPerMinute"; //kb/min
        internal const string ServerMonitoringBytesTransmittedPerMinuteRatePath = ServerMonitoringServerApiCallPath + "kilobytesTransmittedPerMinute"; //kb/min 
        internal const string ServerMonitoringMaxRequestTimeRatePath = ServerMonitoringServerApiCallPath + "maxRequestTime"; //ms 
        internal const string ServerMonitoringAverageRequestTimeRatePath = ServerMonitoringServerApiCallPath + "averageRequestTime"; //ms - MOST IMPORTANT!

        /// <summary>
        /// Builds one message with global counters and, when a method name is given, copies
        /// suffixed with "_" plus that name. Context data is added and the message is sent. For
        /// "ChangePassword", the total count path becomes
        /// "/apiCall/requestsTotalCount_ChangePassword".
        /// </summary>
        internal void RateIt(string apiMethodName, double requestMessageLength, double responseMessageLength, string clientKey, double messageDuration, bool clientKeyPresent = true)
        {
            if (m_StatServerEnabled)
            {
                Message msg = new Message(m_StatServerId);

                // Each call adds 1 to the running total and 1 to the per-minute rate.
                msg.MessageData.Add(new MessageData(ServerMonitoringRequestsTotalCountPath, 1, MessageOperation.INCREMENT));
                msg.MessageData.Add(new MessageData(ServerMonitoringRequestsPerMinuteRatePath, 1, MessageOperation.RATE));

                // Sizes are added in kilobytes, both as a running total and as a per-minute rate.
                msg.MessageData.Add(new MessageData(ServerMonitoringBytesReceivedTotalCountPath, requestMessageLength, MessageOperation.INCREMENT));
                msg.MessageData.Add(new MessageData(ServerMonitoringBytesReceivedPerMinuteRatePath, requestMessageLength, MessageOperation.RATE));

                msg.MessageData.Add(new MessageData(ServerMonitoringBytesTransmittedTotalCountPath, responseMessageLength, MessageOperation.INCREMENT));
                msg.MessageData.Add(new MessageData(ServerMonitoringBytesTransmittedPerMinuteRatePath, responseMessageLength, MessageOperation.RATE));

                // The unique-sessions rate counts distinct client keys. Both CallMethodWithRatings
                // variants pass false, so they never add it.
                if (clientKeyPresent)
                    msg.MessageData.Add(new MessageData(ServerMonitoringSessionsPerMinuteRatePath, clientKey, MessageOperation.RATE_UNIQUE)); //username or ipaddress or ipaddress+port

                // MAX keeps the longest duration seen, and RATE_AVERAGE feeds the average
                // duration.
                msg.MessageData.Add(new MessageData(ServerMonitoringMaxRequestTimeRatePath, messageDuration, MessageOperation.MAX)); //[ms] - Max execution time achieved
                msg.MessageData.Add(new MessageData(ServerMonitoringAverageRequestTimeRatePath, messageDuration, MessageOperation.RATE_AVERAGE)); //[ms]

                //per method counters
                if (!string.IsNullOrEmpty(apiMethodName))
                {
                    // Per-method copies of the same counters, named with the method suffix.
                    msg.MessageData.Add(new MessageData(ServerMonitoringRequestsTotalCountPath + "_" + apiMethodName, 1, MessageOperation.INCREMENT));
                    msg.MessageData.Add(new MessageData(ServerMonitoringRequestsPerMinuteRatePath + "_" + apiMethodName, 1, MessageOperation.RATE));

                    msg.MessageData.Add(new MessageData(ServerMonitoringBytesReceivedTotalCountPath + "_" + apiMethodName, requestMessageLength, MessageOperation.INCREMENT));
                    msg.MessageData.Add(new MessageData(ServerMonitoringBytesReceivedPerMinuteRatePath + "_" + apiMethodName, requestMessageLength, MessageOperation.RATE));

                    msg.MessageData.Add(new MessageData(ServerMonitoringBytesTransmittedTotalCountPath + "_" + apiMethodName, responseMessageLength, MessageOperation.INCREMENT));
                    msg.MessageData.Add(new MessageData(ServerMonitoringBytesTransmittedPerMinuteRatePath + "_" + apiMethodName, responseMessageLength, MessageOperation.RATE));

                    msg.MessageData.Add(new MessageData(ServerMonitoringMaxRequestTimeRatePath + "_" + apiMethodName, messageDuration, MessageOperation.MAX)); //[ms] - Max execution time achieved
                    msg.MessageData.Add(new MessageData(ServerMonitoringAverageRequestTimeRatePath + "_" + apiMethodName, messageDuration, MessageOperation.RATE_AVERAGE)); //[ms]
                }

                // Context data is optional; a null array leaves the message without context.
                if (m_ContextData != null)
                {
                    msg.ContextData.AddRange(m_ContextData);
                }

                //Rating/monitoring
                SendRatingMessage(msg);
            }

        }

        /// <summary>
        /// Throws when ratings are disabled. RateIt checks the flag first, so it never reaches this
        /// throw.
        /// </summary>
        private void SendRatingMessage(Message message)
        {
            if (!m_StatServerEnabled)
                throw new Exception("StatServer is not enabled.");

            m_StatServerClient.SendMessage(message);
        }

        #endregion


        /// <summary>
        /// When logging is configured, appends one line per call to the rotating request log. It
        /// then measures request size and duration around resultGetter and sends ratings. An
        /// exception from resultGetter propagates and skips the rating.
        /// </summary>
        public T CallMethodWithRatings<T>(string apiMethodName, string login, string clientUserSpec, Func<T> resultGetter)
        {
            var clientIdentifier = string.Empty;
            // client requests loggging
            if (!string.IsNullOrEmpty(this.m_ClientRequestsLog))
            {
                string endpointAddress = null;
                RemoteEndpointMessageProperty clientEndpoint = null;
                // Null outside a WCF operation. The endpoint then stays null and is logged as "-".
                OperationContext op = OperationContext.Current;
                if (op != null)
                {
                    clientEndpoint = op.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                    if (clientEndpoint != null)
                    {
                        endpointAddress = string.Format("{0}({1})", clientEndpoint.Address, clientEndpoint.Port.ToString());

                        clientIdentifier = clientEndpoint.Address;
                    }
                }

                // Built only when logging is enabled; otherwise the client key passed to RateIt
                // stays empty.
                clientIdentifier += clientUserSpec;

                // The file name is taken from the current index before the lock, so a rotation
                // during the wait does not change this call's target.
                var clientLogfile = this.m_ClientRequestsLog + "." + this.m_ClientRequestsLogIndex.ToString();
                // The time is UTC with tenths of a second, and a null login is written as "-".
                // Each entry ends with a newline.
                string messageToLog = string.Format("T: {0}, IPA: {1}, MTD: {2}, CLI: {3}{4}",
                        DateTime.UtcNow.ToString("yyyyMMdd HH:mm:ss.f"),
                        endpointAddress == null ? "-" : endpointAddress,
                        apiMethodName,
                        login == null ? "-" : login,
                        Environment.NewLine);
                // While the lock is held, the append and the size check happen as one step for
                // this lock object.
                lock (m_ClientRequestsLogLock)
                {
                    if (!m_IsClientRequestsLogLock)
                    {
                        m_IsClientRequestsLogLock = true;
                        try
                        {
                            File.AppendAllText(clientLogfile, messageToLog, Encoding.UTF8);
                            FileInfo fileInfo = new FileInfo(clientLogfile);
                            // For example, with MaxLength 1000, an append that brings the file to
                            // 1020 bytes moves the index from 0 to 1 and empties file .1. The
                            // current file keeps its oversize content.
                            if (fileInfo.Length > this.m_ClientRequestsLogMaxLength)
                            {
                                this.m_ClientRequestsLogIndex++;
                                if (this.m_ClientRequestsLogIndex >= this.m_ClientRequestsLogMaxFiles)
                                {
                                    this.m_ClientRequestsLogIndex = 0;
                                }
                                // Truncating the next file makes it start empty; after a wrap this
                                // overwrites the oldest log.
                                File.WriteAllText(this.m_ClientRequestsLog + "." + this.m_ClientRequestsLogIndex.ToString(), string.Empty);
                            }
                        }
                        finally
                        {
                            m_IsClientRequestsLogLock = false;
                        }
                    }
                }
            }

            // Must run inside a WCF web operation, since IncomingRequest is read from this
            // context.
            WebOperationContext op2 = WebOperationContext.Current;
            // Converts bytes to kilobytes: 2048 bytes gives 2.0.
            double requestMessageLength = op2.IncomingRequest.ContentLength / 1024.0; //[kb]
            // The response size is always reported as 0 KB.
            double responseMessageLength = 0; //[kb]
            DateTime start = DateTime.UtcNow;

            // Timing covers only this delegate, not the logging above.
            T r = resultGetter();

            TimeSpan time = DateTime.UtcNow - start;
            // clientKeyPresent is false, so no unique-sessions counter is sent.
            this.RateIt(apiMethodName, requestMessageLength, responseMessageLength, clientIdentifier, time.TotalMilliseconds, false);

            return r;
        }

        /// <summary>
        /// Same logging and ratings as CallMethodWithRatings, for delegates that return a task. The
        /// web context is read before the await, and the measured time covers the whole awaited
        /// task.
        /// </summary>
        public async Task<T> CallMethodWithRatingsAsync<T>(string apiMethodName, string login, string clientUserSpec, Func<Task<T>> resultGetter)
        {
            var clientIdentifier = string.Empty;
            // client requests loggging
            if (!string.IsNullOrEmpty(this.m_ClientRequestsLog))
            {
                string endpointAddress = null;
                RemoteEndpointMessageProperty clientEndpoint = null;
                OperationContext op = OperationContext.Current;
                if (op != null)
                {
                    clientEndpoint = op.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                    if (clientEndpoint != null)
                    {
                        endpointAddress = string.Format("{0}({1})", clientEndpoint.Address, clientEndpoint.Port.ToString());

                        clientIdentifier = clientEndpoint.Address;
                    }
                }

                clientIdentifier += clientUserSpec;

                // As in the synchronous variant, the file name comes from the index before the
                // lock.
                var clientLogfile = this.m_ClientRequestsLog + "." + this.m_ClientRequestsLogIndex.ToString();
                string messageToLog = string.Format("T: {0}, IPA: {1}, MTD: {2}, CLI: {3}{4}",
                        DateTime.UtcNow.ToString("yyyyMMdd HH:mm:ss.f"),
                        endpointAddress == null ? "-" : endpointAddress,
                        apiMethodName,
                        login == null ? "-" : login,
                        Environment.NewLine);
                lock (m_ClientRequestsLogLock)
                {
                    if (!m_IsClientRequestsLogLock)
                    {
                        m_IsClientRequestsLogLock = true;
                        try
                        {
                            File.AppendAllText(clientLogfile, messageToLog, Encoding.UTF8);
                            FileInfo fileInfo = new FileInfo(clientLogfile);
                            // Rotation works as in the synchronous variant: the index advances,
                            // wraps at MaxFiles, and the next file is emptied.
                            if (fileInfo.Length > this.m_ClientRequestsLogMaxLength)
                            {
                                this.m_ClientRequestsLogIndex++;
                                if (this.m_ClientRequestsLogIndex >= this.m_ClientRequestsLogMaxFiles)
                                {
                                    this.m_ClientRequestsLogIndex = 0;
                                }
                                File.WriteAllText(this.m_ClientRequestsLog + "." + this.m_ClientRequestsLogIndex.ToString(), string.Empty);
                            }
                        }
                        finally
                        {
                            m_IsClientRequestsLogLock = false;
                        }
                    }
                }
            }

            // Read before the await, while the current operation context is still available on
            // this thread.
            WebOperationContext op2 = WebOperationContext.Current;
            double requestMessageLength = op2.IncomingRequest.ContentLength / 1024.0; //[kb]
            double responseMessageLength = 0; //[kb]
            DateTime start = DateTime.UtcNow;

            // An exception from the awaited task propagates and skips the rating.
            T r = await resultGetter();

            TimeSpan time = DateTime.UtcNow - start;
            // As in the synchronous variant, no unique-sessions counter is sent.
            this.RateIt(apiMethodName, requestMessageLength, responseMessageLength, clientIdentifier, time.TotalMilliseconds, false);

            return r;
        }
    }
}
