/*
 * Adapts one domain/user directory server, reached through a Domain2Client, to the IDomainClient
 * contract. It covers login, impersonation, token lookup, user, group, metadata, password,
 * auth-policy and device operations. Most calls turn the caller's credentials (login/password,
 * RFID chip or token) into a request base, resolve the caller's user and domain Guids through a
 * short-lived UserIdentifiersCache, and send one or two server requests. Server result codes are
 * mapped to GlobalResultCode or V3 results. A separate long-lived cache keeps a per-user hash and
 * revision Guid so unchanged users keep the same RevisionHash. Selected methods are timed and
 * reported through an optional statistics callback.
 */
using RALROVO.Core.Caching;
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Auth.RfidSimple.Shared.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AuthDataVPSS = RALROVO.Domain2.Auth.UsrPwd.Shared.DataModel.AuthData;

namespace RALROVO.DomainWrapper.Client.Clients
{
    class DomainClientDS2 : IDomainClient
    {
        /// <summary>
        /// Maps a user Guid to the hash computed in ConvertToUser and the revision Guid issued for
        /// that hash. Entries are stored for m_UserHashCacheValidityAndPeriod, so a user whose data
        /// hashes the same keeps its RevisionHash across calls for that span.
        /// </summary>
        internal SimpleCache<Guid, Tuple<Int32, Guid>> m_UserRevisionsCache;
        /// <summary>
        /// The single server client used by every request in this class; built once in the
        /// constructor from the given uri and exposed through Ds2GetClient.
        /// </summary>
        private Domain2Client m_Domain2Client;
        /// <summary>
        /// Copied into AppId on every request built by ConvertCredentialsToRequestMessageBase, and
        /// into Logout and SetMetadata requests; the user and group administration methods set
        /// AppId = 1 directly instead.
        /// </summary>
        private uint m_ApplicationId;
        /// <summary>
        /// 365 days; used both as the default period of m_UserRevisionsCache and as the lifetime of
        /// each revision entry written in ConvertToUser.
        /// </summary>
        private TimeSpan m_UserHashCacheValidityAndPeriod = new TimeSpan(365,0,0,0);
        /// <summary>
        /// Token and login lookups of the caller's user and domain Guids, filled by Authenticate,
        /// AuthenticateImperson and both identifier-resolving helpers, so repeat calls within a
        /// minute skip the server round trip.
        /// </summary>
        private UserIdentifiersCache m_UserDescriptionCache;
        private DomainWrapperClientDS2Config m_Config;
        /// <summary>
        /// Tokens listed in config that are not sent to the server as tokens; IsTokenPersistent
        /// matches against them and TryConvertPersistentTokenToPassword swaps them for configured
        /// login/password credentials. Stays null when config has no PersistentTokens.
        /// </summary>
        private string[] m_PersistentTokens;
        /// <summary>
        /// Optional callback taking a method name and a duration in milliseconds; invoked only from
        /// RateIt.
        /// </summary>
        private Action<string, double> m_StatisticRateAction;
        private DomainWrapper.Client.Clients.Capabilities.DomainClientCapabilities m_Capabilities;
        /// <summary>
        /// Application name written into every DeviceInfo by SetDevice and sent with every
        /// DeleteDevice request, so add and remove address the same device entries.
        /// </summary>
        private const string Ds2DeviceAppName = "scada";

        /// <summary>
        /// Returns the capabilities object built in the constructor; callers can read its Methods
        /// keys to see which optional calls this client supports.
        /// </summary>
        public DomainWrapper.Client.Clients.Capabilities.DomainClientCapabilities GetCapabilities()
        {
            return m_Capabilities;
        }

        /// <summary>
        /// A null config is replaced by a default instance, so every later m_Config access in this
        /// class can assume a non-null object. The uri must be a valid absolute URI string or the
        /// Uri constructor throws before any field after m_Config is set.
        /// </summary>
        public DomainClientDS2(DomainWrapperClientDS2Config config, string uri, uint applicationId, Action<string, double> statisticRateAction)
        {
            this.m_Config = config;
            if (this.m_Config == null)
            {
                this.m_Config = new DomainWrapperClientDS2Config();
            }

            // An empty or null PersistentTokens leaves m_PersistentTokens null, which
            // IsTokenPersistent treats as "no token is persistent".
            if (!String.IsNullOrEmpty(this.m_Config.PersistentTokens))
            {
                // Splits on commas without trimming, so "iis_frontend,short_url" yields two
                // entries but "iis_frontend, short_url" yields " short_url", which will not match
                // "short_url" in IsTokenPersistent.
                this.m_PersistentTokens = this.m_Config.PersistentTokens.Split(',');
            }

            m_Domain2Client = new Domain2Client(new Uri(uri), null);
            m_ApplicationId = applicationId;
            m_UserDescriptionCache = new UserIdentifiersCache();
            // The revision cache is created with the same 365-day span that ConvertToUser uses for
            // each entry.
            m_UserRevisionsCache = new SimpleCache<Guid, Tuple<int, Guid>>(this.m_UserHashCacheValidityAndPeriod);
            this.m_StatisticRateAction = statisticRateAction;
            // Advertises GetUserMetadata and SetUserMetadata as supported; the dictionary values
            // are null because only the key names are published.
            this.m_Capabilities = new DomainWrapper.Client.Clients.Capabilities.DomainClientCapabilities
            {
                Methods = new Dictionary<string, DomainWrapper.Client.Clients.Capabilities.DomainClientCapabilities.Method>{
                    {"GetUserMetadata", null},
                    {"SetUserMetadata", null}
                }
            };
        }

        /// <summary>
        /// Same as Login(credentials, false): a TOKEN_IS_ABOUT_TO_EXPIRE result is reported with
        /// IsOk false.
        /// </summary>
        public async Task<DomainWrapperClient.TokenInfo> Login(DomainWrapperClient.Credentials credentials)
        {
            return await this.Login(credentials, false);
        }

        /// <summary>
        /// Same as LoginImperson(credentials, userToImpersonate, false), so a
        /// TOKEN_IS_ABOUT_TO_EXPIRE result is reported with IsOk false.
        /// </summary>
        public async Task<DomainWrapperClient.TokenInfo> LoginImperson(DomainWrapperClient.Credentials credentials, string userToImpersonate)
        {
            return await this.LoginImperson(credentials, userToImpersonate, false);
        }

        /// <summary>
        /// Reads the base info of the user just authenticated, taking user and domain from
        /// authResult.Data rather than from the Guids DoResponseOnLoggedInUser resolves. It returns
        /// the first UserInfoBase on success (or on TOKEN_IS_ABOUT_TO_EXPIRE when error14supported
        /// is true) and null otherwise.
        /// </summary>
        private async Task<UserInfoBase> LoadUserInfoBase(RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult> authResult, DomainWrapperClient.Credentials credentials, bool error14supported)
        {
            var tokenCredentials = new DomainWrapperClient.CredentialsToken();
            tokenCredentials.Token = authResult.Data.Token;
            // The error14supported argument here is false, so identifier resolution inside
            // DoResponseOnLoggedInUser must succeed with code 0 before the lambda runs.
            var userInfoBaseResult = await this.DoResponseOnLoggedInUser<GetUserBaseInfoRequest, GetUserBaseInfoResponse>(
                    credentials,
                    false,
                    async (userFullReq, user, domain) =>
                    {
                        var result = new RALROVO.Core.Rest.RemoteData.GlobalResponse<GetUserBaseInfoResponse>();

                        // Overrides whatever Guid the resolver found with the user and domain the
                        // authentication reply named.
                        userFullReq.Guid = authResult.Data.User;
                        userFullReq.Domain = authResult.Data.Domain;
                        // Asks the server to include domain information with the base user data.
                        userFullReq.IncludingDomainInfo = true;

                        var userBaseResp = await m_Domain2Client.GetUserBaseInfoAsync(userFullReq);

                        result.Result = this.ConvertToGlobalResult(userBaseResp);
                        result.Data = userBaseResp;
                        return result;
                    });

            // Code 0 is success; TOKEN_IS_ABOUT_TO_EXPIRE passes only when the caller opted in
            // through error14supported.
            if (userInfoBaseResult.Result != null && (userInfoBaseResult.Result.Code == 0 || (error14supported && userInfoBaseResult.Result.Code == (uint)RALROVO.Core.Rest.RemoteData.GlobalResultCode.TOKEN_IS_ABOUT_TO_EXPIRE)))
            {
                // Null-conditional calls make a missing Data or empty user list return null rather
                // than throw.
                var userInfoBase = userInfoBaseResult.Data?.GetUserInfo()?.FirstOrDefault();

                return userInfoBase;
            }

            return null;
        }

        /// <summary>
        /// Authenticates and copies the token and identity fields into a TokenInfo. IsOk is true
        /// for code 0, and also for TOKEN_IS_ABOUT_TO_EXPIRE when error14supported is true;
        /// otherwise only IsOk false is returned and the other fields stay at their defaults.
        /// </summary>
        public async Task<DomainWrapperClient.TokenInfo> Login(DomainWrapperClient.Credentials credentials, bool error14supported)
        {
            var result = new DomainWrapperClient.TokenInfo();

            // Authenticate also fills m_UserDescriptionCache on success, so a later identifier
            // lookup for the same login or token is served from the cache.
            var authResult = await this.Authenticate(credentials);
            // Authenticate fills Data for TOKEN_IS_ABOUT_TO_EXPIRE regardless of this flag, so
            // with error14supported false the token is issued and cached but the caller still sees
            // IsOk false.
            result.IsOk = authResult.Result != null && (authResult.Result.Code == 0 || (error14supported && authResult.Result.Code == (uint)RALROVO.Core.Rest.RemoteData.GlobalResultCode.TOKEN_IS_ABOUT_TO_EXPIRE));

            if (result.IsOk)
            {
                result.Token = authResult.Data.Token;
                result.Domain = authResult.Data.Domain;
                result.DomainName = authResult.Data.DomainName;
                result.Login = authResult.Data.Login;
                result.Username = authResult.Data.Username;
                result.FullName = authResult.Data.FullName;
            }

            return result;
        }

        /// <summary>
        /// Same shape as Login, but the identity fields describe the impersonated user as filled in
        /// by AuthenticateImperson.
        /// </summary>
        public async Task<DomainWrapperClient.TokenInfo> LoginImperson(DomainWrapperClient.Credentials credentials, string userToImpersonate, bool error14supported)
        {
            var result = new DomainWrapperClient.TokenInfo();
            // Throws NotImplementedException unless credentials are login/password.
            var impersoResult = await this.AuthenticateImperson(credentials, userToImpersonate);
            // Same acceptance rule as Login: 0 always, TOKEN_IS_ABOUT_TO_EXPIRE only with
            // error14supported.
            result.IsOk = impersoResult.Result != null && (impersoResult.Result.Code == 0 || (error14supported && impersoResult.Result.Code == (uint)RALROVO.Core.Rest.RemoteData.GlobalResultCode.TOKEN_IS_ABOUT_TO_EXPIRE));

            if (result.IsOk)
            {

                result.Token = impersoResult.Data.Token;
                result.Domain = impersoResult.Data.Domain;
                result.DomainName = impersoResult.Data.DomainName;
                result.Login = impersoResult.Data.Login;
                result.Username = impersoResult.Data.Username;
                result.FullName = impersoResult.Data.FullName;
            }

            return result;
        }

        /// <summary>
        /// Sends a logout for the given token under this client's application id; the credentials
        /// argument is not used. Returns true only when the server replies with a GlobalResult
        /// whose Result is 0.
        /// </summary>
        public async Task<bool> Logout(DomainWrapperClient.Credentials credentials, string token)
        {
            var logoutReq = new LogoutRequest
            {
                AppId = this.m_ApplicationId,
                Token = token
            };
            var logoutResp = await m_Domain2Client.LogoutAsync(logoutReq);
            // A reply without GlobalResult counts as failure.
            bool result = logoutResp.GlobalResult != null && logoutResp.GlobalResult.Result == 0;

            return result;
        }

        /// <summary>
        /// Wraps UpdatePassword and reduces it to a bool: true only for result code 0. Any
        /// exception, including unsupported credentials or a user without password auth, is
        /// swallowed and reported as false.
        /// </summary>
        public async Task<bool> ChangePassword(DomainWrapperClient.Credentials credentials, string oldPassword, string newPassword)
        {
            bool result = false;
            try
            {
                var subResult = await this.UpdatePassword(credentials, oldPassword, newPassword);
                // A TOKEN_IS_ABOUT_TO_EXPIRE result from UpdatePassword is reported as false here.
                if (subResult.Result != null && subResult.Result.Code == 0)
                {
                    result = true;
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Loads the caller's own user record and converts it to DomainWrapperClient.User, adding
        /// metadata when fillMetadata is true. Persistent tokens go through
        /// GetUserInfoPersistentToken, other credentials through the private GetUserInfo; the whole
        /// body is timed under "GetUSerInfoDIAG" when DetailedStatisticsNeeded is set. Throws
        /// ResponseExceptionV3 with OtherServiceError when nothing could be loaded.
        /// </summary>
        public async Task<DomainWrapperClient.User> GetUserInfo(DomainWrapperClient.Credentials credentials, bool fillGroups, bool fillMetadata, bool fillExternalPermissions, string externalPermissionsAppName)
        {
            // This name is the root of the statistics names; nested steps append "|GUIPT", "|GUI",
            // "|GSUIBC" and so on, e.g. "GetUSerInfoDIAG|GUI|GSUIBC|DS2_TokenInfo".
            string methodNameForStatistics = "GetUSerInfoDIAG";
            var result = await DoDs2MethodWithStatistics(
                methodNameForStatistics,
                async () =>
                {
                    DomainWrapperClient.User userResult = null;

                    Tuple<UserInfoBase, List<GroupInfo>, List<UserMetadataInfo>, List<AuthInfo>> subResult = null;
                    // Persistent tokens are exchanged for configured login/password credentials
                    // before any server call.
                    if (this.IsTokenPersistent(credentials))
                    {
                        // The persistent path does not pass fillGroups, so groups are never
                        // requested for persistent tokens and Item2 stays null.
                        subResult = await this.GetUserInfoPersistentToken(credentials, fillMetadata, fillExternalPermissions, externalPermissionsAppName,
                            methodNameForStatistics, this.m_Config.DetailedStatisticsNeeded
                            );
                    }
                    else
                    {
                        // The fourth argument (fillAuthInfo) is false and error14supported is
                        // false, so a CHANGE_AFTER_1ST_LOGIN reply yields no user.
                        subResult = await this.GetUserInfo(
                            credentials,
                            fillGroups,
                            fillMetadata,
                            false,
                            fillExternalPermissions,
                            externalPermissionsAppName,
                            false,
                            methodNameForStatistics,
                            this.m_Config.DetailedStatisticsNeeded
                            );
                    }

                    if (subResult != null)
                    {
                        // ConvertToUser always returns a new object, so userResult is non-null
                        // whenever subResult is non-null.
                        userResult = this.ConvertToUser(subResult.Item1, subResult.Item2, fillGroups, fillExternalPermissions, externalPermissionsAppName);

                    }

                    // Metadata entries are appended to the list already on the User;
                    // subResult.Item3 may be null, which ConvertToMetadata turns into an empty
                    // list.
                    if (userResult != null && fillMetadata)
                    {
                        var metadata = this.ConvertToMetadata(subResult.Item3);
                        foreach (var metadatum in metadata)
                        {
                            userResult.UsersMetadata.Add(metadatum);
                        }
                    }

                    // Reached only when subResult was null, i.e. identifiers could not be resolved
                    // or the server reply was not accepted.
                    if (userResult == null)
                    {
                        throw new RALROVO.Service.Shared.Rest.V3.ResponseExceptionV3((int)RALROVO.Service.Shared.Rest.V3.V3BaseResultCode.OtherServiceError, RALROVO.Service.Shared.Rest.V3.V3BaseResultCode.OtherServiceError.ToString(), "DS2[GetUserInfo] failed or user not found.");
                    }

                    return userResult;
                }, this.m_Config.DetailedStatisticsNeeded
                );
            return result;
        }


        /// <summary>
        /// Three caches keyed by strings: token to (user, domain), login text to (user, domain),
        /// and login text to the last token issued for it. Set writes every key it has, Remove
        /// clears them, and GetUserAndDomain reads by token first and by login otherwise.
        /// </summary>
        class UserIdentifiersCache
        {
            /// <summary>
            /// Key is the token string; value is (user Guid, domain Guid).
            /// </summary>
            private SimpleCache<string, Tuple<Guid, Guid>> m_UserByTokenCache;
            /// <summary>
            /// Key is the login text passed to Set (a full login name or an RFID chip number);
            /// value is (user Guid, domain Guid).
            /// </summary>
            private SimpleCache<string, Tuple<Guid, Guid>> m_UserByLoginCache;

            /// <summary>
            /// Lets a login lookup fall back to the token cache when the login entry itself is
            /// gone.
            /// </summary>
            private SimpleCache<string, string> m_LastTokenOfLoginCache;

            /// <summary>
            /// The caches are built with a five-minute span, while Set stores each item with its
            /// own one-minute span.
            /// </summary>
            public UserIdentifiersCache()
            {
                m_UserByTokenCache = new SimpleCache<string, Tuple<Guid, Guid>>(new TimeSpan(0, 5, 0));
                m_UserByLoginCache = new SimpleCache<string, Tuple<Guid, Guid>>(new TimeSpan(0, 5, 0));
                m_LastTokenOfLoginCache = new SimpleCache<string, string>(new TimeSpan(0, 5, 0));
            }

            /// <summary>
            /// Empty or null keys are skipped individually, so a call with only a token fills just
            /// the token cache. The login-to-token link is written only when both are present.
            /// </summary>
            public void Set(string token, string loginCredentials, Guid user, Guid domain)
            {
                if (!string.IsNullOrEmpty(token))
                {
                    // Each entry is stored with a one-minute span.
                    m_UserByTokenCache.SetItem(token, new Tuple<Guid, Guid>(user, domain), new TimeSpan(0, 1, 0));
                }

                if (!string.IsNullOrEmpty(loginCredentials))
                {
                    m_UserByLoginCache.SetItem(loginCredentials, new Tuple<Guid, Guid>(user, domain), new TimeSpan(0, 1, 0));
                }

                // Records which token was last issued for this login so GetUserAndDomain can find
                // the user through the token cache.
                if (!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(loginCredentials))
                {
                    m_LastTokenOfLoginCache.SetItem(loginCredentials, token, new TimeSpan(0, 1, 0));
                }
            }

            /// <summary>
            /// Removes the token entry and both login-keyed entries; an empty argument leaves its
            /// caches untouched.
            /// </summary>
            public void Remove(string token, string loginCredentials)
            {
                if (!string.IsNullOrEmpty(token))
                {
                    m_UserByTokenCache.RemoveItem(token);
                }

                if (!string.IsNullOrEmpty(loginCredentials))
                {
                    m_UserByLoginCache.RemoveItem(loginCredentials);
                    m_LastTokenOfLoginCache.RemoveItem(loginCredentials);
                }
            }

            /// <summary>
            /// A non-empty token wins: if it is given but not cached the result is null, and the
            /// login is not consulted.
            /// </summary>
            public Tuple<Guid, Guid> GetUserAndDomain(string token, string loginCredentials)
            {
                Tuple<Guid, Guid> result = null;

                // With token "t1" cached as (U, D), GetUserAndDomain("t1", "dom\\bob") returns (U,
                // D) without looking at the login caches.
                if (!string.IsNullOrEmpty(token))
                {
                    result = m_UserByTokenCache.GetItem(token);
                }
                else if (!string.IsNullOrEmpty(loginCredentials))
                {
                    // Login path: first the direct login entry.
                    result = m_UserByLoginCache.GetItem(loginCredentials);
                    if (result == null)
                    {
                        // Fallback through the last token of this login; if that entry is gone
                        // too, the recursive call receives (null, null) and returns null.
                        result = this.GetUserAndDomain(m_LastTokenOfLoginCache.GetItem(loginCredentials), null);
                    }
                }

                return result;
            }

            /// <summary>
            /// Returns just the user Guid from GetUserAndDomain, or null when nothing is cached.
            /// </summary>
            public Guid? GetUser(string token, string loginCredentials)
            {
                var item = this.GetUserAndDomain(token, loginCredentials);
                return item == null ? default(Guid?) : item.Item1;
            }

            public Guid? GetDomain(string token, string loginCredentials)
            {
                var item = this.GetUserAndDomain(token, loginCredentials);
                return item == null ? default(Guid?) : item.Item2;
            }
        }

        /// <summary>
        /// Same as GetTokenInfo(credentials, token, false).
        /// </summary>
        public async Task<DomainWrapperClient.TokenInfo> GetTokenInfo(DomainWrapperClient.Credentials credentials, string token)
        {
            return await this.GetTokenInfo(credentials, token, false);
        }

        /// <summary>
        /// Asks the server about a foreign token using the caller's credentials for authorisation.
        /// On success it fills IsOk, Token, User, Login, Username, FullName and DomainName from the
        /// token owner's base info; otherwise it returns a TokenInfo with IsOk false. Unsupported
        /// or null credential types throw NotImplementedException.
        /// </summary>
        public async Task<DomainWrapperClient.TokenInfo> GetTokenInfo(DomainWrapperClient.Credentials credentials, string token, bool error14supported)
        {
            var result = new DomainWrapperClient.TokenInfo();

            // Returns null for anything other than login/password, RFID or token credentials,
            // which leads to the throw below.
            var getTokenInfoReq = this.ConvertCredentialsToRequestMessageBase<GetTokenInfoRequest>(credentials);
            if (getTokenInfoReq != null)
            {
                getTokenInfoReq.ForeignToken = token;
                var getTokenResp = await m_Domain2Client.GetTokenInfoAsync(getTokenInfoReq);
                // Accepts 0, or CHANGE_AFTER_1ST_LOGIN when error14supported is true; the raw
                // server code is compared here, not the mapped GlobalResultCode.
                if ((getTokenResp.GlobalResult != null && getTokenResp.GlobalResult.Result == 0) || (error14supported && getTokenResp.GlobalResult.Result == (uint)DomainExceptionType.CHANGE_AFTER_1ST_LOGIN))
                {
                    var userInfoBase = getTokenResp.GetUserBaseInfo();
                    result.Token = token;
                    result.IsOk = true;
                    result.User = userInfoBase.Guid.Value;
                    result.Login = userInfoBase.UserInfoBaseData.Login;
                    // Username falls back to Login when the user has no first name.
                    result.Username = userInfoBase.UserInfoBaseData.Name ?? result.Login;
                    result.FullName = userInfoBase.UserInfoBaseData.FullyQualifiedName;
                    // DomainName is derived from the fully qualified user name rather than read
                    // from domain info.
                    result.DomainName = userInfoBase.UserInfoBaseData.GetDomainFromFullName();
                }
            }
            else
            {
                // Message contains the full .NET type name of the credentials object.
                throw new NotImplementedException("This credentials type is not supported: " + credentials.GetType().FullName);
            }

            return result;
        }

        /// <summary>
        /// Returns the caller's metadata, optionally narrowed by keys and by values; both filters
        /// apply when both are given. Returns null when the user record cannot be loaded.
        /// </summary>
        public async Task<IEnumerable<DomainWrapperClient.Metadata>> GetUserMetadata(DomainWrapperClient.Credentials credentials, string[] keys, string[] values)
        {
            Tuple<UserInfoBase, List<GroupInfo>, List<UserMetadataInfo>, List<AuthInfo>> subResult = null;
            // Persistent tokens reach the same loader after being exchanged for login/password
            // credentials.
            if (this.IsTokenPersistent(credentials))
            {
                subResult = await this.GetUserInfoPersistentToken(credentials, true, false, null);
            }
            else
            {
                // Arguments: no groups, metadata yes, no auth info, no external permissions.
                subResult = await this.GetUserInfo(
                    credentials,
                    false,
                    true,
                    false,
                    false,
                    null);
            }
            if (subResult != null)
            {
                var subOutput = this.ConvertToMetadata(subResult.Item3);
                // ConvertToMetadata always returns a list, so this branch is taken whenever
                // subResult is non-null.
                if (subOutput != null)
                {
                    // filtering by key
                    if (keys != null && keys.Length > 0)
                    {
                        // For metadata {a=1, b=2, c=3} and keys ["a","c"] this leaves {a=1, c=3};
                        // comparison is exact and case-sensitive.
                        subOutput = subOutput.Where(x => keys.Contains(x.Key));
                    }

                    // filtering by values
                    if (values != null && values.Length > 0)
                    {
                        // Applied after the key filter and materialised to a list; with the set
                        // above and values ["3"] the output is {c=3}.
                        subOutput = subOutput.Where(x => values.Contains(x.Value)).ToList();
                    }

                    return subOutput;
                }
            }

            // Null, not an empty list, signals that the user could not be loaded.
            return null;
        }

        /// <summary>
        /// Writes the given key/value pairs as the caller's metadata for this client's application,
        /// with Replace = true. Returns true only when the server replies with Result 0, false when
        /// user identifiers cannot be resolved or the server rejects the call.
        /// </summary>
        public async Task<bool> SetUserMetadata(DomainWrapperClient.Credentials credentials, IEnumerable<DomainWrapperClient.Metadata> metadata)
        {
            bool result = false;

            var credentialsAdapt = credentials;
            // Persistent tokens are swapped for login/password credentials so both identifier
            // resolution and the request authenticate as the mapped account.
            if (this.IsTokenPersistent(credentials))
            {
                credentialsAdapt = this.ConvertPersistentTokenCredentials(credentials as DomainWrapperClient.CredentialsToken);
            }

            // Resolves (user, domain) from cache, token info or a temporary login; null means the
            // lookup failed and false is returned without a server write.
            var userIdentifiers = await this.GetSetUserIdentifiersByCredentials(credentialsAdapt);
            if (userIdentifiers != null)
            {
                var setMetadataReq = this.ConvertCredentialsToRequestMessageBase<SetMetadataRequest>(credentialsAdapt);
                if (setMetadataReq != null)
                {
                    // Only Key and Value are copied; the App field of each incoming Metadata is
                    // not sent, since the request's App is this client's application id.
                    var metadataForRequest = metadata.Select(
                        x => new UserMetadataInfoData
                        {
                            Key = x.Key,
                            Value = x.Value
                        });
                    setMetadataReq.SetMetadata(metadataForRequest.ToArray());
                    setMetadataReq.User = userIdentifiers.Item1;
                    setMetadataReq.Domain = userIdentifiers.Item2;
                    setMetadataReq.App = this.m_ApplicationId;
                    // Replace = true is passed on every call from this method.
                    setMetadataReq.Replace = true;
                    var setMetadataResp = await m_Domain2Client.SetMetadataAsync(setMetadataReq);
                    if (setMetadataResp.GlobalResult != null && setMetadataResp.GlobalResult.Result == 0)
                    {
                        result = true;
                    }
                }
                else
                {
                    // Reached only for credential types the request builder does not handle.
                    throw new NotImplementedException("This credentials type is not supported: " + credentialsAdapt.GetType().FullName);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the server's default domain name. The request is built from the caller's
        /// credentials; a missing reply or any non-zero Result, including a missing GlobalResult,
        /// raises an Exception carrying the code.
        /// </summary>
        public async Task<string> GetDefaultDomain(DomainWrapperClient.Credentials credentials)
        {
            var getDdnReq = this.ConvertCredentialsToRequestMessageBase<GetDefaultDomainNameRequest>(credentials);
            var getDdnResp = await m_Domain2Client.GetDefaultDomainNameAsync(getDdnReq);
            // With GlobalResult null the null-conditional gives null, which is not equal to 0, so
            // that case throws too.
            if (getDdnResp == null || getDdnResp.GlobalResult?.Result != 0)
            { throw new Exception($"DS2 GetDefaultDomainNameAsync return bad code: {getDdnResp?.GlobalResult?.Result}"); }
            return getDdnResp.DefaultDomainName;
        }

        /// <summary>
        /// Creates a native user with the STANDARD domain role and one USR_PWD auth entry holding
        /// the given password. Throws when no password is supplied; otherwise returns the converted
        /// server result plus the new Guid when the server sends one.
        /// </summary>
        public async Task<RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.CreateUserResponse>> CreateUser(RALROVO.Service.Shared.Rest.V3.ServerCredentialsV3 credentials, DomainWrapperClient.CreateUserRequest createUserRequest)
        {
            // OperType 0 is the value this file uses for creating records (CreateGroup and
            // SetDevice also use 0; updates use 1).
            var setUserReq = new SetUserRequest()
            {
                AppId = 1,
                Domain = createUserRequest.DomainGuid.ValueOrDefault,
                OperType = 0,
                Token = credentials.Token
            };

            // Walks Auth → Password → AuthData with null-conditionals, so any missing level counts
            // as no password.
            bool hasPassword = createUserRequest.Auth.ValueOrDefault?.Password.ValueOrDefault?.AuthData.ValueOrDefault != null;
            if(!hasPassword)
            {
                throw new Exception("DS2.CreateUser - Missing password");
            }

            // Optional request fields fall back to their defaults through ValueOrDefault.
            setUserReq.SetUserInfo(new UserInfoFull()
            {
                UserInfoBase = new UserInfoBase()
                {
                    
                        DomainInfoRole = new DomainInfoRole()
                        {
                            Role = DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD
                        },
                        UserInfoBaseData = new UserInfoBaseData()
                        {
                            Description = createUserRequest.Description.ValueOrDefault,
                            Login = createUserRequest.Login.ValueOrDefault,
                            Name = createUserRequest.Firstname.ValueOrDefault,
                            Surname = createUserRequest.Surname.ValueOrDefault,
                            ValidTo = createUserRequest.ValidTo.ValueOrDefault
                        },
                        UserInfoDetail = new UserInfoDetail()
                        {
                            ValidFrom = createUserRequest.ValidFrom.ValueOrDefault,
                            Mail = createUserRequest.Email.ValueOrDefault,
                            Phone = createUserRequest.Phone.ValueOrDefault
                        }
                    
                },
                AuthInfo = new List<AuthInfo>
                {
                    new AuthInfo()
                    {
                        // AuthDataVPSS is the alias for the username/password AuthData type
                        // imported at the top of the file.
                        AuthData = new AuthDataVPSS()
                        {
                            Password = createUserRequest.Auth.ValueOrDefault.Password.ValueOrDefault.AuthData.ValueOrDefault.Password.ValueOrDefault
                        },
                        Type = AuthInfo.AuthInfoKeys_Type.USR_PWD
                    }
                }
            });
            // The caller's token authorises the create; no application-id credentials are
            // involved.
            var setUserResponse = await this.m_Domain2Client.SetUserAsync(setUserReq);

            // A null reply or GlobalResult is passed on to ConvertDs2Result as null.
            var result = DomainWrapperClient.ConvertDs2Result(setUserResponse?.GlobalResult);
            var data = new DomainWrapperClient.CreateUserResponse();

            // When the server returns no Guid the response still carries a success or error
            // result, with data.Guid left at its default.
            if(setUserResponse.Guid.HasValue)
            {
                data.Guid = setUserResponse.Guid.Value;
            }

            return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.CreateUserResponse>(result, data);
        }

        /// <summary>
        /// Deletes the user with the given Guid in the given domain, authorised by the caller's
        /// token. A missing Guid throws before any server call; the response carries the converted
        /// server result and an empty data object.
        /// </summary>
        public async Task<RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.DeleteUserResponse>> DeleteUser(RALROVO.Service.Shared.Rest.V3.ServerCredentialsV3 credentials, DomainWrapperClient.DeleteUserRequest deleteUserRequest)
        {
            if(!deleteUserRequest.Guid.HasValue)
            {
                throw new Exception("DS2.DeleteUser - missing guid");
            }

            // AppId is hard-set to 1, as in every administration method of this file.
            var request = new DeleteUserRequest()
            {
                AppId = 1,
                Domain = deleteUserRequest.DomainId,
                Guid = deleteUserRequest.Guid.Value,
                Token = credentials.Token
            };

            var response = await m_Domain2Client.DeleteUserAsync(request);
            var result = DomainWrapperClient.ConvertDs2Result(response?.GlobalResult);
            var data = new DomainWrapperClient.DeleteUserResponse();

            return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.DeleteUserResponse>(result, data);

        }

        /// <summary>
        /// Updates selected fields of an existing user. Only fields that carry a value are copied
        /// into the request, so omitted fields leave the UserInfoBaseData/UserInfoDetail properties
        /// at their defaults. The response carries the converted server result and an empty data
        /// object.
        /// </summary>
        public async Task<RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.UpdateUserResponse>> UpdateUser(RALROVO.Service.Shared.Rest.V3.ServerCredentialsV3 credentials, DomainWrapperClient.UpdateUserRequest updateUserRequest)
        {
            // OperType 1 is the update operation, matching UpdateUserPassword and UpdatePassword.
            var setUserReq = new SetUserRequest()
            {
                AppId = 1,
                Domain = updateUserRequest.DomainId,
                OperType = 1,
                Token = credentials.Token,
                Guid = updateUserRequest.Guid.ValueOrDefault
            };

            // Base data and detail data are collected separately because the server model keeps
            // them in different objects.
            UserInfoBaseData dataForRequest = new UserInfoBaseData();
            UserInfoDetail detailDataForRequest = new UserInfoDetail();
            if (updateUserRequest.Description.HasValue)
            {
                dataForRequest.Description = updateUserRequest.Description.Value;
            }
            if (updateUserRequest.Firstname.HasValue)
            {
                dataForRequest.Name = updateUserRequest.Firstname.Value;
            }
            // NewLogin is tested for null rather than HasValue, unlike the optional fields around
            // it.
            if (updateUserRequest.NewLogin != null)
            {
                dataForRequest.Login = updateUserRequest.NewLogin;
            }
            if (updateUserRequest.Surname.HasValue)
            {
                dataForRequest.Surname = updateUserRequest.Surname.Value;
            }
            if (updateUserRequest.ValidTo.HasValue)
            {
                dataForRequest.ValidTo = updateUserRequest.ValidTo.Value;
            }

            if (updateUserRequest.ValidFrom.HasValue)
            {
                detailDataForRequest.ValidFrom = updateUserRequest.ValidFrom.Value;
            }
            if (updateUserRequest.Email.HasValue)
            {
                detailDataForRequest.Mail = updateUserRequest.Email.Value;
            }
            if (updateUserRequest.Phone.HasValue)
            {
                detailDataForRequest.Phone = updateUserRequest.Phone.Value;
            }
            // No AuthInfo or DomainInfoRole is sent, so the update touches only base and detail
            // data.
            setUserReq.SetUserInfo(new UserInfoFull()
            {
                UserInfoBase = new UserInfoBase()
                {
                    UserInfoBaseData = dataForRequest,
                    UserInfoDetail = detailDataForRequest
                }
            });

            var setUserResponse = await this.m_Domain2Client.SetUserAsync(setUserReq);

            var result = DomainWrapperClient.ConvertDs2Result(setUserResponse?.GlobalResult);

            return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.UpdateUserResponse>(result, new DomainWrapperClient.UpdateUserResponse());

        }

        /// <summary>
        /// Lists the domains a user belongs to natively and externally as (Guid, name) pairs.
        /// Non-zero server codes become OtherServiceError and an empty user list becomes NotExists;
        /// ManageAnyDomain is always false.
        /// </summary>
        public async Task<RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetUserManagedDomainsResponse>> GetUserManagedDomains(RALROVO.Service.Shared.Rest.V3.ServerCredentialsV3 credentials, DomainWrapperClient.GetUserManagedDomainsRequest getUserRequest)
        {
            // Asks for external domains with the system-admin role check and full domain info so
            // DomainInfoRole and ExternalsDomain are filled.
            var userFullResponse = await m_Domain2Client.GetUserFullInfoAsync(new GetUserFullInfoRequest()
            {
                AppId = 1,
                Guid = getUserRequest.UserId,
                IncludingExternalDomains = true,
                IncludingExternalDomainsWithSystemAdminRoleCheck = true,
                IncludingDomainInfo = true,
                Token = credentials.Token
            });

            // Any non-zero code, including NO_DATA_FOUND, is reported as OtherServiceError.
            if(userFullResponse.GlobalResult.Result != 0)
            {
                return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetUserManagedDomainsResponse>(new RALROVO.Service.Shared.Rest.V3.ResultV3(RALROVO.Service.Shared.Rest.V3.V3BaseResultCode.OtherServiceError, "DS2.GetUser - " + userFullResponse.GlobalResult?.ToString()));
            }

            // The empty check uses FirstOrDefault on a possibly null array.
            var user = userFullResponse.GetUserInfoFull()?.FirstOrDefault();
            if(user == null)
            {
                return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetUserManagedDomainsResponse>(new RALROVO.Service.Shared.Rest.V3.ResultV3(RALROVO.Service.Shared.Rest.V3.V3BaseResultCode.NotExists, $"DS2.GetUser - UserInfoFull is null"));
            }
            
            // The first user (the one tested above) supplies the native domain and external
            // domains.
            var user2 = userFullResponse.GetUserInfoFull()[0];

            // Tuple equality compares values, so a domain appearing both natively and externally
            // is stored once.
            HashSet<Tuple<Guid, string>> managedDomains = new HashSet<Tuple<Guid, string>>();
            managedDomains.Add(new Tuple<Guid, string>(user2.UserInfoBase.DomainInfoRole.Guid.Value, user2.UserInfoBase.DomainInfoRole.DomainInfo.DomainName));
            if (user2.ExternalsDomain != null)
            {
                foreach (DomainInfoRole extDomain in user2.ExternalsDomain)
                {
                    managedDomains.Add(new Tuple<Guid, string>(extDomain.Guid.Value, extDomain.DomainInfo.DomainName));
                }
            }
   
            // At this point the code is 0, so the converted result is a success.
            var result = DomainWrapperClient.ConvertDs2Result(userFullResponse?.GlobalResult);

            return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetUserManagedDomainsResponse>(result, new DomainWrapperClient.GetUserManagedDomainsResponse()
            {
                ManagedDomains = managedDomains,
                ManageAnyDomain = false
            });
        }


        /// <summary>
        /// Collects the users of a domain in two server calls: native users first, then users
        /// attached through domain groups or domain roles. NO_DATA_FOUND is treated as an empty set
        /// for either call; any other error returns that call's result with no data. The final
        /// response carries the first call's result and all users collected.
        /// </summary>
        public async Task<RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetDomainUsersResponse>> GetDomainUsers(RALROVO.Service.Shared.Rest.V3.ServerCredentialsV3 credentials, DomainWrapperClient.GetDomainUsersRequest request)
        {
            // Native users are added with RelationType Native, external ones with
            // ExternalDirectly.
            List<DS3.Shared.AmUser> amUsers = new List<DS3.Shared.AmUser>();

            // No user Guid is set, so the server returns every user of the domain.
            var getUserFullInfoRequest = new GetUserFullInfoRequest()
            {
                AppId = 1,
                Domain = request.DomainGuid.ValueOrDefault,
                Token = credentials.Token
            };

            var getUserFullInfoResponse = await m_Domain2Client.GetUserFullInfoAsync(getUserFullInfoRequest);

            var result = DomainWrapperClient.ConvertDs2Result(getUserFullInfoResponse?.GlobalResult);
            // DB_DATA_VALUE_NOT_FOUND is the mapping of NO_DATA_FOUND, i.e. a domain with no
            // native users.
            if(result.Code == 0 || result.Code == (uint)RALROVO.Core.Rest.RemoteData.GlobalResultCode.DB_DATA_VALUE_NOT_FOUND)
            {
                // USER_NOT_FOUND means empty result set, which is okay for our use case.

                var users = getUserFullInfoResponse.GetUserInfoFull();
                // Null and empty arrays both skip the loop, leaving amUsers empty.
                if(users != null && users.Length > 0)
                {
                    foreach(var user in users)
                    {
                        // Entries without base info are skipped rather than failing the whole
                        // call.
                        if (user.UserInfoBase != null)
                        {
                            amUsers.Add(new DS3.Shared.AmUser()
                            {
                                Guid = user.UserInfoBase.Guid.Value,
                                NativeDomain = new DS3.Shared.AmDomainBase() { Name = Domain2.Shared.DataModel.DataModelHelpers.GetDomainAndLoginFromFullName(user.UserInfoBase.UserInfoBaseData.FullyQualifiedName).Item1, RelationType = DS3.Shared.AmRelationType.Native },
                                Description = user.UserInfoBase.UserInfoBaseData.Description,
                                Firstname = user.UserInfoBase.UserInfoBaseData.Name,
                                RelationType = DS3.Shared.AmRelationType.Native,
                                Login = user.UserInfoBase.UserInfoBaseData.Login,
                                Email = user.UserInfoBase.UserInfoDetail?.Mail,
                                Phone = user.UserInfoBase.UserInfoDetail?.Phone,
                                Surname = user.UserInfoBase.UserInfoBaseData.Surname,
                                ValidFrom = user.UserInfoBase.UserInfoDetail?.ValidFrom,
                                ValidTo = user.UserInfoBase.UserInfoBaseData.ValidTo
                            });
                        }
                    }
                }
            }
            else
            {
                return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetDomainUsersResponse>(result);
            }

            // OK, we got native, let's do external


            var getDomainExternalUsersVer2Request = new GetDomainExternalUsersVer2Request()
            {
                AppId = 1,
                Domain = request.DomainGuid.ValueOrDefault,
                Token = credentials.Token,
                IncludingUserInfoDetail = true
            };

            // IncludingUserInfoDetail is set so Email, Phone and ValidFrom can be filled for
            // external users.
            var getDomainExternalUsersVer2Response = await m_Domain2Client.GetDomainExternalUsersVer2Async(getDomainExternalUsersVer2Request);

            var result2 = DomainWrapperClient.ConvertDs2Result(getDomainExternalUsersVer2Response?.GlobalResult);
            // An error here discards the native users already collected and returns only result2.
            if (result2.Code == 0 || result2.Code == (uint)RALROVO.Core.Rest.RemoteData.GlobalResultCode.DB_DATA_VALUE_NOT_FOUND)
            {
                // USER_NOT_FOUND means empty result set, which is okay for our use case.

                var usersFromDomainGroup = getDomainExternalUsersVer2Response.GetExtUsersFromDomainGroup()?.Select(o => o.UserInfoBase);
                var usersFromDomainRole = getDomainExternalUsersVer2Response.GetExtUsersFromDomainRole()?.Select(o => o.UserInfoBase);
                List<UserInfoBase> extUsers = new List<UserInfoBase>();
                // Union merges group-derived and role-derived users and drops entries that compare
                // equal, so a user reached both ways is listed once when its UserInfoBase
                // instances are equal.
                extUsers = extUsers.Union(usersFromDomainGroup ?? Enumerable.Empty<UserInfoBase>()).Union(usersFromDomainRole ?? Enumerable.Empty<UserInfoBase>()).ToList();

                if (extUsers.Count > 0)
                {
                    foreach (var user in extUsers)
                    {
                        if (user.UserInfoBaseData != null)
                        {
                            // NativeDomain.Name is the domain part of the user's fully qualified
                            // name, i.e. the user's own home domain, not the domain being queried.
                            amUsers.Add(new DS3.Shared.AmUser()
                            {
                                Guid = user.Guid.Value,
                                NativeDomain = new DS3.Shared.AmDomainBase() { Name = Domain2.Shared.DataModel.DataModelHelpers.GetDomainAndLoginFromFullName(user.UserInfoBaseData.FullyQualifiedName).Item1, RelationType = DS3.Shared.AmRelationType.ExternalDirectly},
                                Description = user.UserInfoBaseData.Description,
                                Firstname = user.UserInfoBaseData.Name,
                                RelationType = DS3.Shared.AmRelationType.ExternalDirectly,
                                Login = user.UserInfoBaseData.Login,
                                Email = user.UserInfoDetail?.Mail,
                                Phone = user.UserInfoDetail?.Phone,
                                Surname = user.UserInfoBaseData.Surname,
                                ValidFrom = user.UserInfoDetail?.ValidFrom,
                                ValidTo = user.UserInfoBaseData.ValidTo
                            });
                        }
                    }
                }
            }
            else
            {
                return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetDomainUsersResponse>(result2);
            }

            // Returns the first call's result, so a DB_DATA_VALUE_NOT_FOUND code from the native
            // query is what the caller sees even when external users were found.
            return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetDomainUsersResponse>(result, new DomainWrapperClient.GetDomainUsersResponse()
            {
                Users = amUsers
            });
        }

        /// <summary>
        /// Looks up a single user by fully qualified name within a domain. One match returns its
        /// Guid, login and native domain; zero matches return NotExists; several matches return
        /// AlreadyExists.
        /// </summary>
        public async Task<RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetUserBaseResponse>> GetUserBase(RALROVO.Service.Shared.Rest.V3.ServerCredentialsV3 credentials, DomainWrapperClient.GetUserBaseRequest request)
        {
            // The filter key names the server-side field path to match against
            // request.UserFullName.
            var getUserBaseInfoRequest = new GetUserBaseInfoRequest()
            {
                AppId = 1,
                Domain = request.DomainId,
                Filter = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("UserInfoBaseData.FullyQualifiedName", request.UserFullName) },
                Token = credentials.Token,
            };

            var getUserBaseInfoResponse = await m_Domain2Client.GetUserBaseInfoAsync(getUserBaseInfoRequest);

            var result = DomainWrapperClient.ConvertDs2Result(getUserBaseInfoResponse?.GlobalResult);
            // Any non-zero code, including NO_DATA_FOUND, is returned unchanged without data.
            if(result.Code == 0)
            {
                var users = getUserBaseInfoResponse.GetUserInfo();
                // Only an exact single match is turned into data.
                if(users != null && users.Length == 1)
                {
                    return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetUserBaseResponse>(result, new DomainWrapperClient.GetUserBaseResponse()
                    {
                        Guid = users[0].Guid.Value,
                        Login = users[0].UserInfoBaseData.Login,
                        NativeDomain = new DS3.Shared.AmDomainBase() { Name = Domain2.Shared.DataModel.DataModelHelpers.GetDomainAndLoginFromFullName(users[0].UserInfoBaseData.FullyQualifiedName).Item1, RelationType = DS3.Shared.AmRelationType.Native }
                    });
                }
                else if(users == null || users.Length == 0)
                {
                    // No user with that full name in the domain.
                    return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetUserBaseResponse>(new RALROVO.Service.Shared.Rest.V3.ResultV3(RALROVO.Service.Shared.Rest.V3.V3BaseResultCode.NotExists));
                }
                else
                {
                    // More than one user matched the same full name.
                    return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetUserBaseResponse>(new RALROVO.Service.Shared.Rest.V3.ResultV3(RALROVO.Service.Shared.Rest.V3.V3BaseResultCode.AlreadyExists));
                }
            }
            else
            {
                return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetUserBaseResponse>(result);
            }
        }

        /// <summary>
        /// Replaces a user's password by an administrator token. It first reads the user's auth
        /// entries to find the existing USR_PWD entry, then sends an update that targets that
        /// entry's Guid with the new password. Users without that entry get NotExists.
        /// </summary>
        public async Task<RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.UpdateUserPasswordResponse>> UpdateUserPassword(RALROVO.Service.Shared.Rest.V3.ServerCredentialsV3 credentials, DomainWrapperClient.UpdateUserPasswordRequest request)
        {
            // IncludingAuthInfo is required so the USR_PWD entry and its Guid come back.
            var getUserFullInfoRequest = new GetUserFullInfoRequest()
            {
                AppId = 1,
                Domain = request.DomainId,
                Guid = request.Guid.ValueOrDefault,
                IncludingAuthInfo = true,
                Token = credentials.Token
            };

            var getUserFullInfoResponse = await m_Domain2Client.GetUserFullInfoAsync(getUserFullInfoRequest);
            var result = DomainWrapperClient.ConvertDs2Result(getUserFullInfoResponse?.GlobalResult);
            if(result.Code == 0)
            {
                var users = getUserFullInfoResponse.GetUserInfoFull();
                if(users != null && users.Length == 1)
                {
                    var user = users[0];

                    // Only the first username/password entry is used if there are several.
                    var userAuthInfo = user.AuthInfo?.Where(x => x.Type == AuthInfo.AuthInfoKeys_Type.USR_PWD).FirstOrDefault();
                    // The server is not asked to add a new password entry; missing entries are
                    // reported instead.
                    if(userAuthInfo == null)
                    {
                        return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.UpdateUserPasswordResponse>(new RALROVO.Service.Shared.Rest.V3.ResultV3(RALROVO.Service.Shared.Rest.V3.V3BaseResultCode.NotExists, "User has not set this auth type"));
                    }

                    // OperType 1 updates the existing user; no old password is sent, unlike
                    // UpdatePassword.
                    var setUserReq = new SetUserRequest()
                    {
                        AppId = 1,
                        Domain = request.DomainId,
                        Guid = request.Guid.ValueOrDefault,
                        OperType = 1,
                        Token = credentials.Token
                    };

                    setUserReq.SetUserInfo(new UserInfoFull()
                    {
                        AuthInfo = new List<AuthInfo>()
                        {
                            new AuthInfo()
                            {
                                // Reusing userAuthInfo.Guid ties the new password to the existing
                                // auth entry.
                                AuthData = new AuthDataVPSS()
                                {
                                    Password = request.NewAuthData.ValueOrDefault.Password.ValueOrDefault
                                },
                                Guid = userAuthInfo.Guid,
                                Type = AuthInfo.AuthInfoKeys_Type.USR_PWD,
                            }
                        }
                    });

                    // The write's own result replaces the read result in the response.
                    var setUserResult = await m_Domain2Client.SetUserAsync(setUserReq);
                    return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.UpdateUserPasswordResponse>(DomainWrapperClient.ConvertDs2Result(setUserResult?.GlobalResult), new DomainWrapperClient.UpdateUserPasswordResponse());
                }
                else if(users == null || users.Length == 0)
                {
                    return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.UpdateUserPasswordResponse>(new RALROVO.Service.Shared.Rest.V3.ResultV3(RALROVO.Service.Shared.Rest.V3.V3BaseResultCode.NotExists, "User not found"));
                }
                else
                {
                    return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.UpdateUserPasswordResponse>(new RALROVO.Service.Shared.Rest.V3.ResultV3(RALROVO.Service.Shared.Rest.V3.V3BaseResultCode.AlreadyExists));
                }
            }
            else
            {
                return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.UpdateUserPasswordResponse>(result);
            }
        }

        /// <summary>
        /// Resolves a group name within a domain to its Guid. The name is matched on the full
        /// "Domain\Group" form, e.g. DomainName "plant" and GroupName "ops" become "plant\ops".
        /// </summary>
        public async Task<RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetGroupIdResponse>> GetGroupId(RALROVO.Service.Shared.Rest.V3.ServerCredentialsV3 credentials, DomainWrapperClient.GetGroupIdRequest request)
        {
            // The backslash is a C# escape, so the filter value has a single backslash between
            // domain and group.
            var getGroupResp = await m_Domain2Client.GetGroupInfoAsync(new GetGroupInfoRequest()
            {
                AppId = 1,
                Filter = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("GroupDetail.FullyQualifiedName", request.DomainName + "\\" + request.GroupName) },
                Domain = request.DomainId,
                Token = credentials.Token
            });

            var result = DomainWrapperClient.ConvertDs2Result(getGroupResp?.GlobalResult);
            if (result.Code != 0)
            {
                return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetGroupIdResponse>(result);
            }

            var groups = getGroupResp.GetGroupInfo();
            // No match still returns a success result, with GroupId left at its default.
            if (groups.Count() == 0)
            {
                return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetGroupIdResponse>(result, new DomainWrapperClient.GetGroupIdResponse());
            }

            // Ambiguous names are reported as OtherServiceError instead of choosing one.
            if (groups.Count() > 1)
            {
                return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetGroupIdResponse>(new RALROVO.Service.Shared.Rest.V3.ResultV3(RALROVO.Service.Shared.Rest.V3.V3BaseResultCode.OtherServiceError, "DS2.GetGroupId - more groups found for this name"));
            }

            // Exactly one match: its Guid is returned.
            return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetGroupIdResponse>(result, new DomainWrapperClient.GetGroupIdResponse()
            {
                GroupId = groups.First().Guid.Value
            });
        }

        /// <summary>
        /// Adds a user to a group by the user's fully qualified name, built as native domain,
        /// backslash, member name. A missing domain or name contributes an empty string through
        /// ValueOrDefault.
        /// </summary>
        public async Task<RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.AddMemberToGroupByFullnameResponse>> AddMemberToGroupByFullname(RALROVO.Service.Shared.Rest.V3.ServerCredentialsV3 credentials, DomainWrapperClient.AddMemberToGroupByFullnameRequest request)
        {
            // The group is addressed by Guid; the member by name, so no user Guid lookup is
            // needed.
            var assignUserToGroupRequest = new AssignUserToGroupRequest()
            {
                AppId = 1,
                Group = request.ParentGroupGuid.ValueOrDefault,
                Token = credentials.Token,
                UserFullyQualifiedName = request.MemberNativeDomainName.ValueOrDefault + "\\" + request.MemberName.ValueOrDefault
            };

            var response = await m_Domain2Client.AssignUserToGroupAsync(assignUserToGroupRequest);
            var result = DomainWrapperClient.ConvertDs2Result(response?.GlobalResult);
            if (result.Code != 0)
            {
                return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.AddMemberToGroupByFullnameResponse>(result);
            }

            // On success a fresh ResultV3 with the enum's default code is returned rather than the
            // converted server result.
            return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.AddMemberToGroupByFullnameResponse>(new RALROVO.Service.Shared.Rest.V3.ResultV3(default(RALROVO.Service.Shared.Rest.V3.V3BaseResultCode)), new DomainWrapperClient.AddMemberToGroupByFullnameResponse());
        }

        /// <summary>
        /// Removes a user, given by fully qualified name, from a group given by Guid, authorised by
        /// the caller's token; returns the server error or a default-code success.
        /// </summary>
        public async Task<RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.RemoveMemberFromGroupResponse>> RemoveMemberFromGroup(RALROVO.Service.Shared.Rest.V3.ServerCredentialsV3 credentials, DomainWrapperClient.RemoveMemberFromGroupRequest request)
        {
            // UserFullName is passed as given, so the caller supplies the "Domain\Login" form.
            var removeUserFromGroupRequest = new RemoveUserFromGroupRequest()
            {
                AppId = 1,
                Group = request.ParentGroupGuid.ValueOrDefault,
                Token = credentials.Token,
                UserFullyQualifiedName = request.UserFullName
            };

            var response = await m_Domain2Client.RemoveUserFromGroupAsync(removeUserFromGroupRequest);
            var result = DomainWrapperClient.ConvertDs2Result(response?.GlobalResult);
            if (result.Code != 0)
            {
                return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.RemoveMemberFromGroupResponse>(result);
            }

            return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.RemoveMemberFromGroupResponse>(new RALROVO.Service.Shared.Rest.V3.ResultV3(default(RALROVO.Service.Shared.Rest.V3.V3BaseResultCode)), new DomainWrapperClient.RemoveMemberFromGroupResponse());
        }

        /// <summary>
        /// Creates a group with the given name and description and the STANDARD domain role;
        /// returns its new Guid, the server error, or OtherServiceError when success comes back
        /// without a Guid.
        /// </summary>
        public async Task<RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.CreateGroupResponse>> CreateGroup(RALROVO.Service.Shared.Rest.V3.ServerCredentialsV3 credentials, DomainWrapperClient.CreateGroupRequest request)
        {
            // OperType 0 creates the group, as in CreateUser.
            var setGroupReq = new SetGroupRequest()
            {
                AppId = 1,
                Domain = request.DomainGuid.ValueOrDefault,
                OperType = 0,
                Token = credentials.Token
            };

            setGroupReq.SetGroupInfo(new GroupInfo()
            {
                GroupDetail = new GroupDetail()
                {
                    Name = request.Name.ValueOrDefault,
                    Description = request.Description.ValueOrDefault
                },
                DomainInfoRole = new DomainInfoRole()
                {
                    Role = DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD
                }
            });

            var setGroupResp = await m_Domain2Client.SetGroupAsync(setGroupReq);
            var result = DomainWrapperClient.ConvertDs2Result(setGroupResp?.GlobalResult);
            if (result.Code != 0)
            {
                return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.CreateGroupResponse>(result);
            }

            // A success reply without a Guid is turned into an error so callers never receive an
            // empty group id as success.
            if (!setGroupResp.Guid.HasValue)
            {
                return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.CreateGroupResponse>(new RALROVO.Service.Shared.Rest.V3.ResultV3(RALROVO.Service.Shared.Rest.V3.V3BaseResultCode.OtherServiceError, "DS2 return empty guid when try to create group"));
            }

            return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.CreateGroupResponse>(new RALROVO.Service.Shared.Rest.V3.ResultV3(default(RALROVO.Service.Shared.Rest.V3.V3BaseResultCode)), new DomainWrapperClient.CreateGroupResponse()
            {
                Guid = setGroupResp.Guid.Value
            });
        }

        /// <summary>
        /// Lists the direct users of a group as AmUser objects with RelationType Native.
        /// NO_DATA_FOUND counts as success with the list GetUsers returns.
        /// </summary>
        public async Task<RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetGroupUsersResponse>> GetGroupUsers(RALROVO.Service.Shared.Rest.V3.ServerCredentialsV3 credentials, DomainWrapperClient.GetGroupUsersRequest request)
        {
            // ResultType 0 is passed on as the server's result selector.
            var getGroupUsersAndGroupsRequest = new GetGroupUsersAndGroupsRequest()
            {
                AppId = 1,
                Domain = request.DomainId,
                Guid = request.GroupId,
                Token = credentials.Token,
                ResultType = 0
            };

            var getGroupUsersAndGroupsResp = await m_Domain2Client.GetGroupUsersAndGroupsAsync(getGroupUsersAndGroupsRequest);
            var result = DomainWrapperClient.ConvertDs2Result(getGroupUsersAndGroupsResp?.GlobalResult);
            // Both accepted codes build data; every other code returns the result alone.
            if (result.Code == 0 || result.Code == (uint)RALROVO.Core.Rest.RemoteData.GlobalResultCode.DB_DATA_VALUE_NOT_FOUND)
            {
                return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetGroupUsersResponse>(result, new DomainWrapperClient.GetGroupUsersResponse()
                {
                    Users = getGroupUsersAndGroupsResp.GetUsers().Select(user => new DS3.Shared.AmUser()
                    {
                        Guid = user.Guid.Value,
                        NativeDomain = new DS3.Shared.AmDomainBase() { Name = Domain2.Shared.DataModel.DataModelHelpers.GetDomainAndLoginFromFullName(user.UserInfoBaseData.FullyQualifiedName).Item1, RelationType = DS3.Shared.AmRelationType.Native },
                        Description = user.UserInfoBaseData.Description,
                        Firstname = user.UserInfoBaseData.Name,
                        RelationType = DS3.Shared.AmRelationType.Native,
                        Login = user.UserInfoBaseData.Login,
                        Email = user.UserInfoDetail?.Mail,
                        Phone = user.UserInfoDetail?.Phone,
                        Surname = user.UserInfoBaseData.Surname,
                        ValidFrom = user.UserInfoDetail?.ValidFrom,
                        ValidTo = user.UserInfoBaseData.ValidTo
                    }).ToList()
                });
            }

            // Error path: only the converted result, no user list.
            return new RALROVO.Service.Shared.Rest.V3.ResponseV3<DomainWrapperClient.GetGroupUsersResponse>(result);
        }

        #region DS2 related methods, not DomainClientManager

        /// <summary>
        /// Authenticates login/password or RFID credentials and, on code 0 or
        /// TOKEN_IS_ABOUT_TO_EXPIRE, fills Ds2AuthenticateResult and records the token, login text,
        /// user and domain in m_UserDescriptionCache. Token credentials, unknown types and empty
        /// login text throw NotImplementedException. Other error codes return a result with Result
        /// set and Data null.
        /// </summary>
        public async Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult>> Authenticate(DomainWrapperClient.Credentials credentials)
        {
            var result = new RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult>();

            // Built before the type checks; null here leads to the throw below.
            var authReq = this.ConvertCredentialsToRequestMessageBase<AuthRequest>(credentials);
            // Cache key for the login side: the full login name for passwords, the chip number for
            // RFID. Token credentials leave it null, which makes them unsupported here.
            string loginCredentials = null;
            if (credentials is DomainWrapperClient.CredentialsLoginPassword)
            {
                loginCredentials = ((DomainWrapperClient.CredentialsLoginPassword)credentials).GetFullName();
            }
            else if (credentials is DomainWrapperClient.CredentialsRfid)
            {
                loginCredentials = ((DomainWrapperClient.CredentialsRfid)credentials).RfidChipNumber;
            }

            // Both a request and a non-empty key are required; an RFID credential with an empty
            // chip number throws too.
            if (null != authReq && !String.IsNullOrEmpty(loginCredentials))
            {
                var resultTmp = await m_Domain2Client.AuthenticateAsync(authReq);
                result.Result = this.ConvertToGlobalResult(resultTmp);

                // Data is filled for TOKEN_IS_ABOUT_TO_EXPIRE as well, so callers decide
                // themselves whether that code counts as success.
                if (result.Result != null && (result.Result.Code == 0 || (long)result.Result.Code == (uint)RALROVO.Core.Rest.RemoteData.GlobalResultCode.TOKEN_IS_ABOUT_TO_EXPIRE))
                {
                    result.Data = new DomainWrapperClient.Ds2AuthenticateResult();
                    result.Data.Token = resultTmp.Token;
                    result.Data.User = resultTmp.User;
                    // Chained assignment: Username and Login both receive the server's login
                    // value.
                    result.Data.Username =
                    result.Data.Login = resultTmp.Login;
                    result.Data.FullName = resultTmp.FullyQualifiedName;
                    result.Data.Domain = resultTmp.Domain;
                    result.Data.DomainName = resultTmp.DomainName;
                    result.Data.AuthUserLogin = resultTmp.Login; //same as login method
                    result.Data.AuthUserDomain = resultTmp.DomainName; //same as login method
                    result.Data.AsUserLogin = resultTmp.Login; //the same user which is authenticated
                    result.Data.AsUserDomain = resultTmp.DomainName; //the same user which is authenticated
                    result.Data.ClientType = DomainWrapperClient.DomainClientType.DS2;

                    // Caching both token and login lets the next identifier lookup for either skip
                    // the server call.
                    this.m_UserDescriptionCache.Set(resultTmp.Token, loginCredentials, resultTmp.User, resultTmp.Domain);
                }
            }
            else
            {
                // Message reports the credentials' full type name.
                throw new NotImplementedException("This credentials type is not supported: " + credentials.GetType().FullName);
            }

            return result;
        }

        /// <summary>
        /// Logs in with login/password credentials while asking the server for a token of
        /// userToImpersonate. On success it reads the new token's own info to describe the
        /// impersonated user, keeps the authenticating login and domain in AuthUser fields, and
        /// caches the token's user and domain.
        /// </summary>
        public async Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult>> AuthenticateImperson(DomainWrapperClient.Credentials credentials, string userToImpersonate)
        {
            var result = new RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult>();

            var authReq = this.ConvertCredentialsToRequestMessageBase<AuthImpersonRequest>(credentials);

            // Only login/password credentials can impersonate; RFID and token credentials throw.
            if (null != authReq && credentials is DomainWrapperClient.CredentialsLoginPassword)
            {
                string loginCredentials = ((DomainWrapperClient.CredentialsLoginPassword)credentials).GetFullName();

                // The target is passed as given; the server resolves it.
                authReq.UserToImpersonate = userToImpersonate;
                var resultTmp = await m_Domain2Client.AuthenticateImpersonAsync(authReq);
                result.Result = this.ConvertToGlobalResult(resultTmp);

                if (result.Result != null && (result.Result.Code == 0 || (long)result.Result.Code == (uint)RALROVO.Core.Rest.RemoteData.GlobalResultCode.TOKEN_IS_ABOUT_TO_EXPIRE))
                {
                    result.Data = new DomainWrapperClient.Ds2AuthenticateResult();
                    result.Data.Token = resultTmp.Token;
                    result.Data.User = resultTmp.User;
                    result.Data.Domain = resultTmp.Domain;
                    result.Data.ClientType = DomainWrapperClient.DomainClientType.DS2;
                    result.Data.AuthUserLogin = ((DomainWrapperClient.CredentialsLoginPassword)credentials).Login; //the same login as we are login to server with
                    result.Data.AuthUserDomain = ((DomainWrapperClient.CredentialsLoginPassword)credentials).Domain; //the same domain name as we are login to server with

                    // Uses the new token as both credential and subject, with error14supported
                    // true, so a CHANGE_AFTER_1ST_LOGIN token still yields details.
                    var tokenInfoResult = await this.GetTokenInfo(new DomainWrapperClient.CredentialsToken() { Token = result.Data.Token }, result.Data.Token, true);
                    if (tokenInfoResult.IsOk)
                    {
                        result.Data.Login = tokenInfoResult.Login;
                        // Example: token owner "Operator" requested by full login "plant\admin"
                        // gives Username "Operator (plant\admin)".
                        result.Data.Username = String.Format($"{tokenInfoResult.Username} ({loginCredentials})");
                        result.Data.DomainName = tokenInfoResult.DomainName;
                        result.Data.FullName = tokenInfoResult.FullName;

                        result.Data.AsUserLogin = tokenInfoResult.Login;
                        result.Data.AsUserDomain = tokenInfoResult.DomainName;
                    }

                    //Set user and domain to cache
                    this.m_UserDescriptionCache.Set(resultTmp.Token, null, resultTmp.User, resultTmp.Domain);
                }
            }
            else
            {
                throw new NotImplementedException("This credentials type is not supported: " + credentials.GetType().FullName);
            }

            return result;
        }

        /// <summary>
        /// Lists the caller's auth entries, optionally limited to one AuthInfoType. Each server
        /// type is converted by enum name, so a server type without a same-named AuthInfoType
        /// throws NotImplementedException and aborts the whole list. Data stays null when the user
        /// has no auth entries or the call fails.
        /// </summary>
        public async Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2AuthInfoResult>> GetAuthInfo(DomainWrapperClient.Credentials credentials, DomainWrapperClient.AuthInfoType? authInfoType)
        {
            // error14supported is true: identifier resolution with TOKEN_IS_ABOUT_TO_EXPIRE still
            // lets the request run.
            return await this.DoResponseOnLoggedInUser<GetUserFullInfoRequest, DomainWrapperClient.Ds2AuthInfoResult>(
                credentials,
                true,
                async (userFullReq, user, domain) =>
                {
                    var result = new RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2AuthInfoResult>();

                    userFullReq.Guid = user;
                    userFullReq.IncludingAuthInfo = true;
                    userFullReq.Domain = domain;
                    var userFullResp = await m_Domain2Client.GetUserFullInfoAsync(userFullReq);

                    result.Result = this.ConvertToGlobalResult(userFullResp);

                    if (result.Result != null && (result.Result.Code == 0 || result.Result.Code == (uint)RALROVO.Core.Rest.RemoteData.GlobalResultCode.TOKEN_IS_ABOUT_TO_EXPIRE))
                    {
                        // The first returned user is taken without a length check.
                        var userInfoFull = userFullResp.GetUserInfoFull()[0];

                        if (userInfoFull.AuthInfo != null)
                        {
                            result.Data = new DomainWrapperClient.Ds2AuthInfoResult();
                            foreach (AuthInfo ai in userInfoFull.AuthInfo)
                            {
                                DomainWrapperClient.AuthInfoType type;
                                // Name-based conversion: server type USR_PWD maps to
                                // AuthInfoType.USR_PWD only because both enums use that name.
                                if (!Enum.TryParse(ai.Type.ToString(), out type))
                                {
                                    throw new NotImplementedException("This authType is not supported: " + ai.Type.ToString());
                                }

                                // A null filter accepts every entry; otherwise only entries of
                                // exactly that type are added.
                                if (!authInfoType.HasValue || (authInfoType.HasValue && authInfoType == type))
                                {
                                    result.Data.Items.Add(new DomainWrapperClient.Ds2AuthInfoResultItem
                                    {
                                        Guid = ai.Guid,
                                        Type = type,
                                        ValidTo = ai.ValidTo,
                                        ValidFrom = ai.ValidFrom,
                                        ExpireIn = ai.ExpireIn,
                                        ChangeAfter1stLogin = ai.ChangeAfter1stLogin
                                    });
                                }
                            }
                        }
                    }

                    return result;
                });
        }

        /// <summary>
        /// Changes the caller's own password from oldPassword to newPassword. It resolves the
        /// caller's user and domain, reads the caller's auth entries through GetAuthInfo, picks the
        /// first USR_PWD or USR_PWD_DS1 entry and sends an update carrying both the new and the old
        /// password for that entry. result.Result always holds the latest step's result.
        /// </summary>
        public async Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<RALROVO.Core.Rest.RemoteData.EmptyData>> UpdatePassword(DomainWrapperClient.Credentials credentials, string oldPassword, string newPassword)
        {
            var result = new RALROVO.Core.Rest.RemoteData.GlobalResponse<RALROVO.Core.Rest.RemoteData.EmptyData>();

            // Built first so an unsupported credentials type throws before any server call.
            var setUserReq = this.ConvertCredentialsToRequestMessageBase<SetUserRequest>(credentials);
            if (null != setUserReq)
            {
                // Returns Item1 = result, Item2 = user Guid, Item3 = domain Guid.
                var userIdentifiers = await this.Ds2GetSetUserIdentifiersByCredentials(credentials);

                result.Result = userIdentifiers.Item1;
                if (userIdentifiers != null && (userIdentifiers.Item1.Code == 0 || userIdentifiers.Item1.Code == (uint)RALROVO.Core.Rest.RemoteData.GlobalResultCode.TOKEN_IS_ABOUT_TO_EXPIRE))
                {
                    // A null type filter returns every auth entry; the password entry is chosen
                    // below.
                    var subResult = await this.GetAuthInfo(credentials, null);

                    result.Result = subResult.Result;
                    if (subResult.Result.Code == 0 || subResult.Result.Code == (uint)RALROVO.Core.Rest.RemoteData.GlobalResultCode.TOKEN_IS_ABOUT_TO_EXPIRE)
                    {
                        // Either password type qualifies; the first one found is used.
                        DomainWrapperClient.Ds2AuthInfoResultItem authInfoPwd = subResult.Data.Items.Where(x => x.Type == DomainWrapperClient.AuthInfoType.USR_PWD || x.Type == DomainWrapperClient.AuthInfoType.USR_PWD_DS1).FirstOrDefault();
                        AuthInfo.AuthInfoKeys_Type type;
                        // Converts back to the server enum by name, the reverse of the conversion
                        // in GetAuthInfo.
                        if (authInfoPwd != null && Enum.TryParse(authInfoPwd.Type.ToString(), out type))
                        {


                            // OldAuthData carries the current password alongside the new one in
                            // the same auth entry.
                            setUserReq.SetUserInfo(new UserInfoFull
                            {
                                AuthInfo = new List<AuthInfo>(1) {
                                    new AuthInfo
                                    {
                                        Type = type,
                                        Guid = authInfoPwd.Guid,
                                        AuthData = new AuthDataVPSS
                                        {
                                            Password = newPassword
                                        },
                                        OldAuthData = new AuthDataVPSS { Password = oldPassword }
                                    }
                                }
                            });
                            // Identifiers tuple order is (result, user, domain), so Item3 is the
                            // domain and Item2 the user.
                            setUserReq.Domain = userIdentifiers.Item3;
                            setUserReq.Guid = userIdentifiers.Item2;
                            setUserReq.OperType = 1;

                            var setUserResp = await m_Domain2Client.SetUserAsync(setUserReq);
                            result.Result = this.ConvertToGlobalResult(setUserResp);
                        }
                        else
                        {
                            // Raised when the user has no password entry or its type name has no
                            // counterpart in the server enum; the message shows the credentials'
                            // ToString and the type found.
                            throw new Exception(String.Format("This user hasn't uathentication with password: {0}; or type is unknown: {1}", credentials.ToString(), authInfoPwd != null ? authInfoPwd.Type.ToString() : "null"));
                        }
                    }
                }

            }
            else
            {
                throw new NotImplementedException("This credentials type is not supported: " + credentials.GetType().FullName);
            }

            return result;
        }



        /// <summary>
        /// Reads the auth policy entries of a domain: the caller's own domain when domainName is
        /// empty, otherwise the domain whose DomainInfoDetail.DomainName equals domainName. Each
        /// entry's auth type and policy key are converted by enum name and may be limited to one
        /// AuthInfoType.
        /// </summary>
        public async Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2DomainAuthPolicyResult>> GetDomainAuthPolicy(DomainWrapperClient.Credentials credentials, DomainWrapperClient.AuthInfoType? authInfoType, string domainName)
        {
            return await this.DoResponseOnLoggedInUser<GetDomainInfoRequest, DomainWrapperClient.Ds2DomainAuthPolicyResult>(
                        credentials,
                        true,
                        async (domainInfoReq, user, domain) =>
                        {
                            var result = new RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2DomainAuthPolicyResult>();

                            // With no name, the domain Guid resolved for the caller addresses the
                            // domain directly.
                            if (String.IsNullOrEmpty(domainName))
                            {
                                domainInfoReq.Guid = domain;
                            }
                            else
                            {
                                domainInfoReq.Filter = new List<KeyValuePair<string, object>> {
                                    new KeyValuePair<string, object>("DomainInfoDetail.DomainName", domainName)
                                };
                            }

                            domainInfoReq.IncludingAuthInfoPolicy = true;

                            var domainInfoResp = await m_Domain2Client.GetDomainInfoAsync(domainInfoReq);

                            result.Result = this.ConvertToGlobalResult(domainInfoResp);

                            // NO_DATA_FOUND and TOKEN_IS_ABOUT_TO_EXPIRE are accepted too; with no
                            // domain found Data stays null.
                            if (result.Result != null && ((result.Result.Code == 0 || result.Result.Code == (uint)RALROVO.Core.Rest.RemoteData.GlobalResultCode.DB_DATA_VALUE_NOT_FOUND)
                                || result.Result.Code == (uint)RALROVO.Core.Rest.RemoteData.GlobalResultCode.TOKEN_IS_ABOUT_TO_EXPIRE))
                            {
                                // Only the first matching domain is read.
                                var domainInfoFull = domainInfoResp.GetDomainInfo()?.FirstOrDefault();

                                if (domainInfoFull != null && domainInfoFull.AuthTypePolicyInfo != null)
                                {
                                    result.Data = new DomainWrapperClient.Ds2DomainAuthPolicyResult();
                                    foreach (AuthTypePolicyInfo atpi in domainInfoFull.AuthTypePolicyInfo)
                                    {
                                        DomainWrapperClient.AuthInfoType type;
                                        // Unknown auth types or policy keys abort the whole call
                                        // with NotImplementedException.
                                        if (!Enum.TryParse(atpi.AuthType.ToString(), out type))
                                        {
                                            throw new NotImplementedException("This authType is not supported: " + atpi.AuthType.ToString());
                                        }

                                        DomainWrapperClient.AuthPolicyType policyType;
                                        // Policy keys follow the same rule as auth types: they
                                        // must exist by name in AuthPolicyType.
                                        if (!Enum.TryParse(atpi.Key.ToString(), out policyType))
                                        {
                                            throw new NotImplementedException("This authPolicyType is not supported: " + atpi.Key.ToString());
                                        }

                                        if (!authInfoType.HasValue || (authInfoType.HasValue && authInfoType == type))
                                        {
                                            result.Data.Items.Add(new DomainWrapperClient.Ds2DomainAuthPolicyResultItem
                                            {
                                                Guid = atpi.Guid,
                                                Type = type,
                                                PolicyType = policyType,
                                                Value = atpi.Value
                                            });
                                        }
                                    }
                                }
                            }

                            return result;
                        });
        }

        /// <summary>
        /// Queries users by Guid and/or filter under the caller's authorisation and converts every
        /// returned user with ConvertToUser, passing group info through when fillGroups is set.
        /// Data is filled only for code 0.
        /// </summary>
        public async Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2GetUserInfoResponse>> GetUserInfo(DomainWrapperClient.Credentials credentials, Guid? userId, Dictionary<string, object> filter, bool fillExternalPermissions, string externalPermissionsAppName, bool fillGroups = false)
        {
            return await this.DoResponseOnLoggedInUser<GetUserFullInfoRequest, DomainWrapperClient.Ds2GetUserInfoResponse>(
                credentials,
                false,
                async (userFullReq, user, domain) =>
                {
                    var result = new RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2GetUserInfoResponse>();

                    // userId may be null, leaving the filter alone to select users; the caller's
                    // own Guid supplied to the lambda is not used.
                    userFullReq.Guid = userId;
                    userFullReq.Filter = filter != null ? filter.ToList() : null;
                    userFullReq.IncludingGroupInfo = fillGroups;
                    // ALL_GROUPS is always requested; whether group info is included is decided by
                    // fillGroups.
                    userFullReq.IncludingGroupsResultType = (uint) GroupsResultType.ALL_GROUPS;

                    //require external permissions
                    if (fillExternalPermissions)
                    {
                        // Permissions are requested only for externalPermissionsAppName.
                        userFullReq.IncludingPermissionInfo = true;
                        userFullReq.AppNames = new[] { externalPermissionsAppName };
                    }

                    var userFullResp = await m_Domain2Client.GetUserFullInfoAsync(userFullReq);

                    result.Result = this.ConvertToGlobalResult(userFullResp);
                    if (result.Result != null && result.Result.Code == 0)
                    {
                        result.Data = new DomainWrapperClient.Ds2GetUserInfoResponse();

                        var userInfoFulls = userFullResp.GetUserInfoFull();
                        // Each converted user also updates m_UserRevisionsCache through
                        // ConvertToUser.
                        foreach (var userInfoFull in userInfoFulls)
                        {
                            result.Data.Users.Add(this.ConvertToUser(userInfoFull.UserInfoBase, userInfoFull.GroupInfo, fillGroups, fillExternalPermissions, externalPermissionsAppName));
                        }
                    }

                    return result;
                });
        }

        /// <summary>
        /// Queries groups by Guid and/or filter under the caller's authorisation and converts them
        /// with ConvertToGroup; Data is filled only for code 0. Groups without GroupDetail are
        /// added as null entries.
        /// </summary>
        public async Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2GetGroupInfoResponse>> GetGroupInfo(DomainWrapperClient.Credentials credentials, Guid? groupId, Dictionary<string, object> filter)
        {
            return await this.DoResponseOnLoggedInUser<GetGroupInfoRequest, DomainWrapperClient.Ds2GetGroupInfoResponse>(
                credentials,
                false,
                async (groupInfoReq, user, domain) =>
                {
                    var result = new RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2GetGroupInfoResponse>();

                    groupInfoReq.Guid = groupId;
                    groupInfoReq.Filter = filter != null ? filter.ToList() : null;

                     var groupInfoResp = await m_Domain2Client.GetGroupInfoAsync(groupInfoReq);

                    result.Result = this.ConvertToGlobalResult(groupInfoResp);
                    if (result.Result != null && result.Result.Code == 0)
                    {
                        result.Data = new DomainWrapperClient.Ds2GetGroupInfoResponse();

                        var groupInfos = groupInfoResp.GetGroupInfo();
                        foreach (var groupInfo in groupInfos)
                        {
                            result.Data.Groups.Add(this.ConvertToGroup(groupInfo));
                        }
                    }

                    return result;
                });
        }

        /// <summary>
        /// Registers a device for the calling user under the fixed "scada" application, enabled,
        /// with the given platform and name as description. Only the converted result is returned;
        /// Data keeps its default.
        /// </summary>
        public async Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2SetDeviceResponse>> SetDevice(DomainWrapperClient.Credentials credentials, string deviceId, string platform, string deviceName)
        {
            return await this.DoResponseOnLoggedInUser<SetDeviceRequest, DomainWrapperClient.Ds2SetDeviceResponse>(
                credentials,
                true,
                async (setDeviceReq, user, domain) =>
                {
                    var result = new RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2SetDeviceResponse>();

                    setDeviceReq.Domain = domain;
                    // OperType 0 creates the device record.
                    setDeviceReq.OperType = 0;
                    setDeviceReq.User = user;
                    // DeviceIdentifier and Application together identify the device; RemoveDevice
                    // sends the same pair.
                    setDeviceReq.SetDeviceInfo(
                        new DeviceInfo
                        {
                            DeviceIdentifier = deviceId,
                            Application = Ds2DeviceAppName,
                            Enable = true,
                            Platform = platform,
                            Description = deviceName
                        });
                    
                    var setDeviceResponse = await m_Domain2Client.SetDeviceAsync(setDeviceReq);

                    result.Result = this.ConvertToGlobalResult(setDeviceResponse);

                    return result;
                });
        }

        /// <summary>
        /// Deletes the calling user's device identified by deviceId under the "scada" application;
        /// returns only the converted result.
        /// </summary>
        public async Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2RemoveDeviceResponse>> RemoveDevice(DomainWrapperClient.Credentials credentials, string deviceId)
        {
            return await this.DoResponseOnLoggedInUser<DeleteDeviceRequest, DomainWrapperClient.Ds2RemoveDeviceResponse>(
                credentials,
                true,
                async (removeDeviceReq, user, domain) =>
                {
                    var result = new RALROVO.Core.Rest.RemoteData.GlobalResponse<DomainWrapperClient.Ds2RemoveDeviceResponse>();

                    removeDeviceReq.Domain = domain;
                    removeDeviceReq.User = user;
                    removeDeviceReq.DeviceIdentifier = deviceId;
                    // Must equal the Application written by SetDevice or the entry will not be
                    // matched.
                    removeDeviceReq.Application = Ds2DeviceAppName;

                    var deleteDeviceResponse = await m_Domain2Client.DeleteDeviceAsync(removeDeviceReq);

                    result.Result = this.ConvertToGlobalResult(deleteDeviceResponse);

                    return result;
                });
        }
        #endregion

        /// <summary>
        /// Exposes the underlying server client for callers that need calls not wrapped here.
        /// </summary>
        public Domain2Client Ds2GetClient()
        {
            return this.m_Domain2Client;
        }
        /// <summary>
        /// Application id passed to the constructor, used in credential-built requests.
        /// </summary>
        public uint Ds2GetAppId()
        {
            return this.m_ApplicationId;
        }


        #region Private utils
        /// <summary>
        /// Converts a server reply's GlobalResult to a Result with mapped code and the server's
        /// message; returns null when the reply has no GlobalResult, which callers check for.
        /// </summary>
        private RALROVO.Core.Rest.RemoteData.Result ConvertToGlobalResult(ResponseMessageBase response)
        {
            if (response.GlobalResult != null)
            {
                return new RALROVO.Core.Rest.RemoteData.Result(this.ConvertToGlobalResultCode((DomainExceptionType)response.GlobalResult.Result), response.GlobalResult.ResultStr);
            }
            return null;
        }

        /// <summary>
        /// Maps known server codes to GlobalResultCode one by one. Any other code keeps its number
        /// but is moved to 1000 or above: an unmatched code 42 becomes 1042, while 1500 stays 1500.
        /// </summary>
        private RALROVO.Core.Rest.RemoteData.GlobalResultCode ConvertToGlobalResultCode(DomainExceptionType ds2ResultCode)
        {
            // CHANGE_AFTER_1ST_LOGIN is mapped to TOKEN_IS_ABOUT_TO_EXPIRE, which is why "error14"
            // checks elsewhere compare against that GlobalResultCode.
            switch (ds2ResultCode)
            {
                case DomainExceptionType.OK: return RALROVO.Core.Rest.RemoteData.GlobalResultCode.Ok;
                case DomainExceptionType.UNKNOWN_ERROR: return RALROVO.Core.Rest.RemoteData.GlobalResultCode.GENERAL_ERROR;
                case DomainExceptionType.LOGIN_BAD_PASSWORD: return RALROVO.Core.Rest.RemoteData.GlobalResultCode.LOGIN_BAD_PASSWORD;
                case DomainExceptionType.LOGIN_BAD_USERNAME: return RALROVO.Core.Rest.RemoteData.GlobalResultCode.LOGIN_BAD_USERNAME;
                case DomainExceptionType.LOGIN_NOT_REGISTERED: return RALROVO.Core.Rest.RemoteData.GlobalResultCode.LOGIN_NOT_REGISTERED;
                case DomainExceptionType.LOGIN_NEW_USER_NO_MATCHING_AUTH_METHOD: return RALROVO.Core.Rest.RemoteData.GlobalResultCode.LOGIN_NEW_USER_NO_MATCHING_AUTH_METHOD;
                case DomainExceptionType.STORE_ERROR: return RALROVO.Core.Rest.RemoteData.GlobalResultCode.DB_ERROR;
                case DomainExceptionType.DB_CONNECTION_ERROR: return RALROVO.Core.Rest.RemoteData.GlobalResultCode.DB_CONNECTION_ERROR;
                case DomainExceptionType.DB_DATA_BAD_TYPE: return RALROVO.Core.Rest.RemoteData.GlobalResultCode.DB_DATA_BAD_TYPE;
                case DomainExceptionType.NO_DATA_FOUND: return RALROVO.Core.Rest.RemoteData.GlobalResultCode.DB_DATA_VALUE_NOT_FOUND;
                case DomainExceptionType.CHANGE_AFTER_1ST_LOGIN: return RALROVO.Core.Rest.RemoteData.GlobalResultCode.TOKEN_IS_ABOUT_TO_EXPIRE;
                case DomainExceptionType.INPUT_ERROR: return RALROVO.Core.Rest.RemoteData.GlobalResultCode.INCORRECT_INPUT_DATA_VALUE;
            }

            // Unlisted codes fall through to this numeric shift.
            var ds2ResultCodeTmp = (uint)ds2ResultCode;
            if (ds2ResultCodeTmp < 1000)
            {
                ds2ResultCodeTmp += 1000;
            }

            return (RALROVO.Core.Rest.RemoteData.GlobalResultCode)ds2ResultCodeTmp;
        }


        /// <summary>
        /// Return Item1 as Result
        /// Return Item2 as User Guid
        /// Return Item3 as Domain Guid
        /// </summary>
        private async Task<Tuple<RALROVO.Core.Rest.RemoteData.Result, Guid, Guid>> Ds2GetSetUserIdentifiersByCredentials(DomainWrapperClient.Credentials credentials)
        {
            Tuple<RALROVO.Core.Rest.RemoteData.Result, Guid, Guid> result = null;

            // Token path: cache hit returns Ok with cached Guids; a miss asks the server for the
            // token's own info, caches token and full name on success, and returns the mapped
            // result. A success missing user, domain or full name leaves the tuple null.
            if (credentials is DomainWrapperClient.CredentialsToken)
            {
                var credentialsTyped = (DomainWrapperClient.CredentialsToken)credentials;

                // Looked up by token only; the login side of the cache is not used here.
                var subResult = this.m_UserDescriptionCache.GetUserAndDomain(credentialsTyped.Token, null);
                if (subResult == null)
                {
                    var getTokenInfoReq = this.ConvertCredentialsToRequestMessageBase<GetTokenInfoRequest>(credentials);
                    getTokenInfoReq.ForeignToken = credentialsTyped.Token;
                    var getTokenInfoResult = await m_Domain2Client.GetTokenInfoAsync(getTokenInfoReq);
                    // Accepts CHANGE_AFTER_1ST_LOGIN unconditionally, unlike
                    // GetSetUserIdentifiersByCredentials which requires error14supported.
                    if (getTokenInfoResult.GlobalResult != null && (getTokenInfoResult.GlobalResult.Result == 0 || getTokenInfoResult.GlobalResult.Result == (uint)DomainExceptionType.CHANGE_AFTER_1ST_LOGIN))
                    {
                        var userInfoBase = getTokenInfoResult.GetUserBaseInfo();
                        //Set user and domain to cache
                        var user = userInfoBase.Guid;
                        var domain = userInfoBase.DomainInfoRole.DomainInfo.Guid;
                        var fullName = userInfoBase.UserInfoBaseData.FullyQualifiedName;
                        // All three values are required before caching; the full name becomes the
                        // login key.
                        if (fullName != null && user.HasValue && domain.HasValue)
                        {
                            this.m_UserDescriptionCache.Set(credentialsTyped.Token, fullName, user.Value, domain.Value);
                            result = new Tuple<RALROVO.Core.Rest.RemoteData.Result, Guid, Guid>(this.ConvertToGlobalResult(getTokenInfoResult), user.Value, domain.Value);
                        }
                    }
                    else
                    {
                        // Failure: the mapped server result with empty Guids, so callers must
                        // check Item1 before using the Guids.
                        result = new Tuple<RALROVO.Core.Rest.RemoteData.Result, Guid, Guid>(this.ConvertToGlobalResult(getTokenInfoResult), Guid.Empty, Guid.Empty);
                    }
                }
                else
                {
                    // Cached entries are reported as Ok even if the token has expired on the
                    // server since they were stored.
                    result = new Tuple<RALROVO.Core.Rest.RemoteData.Result, Guid, Guid>(new RALROVO.Core.Rest.RemoteData.Result( RALROVO.Core.Rest.RemoteData.GlobalResultCode.Ok), subResult.Item1, subResult.Item2);
                }
            }
            else if (credentials is DomainWrapperClient.CredentialsLoginPassword)
            {
                var credentialsTyped = (DomainWrapperClient.CredentialsLoginPassword)credentials;

                // Login path keys the cache by the full login name, matching what Authenticate
                // stores.
                var subResult = this.m_UserDescriptionCache.GetUserAndDomain(null, credentialsTyped.GetFullName());
                if (subResult == null)
                {
                    // A full authentication is done just to learn the Guids; Authenticate fills
                    // the cache as a side effect.
                    var authResult = await this.Authenticate(credentials);
                    if (authResult.Result != null && (authResult.Result.Code == 0 || authResult.Result.Code == (uint)RALROVO.Core.Rest.RemoteData.GlobalResultCode.TOKEN_IS_ABOUT_TO_EXPIRE))
                    {
                        subResult = this.m_UserDescriptionCache.GetUserAndDomain(authResult.Data.Token, null);

                        // The token created for the lookup is logged out right away, so no extra
                        // session is left open; its cache entries remain.
                        await this.Logout(new DomainWrapperClient.CredentialsToken() { Token = authResult.Data.Token }, authResult.Data.Token);
                        result = new Tuple<RALROVO.Core.Rest.RemoteData.Result, Guid, Guid>(authResult.Result, subResult.Item1, subResult.Item2);
                    }
                    else
                    {
                        result = new Tuple<RALROVO.Core.Rest.RemoteData.Result, Guid, Guid>(authResult.Result, Guid.Empty, Guid.Empty);
                    }
                }
                else
                {
                    result = new Tuple<RALROVO.Core.Rest.RemoteData.Result, Guid, Guid>(new RALROVO.Core.Rest.RemoteData.Result(RALROVO.Core.Rest.RemoteData.GlobalResultCode.Ok), subResult.Item1, subResult.Item2);
                }
            }
            else
            {
                // RFID credentials and unknown types are not supported by this lookup.
                throw new NotImplementedException("This credentials type is not supported: " + credentials.GetType().FullName);
            }

            return result;
        }

        /// <summary>
        /// Shared skeleton for calls made on behalf of the logged-in caller. Builds a TReq from the
        /// credentials, resolves (user, domain), and runs responseMaker only when resolution
        /// returns code 0, or TOKEN_IS_ABOUT_TO_EXPIRE with error14supported. Otherwise it returns
        /// a response with only Result set. Unsupported credential types throw
        /// NotImplementedException.
        /// </summary>
        private async Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<TResp>> DoResponseOnLoggedInUser<TReq, TResp>(
            DomainWrapperClient.Credentials credentials, 
            bool error14supported,
            Func<TReq, Guid, Guid, Task<RALROVO.Core.Rest.RemoteData.GlobalResponse<TResp>>> responseMaker
            ) where TReq : RequestMessageBase, new()
            where TResp : new()
        {
            var result = new RALROVO.Core.Rest.RemoteData.GlobalResponse<TResp>();
            // The same request object, already holding auth info or token and AppId, is handed to
            // responseMaker for it to complete.
            var baseReq = this.ConvertCredentialsToRequestMessageBase<TReq>(credentials);
            if (null != baseReq)
            {
                // May use the cache, a token-info call, or a temporary login and logout.
                var userIdentifiers = await this.Ds2GetSetUserIdentifiersByCredentials(credentials);
                result.Result = userIdentifiers.Item1;
                if (userIdentifiers != null && (userIdentifiers.Item1.Code == 0 || (error14supported && userIdentifiers.Item1.Code == (uint)RALROVO.Core.Rest.RemoteData.GlobalResultCode.TOKEN_IS_ABOUT_TO_EXPIRE)))
                {
                    // The maker's response replaces the one built here, including its Result.
                    result = await responseMaker(baseReq, userIdentifiers.Item2, userIdentifiers.Item3);
                }
            }
            else
            {
                throw new NotImplementedException("This credentials type is not supported: " + credentials.GetType().FullName);
            }

            return result;
        }

        /// <summary>
        /// Runs ds2Method, measures its wall-clock time with UtcNow, and reports the milliseconds
        /// under ds2MethodName when parentMethodEnableGate is true. Exceptions from ds2Method pass
        /// through without a report.
        /// </summary>
        private async Task<T> DoDs2MethodWithStatistics<T>(string ds2MethodName, Func<Task<T>> ds2Method, bool parentMethodEnableGate)
        {
            
            // UtcNow keeps durations unaffected by local time zone changes.
            DateTime start = DateTime.UtcNow;

            var output = await ds2Method();

            TimeSpan duration = DateTime.UtcNow - start;
            // The gate lets callers turn off timing output per call; RateIt applies the config
            // switch as well.
            if (parentMethodEnableGate)
            {
                this.RateIt(ds2MethodName, duration.TotalMilliseconds);
            }

            return output;
        }


        /// <summary>
        /// Reports only when a callback was supplied and DetailedStatisticsNeeded is set in config,
        /// so a true gate alone is not enough.
        /// </summary>
        private void RateIt(string ds2MethodName, double ds2MethodDuration)
        {
            if (this.m_StatisticRateAction != null && this.m_Config.DetailedStatisticsNeeded) this.m_StatisticRateAction(ds2MethodName, ds2MethodDuration);
        }

        /// <summary>
        /// Creates a T carrying the caller's identity: login/password or RFID as an AuthInfo entry,
        /// or a token in Token. AppId is always this client's id. Returns null for null credentials
        /// and for any other credential type, which callers treat as unsupported.
        /// </summary>
        private T ConvertCredentialsToRequestMessageBase<T>(DomainWrapperClient.Credentials credentials) where T:RequestMessageBase, new()
        {
            T result = default(T);
            // A null return tells callers to throw NotImplementedException.
            if (credentials != null)
            {
                if (credentials is DomainWrapperClient.CredentialsLoginPassword)
                {
                    var credentialsTyped = (DomainWrapperClient.CredentialsLoginPassword)credentials;

                    result = new T();
                    // An empty Domain is sent as null rather than an empty string.
                    result.SetAuthInfo(new AuthInfo
                    {
                        Type = AuthInfo.AuthInfoKeys_Type.USR_PWD,
                        AuthData =
                        new AuthDataVPSS
                        {
                            Login = credentialsTyped.Login,
                            Password = credentialsTyped.Password,
                            Domain = String.IsNullOrEmpty(credentialsTyped.Domain) ? null : credentialsTyped.Domain
                        }
                    });
                    // AppId comes from the constructor argument, not the fixed 1 used by the
                    // administration methods.
                    result.AppId = this.m_ApplicationId;

                }
                else if (credentials is DomainWrapperClient.CredentialsRfid)
                {
                    var credentialsTyped = (DomainWrapperClient.CredentialsRfid)credentials;

                    result = new T();
                    // RFID credentials carry only the chip number.
                    result.SetAuthInfo(new AuthInfo
                    {
                        Type = AuthInfo.AuthInfoKeys_Type.RFID_SIMPLE,
                        AuthData =
                        new AuthDataRfidSimple
                        {
                            ChipNumber = credentialsTyped.RfidChipNumber
                        }
                    });
                    result.AppId = this.m_ApplicationId;

                }
                else if (credentials is DomainWrapperClient.CredentialsToken)
                {
                    // Token credentials carry no AuthInfo; the server authorises by token alone.
                    var credentialsTyped = (DomainWrapperClient.CredentialsToken)credentials;

                    result = new T();
                    result.Token = credentialsTyped.Token;
                    result.AppId = this.m_ApplicationId;
                }
            }

            // Default(T) is null since T is a class deriving from RequestMessageBase.
            return result;
        }


        /// <summary>
        /// Loads the caller's user data when the credentials are a persistent token, by exchanging
        /// the token for configured login/password credentials and calling the private GetUserInfo.
        /// Throws NotImplementedException when the credentials are not a persistent token; groups
        /// and auth info are never requested.
        /// </summary>
        private async Task<Tuple<UserInfoBase, List<GroupInfo>, List<UserMetadataInfo>, List<AuthInfo>>> GetUserInfoPersistentToken(DomainWrapperClient.Credentials credentials, bool fillMetadata, bool fillExternalPermissions, string externalPermissionsAppName,
            string calledMethodName = "", bool detailedStatisticsNeeded = false)
        {
            // Appends "|GUIPT" to the caller's statistics name.
            string methodNameForStatistics = calledMethodName + "|GUIPT";
            var output = await DoDs2MethodWithStatistics(
                methodNameForStatistics,
                async () =>
                {
                    Tuple<UserInfoBase, List<GroupInfo>, List<UserMetadataInfo>, List<AuthInfo>> result;
                    // Checked again inside the timed body so a direct call with other credentials
                    // throws instead of sending a bad request.
                    if (this.IsTokenPersistent(credentials))
                    {
                        var credentialsTyped = credentials as DomainWrapperClient.CredentialsToken;
                        if (credentialsTyped != null)
                        {
                            // Converted credentials authenticate as the mapped account;
                            // error14supported is false here.
                            result = await this.GetUserInfo(
                                    this.ConvertPersistentTokenCredentials(credentialsTyped),
                                    false,
                                    fillMetadata,
                                    false,
                                    fillExternalPermissions,
                                    externalPermissionsAppName,
                                    false
                                    , methodNameForStatistics,
                            detailedStatisticsNeeded
                            );
                        }
                        else
                        {
                            throw new NotImplementedException("This credentials type is not supported: " + credentials.GetType().FullName);
                        }
                    }
                    else
                    {
                        // Non-persistent credentials are rejected on this path.
                        throw new NotImplementedException("This credentials type is not supported for PERSISTENT_TOKEN: " + credentials.GetType().FullName);
                    }

                    return result;
                },
                detailedStatisticsNeeded);

            return output;
        }

        /// <summary>
        /// True when the token matches one configured persistent token, ignoring case; false when
        /// none are configured.
        /// </summary>
        private bool IsTokenPersistent(string token)
        {
            var tokensList = m_PersistentTokens;
            if (tokensList != null)
            {
                foreach (var item in tokensList)
                {
                    // Case-insensitive: "IIS_FRONTEND" matches a configured "iis_frontend".
                    if (item.Equals(token, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Only token credentials can be persistent; every other type, and null, returns false.
        /// </summary>
        private bool IsTokenPersistent(DomainWrapperClient.Credentials credentials)
        {
            var credentialsTyped = credentials as DomainWrapperClient.CredentialsToken;
            if (credentialsTyped != null)
            {
                return this.IsTokenPersistent(credentialsTyped.Token);
            }

            return false;
        }

        /// <summary>
        /// Resolves the caller's (user, domain) Guids, returning null on failure rather than a
        /// result code. Tokens use the cache, then a token-info call; login/password uses the
        /// cache, then Login followed by Logout. Each server step is timed under a name built from
        /// calledMethodName plus "|GSUIBC".
        /// </summary>
        private async Task<Tuple<Guid, Guid>> GetSetUserIdentifiersByCredentials(DomainWrapperClient.Credentials credentials, bool error14supported = false, string calledMethodName = "", bool detailedStatisticsNeeded = false)
        {
            // Example: called from GetUserInfo as "X|GUI", this becomes "X|GUI|GSUIBC", and the
            // token step "X|GUI|GSUIBC|DS2_TokenInfo".
            string methodNameForStatistics = calledMethodName + "|GSUIBC";
            var output = await DoDs2MethodWithStatistics<Tuple<Guid, Guid>>(methodNameForStatistics,
                async () =>
                {
                    Tuple<Guid, Guid> result = null;

                    if (credentials is DomainWrapperClient.CredentialsToken)
                    {
                        var credentialsTyped = (DomainWrapperClient.CredentialsToken)credentials;

                        // A cached token returns without a server call.
                        result = this.m_UserDescriptionCache.GetUserAndDomain(credentialsTyped.Token, null);
                        if (result == null)
                        {
                            // Timed separately so token lookups can be told apart from logins in
                            // the statistics.
                            var getTokenInfoResult = await DoDs2MethodWithStatistics(methodNameForStatistics + "|DS2_TokenInfo", 
                                async () =>
                                {
                                    var getTokenInfoReq = this.ConvertCredentialsToRequestMessageBase<GetTokenInfoRequest>(credentials);
                                    getTokenInfoReq.ForeignToken = credentialsTyped.Token;
                                    return await m_Domain2Client.GetTokenInfoAsync(getTokenInfoReq);
                                },
                                detailedStatisticsNeeded);

                            // CHANGE_AFTER_1ST_LOGIN is accepted only with error14supported; other
                            // codes leave the result null.
                            if (getTokenInfoResult.GlobalResult != null && (getTokenInfoResult.GlobalResult.Result == 0 || (error14supported && getTokenInfoResult.GlobalResult.Result == (uint)DomainExceptionType.CHANGE_AFTER_1ST_LOGIN)))
                            {
                                var userInfoBase = getTokenInfoResult.GetUserBaseInfo();
                                //Set user and domain to cache
                                var user = userInfoBase.Guid;
                                var domain = userInfoBase.DomainInfoRole.DomainInfo.Guid;
                                var fullName = userInfoBase.UserInfoBaseData.FullyQualifiedName;
                                // A reply missing the full name, user or domain is not cached and
                                // gives null.
                                if (fullName != null && user.HasValue && domain.HasValue)
                                {
                                    this.m_UserDescriptionCache.Set(credentialsTyped.Token, fullName, user.Value, domain.Value);
                                    result = new Tuple<Guid, Guid>(user.Value, domain.Value);
                                }

                            }
                        }
                    }
                    else if (credentials is DomainWrapperClient.CredentialsLoginPassword)
                    {
                        var credentialsTyped = (DomainWrapperClient.CredentialsLoginPassword)credentials;
                        // Cache key is the full login name, the same key Authenticate writes.
                        var subResult = this.m_UserDescriptionCache.GetUserAndDomain(null, credentialsTyped.GetFullName());
                        if (subResult == null)
                        {
                            // Login calls Authenticate, which stores the token and login in the
                            // cache before returning.
                            var authResult = await DoDs2MethodWithStatistics(methodNameForStatistics + "|DS2_Login",
                            async () =>
                            {
                                return await this.Login(credentials, error14supported);
                            }, detailedStatisticsNeeded);
                            if (authResult.IsOk)
                            {
                                // The Guids are read from the cache entry Authenticate just wrote
                                // under the new token.
                                subResult = this.m_UserDescriptionCache.GetUserAndDomain(authResult.Token, null);

                                // Closes the temporary session opened for the lookup; its cache
                                // entries stay for their one-minute span.
                                await DoDs2MethodWithStatistics(methodNameForStatistics + "|DS2_Logout",
                                    async () =>
                                    {
                                        return await this.Logout(new DomainWrapperClient.CredentialsToken() { Token = authResult.Token }, authResult.Token);
                                    },
                                    detailedStatisticsNeeded);
                                // With IsOk false the result stays null and the caller sees a
                                // failed lookup.
                                result = new Tuple<Guid, Guid>(subResult.Item1, subResult.Item2);
                            }
                        }
                        else
                        {
                            result = new Tuple<Guid, Guid>(subResult.Item1, subResult.Item2);
                        }
                    }
                    else
                    {
                        // RFID credentials are not handled here, unlike in Authenticate.
                        throw new NotImplementedException("This credentials type is not supported (GetSetUserIdentifiersByCredentials): " + credentials.GetType().FullName);
                    }

                    return result;
                },
                detailedStatisticsNeeded);
            return output;
        }

        /// <summary>
        /// Loads the caller's own record. When no groups, metadata or auth info are needed it sends
        /// the lighter base-info request; otherwise a full-info request with the matching Including
        /// flags. It returns (base, groups, metadata, auth) with unrequested parts null, or null
        /// when identifiers or the reply are not accepted.
        /// </summary>
        private async Task<Tuple<UserInfoBase, List<GroupInfo>, List<UserMetadataInfo>, List<AuthInfo>>> GetUserInfo(DomainWrapperClient.Credentials credentials, bool fillGroups, bool fillMetadata, bool fillAuthInfo, bool fillExternalPermissions, string externalPermissionsAppName, bool error14supported = false, string calledMethodName = "", bool detailedStatisticsNeeded = false)
        {
            string methodNameForStatistics = calledMethodName + "|GUI";
            var output = await DoDs2MethodWithStatistics<Tuple<UserInfoBase, List<GroupInfo>, List<UserMetadataInfo>, List<AuthInfo>>>(
                methodNameForStatistics,
                async () =>
                {
                    Tuple<UserInfoBase, List<GroupInfo>, List<UserMetadataInfo>, List<AuthInfo>> result = null;
                    // A null here skips all server reads and returns null.
                    var userIdentifiers = await this.GetSetUserIdentifiersByCredentials(credentials, error14supported, methodNameForStatistics, detailedStatisticsNeeded);

                    if (userIdentifiers != null)
                    {
                        // Base-info path: only the base record and, optionally, permissions are
                        // needed.
                        if (!fillGroups && !fillMetadata && !fillAuthInfo)
                        {
                            // Rebuilt from the credentials so the server authorises this read with
                            // the caller's own identity.
                            var userBaseReq = this.ConvertCredentialsToRequestMessageBase<GetUserBaseInfoRequest>(credentials);
                            if (userBaseReq == null) throw new Exception("UserIdentifiers are null: " + credentials.ToString());
                            userBaseReq.Guid = userIdentifiers.Item1;
                            userBaseReq.Domain = userIdentifiers.Item2;

                            //require external permissions
                            if (fillExternalPermissions)
                            {
                                userBaseReq.IncludingPermissionInfo = true;
                                userBaseReq.AppNames = new[] { externalPermissionsAppName };
                            }

                            var userBaseResp = await DoDs2MethodWithStatistics(
                            methodNameForStatistics + "|DS2_USerInfoBase",
                            async () =>
                            {
                                return await m_Domain2Client.GetUserBaseInfoAsync(userBaseReq);
                            },
                            detailedStatisticsNeeded);

                            // Accepts 0 and NO_DATA_FOUND, plus CHANGE_AFTER_1ST_LOGIN when
                            // error14supported is true; the first user of the reply is taken.
                            if ((userBaseResp.GlobalResult != null &&
                                    (userBaseResp.GlobalResult.Result == 0 || userBaseResp.GlobalResult.Result == (uint)DomainExceptionType.NO_DATA_FOUND)) ||
                                    (error14supported && userBaseResp.GlobalResult.Result == (uint)DomainExceptionType.CHANGE_AFTER_1ST_LOGIN))
                                result = new Tuple<UserInfoBase, List<GroupInfo>, List<UserMetadataInfo>, List<AuthInfo>>(userBaseResp.GetUserInfo()[0], null, null, null);

                        }
                        else
                        {
                            // Full-info path: the flags below choose which extra lists the server
                            // returns.
                            var userFullReq = this.ConvertCredentialsToRequestMessageBase<GetUserFullInfoRequest>(credentials);
                            if (userFullReq == null) throw new Exception("UserIdentifiers are null: " + credentials.ToString());
                            userFullReq.Guid = userIdentifiers.Item1;
                            // Groups are requested with the ALL_GROUPS result type.
                            userFullReq.IncludingGroupInfo = fillGroups;
                            userFullReq.IncludingGroupsResultType  = (uint) GroupsResultType.ALL_GROUPS;
                            userFullReq.IncludingMetadataInfo = fillMetadata;
                            userFullReq.IncludingAuthInfo = fillAuthInfo;
                            userFullReq.Domain = userIdentifiers.Item2;

                            //require external permissions
                            if (fillExternalPermissions)
                            {
                                userFullReq.IncludingPermissionInfo = true;
                                userFullReq.AppNames = new[] { externalPermissionsAppName };
                            }

                            var userFullResp = await DoDs2MethodWithStatistics(
                                methodNameForStatistics + "|DS2_USerInfoFull",
                                async () =>
                                {
                                    return await m_Domain2Client.GetUserFullInfoAsync(userFullReq);
                                },
                                detailedStatisticsNeeded);

                            // Same acceptance rule as the base-info path.
                            if ((userFullResp.GlobalResult != null &&
                                    (userFullResp.GlobalResult.Result == 0 || userFullResp.GlobalResult.Result == (uint)DomainExceptionType.NO_DATA_FOUND)) ||
                                    (error14supported && userFullResp.GlobalResult.Result == (uint)DomainExceptionType.CHANGE_AFTER_1ST_LOGIN))
                            {
                                // The first returned user supplies every part of the tuple.
                                var userFull = userFullResp.GetUserInfoFull()[0];
                                UserInfoBase user = userFull.UserInfoBase;
                                List<GroupInfo> userGroups = null;
                                List<UserMetadataInfo> userMetadata = null;
                                List<AuthInfo> userAuthInfo = null;

                                if (userFull.GroupInfo != null)
                                {
                                    userGroups = userFull.GroupInfo;
                                }

                                if (userFull.UserMetadataInfo != null)
                                {
                                    userMetadata = userFull.UserMetadataInfo;
                                }

                                if (userFull.AuthInfo != null)
                                {
                                    userAuthInfo = userFull.AuthInfo;
                                }

                                // Lists the server did not return stay null in the tuple.
                                result = new Tuple<UserInfoBase, List<GroupInfo>, List<UserMetadataInfo>, List<AuthInfo>>(user, userGroups, userMetadata, userAuthInfo);
                            }
                        }
                    }

                    return result;
                },
                detailedStatisticsNeeded);
            return output;
        }

        /// <summary>
        /// Converts base user data, groups and permissions into DomainWrapperClient.User and
        /// assigns a RevisionHash that stays stable while the user's hash is unchanged. Returns an
        /// empty User, not null, when base data or detail data is missing.
        /// </summary>
        private DomainWrapperClient.User ConvertToUser(UserInfoBase userInfoBase, List<GroupInfo> userGroups, bool fillGroups, bool fillExternalPermissions, string externalPermissionsAppName)
        {
            var result = new DomainWrapperClient.User();
            // Detail data is required as well, because Email and Phone come from it.
            if (userInfoBase != null && userInfoBase.UserInfoBaseData != null && userInfoBase.UserInfoDetail != null)
            {
                result.Description = userInfoBase.UserInfoBaseData.Description;
                result.Email = userInfoBase.UserInfoDetail.Mail;

                result.Id = userInfoBase.Guid.Value;
                result.Login = userInfoBase.UserInfoBaseData.Login;
                // Name is "Name Surname", e.g. "Ann" and "Lee" give "Ann Lee"; only when both are
                // empty does it fall back to the login. "Ann" with no surname gives "Ann " with a
                // trailing space.
                result.Name = string.IsNullOrEmpty(userInfoBase.UserInfoBaseData.Name) && string.IsNullOrEmpty(userInfoBase.UserInfoBaseData.Surname) ? userInfoBase.UserInfoBaseData.Login : String.Format($"{userInfoBase.UserInfoBaseData.Name} {userInfoBase.UserInfoBaseData.Surname}");
                result.Phone = userInfoBase.UserInfoDetail.Phone;
                result.DomainName = userInfoBase.UserInfoBaseData.GetDomainFromFullName();

                // Groups are added only when requested, even if userGroups holds data; they still
                // feed the hash below.
                if (fillGroups)
                {
                    if (userGroups != null)
                    {
                        foreach (var group in userGroups)
                        {
                            result.MemberOf.Add(this.ConvertToGroup(group));
                        }
                    }
                }

                // Stays null unless permissions were requested, so only then do they affect the
                // hash.
                List<PermissionInfo> permissions = null;
                if (fillExternalPermissions)
                {
                    if (userInfoBase.PermissionInfo_Effective != null)
                    {
                        // Keeps only permissions of the requested application; effective
                        // permissions are used.
                        permissions = userInfoBase.PermissionInfo_Effective.Where(x => x.AppName == externalPermissionsAppName).ToList();
                        foreach (var permissionInfo in permissions)
                        {
                            result.ExternalPermissions.Add(this.ConvertToExternalPermission(permissionInfo));
                        }
                    }

                        // Whenever external permissions are requested, three enabled Subscriptions
                        // permissions (Send_Email, Send_SMS, Send_Push) are added, whether or not
                        // the server returned any.
                        result.ExternalPermissions.Add(new DomainWrapperClient.ExternalPermissions
                        {
                            AppName = "Subscriptions",
                            Name = "Send_Email",
                            Enabled = true,
                            IsPermissionWithDomain = false
                        });

                        result.ExternalPermissions.Add(new DomainWrapperClient.ExternalPermissions
                        {
                            AppName = "Subscriptions",
                            Name = "Send_SMS",
                            Enabled = true,
                            IsPermissionWithDomain = false
                        });

                        result.ExternalPermissions.Add(new DomainWrapperClient.ExternalPermissions
                        {
                            AppName = "Subscriptions",
                            Name = "Send_Push",
                            Enabled = true,
                            IsPermissionWithDomain = false
                        });
                }

                //calculate hash for revision and save time changes
                Int32 userHash = userInfoBase.GetHashCode();
                // The hash starts from the base record and XORs in each group and permission hash;
                // for example 6 XOR 3 gives 5.
                if (userGroups != null)
                {
                    foreach (GroupInfo group in userGroups)
                    {
                        userHash = userHash ^ group.GetHashCode();
                    }
                }
                if (permissions != null)
                {
                    foreach (PermissionInfo permission in permissions)
                    {
                        userHash = userHash ^ permission.GetHashCode();
                    }
                }

                // Looked up by user Guid; entries live for m_UserHashCacheValidityAndPeriod.
                var oldUserHashAndRevision = this.m_UserRevisionsCache.GetItem(userInfoBase.Guid.Value);
                //set revision if user hash not cached/no set
                //set revision if user hash is different than old user hash in cache
                if (oldUserHashAndRevision == null || (oldUserHashAndRevision != null && !oldUserHashAndRevision.Item1.Equals(userHash)))
                {
                    // A new revision Guid is issued when the user is not cached or its hash
                    // changed, and stored with the new hash.
                    result.RevisionHash = Guid.NewGuid();
                    this.m_UserRevisionsCache.SetItem(userInfoBase.Guid.Value, new Tuple<int, Guid>(userHash, result.RevisionHash), this.m_UserHashCacheValidityAndPeriod);
                }
                else if (oldUserHashAndRevision != null)
                {
                    // Unchanged hash: the cached revision Guid is reused so callers see no change.
                    result.RevisionHash = oldUserHashAndRevision.Item2;
                }
            }
            return result;
        }


        /// <summary>
        /// Converts group detail to DomainWrapperClient.Group, taking DomainName from the group's
        /// fully qualified name. Returns null when the group or its detail is missing, and callers
        /// add that null as is.
        /// </summary>
        private DomainWrapperClient.Group ConvertToGroup(GroupInfo group)
        {
            // Both the group and its detail must be present.
            if (group != null && group.GroupDetail != null)
            {
                var result = new DomainWrapperClient.Group
                {
                    Description = group.GroupDetail.Description,
                    Name = group.GroupDetail.Name,
                    DomainName = group.GroupDetail.GetDomainFromFullName()
                };

                return result;
            }
            return null;
        }

        /// <summary>
        /// Converts a permission to ExternalPermissions; returns null for a null input. Domain and
        /// State are read through .Value.
        /// </summary>
        private DomainWrapperClient.ExternalPermissions ConvertToExternalPermission(PermissionInfo permission)
        {
            if (permission != null)
            {
                // Enabled is true only for State ENABLE. IsPermissionWithDomain is true when
                // PermGroup names the PermWithDomain or Global group.
                var result = new DomainWrapperClient.ExternalPermissions
                {
                    AppName = permission.AppName,
                    Description = permission.Description,
                    Domain = permission.Domain.Value,
                    DomainName = permission.DomainName,
                    Name = permission.Name,
                    Enabled = permission.State.Value == PermissionInfo.PermissionInfoKeys_State.ENABLE,
                    IsPermissionWithDomain = permission.PermGroup == Domain2.Shared.Permissions.PermissionDataKeys.PermissionGroupKeys.PermWithDomain.ToString() || permission.PermGroup == Domain2.Shared.Permissions.PermissionDataKeys.PermissionGroupKeys.Global.ToString()
                };

                return result;
            }
            return null;
        }

        /// <summary>
        /// Flattens per-application metadata into (App, Key, Value) items. Always returns a list; a
        /// null input gives an empty one.
        /// </summary>
        private IEnumerable<DomainWrapperClient.Metadata> ConvertToMetadata(List<UserMetadataInfo> userMetadata)
        {
            var result = new List<DomainWrapperClient.Metadata>();

            if (userMetadata != null)
            {
                foreach (var item in userMetadata)
                {
                    if (item.ApplicationInfo != null && item.Metadata != null)
                    {
                        foreach (var metadataItem in item.Metadata)
                        {
                            // Items are skipped when the application name or key is empty or the
                            // value is null; an empty value string is kept.
                            if (!String.IsNullOrEmpty(item.ApplicationInfo.Name) && !String.IsNullOrEmpty(metadataItem.Key) && metadataItem.Value != null)
                            {
                                var metadata = new DomainWrapperClient.Metadata
                                {
                                    App = item.ApplicationInfo.Name,
                                    Key = metadataItem.Key,
                                    Value = metadataItem.Value
                                };
                                result.Add(metadata);
                            }
                        }
                    }
                }
            }

            return result;
        }



        /// <summary>
        /// Returns the mapped login/password credentials for a persistent token, or null when the
        /// token has no mapping.
        /// </summary>
        private DomainWrapperClient.CredentialsLoginPassword ConvertPersistentTokenCredentials(DomainWrapperClient.CredentialsToken persistentTokensCredentials)
        {
            DomainWrapperClient.CredentialsLoginPassword result;
            // The bool result is ignored; a null result means no mapping.
            this.TryConvertPersistentTokenToPassword(persistentTokensCredentials, out result);
            return result;
        }

        /// <summary>
        /// Maps the two known persistent tokens "iis_frontend" and "short_url" (any letter case) to
        /// the login and password configured for each. Other tokens, or null credentials, return
        /// false with null output. No domain is set, so requests built from these credentials carry
        /// a null domain.
        /// </summary>
        public bool TryConvertPersistentTokenToPassword(DomainWrapperClient.CredentialsToken tokenCredentials, out DomainWrapperClient.CredentialsLoginPassword passwordCredentials)
        {
            passwordCredentials = null;
            if (tokenCredentials != null)
            {
                string token = tokenCredentials.Token;
                // Matched by name directly, not via m_PersistentTokens, so this mapping applies
                // even when the token is not listed in config.
                if ("iis_frontend".Equals(token, StringComparison.InvariantCultureIgnoreCase))
                {
                    passwordCredentials = new DomainWrapperClient.CredentialsLoginPassword
                    {
                        Login = this.m_Config.PersistentTokenMapping_IisFrontend,
                        Password = this.m_Config.PersistentTokenMapping_IisFrontendPassword
                    };
                    return true;
                }

                // Second mapped token; its login and password come from the ShortUrl config
                // values.
                if ("short_url".Equals(token, StringComparison.InvariantCultureIgnoreCase))
                {
                    passwordCredentials = new DomainWrapperClient.CredentialsLoginPassword
                    {
                        Login = this.m_Config.PersistentTokenMapping_ShortUrl,
                        Password = this.m_Config.PersistentTokenMapping_ShortUrlPassword
                    };
                    return true;
                }
            }

            // Unknown tokens leave passwordCredentials null.
            return false;
        }
        #endregion
    }
}
