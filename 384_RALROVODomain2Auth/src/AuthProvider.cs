/*
 * Authenticates users through pluggable auth modules, keyed by auth type, and manages the tokens,
 * credential records and password-reset mails that follow from a login. A lazily created singleton
 * reads its settings and registers the modules once. Public entry points first resolve the module
 * for the request's auth type, then hand it the configured default domain and domain behaviour. On
 * success the provider reruns its own checks for every module: user and domain validity, and
 * dependency on a stronger auth type. It then trims the user's older tokens and records the last
 * login. Credential changes log out the user's tokens of the affected type, and the second
 * reset-password phase runs inside one store transaction.
 */
using RALROVO.Domain2.Auth.UsrPwd.Shared.DataModel;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Api.Data;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using DataModel = RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Auth
{
    public partial class AuthProvider
    {
        /// <summary>
        /// Guards creation of the singleton in GetInstance so that concurrent first calls build
        /// only one provider.
        /// </summary>
        private static object m_constructorLock = new object();
        private static AuthProvider m_Instance;
        /// <summary>
        /// Guid.Empty means no default domain is configured; GetDefaultDomainByConfigAsync then
        /// returns null without querying the store.
        /// </summary>
        private Guid m_DefaultDomain = Guid.Empty;
        /// <summary>
        /// Starts true and is cleared once the configured default domain cannot be found. After
        /// that the lookup is skipped for the life of the singleton.
        /// </summary>
        private bool m_DefaultDomainExists = true;

        /// <summary>
        /// Maps each auth type to the module that handles it. It stays null when the constructor
        /// returns early because the token-limit setting is absent.
        /// </summary>
        private SortedDictionary<Shared.DataModel.AuthInfo.AuthInfoKeys_Type, I_DS_API_InternalAuthModule> m_AuthLibs = null;
        /// <summary>
        /// Upper bound on a user's valid tokens, counting the new one. Authentication deletes the
        /// oldest surplus tokens to stay within it.
        /// </summary>
        private uint m_MaxValidTokensPerUser;

        private bool m_FindDefaultDomainByLogin;

        /// <summary>
        /// Numeric DomainException code raised when a user already has an auth record of the
        /// requested type.
        /// </summary>
        private const UInt32 NOT_UNIQUE_AUTHTYPE = 1003;
        /// <summary>
        /// Raised when the stronger auth type that a weaker one depends on is missing, has no
        /// ValidTo, or has expired.
        /// </summary>
        private const UInt32 STRONG_AUTHTYPE_EXPIRED = 1004;
        /// <summary>
        /// Raised when the stronger auth type a login depends on is still flagged for change after
        /// first login.
        /// </summary>
        private const UInt32 STRONG_AUTHTYPE_INCHANGE = 1005;
        /// <summary>
        /// Raised when the stored auth record has ChangeDataDisabled set and the request does not
        /// clear it.
        /// </summary>
        private const UInt32 AUTHDATA_CHANGE_DISABLED = 1006;

        /// <summary>
        /// Passed unchanged to every module call together with the default domain. It is derived
        /// from Auth.FindDefaultDomainByLogin.
        /// </summary>
        private DefaultDomainBehaviour m_DefaultDomainBehaviour;

        /// <summary>
        /// Reads all settings from the executable's config file and registers the auth modules. Any
        /// failure surfaces as a DomainException, so GetInstance leaves the singleton unset and a
        /// later call tries again.
        /// </summary>
        private AuthProvider()
        {
            System.Configuration.Configuration configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
            try
            {
                // The ASP.NET Core host has no app.config settings; it calls Initialize with its options instead.
                if (configuration.AppSettings.Settings["Auth.MaxValidTokensPerUser"] == null)
                {
                    // Early exit leaves m_AuthLibs null and every setting at its default, so any
                    // module lookup would fail until the provider is set up some other way.
                    return;
                }
                //获取各种配置参数
                m_MaxValidTokensPerUser = uint.Parse(configuration.AppSettings.Settings["Auth.MaxValidTokensPerUser"].Value);
                // A missing key makes the indexer return null and .Value throw. The general catch
                // below turns that into an UNKNOWN_ERROR DomainException, so every key read with
                // .Value here is required.
                var defaultDomain = configuration.AppSettings.Settings["Auth.DefaultDomain"].Value;
                if (!string.IsNullOrEmpty(defaultDomain))
                {
                    m_DefaultDomain = new Guid(defaultDomain);
                }
                // bool.TryParse accepts only true/false (any letter case). Anything else aborts
                // construction instead of falling back to a default.
                if (!bool.TryParse(configuration.AppSettings.Settings["Auth.FindDefaultDomainByLogin"].Value, out m_FindDefaultDomainByLogin))
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Cfg: Auth.FindDefaultDomainByLogin has bad value");
                }
                // true selects FindDomainByAuthInfo; false selects UseDefaultDomainByConfig.
                m_DefaultDomainBehaviour = m_FindDefaultDomainByLogin ? DefaultDomainBehaviour.FindDomainByAuthInfo : DefaultDomainBehaviour.UseDefaultDomainByConfig;

                // An empty subject only logs a warning; phase 1 of the reset falls back to this
                // value when the caller gives no subject.
                m_ResetPwd_Subject = configuration.AppSettings.Settings["Auth.ResetPwd.Subject"].Value;
                if (string.IsNullOrEmpty(m_ResetPwd_Subject))
                {
                    Domain2TraceSource.Engine.TraceEvent(TraceEventType.Warning, Thread.CurrentThread.ManagedThreadId, "Cfg: Auth.ResetPwd.Subject is emty");
                }
                m_ResetPwd_ContentType = configuration.AppSettings.Settings["Auth.ResetPwd.ContentType"].Value;
                // Only "txt" and "html" are accepted; any other value is logged and replaced by
                // "txt".
                if (string.IsNullOrEmpty(m_ResetPwd_ContentType) || (m_ResetPwd_ContentType != "txt" && m_ResetPwd_ContentType != "html"))
                {
                    Domain2TraceSource.Engine.TraceEvent(TraceEventType.Warning, Thread.CurrentThread.ManagedThreadId, "Cfg: Auth.ResetPwd.ContentType is emty or has bad value, txt is default");
                    m_ResetPwd_ContentType = "txt";
                }
                // An empty setting is tolerated here. The reset mail then works only when the
                // caller supplies its own message body, since phase 1 throws on a missing
                // template.
                var contentFile = configuration.AppSettings.Settings["Auth.ResetPwd.ContentFile"].Value;
                if (string.IsNullOrEmpty(contentFile))
                {
                    Domain2TraceSource.Engine.TraceEvent(TraceEventType.Warning, Thread.CurrentThread.ManagedThreadId, "Cfg: Auth.ResetPwd.ContentFile is emty, API methods for reset password via mail link can throw Exception");
                    m_ResetPwd_Content = null;
                }
                else
                {
                    var assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    // The file name is resolved against the directory of the executing assembly,
                    // not the process working directory.
                    string full_path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(assemblyPath), contentFile);
                    FileInfo fileInfoContentFile = new FileInfo(full_path);
                    if (!fileInfoContentFile.Exists)
                    {
                        Domain2TraceSource.Engine.TraceEvent(TraceEventType.Warning, Thread.CurrentThread.ManagedThreadId, "Cfg: Auth.ResetPwd.ContentFile doesn't exist: {0}, API methods for reset password via mail link can throw Exception");
                    }
                    else
                    {
                        using (var stream = new StreamReader(fileInfoContentFile.FullName))
                        {
                            m_ResetPwd_Content = stream.ReadToEnd();
                        }
                        // A file that exists must contain a placeholder. "{0}" is later filled
                        // with string.Format and "{ResetCode}" with a plain Replace, so a template
                        // without either could never carry the link.
                        if (string.IsNullOrEmpty(m_ResetPwd_Content) || (!m_ResetPwd_Content.Contains("{0}") && !m_ResetPwd_Content.Contains("{ResetCode}")))
                        {
                            throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Cfg: Auth.ResetPwd.ContentFile is empty or hasn't '{0}' or '{ResetCode}' placeholder");
                        }
                    }
                }
                // Read as a whole number of hours and added to the current UTC time when a reset
                // link is stored. For example, 24 gives links valid for one day.
                if (!int.TryParse(configuration.AppSettings.Settings["Auth.ResetPwd.ResetLinkValidity"].Value, out m_ResetPwd_ResetLinkValidity))
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Cfg: Auth.ResetPwd.ResetLinkValidity couldn't be parsed to INT");
                }
                // Unlike the settings above, the prefix is optional; a missing key yields an empty
                // prefix and tokens become bare GUIDs.
                this.m_TokenPrefix = (configuration.AppSettings.Settings["Auth.TokenPrefix"] == null ? string.Empty : configuration.AppSettings.Settings["Auth.TokenPrefix"].Value);
                var smtpConfigSection = SmtpConfigSection.GetConfiguration();
                // Copies the SMTP section into the provider so phase 1 of the reset can build a
                // client per mail.
                m_SmtpConfig = new SmtpConfig() { Host = smtpConfigSection.Host, Port = smtpConfigSection.Port, Sender = smtpConfigSection.Sender, Username = smtpConfigSection.Username, Password = smtpConfigSection.Password, SecureConnection = smtpConfigSection.SecureConnection };

                //Registrace AuthModulu
                m_AuthLibs = new SortedDictionary<Shared.DataModel.AuthInfo.AuthInfoKeys_Type, I_DS_API_InternalAuthModule>
                    (new Helpers.ReverseComparer<Shared.DataModel.AuthInfo.AuthInfoKeys_Type>(System.Collections.Generic.Comparer<Shared.DataModel.AuthInfo.AuthInfoKeys_Type>.Default));
                //nezavisi na DefaultDomainu
                m_AuthLibs.Add(UsrPwd.ServiceAccount.AuthServiceAccount.GetInstance().GetAuthType(), UsrPwd.ServiceAccount.AuthServiceAccount.GetInstance());
                //defaultDomain=OPTIONAL, defaultDomainBehavior=FindDefaultDomainByLogin nebo FindLoginOptionalDomain
                m_AuthLibs.Add(UsrPwd.Auth.GetInstance().GetAuthType(), UsrPwd.Auth.GetInstance());
                //defaultDomain=OPTIONAL, defaultDomainBehavior=FindDefaultDomainByLogin nebo FindLoginOptionalDomain
                m_AuthLibs.Add(UsrPwd.DS1.AuthDS1.GetInstance().GetAuthType(), UsrPwd.DS1.AuthDS1.GetInstance());
                //defaultDomain=NOT_USED
                m_AuthLibs.Add(RfidSimple.AuthRfidSimple.GetInstance().GetAuthType(), RfidSimple.AuthRfidSimple.GetInstance());
            }
            catch (DomainException ex)
            {
                // DomainExceptions from the checks above pass through unchanged; this catch must
                // precede the general one so they are not wrapped a second time.
                throw ex;
            }
            catch (System.Exception ex)
            {
                // Any other failure, such as a missing key or an unreadable template file, becomes
                // an UNKNOWN_ERROR DomainException carrying the original exception.
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
            }
        }



        /// <summary>
        /// Returns the process-wide provider, building it on the first call. If the constructor
        /// throws, m_Instance stays null and the next call retries construction.
        /// </summary>
        public static AuthProvider GetInstance()
        {
            lock (m_constructorLock)
            {
                if (m_Instance == null)
                {
                    m_Instance = new AuthProvider();
                }
            }
            return m_Instance;
        }

        /// <summary>
        /// Full login that issues a token. The module authenticates using the default domain and
        /// TokenGenerator. On success the provider reruns the user and expiration-dependency
        /// checks, which throw rather than return an unsuccessful result. It then logs out older
        /// tokens beyond the per-user limit and stamps the last login. A failed module result
        /// returns an unsuccessful result without any of these steps.
        /// </summary>
        public async Task<InternalAuthResult> AuthenticateAsync(Shared.DataModel.AuthInfo authInfo, AuditMessageCtx auditMessageCtx)
        {
            // A random suffix gives each call its own timer key, so the Start/Stop pair of
            // overlapping calls do not share a name.
            var tid = "__" + CallIdentifier.GetInstance.GetRandomString();
            TimePerformance.GetInstance.Start("Provider.AuthenticateAsync" + tid);
            try
            {
                //Ziskani AuthModuleLibrary a kontrola jeho existence
                var authLib = GetCheckAuthModule(authInfo); 

                //Provedeni autentizace
                var defaultdomain = await GetDefaultDomainByConfigAsync(null, auditMessageCtx);
                // defaultdomain is null when no default domain is configured or it could not be
                // found; the module receives that null as is.
                var authResult = await authLib.AuthenticateAsync(authInfo, defaultdomain, m_DefaultDomainBehaviour, TokenGenerator, auditMessageCtx);
                if (authResult.IsSuccess)
                {
                    //Kontrola plati pro vsechny AuthLib
                    var authUser = authResult.User;
                    // A module that returns the user without effective permissions gets a full
                    // reload from the store; First() throws if the store returns no user.
                    if (authUser.PermissionInfo_Effective == null || authUser.PermissionInfo_Effective.Count == 0)//toto pro starsi verzi plugin
                    {
                        authUser = (await RALROVO.Domain2.Store.Store.GetInstance().GetUserInfoBaseAsync(null, authUser.Guid, null, null, null, null, false, true, true, true, null, auditMessageCtx, false)).First();
                    }
                    await CheckUserAsync(authUser, null, auditMessageCtx);
                    //check ExpirationDependency
                    await CheckExpirationDependency(authInfo, authUser, null, auditMessageCtx);

                    //Kontrola poctu uzivatelu na Tokeny a odstraneni viz MaxValidTokensPerUser
                    var tokenList = await Store.Store.GetInstance().GetTokenInfoAsync(null, authUser.Guid.Value, null, null, auditMessageCtx);
                    if (tokenList != null && tokenList.Count > 0)
                    {
                        // Excludes the token just issued and sorts the rest oldest-expiring first,
                        // so the earliest ValidToUtc entries are the ones removed.
                        var tokenArray = tokenList.Where(x => x.Token != authResult.Token.Token).OrderBy(x => x.ValidToUtc).ToArray();
                        List<TokenInfo> tokensForDelete = new List<TokenInfo>();
                        // The arithmetic runs in long because int is mixed with uint. For example,
                        // with 5 older tokens and a limit of 3, i runs 0..2 (5-0-3=2, 1, 0). Three
                        // tokens are removed, leaving 2 old plus the new one, which equals 3. With
                        // fewer than limit-1 older tokens nothing is removed.
                        for (int i = 0; tokenArray.Length - i - m_MaxValidTokensPerUser >= 0; i++)
                        {
                            tokensForDelete.Add(tokenArray[i]);
                        }
                        foreach (var itemToken in tokensForDelete)
                        {
                            // Each surplus token goes through the module's logout hook before its
                            // deletion, the same path as an explicit logout.
                            await LogoutInternalAsync(itemToken, auditMessageCtx);
                        }
                    }

                    //Update Last Login UserAuthInfo
                    await UpdateLastLoginUpdateAsync(authUser.Guid.Value, authLib.GetAuthType());

                    // IsChangeAfter1stLogin comes from the module and tells the caller the
                    // credentials must be changed.
                    return InternalAuthResult.CreateSuccessResult(authResult.Token, authUser, authResult.IsChangeAfter1stLogin);
                }
                return InternalAuthResult.CreateUnsuccessResult();
            }
            finally
            {
                TimePerformance.GetInstance.Stop("Provider.AuthenticateAsync" + tid);
            }
        }

        /// <summary>
        /// Verifies credentials without creating a token. It therefore skips the token trimming
        /// that AuthenticateAsync does but keeps the same user checks and last-login update.
        /// </summary>
        public async Task<InternalAuthOnceResult> AuthenticateOnceAsync(Shared.DataModel.AuthInfo authInfo, AuditMessageCtx auditMessageCtx)
        {
            var tid = "__" + CallIdentifier.GetInstance.GetRandomString();
            TimePerformance.GetInstance.Start("Provider.AuthenticateOnceAsync" + tid);
            try
            {
                //Ziskani AuthModuleLibrary a kontrola jeho existence
                var authLib = GetCheckAuthModule(authInfo);

                var defaultdomain = await GetDefaultDomainByConfigAsync(null, auditMessageCtx);
                // TokenGenerator is not passed here, because a one-time authentication issues no
                // token.
                var authResult = await authLib.AuthenticateOnceAsync(authInfo, defaultdomain, m_DefaultDomainBehaviour, auditMessageCtx);
                if (authResult.IsSuccess)
                {
                    //Kontrola plati pro vsechny AuthLib
                    var authUser = authResult.User;
                    if (authUser.PermissionInfo_Effective == null || authUser.PermissionInfo_Effective.Count == 0)//toto pro starsi verzi plugin
                    {
                        authUser = (await RALROVO.Domain2.Store.Store.GetInstance().GetUserInfoBaseAsync(null, authUser.Guid, null, null, null, null, false, true, true, true, null, auditMessageCtx, false)).First();
                    }
                    await CheckUserAsync(authUser, null, auditMessageCtx);
                    //check ExpirationDependency
                    await CheckExpirationDependency(authInfo, authUser, null, auditMessageCtx);

                    //Update Last Login UserAuthInfo
                    await UpdateLastLoginUpdateAsync(authUser.Guid.Value, authLib.GetAuthType());

                    // The result carries only the user and the change-after-first-login flag;
                    // there is no token to return.
                    return InternalAuthOnceResult.CreateSuccessResult(authUser, authResult.IsChangeAfter1stLogin);
                }
                return InternalAuthOnceResult.CreateUnsuccessResult();
            }
            finally
            {
                TimePerformance.GetInstance.Stop("Provider.AuthenticateOnceAsync" + tid);
            }
        }

        /// <summary>
        /// Authenticates one identity and issues a token acting as another. The target is resolved
        /// and checked before the module runs, and the authenticated user is checked again
        /// afterwards. Token trimming applies to the impersonated user's tokens, while the
        /// last-login stamp goes to the authenticated user.
        /// </summary>
        public async Task<InternalAuthImpersonResult> AuthenticateImpersonAsync(Shared.DataModel.AuthInfo authInfo, string userToImpersonate, AuditMessageCtx auditMessageCtx)
        {
            var tid = "__" + CallIdentifier.GetInstance.GetRandomString();
            TimePerformance.GetInstance.Start("Provider.AuthenticateImpersonAsync" + tid);
            try
            {
                //Login domena jako defaultni
                var defaultdomain = await GetDefaultDomainByConfigAsync(null, auditMessageCtx);
                if (userToImpersonate.Contains("\\") == false)
                {
                    userToImpersonate = string.Format("{0}\\{1}", defaultdomain.DomainName, userToImpersonate);
                }

                //Ziskani impersonovaneho uzivatele
                var userToImpersonateBase = await GetUserByFullyQualifiedName(userToImpersonate, null, auditMessageCtx);
                // The target must pass the same domain and user validity rules as a normal login
                // before any credentials are checked.
                await CheckUserAsync(userToImpersonateBase, null, auditMessageCtx);
                //check ExpirationDependency
                await CheckExpirationDependency(authInfo, userToImpersonateBase, null, auditMessageCtx);

                //Ziskani AuthModuleLibrary a kontrola jeho existence
                var authLib = GetCheckAuthModule(authInfo); 

                // Resolved after the target checks, so an unknown auth type is reported only once
                // the target user is known to be valid.
                var authResult = await authLib.AuthenticateImpersonAsync(authInfo, userToImpersonateBase, defaultdomain, m_DefaultDomainBehaviour, TokenGenerator, auditMessageCtx);
                if (authResult.IsSuccess)
                {
                    //Kontrola plati pro vsechny AuthLib
                    var authUser = authResult.User;
                    if (authUser.PermissionInfo_Effective == null || authUser.PermissionInfo_Effective.Count == 0)//toto pro starsi verzi plugin
                    {
                        authUser = (await RALROVO.Domain2.Store.Store.GetInstance().GetUserInfoBaseAsync(null, authUser.Guid, null, null, null, null, false, true, true, true, null, auditMessageCtx, false)).First();
                    }
                    await CheckUserAsync(authUser, null, auditMessageCtx);
                    //check ExpirationDependency
                    await CheckExpirationDependency(authInfo, authUser, null, auditMessageCtx);

                    //Kontrola poctu uzivatelu na Tokeny a odstraneni viz MaxValidTokensPerUser
                    var tokenList = await Store.Store.GetInstance().GetTokenInfoAsync(null, userToImpersonateBase.Guid.Value, null, null, auditMessageCtx);
                    if (tokenList != null && tokenList.Count > 0)
                    {
                        var tokenArray = tokenList.Where(x => x.Token != authResult.Token.Token).OrderBy(x => x.ValidToUtc).ToArray();
                        List<TokenInfo> tokensForDelete = new List<TokenInfo>();
                        // Same arithmetic as in AuthenticateAsync: with a limit of 3, older tokens
                        // are removed until at most two remain beside the new one.
                        for (int i = 0; tokenArray.Length - i - m_MaxValidTokensPerUser >= 0; i++)
                        {
                            tokensForDelete.Add(tokenArray[i]);
                        }
                        foreach (var itemToken in tokensForDelete)
                        {
                            await LogoutInternalAsync(itemToken, auditMessageCtx);
                        }
                    }

                    //Update Last Login UserAuthInfo
                    await UpdateLastLoginUpdateAsync(authUser.Guid.Value, authLib.GetAuthType());

                    // The result carries both identities: the authenticated user and the
                    // impersonated one.
                    return InternalAuthImpersonResult.CreateSuccessResult(authResult.Token, authUser, userToImpersonateBase, authResult.IsChangeAfter1stLogin);
                }
                return InternalAuthImpersonResult.CreateUnsuccessResult();
            }
            finally
            {
                TimePerformance.GetInstance.Stop("Provider.AuthenticateImpersonAsync" + tid);
            }
        }

        /// <summary>
        /// Ends a session by token value. An empty value is an input error, and a token the store
        /// does not know is silently ignored.
        /// </summary>
        public async Task LogoutAsync(string token, AuditMessageCtx auditMessageCtx)
        {
            try
            {
                if (string.IsNullOrEmpty(token))
                {
                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "token can't be empty in Logout API method");
                }

                var tokenResult = await Store.Store.GetInstance().GetTokenInfoAsync(token, null, null, null, auditMessageCtx);
                if (tokenResult != null)
                {
                    // Exactly one stored match is logged out through the module hook; zero matches
                    // fall through without action.
                    if (tokenResult.Count == 1)
                    {
                        await LogoutInternalAsync(tokenResult[0], auditMessageCtx);
                    }
                    else if (tokenResult.Count > 1)
                    {
                        // More than one stored row for a single token value is treated as
                        // corrupted data rather than logging all of them out.
                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "AuthProvider: Data integrity is broken, token has more than 1 occurrences: " + token);
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Validates a token through the module that issued it. Exactly one stored match is
        /// required. A token the module rejects is deleted and reported as unsuccessful, while a
        /// valid one returns the rechecked user and the change-after-first-login flag.
        /// </summary>
        public async Task<RALROVO.Domain2.Auth.Data.CheckTokenValidityResult> CheckTokenValidityAsync(string token, AuditMessageCtx auditMessageCtx)
        {
            var getAuthInfoTokenResult = await Store.Store.GetInstance().GetTokenInfoAsync(token, null, null, null, auditMessageCtx);

            if (getAuthInfoTokenResult != null)
            {
                if (getAuthInfoTokenResult.Count == 1)
                {
                    var tokenToCheck = getAuthInfoTokenResult.First();
                    // The module is chosen by the auth type stored with the token, not by anything
                    // the caller sends.
                    var authLib = GetCheckAuthModule(tokenToCheck.AuthType);
                    if (await authLib.CheckTokenValidityAsync(tokenToCheck, auditMessageCtx))
                    {
                        // The user is reloaded and revalidated on every check, so a user or domain
                        // that became invalid throws USR_NO_RIGHT even while the token is still
                        // valid.
                        var user = (await GetCheckUserByGuidAsync(tokenToCheck.User, null, auditMessageCtx));
                        // The module names which auth type carries the change-after-first-login
                        // flag, and that record is read in the user's owner domain.
                        var authInfo = (await Store.Store.GetInstance().GetUserAuthInfoAsync(user, authLib.GetAuthTypeForCheckChangeAfter1stLoginFlag(), user.OwnerContext_Domain, null, auditMessageCtx)).FirstOrDefault();
                        if (authInfo == null)
                        {
                            throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "AuthProvider: Data integrity is broken, authInfo for token could not be found: " + token);
                        }

                        // Only the cached last-access time is updated here, so each token check
                        // avoids a synchronous store write.
                        RALROVO.Domain2.Store.Store.GetInstance().UpdateUserAuthInfoLastAccessCache(user.Guid.Value, authInfo.Type.Value, DateTime.UtcNow);

                        return RALROVO.Domain2.Auth.Data.CheckTokenValidityResult.CreateSuccessResult(user, authInfo.ChangeAfter1stLogin == true);
                    }
                    else
                    {
                        // A token the module rejects is removed, so later checks with it find no
                        // row and return unsuccessful directly.
                        await LogoutInternalAsync(tokenToCheck, auditMessageCtx);
                    }
                }
                else if (getAuthInfoTokenResult.Count > 1)
                {
                    // Duplicate rows for one token value are reported as broken integrity instead
                    // of choosing one of them.
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "AuthProvider: Data integrity is broken, token has more than 1 occurrences: " + token);
                }
            }

            return RALROVO.Domain2.Auth.Data.CheckTokenValidityResult.CreateUnsuccessResult();
        }

        /// <summary>
        /// Adds a credential record of a new type for a user. Each user may hold at most one record
        /// per auth type, and the duplicate case throws code 1003 before the module is reached.
        /// </summary>
        public async Task CreateNewAuthAsync(Shared.DataModel.AuthInfo authInfo, Shared.DataModel.UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Compares against all of the user's auth records inside the caller's transaction, so
            // a record added earlier in the same transaction counts as existing.
            var isAlreadyExists = (from x in (await Store.Store.GetInstance().GetUserAuthInfoAsync(user, null, null, transactionName, auditMessageCtx)) where x.Type == authInfo.Type select x).Count() > 0;

            if (isAlreadyExists)
            {
                throw new DomainException(NOT_UNIQUE_AUTHTYPE, "Auth internal error: auth of this type already exists.");
            }

            var authLib = GetCheckAuthModule(authInfo);
            //Toto zde nastavim - pozustatek z prehodnoceni dvojic AuthInfo a UserAuthInfo
            authInfo.ValidFrom = DateTime.UtcNow;
            await authLib.CreateNewAuthAsync(authInfo, user, transactionName, auditMessageCtx);
        }

        /// <summary>
        /// Changes the credential data of an existing record through its module. The record is
        /// matched by Guid among the user's records. Its type must not change, and
        /// ChangeDataDisabled blocks the update. Afterwards every token of the user for that auth
        /// type is logged out, so sessions opened with the old credentials end.
        /// </summary>
        public async Task UpdateAuthAsync(Shared.DataModel.AuthInfo authInfo, Shared.DataModel.UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            //Ziskani AuthModuleLibrary a kontrola jeho existence
            var authLib = GetCheckAuthModule(authInfo);

            //Nacteni staveho AuthInfo
            var authInfoOriginal = (await Store.Store.GetInstance().GetUserAuthInfoAsync(user, null, null, transactionName, auditMessageCtx)).Where(x => x.Guid == authInfo.Guid).FirstOrDefault();
            // The Guid must belong to one of this user's records; a Guid of another user's record
            // is not found here.
            if (authInfoOriginal == null)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "AuthProvider: AuthInfo original doesn't exist");
            }
            //Misto authInfoOriginal.Type=authInfo.Type
            if (authInfoOriginal.Type != authInfo.Type)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "AuthProvider: Change authentication type is not allowed");
            }
            if (authInfoOriginal.ChangeDataDisabled == true)
            {
                throw new DomainException(AUTHDATA_CHANGE_DISABLED, "AuthProvider: Change authentication data of this type is not allowed");
            }

            // The module performs the update before the tokens are removed, and both use the
            // caller's transaction name.
            await authLib.UpdateAuthAsync(authInfo, user, transactionName, auditMessageCtx);

            //Logout vsech Tokenu daneho uzivatele (a daneho typu autentizace)
            await LogoutAllTokensOfUser(user, authInfo.Type, transactionName, auditMessageCtx);
        }

        /// <summary>
        /// Same sequence as UpdateAuthAsync but calls the module's reset operation: lookup by Guid,
        /// type and lock checks, then logout of all tokens of that auth type.
        /// </summary>
        public async Task ResetAuthAsync(Shared.DataModel.AuthInfo authInfo, Shared.DataModel.UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            //Ziskani AuthModuleLibrary a kontrola jeho existence
            var authLib = GetCheckAuthModule(authInfo);

            //Nacteni staveho AuthInfo
            var authInfoOriginal = (await Store.Store.GetInstance().GetUserAuthInfoAsync(user, null, null, transactionName, auditMessageCtx)).Where(x => x.Guid == authInfo.Guid).FirstOrDefault();
            if (authInfoOriginal == null)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "AuthProvider: AuthInfo original doesn't exist");
            }
            //Misto authInfoOriginal.Type=authInfo.Type
            if (authInfoOriginal.Type != authInfo.Type)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "AuthProvider: Change authentication type is not allowed");
            }
            if (authInfoOriginal.ChangeDataDisabled == true)
            {
                throw new DomainException(AUTHDATA_CHANGE_DISABLED, "AuthProvider: Change authentication data of this type is not allowed");
            }

            // The module decides what a reset means for its auth type; the provider only enforces
            // the checks above and the logout below.
            await authLib.ResetAuthAsync(authInfo, user, transactionName, auditMessageCtx);

            //Logout vsech Tokenu daneho uzivatele (a daneho typu autentizace)
            await LogoutAllTokensOfUser(user, authInfo.Type, transactionName, auditMessageCtx);
        }

        /// <summary>
        /// Updates the non-credential fields of an auth record, limited to the keys listed.
        /// Credential data, old credential data and the type may not be sent or named. No tokens
        /// are logged out, since credentials stay unchanged.
        /// </summary>
        public async Task UpdateAuthInfoWithoutAuthDataAsync(Shared.DataModel.AuthInfo authInfo, List<Shared.DataModel.AuthInfo.AuthInfoKeys> keysToUpdate, Shared.DataModel.UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            if (authInfo.AuthData != null || authInfo.OldAuthData != null)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "AuthProvider: Only non-authData can be changed in this method");
            }
            // An empty or null key list is rejected, as is any list naming AuthData, OldAuthData
            // or Type. For example, [ValidTo] passes and [ValidTo, Type] throws.
            if (keysToUpdate == null || keysToUpdate.Count == 0 || keysToUpdate.Contains(Shared.DataModel.AuthInfo.AuthInfoKeys.AuthData) ||
                keysToUpdate.Contains(Shared.DataModel.AuthInfo.AuthInfoKeys.OldAuthData) || keysToUpdate.Contains(Shared.DataModel.AuthInfo.AuthInfoKeys.Type))
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "AuthProvider: keysToUpdate is emty o contains not supported values");
            }

            //Kontrola jestli dany AuthModule je instalovan
            var authLib = GetCheckAuthModule(authInfo);

            //Nacteni staveho AuthInfo
            //UserAuthInfo ziskane pres API nemaji vyplnde Domain v user.OwnerContext_Domain
            var authInfoOriginal = (await Store.Store.GetInstance().GetUserAuthInfoAsync(user, null, null, transactionName, auditMessageCtx)).Where(x => x.Guid == authInfo.Guid).FirstOrDefault();
            if (authInfoOriginal == null)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "AuthProvider: AuthInfo original doesn't exist");
            }
            //Misto authInfoOriginal.Type=authInfo.Type
            if (authInfoOriginal.Type != authInfo.Type)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "AuthProvider: Change authentication type is not allowed");
            }
            // A locked record may be changed only by a request that unlocks it. The key list must
            // contain ChangeDataDisabled and the new value must be false. For example, keys
            // [ChangeDataDisabled, ValidTo] with false pass, while [ValidTo] alone throws code
            // 1006.
            if (authInfoOriginal.ChangeDataDisabled == true && (!keysToUpdate.Contains(Shared.DataModel.AuthInfo.AuthInfoKeys.ChangeDataDisabled) || authInfo.ChangeDataDisabled != false))
            {
                throw new DomainException(AUTHDATA_CHANGE_DISABLED, "AuthProvider: Change authentication data of this type is not allowed");
            }

            //Ulozeni vysledku do AuthInfo tabulky
            await RALROVO.Domain2.Store.Store.GetInstance().UpdateUserAuthInfoAsync(user.Guid.Value, authInfo, keysToUpdate, false, transactionName, auditMessageCtx);
        }

        /// <summary>
        /// Phase 1 of the password reset. It creates a random reset code and mails it to the user,
        /// either as a link built from urlBase with the configured template or inside the caller's
        /// own body. It then stores the code with its expiry. It requires a mail address and a
        /// USR_PWD record. On success it returns true with the UTC expiry, and every failure throws
        /// instead.
        /// </summary>
        public async Task<Tuple<Boolean, DateTime>> ResetPassword_Phase1GenerateMessage_Async
                    (Shared.DataModel.UserInfoBase user, Uri urlBase, string messageSubject, string messageBody, string messageType, string transactionName, AuditMessageCtx auditMessageCtx)
        {

            string userMail;
            // A user passed without details is reloaded from the store just to read the mail
            // address.
            if (user.UserInfoDetail == null)
            {
                userMail = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, user.Guid.Value, null, null, null, null, false, false, true, false, transactionName, auditMessageCtx, false))[0].UserInfoDetail.Mail;
            }
            else
            {
                userMail = user.UserInfoDetail.Mail;
            }

            if (string.IsNullOrEmpty(userMail))
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "Auth: user hasn't mail");
            }

            var authInfo = (await Store.Store.GetInstance().GetUserAuthInfoAsync(user, null, null, transactionName, auditMessageCtx)).Where(x => x.Type == Shared.DataModel.AuthInfo.AuthInfoKeys_Type.USR_PWD).FirstOrDefault();
            if (authInfo != null)
            {
                var randomString = string.Empty;
                // 32 random bytes become a 44-character Base64 string, which may contain '+', '/'
                // and '='.
                using (var cryptoRandomDataGenerator = System.Security.Cryptography.RandomNumberGenerator.Create())
                {
                    var randomBytes = new byte[32];
                    cryptoRandomDataGenerator.GetBytes(randomBytes);
                    randomString = System.Convert.ToBase64String(randomBytes);
                }


                using (var smtpClient = new SmtpClient())
                {
                    smtpClient.Port = m_SmtpConfig.Port;
                    smtpClient.Host = m_SmtpConfig.Host;
                    smtpClient.UseDefaultCredentials = false;
                    // SSL is enabled only for the value "ssl" in any letter case; any other value
                    // leaves the client's default.
                    if (m_SmtpConfig.SecureConnection.Equals("ssl", StringComparison.InvariantCultureIgnoreCase))
                    {
                        smtpClient.EnableSsl = true;
                    }
                    // Explicit credentials replace the default ones, whose use is switched off
                    // just above.
                    smtpClient.Credentials = new NetworkCredential(m_SmtpConfig.Username, m_SmtpConfig.Password);

                    string content = null;
                    Boolean isHtmlContentType = false;
                    // Without a caller body, the configured template is required; its absence at
                    // startup only logged a warning, so the error surfaces here.
                    if (string.IsNullOrEmpty(messageBody))
                    {
                        if (string.IsNullOrEmpty(m_ResetPwd_Content))
                        {
                            throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Cfg: Auth.ResetPwd.ContentFile is emty or not found, see log when service started");
                        }
                        var uriBuilder = new UriBuilder(urlBase);
                        // Any query already in urlBase is kept, and resetCode is appended.
                        // ToString of the parsed collection URL-encodes the Base64 characters.
                        var nameValueCollection = HttpUtility.ParseQueryString(uriBuilder.Query);
                        nameValueCollection.Add("resetCode", randomString);
                        uriBuilder.Query = nameValueCollection.ToString();
                        // With "{0}" the template goes through string.Format, so any other literal
                        // braces in it must be doubled. Only when "{0}" is absent is "{ResetCode}"
                        // replaced.
                        if (m_ResetPwd_Content.Contains("{0}"))
                        {
                            content = string.Format(m_ResetPwd_Content, uriBuilder.ToString());
                        }
                        else
                        {
                            content = m_ResetPwd_Content.Replace("{ResetCode}", uriBuilder.ToString());
                        }
                        isHtmlContentType = m_ResetPwd_ContentType.Equals("html", StringComparison.InvariantCultureIgnoreCase);
                    }
                    else
                    {
                        // A caller-supplied body receives the raw code, not a link, and is treated
                        // as HTML only for the exact lowercase value "html".
                        content = messageBody.Replace("{ResetCode}", randomString);
                        isHtmlContentType = messageType == "html";
                    }

                    var subject = string.Empty;
                    if (string.IsNullOrEmpty(messageSubject))
                    {
                        subject = m_ResetPwd_Subject;
                    }
                    else
                    {
                        subject = messageSubject;
                    }

                    var message = new MailMessage(m_SmtpConfig.Sender, userMail, subject, content);
                    message.IsBodyHtml = isHtmlContentType;
                    smtpClient.Send(message);
                }

                // The expiry is computed after sending, in hours from the current UTC time.
                var validTo = DateTime.UtcNow.AddHours(m_ResetPwd_ResetLinkValidity);
                // The link ties the code to both the user and the specific USR_PWD record, which
                // phase 2 later replaces.
                await Store.Store.GetInstance().InsertResetLinkAsync(
                        new RALROVO.Domain2.Shared.DataModel.ResetLink() { Code = randomString, User = user.Guid.Value, UserAuth = authInfo.Guid.Value, ValidTo = validTo },
                        transactionName,
                        auditMessageCtx
                        );
                return new Tuple<Boolean, DateTime>(true, validTo);
            }
            else
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "Auth: user hasn't Login/Password authentication type");
            }
        }

        /// <summary>
        /// Returns the store's result for the code unchanged, with no transaction and no audit
        /// context.
        /// </summary>
        public async Task<Shared.DataModel.ResetLink> ResetPassword_Phase2GetLink_Async(string resetToken)
        {
            var rlink = await Store.Store.GetInstance().GetResetLinkAsync(resetToken, null, null);
            return rlink;
        }

        /// <summary>
        /// Phase 2 of the password reset. It finds the link by code, accepts only USR_PWD data, and
        /// replaces the linked credential record with a new one. It then removes all of the user's
        /// reset links and logs out their USR_PWD tokens. All store steps share one transaction
        /// that is rolled back on any failure.
        /// </summary>
        public async Task ResetPassword_Phase2UpdateAuth_Async(string resetToken, Shared.DataModel.AuthInfo authInfo, AuditMessageCtx auditMessageCtx)
        {
            var link = await Store.Store.GetInstance().GetResetLinkAsync(resetToken, null, auditMessageCtx);

            if (link == null)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "Auth: ResetLink not found");
            }

            // AuthData must be the type from the UsrPwd data model, because it is cast to that
            // type further down.
            if (authInfo.Type != Shared.DataModel.AuthInfo.AuthInfoKeys_Type.USR_PWD || !(authInfo.AuthData is AuthData))
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "Auth: This method is supported only for Login/Password authentication type");
            }

            // A fresh GUID in the name keeps each call's transaction separate from concurrent
            // resets.
            var transactionLockGuid = "ResetPassword_Phase2Updateauth_" + Guid.NewGuid().ToString();
            Store.Store.GetInstance().StartTransaction(transactionLockGuid, false);

            try
            {
                var user = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, link.User, null, null, null, null, true, true, false, false, null, auditMessageCtx, false))[0];

                // The record to replace is the one stored with the link, not one chosen by the
                // caller.
                var authInfoOriginal = (await Store.Store.GetInstance().GetUserAuthInfoAsync(user, null, null, null, auditMessageCtx)).Where(x => x.Guid == link.UserAuth).FirstOrDefault();
                if (authInfoOriginal == null)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Unexpected error: authInfo original not found");
                }

                AuthData authData = (AuthData)authInfo.AuthData;
                // Login and domain are always taken from the stored user, so the caller supplies
                // only the new password data.
                authData.Login = user.UserInfoBaseData.Login;
                authData.Domain = user.DomainInfoRole.DomainInfo.DomainName;

                authInfo.ValidFrom = DateTime.UtcNow;
                // Called on the module directly, so the one-record-per-type check of
                // CreateNewAuthAsync in this class does not block creating the new record while
                // the old one still exists.
                await GetCheckAuthModule(Shared.DataModel.AuthInfo.AuthInfoKeys_Type.USR_PWD).CreateNewAuthAsync(authInfo, user, transactionLockGuid, auditMessageCtx);
                // Every reset link of the user is deleted, so no other mailed code stays usable
                // after one has been redeemed.
                await Store.Store.GetInstance().DeleteUsersResetLinksAsync(user.Guid.Value, transactionLockGuid, auditMessageCtx);
                await Store.Store.GetInstance().DeleteUserAuthInfoAsync(link.User, authInfoOriginal, transactionLockGuid, auditMessageCtx);

                //Logout vsech Tokenu daneho uzivatele (a daneho typu autentizace)
                await LogoutAllTokensOfUser(user, authInfo.Type, transactionLockGuid, auditMessageCtx);

                // Commit happens only after every step succeeded; the catch below rolls back and
                // rethrows the original exception.
                Store.Store.GetInstance().CommitTransaction(transactionLockGuid);
            }
            catch
            {
                Store.Store.GetInstance().RollbackTransaction(transactionLockGuid);
                throw;
            }
        }

        /// <summary>
        /// Lets the module for the record's type parse key-value data into the record's credential
        /// data.
        /// </summary>
        public void FillAuthDataFromKVData(object kvdata, Shared.DataModel.AuthInfo authInfo)
        {
            var authLib = GetCheckAuthModule(authInfo);
            authLib.FillAuthDataFromKVData(kvdata, authInfo);
        }
        /// <summary>
        /// Same delegation as FillAuthDataFromKVData, but fills the old credential data that some
        /// updates require.
        /// </summary>
        public void FillOldAuthDataFromKVData(object kvdata, Shared.DataModel.AuthInfo authInfo)
        {
            var authLib = GetCheckAuthModule(authInfo);
            authLib.FillOldAuthDataFromKVData(kvdata, authInfo);
        }
        /// <summary>
        /// Asks the module for a printable form of the credentials without the password, resolved
        /// against the default domain and its behaviour.
        /// </summary>
        public async Task<string> GetAuthDataAsStringWithoutPassword(Shared.DataModel.AuthInfo authInfo, AuditMessageCtx auditMessageCtx)
        {
            var authLib = GetCheckAuthModule(authInfo);
            var defaultdomain = await GetDefaultDomainByConfigAsync(null, auditMessageCtx);
            return authLib.GetAuthDataAsStringWithoutPassword(authInfo, defaultdomain, m_DefaultDomainBehaviour);
        }

        /// <summary>
        /// Resolves a user by fully qualified name through a filter on
        /// UserInfoBaseData.FullyQualifiedName. Exactly one match is required: none or several
        /// throw an input error naming the value.
        /// </summary>
        public async Task<Shared.DataModel.UserInfoBase> GetUserByFullyQualifiedName(string fullyQualifiedName, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            Dictionary<string, string> likeFilter = new Dictionary<string, string>();
            likeFilter.Add("UserInfoBaseData.FullyQualifiedName", fullyQualifiedName);
            var users = await RALROVO.Domain2.Store.Store.GetInstance().GetUserInfoBaseAsync(null, null, likeFilter, null, null, null, true, true, false, false, transactionName, auditMessageCtx, false);
            if (users == null || users.Count == 0)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "User not found: " + fullyQualifiedName);
            }
            if (users.Count > 1)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "Too many users found: " + fullyQualifiedName);
            }
            return users[0];
        }

        /// <summary>
        /// Pouzivat jen na vyjimecne pripady - pro API v AuthProvideru maji toto jiz vyreseno InternalAuthModule
        /// </summary>
        /// <param name="transactionName"></param>
        /// <param name="auditMessageCtx"></param>
        /// <returns></returns>
        public async Task<string> GetDefaultDomainNameAsync(string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Returns an empty string when no default domain is configured or it could not be
            // found.
            return (await GetDefaultDomainByConfigAsync(transactionName, auditMessageCtx))?.DomainName ?? string.Empty;
        }

        #region Internals methods

        /// <summary>
        /// Prepended with ':' to generated tokens when non-empty.
        /// </summary>
        private string m_TokenPrefix;
        private SmtpConfig m_SmtpConfig;

        /// <summary>
        /// Fallback mail subject when the caller passes none.
        /// </summary>
        private string m_ResetPwd_Subject;
        private string m_ResetPwd_ContentType;
        /// <summary>
        /// Template text read once at startup, or null when no file is configured or it is missing.
        /// </summary>
        private string m_ResetPwd_Content;
        private int m_ResetPwd_ResetLinkValidity;

        /// <summary>
        /// Single logout path for one token. The owning module's hook runs first while the token
        /// still exists in the store, then the token row is deleted outside any caller transaction.
        /// </summary>
        private async Task LogoutInternalAsync(TokenInfo token, AuditMessageCtx auditMessageCtx)
        {
            await GetCheckAuthModule(token.AuthType).BeforeTokenLogoutAsync(token, auditMessageCtx);
            await Store.Store.GetInstance().DeleteTokenAsync(token.Token, null, auditMessageCtx, false);
        }

        /// <summary>
        /// Throws UNKNOWN_ERROR when the record or its Type is null; otherwise it defers to the
        /// lookup by type.
        /// </summary>
        private I_DS_API_InternalAuthModule GetCheckAuthModule(Shared.DataModel.AuthInfo authInfo)
        {
            if (authInfo != null)
            {
                if (authInfo.Type.HasValue == true)
                {
                    return GetCheckAuthModule(authInfo.Type.Value);
                }
            }
            throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Auth internal error: authInfo or authInfo.Type is null");
        }

        /// <summary>
        /// Returns the registered module for the type, or throws naming the type when none was
        /// registered.
        /// </summary>
        private I_DS_API_InternalAuthModule GetCheckAuthModule(Shared.DataModel.AuthInfo.AuthInfoKeys_Type authType)
        {
            if (m_AuthLibs.ContainsKey(authType))
            {
                return m_AuthLibs[authType];
            }
            else
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Auth internal error: authModule for key is not installed: " + authType.ToString());
            }
        }

        /// <summary>
        /// Loads a user with full details by Guid and applies CheckUserAsync; an empty store result
        /// throws on the index.
        /// </summary>
        private async Task<UserInfoBase> GetCheckUserByGuidAsync(Guid userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var users = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, userGuid, null, null, null, null, true, true, true, true, transactionName, auditMessageCtx, false);
            UserInfoBase user = users[0];
            await CheckUserAsync(user, transactionName, auditMessageCtx);
            return user;
        }

        /// <summary>
        /// Kontrola je pro vsechny AuthLib
        /// Pokud nejsou naplneny property Domain, UserInfoBaseData, UserInfoDetail, tak je doplni (nactou)
        /// </summary>
        /// <param name="user"></param>
        /// <param name="transactionName"></param>
        /// <param name="auditMessageCtx"></param>
        /// <returns></returns>
        private async Task CheckUserAsync(UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Enforces the domain and user validity rules shared by all auth modules. It throws
            // USR_NO_RIGHT on the first failure: domain not yet valid, expired or not OPENED, then
            // user not yet valid, expired or not in state OK. Start dates equal to now pass, while
            // end dates equal to now already fail.
            if (user.Guid.HasValue == false)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "AuthProvider.CheckUserAsync: Internal error: Users Guid is emty");
            }

            if (user.DomainInfoRole == null || user.DomainInfoRole.DomainInfo == null || user.UserInfoBaseData == null || user.UserInfoDetail == null || user.PermissionInfo_Effective == null)
            {
                // The reloaded record is what the checks below read; it is held in the local
                // variable only.
                user = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, user.Guid, null, null, null, null, true, true, true, true, transactionName, auditMessageCtx, false))[0];
            }

            var curDateTime = DateTime.UtcNow;
            if (user.DomainInfoRole.DomainInfo.ValidFrom.HasValue)
            {
                if (user.DomainInfoRole.DomainInfo.ValidFrom.Value > curDateTime)
                {
                    throw new DomainException(DomainExceptionType.USR_NO_RIGHT, "Domain isn't valid (ValidFrom)");
                }
            }
            if (user.DomainInfoRole.DomainInfo.ValidTo.HasValue)
            {
                if (user.DomainInfoRole.DomainInfo.ValidTo.Value <= curDateTime)
                {
                    throw new DomainException(DomainExceptionType.USR_NO_RIGHT, "Domain isn't valid (ValidTo)");
                }
            }
            // Any domain state other than OPENED is rejected, and the state appears in the
            // message.
            if (user.DomainInfoRole.DomainInfo.State != Shared.DataModel.DomainInfoDetail.DomainInfoDetailKeys_State.OPENED)
            {
                throw new DomainException(DomainExceptionType.USR_NO_RIGHT, "Domain isn't valid (State) " + user.DomainInfoRole.DomainInfo.State.ToString());
            }

            // The user's start date is read from the detail part, but the end date and state come
            // from the base data part.
            if (user.UserInfoDetail.ValidFrom.HasValue)
            {
                if (user.UserInfoDetail.ValidFrom.Value > curDateTime)
                {
                    throw new DomainException(DomainExceptionType.USR_NO_RIGHT, "User isn't valid (ValidFrom)");
                }
            }
            if (user.UserInfoBaseData.ValidTo.HasValue)
            {
                if (user.UserInfoBaseData.ValidTo.Value <= curDateTime)
                {
                    throw new DomainException(DomainExceptionType.USR_NO_RIGHT, "User isn't valid (ValidTo)");
                }
            }
            if (user.UserInfoBaseData.State != Shared.DataModel.UserInfoBaseData.UserInfoBaseDataKeys_State.OK)
            {
                throw new DomainException(DomainExceptionType.USR_NO_RIGHT, "User isn't valid (State) " + user.UserInfoBaseData.State.ToString());
            }
        }

        /// <summary>
        /// Returns the configured default domain, or null when none is set or it was not found. A
        /// NO_DATA_FOUND error, or a result that is not exactly one domain, clears
        /// m_DefaultDomainExists. Later calls then return null without asking the store again,
        /// while other store errors are rethrown and leave the flag set.
        /// </summary>
        private async Task<DomainInfoDetail> GetDefaultDomainByConfigAsync(string transactionName, AuditMessageCtx auditMessageCtx)
        {
            if (m_DefaultDomainExists)
            {
                if (m_DefaultDomain != Guid.Empty)
                {
                    List<DomainInfoDetail> domains = null;
                    try
                    {
                        domains = await Store.Store.GetInstance().GetDomainInfoDetailAsync(m_DefaultDomain, null, null, null, null, transactionName, auditMessageCtx);
                    }
                    catch (DomainException ex)
                    {
                        if (ex.ExceptionType == DomainExceptionType.NO_DATA_FOUND)
                        {
                            m_DefaultDomainExists = false;
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                    if (domains == null || domains.Count != 1)
                    {
                        m_DefaultDomainExists = false;
                    }
                    else
                    {
                        return domains[0];
                    }
                }
            }
            return null;
        }

        private string TokenGenerator()
        {
            // For example, with prefix "node1" the token is "node1:" followed by a new GUID; with
            // an empty prefix it is the GUID alone.
            return this.m_TokenPrefix + (string.IsNullOrEmpty(this.m_TokenPrefix) ? string.Empty : ":") + Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Stamps the last-login time on a user's auth record. USR_PWD and USR_PWD_DS1 logins both
        /// write to the USR_PWD record, service-account logins write nothing, and every other type
        /// writes to its own record.
        /// </summary>
        private async Task UpdateLastLoginUpdateAsync(Guid userGuid, Shared.DataModel.AuthInfo.AuthInfoKeys_Type authInfoType)
        {
            switch (authInfoType)
            {
                case Shared.DataModel.AuthInfo.AuthInfoKeys_Type.USR_PWD:
                case Shared.DataModel.AuthInfo.AuthInfoKeys_Type.USR_PWD_DS1:
                    await Store.Store.GetInstance().UpdateUserAuthInfoLastLoginAsync(userGuid, Shared.DataModel.AuthInfo.AuthInfoKeys_Type.USR_PWD, DateTime.UtcNow, null, null, true);
                    break;
                case Shared.DataModel.AuthInfo.AuthInfoKeys_Type.USR_PWD_SERVICE_ACCOUNT:
                    break;
                default:
                    await Store.Store.GetInstance().UpdateUserAuthInfoLastLoginAsync(userGuid, authInfoType, DateTime.UtcNow, null, null, true);
                    break;
            }
        }

        /// <summary>
        /// Applies the domain's ExpirationDependency policy for the auth type used. When the value
        /// is above -1, it must name an auth type, and the user's record of that type must exist,
        /// have a ValidTo later than now and not be flagged for change after first login. A missing
        /// policy, a null value or -1 skips the check.
        /// </summary>
        private async Task CheckExpirationDependency(Shared.DataModel.AuthInfo authInfo, Shared.DataModel.UserInfoBase userInfoBase, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            //check ExpirationDependency
            var expDep = (from x in (await RALROVO.Domain2.Store.Store.GetInstance().GetDomainAuthTypePolicyAsync(userInfoBase.OwnerContext_Domain, authInfo.Type, transactionName, auditMessageCtx))
                          where x.Key == Shared.DataModel.AuthTypePolicyInfo.AuthTypePolicyInfoKeys_Key.ExpirationDependency
                          select x).FirstOrDefault();
            if (expDep != null && expDep.Value != null && expDep.Value > -1)
            {
                Shared.DataModel.AuthInfo.AuthInfoKeys_Type expirationDependencyType;
                // A value that does not convert to a known auth type is treated as a configuration
                // error, not as a missing dependency.
                if (! Shared.DataModel.DataModelHelpers.TryParseEnum(expDep.Value.ToString(), out expirationDependencyType))
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Probably bad configuration in AuthTypePolicyInfo, Key=ExpirationDependency, Value=" + expDep.Value.ToString());
                }
                var authInfoDependency = (await Store.Store.GetInstance().GetUserAuthInfoAsync(userInfoBase, expirationDependencyType, userInfoBase.OwnerContext_Domain, transactionName, auditMessageCtx)).FirstOrDefault();
                // A record with no ValidTo counts as expired here, so a dependent type needs an
                // explicit end date. Codes 1004 and 1005 let callers tell expiry apart from a
                // pending change.
                if (authInfoDependency == null || authInfoDependency.ValidTo == null || authInfoDependency.ValidTo <= DateTime.UtcNow)
                {
                    throw new DomainException(STRONG_AUTHTYPE_EXPIRED, "Strong authType expired or strong authType doesn't exist for weak authType=" + authInfo.Type.ToString());
                }
                if (authInfoDependency.ChangeAfter1stLogin == true)
                {
                    throw new DomainException(STRONG_AUTHTYPE_INCHANGE, "Strong authType need to change after first login for weak authType=" + authInfo.Type.ToString());
                }
            }

        }

        /// <summary>
        /// Provede logout vsech tokenu uzivatele, pripadne jen tokenu daneho typu autentizace
        /// </summary>
        /// <param name="user"></param>
        /// <param name="type">Pokud je null, odhlasi tokeny vsech typu autentizace</param>
        /// <param name="transactionName"></param>
        /// <param name="auditMessageCtx"></param>
        /// <returns></returns>
        private async Task LogoutAllTokensOfUser(Shared.DataModel.UserInfoBase user, Shared.DataModel.AuthInfo.AuthInfoKeys_Type? type, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Only the lookup uses the caller's transaction name. Each logout then goes through
            // LogoutInternalAsync, which calls the module hook and deletes the token with no
            // transaction.
            var tmpTokens = await Store.Store.GetInstance().GetTokenInfoAsync(null, user.Guid.Value, type, transactionName, auditMessageCtx);
            foreach (var itemToken in tmpTokens)
            {
                await LogoutInternalAsync(itemToken, auditMessageCtx);
            }
        }

        #endregion

    }
}
