/*
 * Caches DS3 token information in a dictionary keyed by token string, with one lock object
 * guarding it. GetTokenInfo reads the dictionary and, on a miss, calls Refresh for that single
 * token. RefreshAllKnownTokens and the optional background loop call Refresh with no token, which
 * sends every cached key to the server and rebuilds the dictionary from the answer. Refresh copies
 * the keys under the lock, calls GetTokensInfo_Execute outside it, then rewrites the dictionary
 * under the lock again. A failed server call leaves the cache as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.DS3.Shared;
using RALROVO.Service.Shared.Rest.V3;
using Microsoft.Extensions.Logging;

namespace RALROVO.DS3.Client
{
    public class TokenCacheOptions
    {
        /// <summary>
        /// Background refresh of cached tokens
        /// </summary>
        public TimeSpan? RefreshInterval { get; set; }

        /// <summary>
        /// Cancelling this token stops the background refresh loop; the default token never
        /// cancels.
        /// </summary>
        public CancellationToken ApplicationFinishCancellationToken { get; set; }

        /// <summary>
        /// Specify your client code, so NOT everything is transferred as standard !!
        /// </summary>
        public RequestSelect RequestSelect { get; set; }
    }

    public class TokenCache
    {
        private IDS3Client m_Client;
        private TokenCacheOptions m_Options;
        private ILogger m_Logger;

        public TokenCache(IDS3Client client, TokenCacheOptions options, ILoggerFactory loggerFactory)
        {
            // A null client is rejected at once, while null options turn off the background
            // refresh and a null loggerFactory turns off logging.
            m_Client = client ?? throw new ArgumentNullException(nameof(client));
            m_Options = options;
            m_Logger = loggerFactory?.CreateLogger<TokenCache>();

            m_TokenDict_Lock = new object();
            m_TokenDict_ReqLock = new Dictionary<string, AmTokenInfo>();

            if (options?.RefreshInterval != null)
            {
                // The loop is started without being awaited and runs until the finish token is
                // cancelled. Options is non-null inside this branch, so the fallback to
                // CancellationToken.None is not used.
                _ = Run(Refresh,
                    options.RefreshInterval.Value,
                    options?.ApplicationFinishCancellationToken ?? CancellationToken.None
                );
            }
        }




        private async Task Run(Func<CancellationToken, string, Task> doWork, TimeSpan period,
            CancellationToken cancellationToken)
        {
            // Initial start, now otherwise needs to wait period first.
            try
            {
                // The first refresh runs at once on the thread pool; if it fails, the error is
                // logged and the periodic loop still starts.
                await Task.Run(() => doWork(cancellationToken, null), cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                m_Logger?.LogError(ex, "Background process for refresh tokens failed.");
            }

            // Background
            while (true)
            {
                try
                {
                    // Task.Delay throws TaskCanceledException when the finish token is cancelled,
                    // which ends the loop below.
                    await Task.Delay(period, cancellationToken).ConfigureAwait(false);
                    cancellationToken.ThrowIfCancellationRequested();

                    await doWork(cancellationToken, null);
                }
                catch (TaskCanceledException)
                {
                    // A TaskCanceledException that the finish token did not cause is logged as a
                    // warning, and the loop keeps running.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        m_Logger?.LogDebug("Background process for refresh tokens stopped.");
                        break;
                    }

                    m_Logger?.LogWarning("Background process for refresh tokens was cancelled.");
                    // else continue
                }
                catch (Exception ex)
                {
                    m_Logger?.LogError(ex, "Background process for refresh tokens failed.");
                    // continue
                }
            }
        }


        #region Actions TokenInfoDict

        public async Task<AmTokenInfo> GetTokenInfo(string token, CancellationToken cancellationToken)
        {
            AmTokenInfo result;

            lock (m_TokenDict_Lock)
            {
                // Dictionary.TryGetValue throws on a null key, so callers must pass a non-null
                // token.
                m_TokenDict_ReqLock.TryGetValue(token, out result);
            }

            if (result == null)
            {
                // On a miss, only this one token is queried; if the server returns no entry for
                // it, the second read still gives null.
                await Refresh(cancellationToken, token);

                lock (m_TokenDict_Lock)
                {
                    m_TokenDict_ReqLock.TryGetValue(token, out result);
                }
            }

            return result;
        }

        public void RemoveTokenInfo(string token)
        {
            // Null is accepted and ignored, so callers can pass optional credentials straight
            // through.
            if (token == null)
            {
                return;
            }

            lock (m_TokenDict_Lock)
            {
                m_TokenDict_ReqLock.Remove(token);
            }
        }

        #endregion Actions TokenInfoDict


        #region Fill cache

        public async Task RefreshAllKnownTokens(CancellationToken cancellationToken)
        {
            await Refresh(cancellationToken, null);
        }

        /// <summary>
        /// Every read or write of the dictionary happens inside a lock on this object, and the lock
        /// is never held across an await.
        /// </summary>
        private object m_TokenDict_Lock;

        /// <summary>
        /// Key: RALROVO.DS3.Shared.AmTokenInfo.Token
        /// </summary>
        private Dictionary<string, AmTokenInfo> m_TokenDict_ReqLock;

        private async Task Refresh(CancellationToken cancellationToken, string singleToken)
        {
            // A null or empty singleToken means a full refresh of every cached key.
            var singleTokenRefresh = !String.IsNullOrEmpty(singleToken);
            var request = new RequestV3<GetTokensInfoRequest>();

            lock (m_TokenDict_Lock)
            {
                request.Request = new GetTokensInfoRequest()
                {
                    ForeignTokens = singleTokenRefresh ? new List<string>() { singleToken } : m_TokenDict_ReqLock.Keys.ToList()
                };
            }

            // With an empty cache, a full refresh sends no request and returns.
            if (request.Request.ForeignTokens.ValueOrDefault?.Count > 0)
            {
                // specify if set by caller
                if (m_Options?.RequestSelect != null)
                {
                    request.DataSpecification = new RequestDataSpecification();
                    request.DataSpecification.Select = m_Options.RequestSelect;
                }

                var result = await m_Client.GetTokensInfo_Execute(request, cancellationToken);

                var info = result.BuildResultV3("GetTokensInfo");
                // Any nonzero code returns before the dictionary is touched, so existing entries
                // survive a failed call and a missed token stays uncached.
                if (info.Code != 0)
                {
                    m_Logger?.LogError("Background process: Failed DS3.GetTokensInfo. Still holding old tokens. Source: {0}. Code: {1}. Message: {2}",
                        info.ResultSource,
                        info.CodeTxt,
                        info.Message
                    );

                    return;
                }

                var resultData = result.Response?.Data;

                lock (m_TokenDict_Lock)
                {
                    // Example: the cache holds A and B and the server returns info only for A. A
                    // full refresh leaves just A, while a single refresh of B removes B and adds
                    // nothing.
                    if (singleTokenRefresh)
                    {
                        // Ignore unknown tokens here. Ant token *resolve* will add them again later.
                        m_TokenDict_ReqLock.Remove(singleToken);
                    }
                    else
                    {
                        // Remove all - will be recreated (or replaced) now from result set.
                        m_TokenDict_ReqLock.Clear();
                    }


                    // Or maybe just enough to replace those in the out list.
                    foreach (var tokenInfo in resultData)
                    {
                        // Entries with no token value, or an empty one, are dropped because they
                        // have no usable key.
                        if (tokenInfo.Token.HasValue)
                        {
                            if (!String.IsNullOrEmpty(tokenInfo.Token.Value))
                            {
                                // If the result lists the same token twice, the later entry
                                // replaces the earlier one.
                                if (m_TokenDict_ReqLock.ContainsKey(tokenInfo.Token.Value))
                                {
                                    m_TokenDict_ReqLock[tokenInfo.Token.Value] = tokenInfo;
                                }
                                else
                                {
                                    m_TokenDict_ReqLock.Add(tokenInfo.Token.Value, tokenInfo);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion Fill cache

    }

}
