/*
 * Authenticates a user by domain, login and password through the shared Auth singleton and, on
 * success, registers a caller-supplied token in Store that expires after Validity seconds.
 * ValidityShift is saved as text in the token's CustomData, and each later CheckTokenValidityAsync
 * pushes the expiry forward by that many seconds, which gives the token a sliding lifetime.
 * Create, update and reset calls go straight to Auth after the AuthInfo type is set to
 * transformType. Callers fill AuthInfo.AuthData with FillAuthDataFromKVData before authenticating,
 * because GetAuthData throws on any other data type. One shared instance comes from GetInstance.
 */
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Api.Data;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Auth.UsrPwd.Shared.DataModel;

using DS1_AuthData = RALROVO.Domain2.Auth.UsrPwd.DS1.Shared.DataModel.AuthDataDS1;
using RALROVO.Domain2.Auth.UsrPwd.DS1.Shared.DataModel;
using RALROVO.Domain2.Auth.UsrPwd.DS1.Extensions;
using UserInfo = RALROVO.Domain2.Shared.DataModel.UserInfoBase;

using static RALROVO.Domain2.Auth.UsrPwd.DS1.Extensions.UsrPwdExtensions;


namespace RALROVO.Domain2.Auth.UsrPwd.DS1
{
    /// <summary>
    /// Holds no per-request state, so one instance serves every caller.
    /// </summary>
    public class AuthDS1 : I_DS_API_InternalAuthModule
    {
        /// <summary>
        /// Created on the first GetInstance call and then reused for the life of the process.
        /// </summary>
        private static AuthDS1 m_Instance;
        /// <summary>
        /// The auth type stamped on forwarded AuthInfo before Auth is called. It is also returned
        /// by GetAuthTypeForCheckChangeAfter1stLoginFlag, so it differs from the USR_PWD type given
        /// to stored tokens.
        /// </summary>
        private AuthInfo.AuthInfoKeys_Type transformType;

        /// <summary>
        /// Private, so instances can only come from GetInstance.
        /// </summary>
        private AuthDS1() { }

        // The module interface's start (the ASP.NET Core host's AuthProvider.Initialize calls it); this module reads no settings.
        public void Initialize(AuthModulesConfig authModulesConfig, CacheConfig cacheConfig) { }
        /// <summary>
        /// Takes the lock on every call, so two threads arriving together cannot both see null and
        /// build two instances.
        /// </summary>
        public static I_DS_API_InternalAuthModule GetInstance()
        {
            lock (m_constructorLock)
            {
                if (m_Instance == null)
                {
                    m_Instance = new AuthDS1();
                }
            }

            return m_Instance;
        }
        public async Task<InternalAuthResult> AuthenticateAsync(AuthInfo authInfo, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour, System.Func<string> globalTokenGenerator, AuditMessageCtx auditMessageCtx)
        {
            // A random suffix keeps the timer keys of concurrent calls apart, so overlapping calls
            // do not stop each other's measurement.
            var tid = "__" + CallIdentifier.GetInstance.GetRandomString();
            TimePerformance.GetInstance.Start("AuthUsrPwdDS1.AuthenticateAsync" + tid);
            try
            {
                var authData = authInfo.GetAuthData();
                // The domain may be empty only when a default domain is configured or the
                // behaviour is not FailIfDomainNotIdentified. Login, password and token must be
                // non-empty. Validity and ValidityShift are rejected only when they are zero.
                if ((string.IsNullOrEmpty(authData.Domain) && defaultDomainByConfig == null && defaultDomainBehaviour == DefaultDomainBehaviour.FailIfDomainNotIdentified)
                    || string.IsNullOrEmpty(authData.Login) || string.IsNullOrEmpty(authData.Password)
                    || string.IsNullOrEmpty(authData.Token) || authData.Validity == 0 || authData.ValidityShift == 0
                    )
                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "authData: domain, login, password, token, validity ot validityShift not found");

                // The lookup filters on the token value alone. Any existing entry rejects the
                // request, so a given token can be registered only once.
                var preAuthTokenInfo = await Store.Store.GetInstance().GetTokenInfoAsync(authData.Token, default(System.Guid?), default(AuthInfo.AuthInfoKeys_Type?), default(string), auditMessageCtx);
                if (preAuthTokenInfo != null && preAuthTokenInfo.Count > 0)
                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "Auth.UsrPwd.DS1 Error: token is already registred");

                // Works on a copy so the caller's AuthInfo keeps its DS1 data. The copy carries
                // plain usr/pwd data with only the domain, login, password and owner context,
                // which leaves out the token and validity fields.
                var last_authInfo = authInfo.Copy();
                last_authInfo.Type = transformType;
                last_authInfo.AuthData = (IKVData)new UsrPwd.Shared.DataModel.AuthData()
                {
                    Domain = authData.Domain,
                    Login = authData.Login,
                    Password = authData.Password,
                    OwnerContext_Domain = authData.OwnerContext_Domain,
                    OwnerContext_User   = authData.OwnerContext_User
                };
                // Auth checks the credentials once. A failed check returns without touching Store.
                var authResult = await Auth.GetInstance().AuthenticateOnceAsync(last_authInfo, defaultDomainByConfig, defaultDomainBehaviour, auditMessageCtx);
                if (authResult.IsSuccess)
                {
                    var now = System.DateTime.UtcNow;
                    // ValidToUtc is now plus Validity seconds; Validity 600 at 12:00 gives 12:10.
                    // The shift is kept as a decimal string for CheckTokenValidityAsync to parse.
                    var tokenInfo = new TokenInfo()
                    {
                        AuthType = GetAuthType(),
                        CreatedUtc = now,
                        Token = authData.Token,
                        User = (System.Guid)authResult.User.Guid,
                        ValidToUtc = now.Add(new System.TimeSpan(0, 0, (int)authData.Validity)),
                        CustomData = authData.ValidityShift.ToString()
                    };
                    // The token is stored before success is returned, so if the insert throws, the
                    // caller gets no token.
                    await Store.Store.GetInstance().InsertTokenAsync(tokenInfo, string.Empty, auditMessageCtx);

                    return InternalAuthResult.CreateSuccessResult(tokenInfo, authResult.User, authResult.IsChangeAfter1stLogin);
                }
                return InternalAuthResult.CreateUnsuccessResult();
            }
            finally { TimePerformance.GetInstance.Stop("AuthUsrPwdDS1.AuthenticateAsync" + tid); }
        }
        /// <summary>
        /// Throws when called, not through a faulted task, because the body is a throw expression
        /// and the method is not async.
        /// </summary>
        public Task<InternalAuthOnceResult> AuthenticateOnceAsync(AuthInfo authInfo, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour, AuditMessageCtx auditMessageCtx) => throw new DomainException(DomainExceptionType.INPUT_ERROR, "Unsupported");
        /// <summary>
        /// Checks the caller's own credentials the same way AuthenticateAsync does. The stored
        /// token is bound to the impersonated user's Guid, while the result still reports the
        /// authenticated user.
        /// </summary>
        public async Task<InternalAuthResult> AuthenticateImpersonAsync(AuthInfo authInfo, UserInfo userToImpersonate, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour, System.Func<string> globalTokenGenerator, AuditMessageCtx auditMessageCtx)
        {
            var tid = "__" + CallIdentifier.GetInstance.GetRandomString();
            TimePerformance.GetInstance.Start("AuthUsrPwdDS1.AuthenticateImpersonAsync" + tid);
            try
            {
                var authData = authInfo.GetAuthData();
                if ((string.IsNullOrEmpty(authData.Domain) && defaultDomainByConfig == null && defaultDomainBehaviour == DefaultDomainBehaviour.FailIfDomainNotIdentified)
                    || string.IsNullOrEmpty(authData.Login) || string.IsNullOrEmpty(authData.Password)
                    || string.IsNullOrEmpty(authData.Token) || authData.Validity == 0 || authData.ValidityShift == 0
                    )
                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "authData: domain, login, password, token, validity ot validityShift not found");

                var preAuthTokenInfo = await Store.Store.GetInstance().GetTokenInfoAsync(authData.Token, default(System.Guid?), default(AuthInfo.AuthInfoKeys_Type?), default(string), auditMessageCtx);
                if (preAuthTokenInfo != null && preAuthTokenInfo.Count > 0)
                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "Auth.UsrPwd.DS1 Error: token is already registred");

                var last_authInfo = authInfo.Copy();
                last_authInfo.Type = transformType;
                last_authInfo.AuthData = (IKVData)new UsrPwd.Shared.DataModel.AuthData()
                {
                    Domain = authData.Domain,
                    Login = authData.Login,
                    Password = authData.Password,
                    OwnerContext_Domain = authData.OwnerContext_Domain,
                    OwnerContext_User = authData.OwnerContext_User
                };
                var authResult = await Auth.GetInstance().AuthenticateOnceAsync(last_authInfo, defaultDomainByConfig, defaultDomainBehaviour, auditMessageCtx);
                if (authResult.IsSuccess)
                {
                    var now = System.DateTime.UtcNow;
                    var tokenInfo = new TokenInfo()
                    {
                        AuthType = GetAuthType(),
                        CreatedUtc = now,
                        Token = authData.Token,
                        User = (System.Guid)userToImpersonate.Guid,
                        ValidToUtc = now.Add(new System.TimeSpan(0, 0, (int)authData.Validity)),
                        CustomData = authData.ValidityShift.ToString()
                    };
                    await Store.Store.GetInstance().InsertTokenAsync(tokenInfo, string.Empty, auditMessageCtx);

                    return InternalAuthResult.CreateSuccessResult(tokenInfo, authResult.User, authResult.IsChangeAfter1stLogin);
                }
                return InternalAuthResult.CreateUnsuccessResult();
            }
            finally { TimePerformance.GetInstance.Stop("AuthUsrPwdDS1.AuthenticateImpersonAsync" + tid); }
        }
        /// <summary>
        /// Returns false once ValidToUtc has passed. Otherwise, when CustomData holds a shift, it
        /// resets the expiry to now plus that shift; shift 300 checked at 12:00 moves ValidToUtc to
        /// 12:05. A token with empty CustomData stays valid until its original expiry.
        /// </summary>
        public async Task<bool> CheckTokenValidityAsync(TokenInfo token, AuditMessageCtx auditMessageCtx)
        {
            if (token.ValidToUtc <= System.DateTime.UtcNow) return false;

            if (!string.IsNullOrEmpty(token.CustomData))
            {
                // CustomData is written from ValidityShift by the authenticate methods. A
                // non-integer value means the stored token is unusable, so the method raises an
                // error instead of returning false.
                if (!int.TryParse(token.CustomData, out int shift))
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Token validity shift couldn't be parsed to int: " + token.CustomData);

                // Only the ValidToUtc key is listed, so no other token field is updated.
                await Store.Store.GetInstance().UpdateTokenInfoAsync(token.Token, System.DateTime.UtcNow.Add(new System.TimeSpan(0, 0, shift)), default(string), new System.Collections.Generic.List<TokenInfo.TokenInfoKeys>(new[] { TokenInfo.TokenInfoKeys.ValidToUtc }), default(string), auditMessageCtx, true);
            }
            return true;
        }
        /// <summary>
        /// Does nothing and completes at once.
        /// </summary>
        public async Task BeforeTokenLogoutAsync(TokenInfo token, AuditMessageCtx auditMessageCtx) => await Task.FromResult((object)null);
        /// <summary>
        /// Unlike the authenticate methods, this sets the type on the caller's own AuthInfo object
        /// before forwarding to Auth.
        /// </summary>
        public async Task CreateNewAuthAsync(AuthInfo authInfo, UserInfo user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            authInfo.Type = transformType;
            await Auth.GetInstance().CreateNewAuthAsync(authInfo, user, transactionName, auditMessageCtx);
        }
        public async Task UpdateAuthAsync(AuthInfo authInfo, UserInfo user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            authInfo.Type = transformType;
            await Auth.GetInstance().UpdateAuthAsync(authInfo, user, transactionName, auditMessageCtx);
        }
        public async Task ResetAuthAsync(AuthInfo authInfo, UserInfo user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            authInfo.Type = transformType;
            await Auth.GetInstance().ResetAuthAsync(authInfo, user, transactionName, auditMessageCtx);
        }
        /// <summary>
        /// Used as the AuthType of every token this module stores.
        /// </summary>
        public AuthInfo.AuthInfoKeys_Type GetAuthType() => AuthInfo.AuthInfoKeys_Type.USR_PWD;
        public AuthInfo.AuthInfoKeys_Type GetAuthTypeForCheckChangeAfter1stLoginFlag() => transformType;
        /// <summary>
        /// Replaces AuthData with parsed DS1 data that carries the AuthInfo's owner context, which
        /// is the form GetAuthData and the authenticate methods expect.
        /// </summary>
        public void FillAuthDataFromKVData(object kvdata, AuthInfo authInfo)
        {
            var authData = new DS1_AuthData();
            authData.LoadFromKVData(kvdata, authInfo.OwnerContext_Domain, authInfo.OwnerContext_User);
            authInfo.AuthData = authData;
        }
        /// <summary>
        /// Same parse as FillAuthDataFromKVData, but the result goes into OldAuthData.
        /// </summary>
        public void FillOldAuthDataFromKVData(object kvdata, AuthInfo authInfo)
        {
            var authData = new DS1_AuthData();
            authData.LoadFromKVData(kvdata, authInfo.OwnerContext_Domain, authInfo.OwnerContext_User);
            authInfo.OldAuthData = authData;
        }
        public string GetAuthDataAsStringWithoutPassword(AuthInfo authInfo, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour)
        {
            if (authInfo.AuthData is DS1_AuthData authData)
                return $"{Auth.MakeEscapedString(string.IsNullOrEmpty(authData.Domain) ? (defaultDomainByConfig?.DomainName ?? "NULL") : authData.Domain)}\\{Auth.MakeEscapedString(authData.Login ?? "NULL")}:{(string.IsNullOrEmpty(authData.Password) ? "NULL" : "xxxx")}";

            return string.Empty;
        }

        /// <summary>
        /// Guards instance creation in GetInstance. It is built when the type is initialised, so it
        /// exists before the first lock.
        /// </summary>
        private static object m_constructorLock = new object();
    }
}
