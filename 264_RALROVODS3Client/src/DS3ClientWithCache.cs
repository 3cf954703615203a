/*
 * Extends the DS3 client with an in-memory token-info cache that its login, logout and
 * invalidation calls keep up to date. A successful plain or impersonated login preloads the
 * returned token into the cache. Logout removes the caller's token, and invalidating user tokens
 * reloads every cached token at once. Lookups go through GetTokenInfo_FromCacheOrServer, which
 * serves from the cache and, on a miss, asks the server for that single token. The TokenCache is
 * given this client, so its server queries go through this same instance.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.DI.ApplicationContext;
using RALROVO.DS3.Shared;
using RALROVO.Service.Client.ApiCaller;
using RALROVO.Service.Shared.Rest.V3;

using Microsoft.Extensions.Logging;

using RALROVO.StatServer.Shared;

namespace RALROVO.DS3.Client
{
    public class DS3ClientWithCache : DS3Client
    {
        private readonly TokenCache m_TokenCache;

        public DS3ClientWithCache(TokenCacheOptions tokenCacheOptions,
            DS3ClientSettings clientSettings,
            IApplicationContext applicationIdentification,
            System.Net.Http.IHttpClientFactory httpClientFactory,
            ILoggerFactory loggerFactory,
            IStatisticsService statisticsService)
            : base(clientSettings, applicationIdentification, httpClientFactory?.CreateClient(), loggerFactory, statisticsService)
        {
            // Constructing the cache starts its background refresh loop when the options set a
            // RefreshInterval.
            m_TokenCache = new TokenCache(this, tokenCacheOptions, loggerFactory);
        }


        /// <summary>
        /// Standard use
        /// </summary>
        public async Task<AmTokenInfo> GetTokenInfo_FromCacheOrServer(string token, bool forceRefresh, CancellationToken cancellationToken)
        {
            // Dropping the entry first makes the next lookup miss, so this one token is fetched
            // from the server.
            if (forceRefresh)
            {
                m_TokenCache.RemoveTokenInfo(token);
            }

            // The result is null when the server returns no info for the token.
            var result = await m_TokenCache.GetTokenInfo(token, cancellationToken);
            return result;
        }

        /// <summary>
        /// Internal use, for login, impersonation, tests
        /// </summary>
        private async Task AddTokenToTokenCache(string token, CancellationToken cancellationToken)
        {
            // A null or empty token is skipped, so a login response without a token adds nothing
            // to the cache.
            if (!String.IsNullOrEmpty(token))
            {
                // Preload the token info into the cache.
                await m_TokenCache.GetTokenInfo(token, cancellationToken);
            }
        }


        public override async Task<ApiCallerResult<ResponseV3<LoginResponse>>> Login_Execute(
            RequestV3<LoginRequest> request,
            CancellationToken cancellationToken)
        {
            ApiCallerResult<ResponseV3<LoginResponse>> result = await base.Login_Execute(request, cancellationToken);

            if (result.ResultOk)
            {
                // If Data is null the whole expression is null, and AddTokenToTokenCache ignores
                // it.
                await AddTokenToTokenCache(result.Response.Data?.Token.ValueOrDefault, cancellationToken);
            }

            return result;
        }


        public override async Task<ApiCallerResult<ResponseV3<LoginImpersonatedResponse>>> LoginImpersonated_Execute(RequestV3<LoginImpersonatedRequest> request, CancellationToken cancellationToken)
        {
            ApiCallerResult<ResponseV3<LoginImpersonatedResponse>> result = await base.LoginImpersonated_Execute(request, cancellationToken);

            if (result.ResultOk)
            {
                await AddTokenToTokenCache(result.Response.Data?.Token.ValueOrDefault, cancellationToken);
            }

            return result;
        }


        public override async Task<ApiCallerResult<ResponseV3<LogoutResponse>>> Logout_Execute(
            RequestV3<LogoutRequest> request,
            CancellationToken cancellationToken)
        {
            // The cache entry is dropped below whatever the server answers; a null request or null
            // credentials pass a null token, which RemoveTokenInfo ignores.
            var result = await base.Logout_Execute(request, cancellationToken);

            // Remove it from the cache - so I do NOT need to run the whole cache update, but just one token refresh.
            m_TokenCache.RemoveTokenInfo(request?.CredentialsV3?.Token);

            return result;
        }


        public override async Task<ApiCallerResult<ResponseV3<InvalidateUserTokensResponse>>> InvalidateUserTokens_Execute(
            RequestV3<InvalidateUserTokensRequest> request,
            CancellationToken cancellationToken)
        {
            // The full reload below also runs when this call fails, and this method waits for that
            // server round trip before returning.
            var result = await base.InvalidateUserTokens_Execute(request, cancellationToken);

            // refresh immediatelly
            await m_TokenCache.RefreshAllKnownTokens(cancellationToken);

            return result;
        }

    }
}
