/*
 * Decides whether a notifications request may go ahead and hands out impersonation tokens, using
 * two in-memory dictionaries: tokens from login checks, and impersonation tokens keyed by fully
 * qualified user name. CheckCredentials sends a request straight to token verification, or, when
 * no token is given, through the login path. That path authenticates with the domain wrapper
 * client, caches the token and then verifies it. GetImpersonUserToken rechecks a cached
 * impersonation token and creates a new one with the configured admin account when none is usable.
 * Both public methods hold one semaphore for their whole run, and the _NeedToLock helpers touch
 * the dictionaries assuming the caller already holds it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.SCADA.Modules.Notifications.Data;
using RALROVO.SCADA.Modules.Notifications.Shared.RemoteData;
using RALROVO.DomainWrapper.Client;
using RALROVO.SCADA.Shared.Plugins;
using System.Threading;

namespace RALROVO.SCADA.Modules.Notifications
{
    internal class ModulesNotificationsRightsCache
    {
        /// <summary>
        /// Tokens from successful logins, keyed by the credentials' full name followed by the
        /// password, so a changed password makes a new entry; an entry is removed only when its
        /// token fails verification.
        /// </summary>
        private Dictionary<string, string> m_UsersTokenCache;

        /// <summary>
        /// Имя группы. Пользователи только этой группы могут использовать функции интеграции
        /// </summary>
        private string m_PermitedGroupName;

        /// <summary>
        /// Кэш токенов имперсонирования
        /// </summary>
        private Dictionary<string, string> m_ImpersonUsersToken;

        /// <summary>
        /// Логин Админа, который производит имперсонирование
        /// </summary>
        private string m_ImpersoAdminLogin;

        /// <summary>
        /// Пароль Админа, который производит имперсонирование
        /// </summary>
        private string m_ImpersoAdminPassword;

        /// <summary>
        /// Синхронизация изменений в кэше
        /// </summary>
        private SemaphoreSlim m_CacheLock;

        private TimeSpan m_TokensCheckInterval;

        public ModulesNotificationsRightsCache(NotificationModuleConfig config)
        {
            m_UsersTokenCache = new Dictionary<string, string>();
            m_ImpersonUsersToken = new Dictionary<string, string>();
            // A one-slot SemaphoreSlim serves as the mutex because the guarded sections await, and
            // a C# lock cannot be held across await.
            m_CacheLock = new SemaphoreSlim(1, 1);
            m_TokensCheckInterval = config.TokensCheckInterval;
            m_PermitedGroupName = config.PermitedGroupName;
            m_ImpersoAdminLogin = config.ImpersoAdminLogin;
            m_ImpersoAdminPassword = config.ImpersoAdminPassword;
        }

        /// <summary>
        /// Check access rights to a service by the token
        /// Scada-server does NOT check login and password. It is should be checked and credentialsToken is passed here
        /// </summary>
        /// <param name="serverEnvironment"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task<GlobalResponse<bool>> CheckTokenAndPermission_NeedToLock(IServerEnvironment serverEnvironment, string token)
        {
            // cekPO stays false unless both the authentication and group checks pass, and it
            // becomes the Data of the response.
            bool cekPO = false;
            Result globalResult = null;
            var principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(new Core.Access.Client.ServerCredentials(token));

            // An unrecognised token gets InternalError with a message; a known user outside
            // m_PermitedGroupName sets no result here and gets UsrNoRight below. Both return Data
            // false.
            if (principalState == null || principalState.Principal == null || !principalState.Principal.Identity.IsAuthenticated)
            {
                globalResult = new Result(GlobalResultCode.InternalError, "ModulesNotifications: token is not recognized");
                SCADA.Shared.ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ModulesNotifications: token is not recognized");
            }
            else if (!principalState.Principal.IsInGroup(m_PermitedGroupName))
            {
                SCADA.Shared.ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ModulesNotifications: token is not permited");
            }
            else
            {
                cekPO = true;
            }

            if (globalResult == null)
                globalResult = new Result(cekPO ? GlobalResultCode.Ok : GlobalResultCode.UsrNoRight);


            return new GlobalResponse<bool>(globalResult, cekPO);
        }

        private async Task<GlobalResponse<bool>> CheckLoginAndPermission_NeedToLock(IServerEnvironment serverEnvironment, DomainWrapperClient domainWrapperClient, DomainWrapperClient.CredentialsLoginPassword credentials)
        {
            var cacheKey = credentials.GetFullName() + credentials.Password;
            string credentialsToken = null;
            bool tokenFromCache = false;
            if (m_UsersTokenCache.ContainsKey(cacheKey))
            {
                credentialsToken = m_UsersTokenCache[cacheKey];
                tokenFromCache = true;
            }
            else
            {

                //Проверяем логин, пароль, и запоминаем токен в кэше
                var ds2AuthResult = await domainWrapperClient.Ds2Authenticate(credentials);
                // All four conditions must hold before a token is cached; a null Result, a non-Ok
                // code, null Data or an empty token all count as failure.
                if (ds2AuthResult.Result != null &&
                    ds2AuthResult.Result.Code == (int)GlobalResultCode.Ok &&
                    ds2AuthResult.Data != null &&
                    !string.IsNullOrEmpty(ds2AuthResult.Data.Token))
                {
                    m_UsersTokenCache[cacheKey] = ds2AuthResult.Data.Token;
                    credentialsToken = ds2AuthResult.Data.Token;
                }
                else
                {
                    Result resultObj = null;
                    if (ds2AuthResult.Result == null)
                    {
                        resultObj = new Result(GlobalResultCode.InternalError, "ModulesNotifications: ds2AuthResult result is NULL");
                        SCADA.Shared.ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "ModulesNotifications: ds2AuthResult result is NULL");

                    }
                    else
                    {
                        resultObj = ds2AuthResult.Result;
                        SCADA.Shared.ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("ModulesNotifications: ds2AuthResult error code: {0}({1}):{2}", ds2AuthResult.Result.Code, ds2AuthResult.Result.CodeTxt, ds2AuthResult.Result.Desc));
                    }

                    // A failed authentication returns at once with Data false and caches nothing.
                    return new GlobalResponse<bool>(resultObj, false);
                }
            }

            if (credentialsToken == null)
                throw new Exception("ModulesNotifications - CheckLoginAndPermission: credentialsToken is NULL, Login=" + credentials.Login);

            //верифицируем токен
            var res = await CheckTokenAndPermission_NeedToLock(serverEnvironment, credentialsToken);

            // A cached token that fails verification, including one whose user has left the
            // permitted group, is dropped and the login repeated. The retry finds no cache entry,
            // so it authenticates afresh with tokenFromCache false and cannot recurse a second
            // time.
            if (res != null && !res.Data && tokenFromCache)
            {
                //Если токен не прошел в кэше , то прошу логиниться и проверить
                m_UsersTokenCache.Remove(cacheKey);
                return await CheckLoginAndPermission_NeedToLock(serverEnvironment, domainWrapperClient, credentials);
            }

            return res;
        }


        /// <summary>
        /// Create new impersonation token and put it into cache
        /// </summary>
        /// <param name="domainWrapperClient"></param>
        /// <param name="fullyQualifiedName"></param>
        /// <returns>Token or NULL. GlobalResponse instead</returns>
        private async Task<GlobalResponse<string>> CreateImpersonToken_NeedToLock(DomainWrapperClient domainWrapperClient, string fullyQualifiedName)
        {
            //Берем токен администратора из конфига и получаем для него токен имперсонирования
            var res = await domainWrapperClient.Ds2AuthenticateImperson(DomainWrapperClient.CredentialsLoginPassword.Create(null, m_ImpersoAdminLogin, m_ImpersoAdminPassword), fullyQualifiedName);
            // The impersonation token is requested with the configured admin login and password
            // and a null domain, not with the caller's credentials.
            if (res.Result != null &&
                res.Result.Code == (int)GlobalResultCode.Ok &&
                res.Data != null &&
                !string.IsNullOrEmpty(res.Data.Token))
            {
                string credentialsToken = res.Data.Token;

                // Overwrites any entry for this name, so GetImpersonUserToken finds the new token
                // on later calls.
                m_ImpersonUsersToken[fullyQualifiedName] = credentialsToken;
                return new GlobalResponse<string>(new Result(GlobalResultCode.Ok), credentialsToken);
            }
            else
            {
                Result resultObj = null;
                if (res.Result == null)
                {
                    resultObj = new Result(GlobalResultCode.InternalError, "ModulesNotifications: ds2AuthImpersonResult result is NULL");
                    SCADA.Shared.ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "ModulesNotifications: ds2AuthImpersonResult result is NULL");

                }
                else
                {
                    resultObj = res.Result;
                    SCADA.Shared.ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("ModulesNotifications: ds2AuthImpersonResult error code: {0}({1}):{2}", res.Result.Code, res.Result.CodeTxt, res.Result.Desc));
                }
                // On failure Data is null and the cache is left as it was.
                return new GlobalResponse<string>(resultObj, null);
            }
        }

        /// <summary>
        /// Check if user exist and has enough permission
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<GlobalResponse<bool>> CheckCredentials(IServerEnvironment serverEnvironment, NotificationsRequestBase_BackEnd request)
        {
            // The whole check, network calls included, runs under the lock, so concurrent callers
            // of either public method wait for one another.
            await m_CacheLock.WaitAsync();
            try
            {
                // A non-empty token takes precedence, and Domain, Login and Password are then not
                // used.
                if (!string.IsNullOrEmpty(request.Token))
                {
                    return await CheckTokenAndPermission_NeedToLock(serverEnvironment, request.Token);
                }
                else
                {
                    return await CheckLoginAndPermission_NeedToLock(serverEnvironment, serverEnvironment.DomainWrapperClient, DomainWrapperClient.CredentialsLoginPassword.Create(request.Domain, request.Login, request.Password));
                }
            }
            finally
            {
                m_CacheLock.Release();
            }
        }

        /// <summary>
        /// Get impersonation token for fullyQualifiedName propagated user
        /// </summary>
        /// <param name="request"></param>
        /// <param name="fullyQualifiedName"></param>
        /// <returns></returns>
        public async Task<GlobalResponse<string>> GetImpersonUserToken(IServerEnvironment serverEnvironment, NotificationsRequestBase_BackEnd request, string fullyQualifiedName)
        {
            // Checked before taking the lock, so an empty name returns InternalError without
            // waiting.
            if (string.IsNullOrEmpty(fullyQualifiedName))
                return new GlobalResponse<string>(new Result(GlobalResultCode.InternalError, "FullyQualifiedName is emty"));

            await m_CacheLock.WaitAsync();
            try
            {
                string impersoToken = null;

                if (m_ImpersonUsersToken.ContainsKey(fullyQualifiedName))
                {
                    impersoToken = m_ImpersonUsersToken[fullyQualifiedName];

                    // The cached token is checked against the domain wrapper using itself as
                    // credentials; any answer that is not IsOk evicts it, so the block below
                    // creates a fresh one.
                    var tokenInfo = await serverEnvironment.DomainWrapperClient.GetTokenInfo(new DomainWrapperClient.CredentialsToken() { Token = impersoToken }, impersoToken);
                    if (!tokenInfo.IsOk)
                    {
                        m_ImpersonUsersToken.Remove(fullyQualifiedName);
                    }
                }

                //Если мы имперсонировали пользователя ранее , то нам и не надо говорить их credentials
                if (!m_ImpersonUsersToken.ContainsKey(fullyQualifiedName))
                {
                    // Reached both when there was no entry and when the entry was just evicted
                    // above.
                    var globalResult = await CreateImpersonToken_NeedToLock(serverEnvironment.DomainWrapperClient, fullyQualifiedName);
                    if (globalResult != null && globalResult.Result != null && globalResult.Result.Code == (int)GlobalResultCode.Ok)
                    {
                        impersoToken = globalResult.Data;
                    }
                    else
                    {
                        // The creation result is passed back unchanged, carrying its error code
                        // and a null token.
                        return globalResult;
                    }
                }

                // Example: a second call for the same name whose cached token still checks out
                // skips creation and returns that token with Ok.
                return new GlobalResponse<string>(new Result(GlobalResultCode.Ok), impersoToken);
            }
            finally
            {
                // Released in finally, so an exception from a domain wrapper call cannot leave the
                // semaphore taken.
                m_CacheLock.Release();
            }
        }
    }
}
