/*
 * Holds every token in one process-wide in-memory dictionary, loaded from the store by Initialize.
 * Reads are served from memory, and changes are written back to the store either at once or
 * through LazyOperationManager. A ReaderWriterLockSlim guards the dictionary. The read, add and
 * update calls first run CleanIfNeeded, which deletes tokens whose ValidToUtc has passed at most
 * once per cleaning period. Initialize must complete before any other method is used.
 */
using RALROVO.Core.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using static RALROVO.Domain2.Shared.DataModel.AuthInfo;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.LazyOperations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.Cache
{
    internal class TokenCache
    {
        #region Properties
        /// <summary>
        /// Static, so it exists before any instance and serialises creation in GetInstance.
        /// </summary>
        private static Object m_constructorLock = new Object();

        private TimeSpan m_CleaningPeriod;
        /// <summary>
        /// UTC time at or after which the next CleanIfNeeded call scans for expired tokens.
        /// </summary>
        private DateTime m_NextCleaning;

        /// <summary>
        /// Maps the token string to its entry. Item2 is DateTime.MinValue when nothing waits to be
        /// persisted; otherwise it is the UTC time after which UpdateDbTokenEvent writes Item1 to
        /// the store.
        /// </summary>
        private Dictionary<String, Tuple<TokenInfo, DateTime>> m_TokenCache;

        /// <summary>
        /// Created in Initialize, so methods that skip CheckIfInit still depend on Initialize
        /// having run.
        /// </summary>
        private ReaderWriterLockSlim m_CacheLock;

        /// <summary>
        /// Guards only m_CleanIfNeededRunning, not the dictionary.
        /// </summary>
        private object m_CleanIfNeededRunningLock = new Object();
        #endregion

        #region Singleton
        private static TokenCache m_Instance;

        public static TokenCache GetInstance()
        {
            // Every call takes the lock, so two first callers cannot create two instances.
            lock (m_constructorLock)
            {
                if (m_Instance == null)
                {
                    m_Instance = new TokenCache();
                }
            }

            return m_Instance;
        }
        #endregion

        #region Constructor
        private TokenCache()
        { }
        #endregion

        #region Main logic
        private bool m_CleanIfNeededRunning = false;
        private bool m_IsInitialized = false;

        #region Initialize
        public async Task Initialize(CacheConfig cacheConfig)
        {
            try
            {
                // CacheCheckElementsValidity is read as milliseconds, so 60000 gives a 60-second
                // cleaning period.
                m_CleaningPeriod = new TimeSpan(0, 0, 0, 0, (int)cacheConfig.CacheCheckElementsValidity);

                // A zero or negative period is rejected and reaches the caller as UNKNOWN_ERROR
                // through the catch below.
                if (m_CleaningPeriod <= TimeSpan.Zero)
                    throw new ArgumentOutOfRangeException("Cleaning period must be greater than zero.");

                m_IsInitialized = true;
            }
            catch (Exception ex)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Error during token cache init!", ex);
            }

            m_CacheLock = new ReaderWriterLockSlim();
            m_TokenCache = new Dictionary<string, Tuple<TokenInfo, DateTime>>();
            // The first scan happens one period after start-up, not immediately.
            m_NextCleaning = DateTime.UtcNow.Add(m_CleaningPeriod);

            //Fill cache from persistent storage
            var tokensFromDB = await StoreProvider.GetProvider().GetStore().GetTokenInfoAsync(null, null, null, null, null);
            // Every stored token is loaded with no pending write; Add throws if two stored tokens
            // share a token string.
            foreach (var token in tokensFromDB)
                m_TokenCache.Add(token.Token, new Tuple<TokenInfo, DateTime>(item1: token, item2: DateTime.MinValue));
        }
        #endregion

        #region UpdateDbTokenEvent
        /// <summary>
        /// Timer handler that persists tokens whose lazy-write time has passed. The upgradeable
        /// read lock lets plain readers continue during the scan, and the write lock is taken only
        /// when something is due.
        /// </summary>
        internal void UpdateDbTokenEvent(Object sender, System.Timers.ElapsedEventArgs e)
        {
            m_CacheLock.EnterUpgradeableReadLock();
            try
            {
                //Get tokens which need to update Valid to (which were updated)
                var tokensTobeUpdated = m_TokenCache.Where(x => x.Value.Item2 != DateTime.MinValue && x.Value.Item2 < DateTime.UtcNow).ToArray();

                if (tokensTobeUpdated.Length > 0)
                {
                    //Some tokens need to update Valid to
                    m_CacheLock.EnterWriteLock();
                    try
                    {
                        foreach (var v in tokensTobeUpdated)
                        {
                            // A copy is queued so the lazy write stores the values as they are
                            // now, not later edits to the cached instance. Setting Item2 back to
                            // MinValue afterwards marks the entry as clean, so the next lazy
                            // update starts a fresh 30-second wait.
                            var tokenInfoCopy = v.Value.Item1.Copy();

                            LazyOperationManager.AddAction(
                                delegate (string lazyTransactionName) { StoreProvider.GetProvider().GetStore().UpdateTokenInfoValidToAndCustomDataAsync(tokenInfoCopy, lazyTransactionName, null).Wait(); },
                                false);

                            //Remove from update dictionary
                            m_TokenCache[v.Key] = new Tuple<TokenInfo, DateTime>(v.Value.Item1, DateTime.MinValue);
                        }
                    }
                    finally
                    {
                        m_CacheLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                m_CacheLock.ExitUpgradeableReadLock();
            }
        }
        #endregion

        #region CleanIfNeeded
        private void CheckIfInit()
        {
            // Stops use before Initialize has set the flag.
            if (!m_IsInitialized)
                throw new DomainException(DomainExceptionType.STORE_ERROR, "TokenCache is not initialized!");
        }

        /// <summary>
        /// Only one caller cleans at a time; a caller that finds a clean already running returns at
        /// once instead of waiting. doItLazily is passed through to DeleteToken.
        /// </summary>
        private async Task CleanIfNeeded(bool doItLazily)
        {
            var doCleanIfNeeded = false;
            lock (m_CleanIfNeededRunningLock)
                if (!m_CleanIfNeededRunning)
                {
                    m_CleanIfNeededRunning = true;
                    doCleanIfNeeded = true;
                }
            if (doCleanIfNeeded)
            {
                try
                {
                // Expiry is measured against this one instant, and the next cleaning is scheduled
                // from it. For example, with a 60-second period, a clean that starts at t is next
                // due at t+60s.
                DateTime now = DateTime.UtcNow;
                if (m_NextCleaning <= now)
                {
                    //Get tokens which need to be deleted (which are expired)
                    List<String> tobeDeleted = null;
                    // Expired keys are only collected under the read lock. Deletion happens after
                    // the lock is released because DeleteToken takes the write lock, and entering
                    // it while holding the read lock raises LockRecursionException under the
                    // default no-recursion policy.
                    m_CacheLock.EnterReadLock();
                    try
                    {
                        foreach (var v in m_TokenCache)
                        {
                            // A token whose ValidToUtc equals now already counts as expired.
                            if (v.Value.Item1.ValidToUtc <= now)
                            {
                                if (tobeDeleted == null)
                                    tobeDeleted = new List<string>();

                                tobeDeleted.Add(v.Key);
                            }
                        }
                    }
                    finally
                    {
                        m_CacheLock.ExitReadLock();
                    }

                    //Delete expired tokens
                    if (tobeDeleted != null)
                        for (int i = 0; i < tobeDeleted.Count; i++)
                            await DeleteToken(tobeDeleted[i], null, null, doItLazily);

                    //Schedule next cleaning
                    m_NextCleaning = now.Add(m_CleaningPeriod);
                }
                }
                finally
                {
                // Cleared in finally, so a failing delete does not leave the flag set and block
                // all later cleaning.
                lock (m_CleanIfNeededRunningLock)
                    m_CleanIfNeededRunning = false;
                }
            }
        }
        #endregion

        #region GetTokenInternal
        /// <summary>
        /// The caller must hold the read or the write lock; returns null for an unknown token.
        /// </summary>
        private Tuple<TokenInfo, DateTime> GetTokenInternal_NeedReadLock(String token)
        {
            //Get token from cache
            if (m_TokenCache.ContainsKey(token))
                return m_TokenCache[token];

            //Token not exists
            return null;
        }
        #endregion

        #region Interface methods
        /// <summary>
        /// Does not clean first, so an expired token that has not yet been removed still reports
        /// true.
        /// </summary>
        public Boolean IsTokenExists(String token)
        {
            CheckIfInit();

            m_CacheLock.EnterReadLock();
            try
            {
                //Get token
                return m_TokenCache.ContainsKey(token);
            }
            finally
            {
                m_CacheLock.ExitReadLock();
            }
        }

        public async Task<TokenInfo> GetToken(String token, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator("", "TokenCache.GetToken", auditMessageCtx))
            {
                CheckIfInit();

                // Cleaning runs before the read lock is taken, since it may need the write lock.
                await CleanIfNeeded(true);

                m_CacheLock.EnterReadLock();
                try
                {
                    var retTokenInfo = GetTokenInternal_NeedReadLock(token);

                    //Token not exists
                    if (retTokenInfo == null)
                        return null;

                    // A copy is returned so the caller cannot change the cached instance.
                    return retTokenInfo.Item1?.Copy();
                }
                finally
                {
                    m_CacheLock.ExitReadLock();
                }
            }
        }

        public async Task<List<TokenInfo>> GetTokens(Guid? userGuid, AuthInfoKeys_Type? authType, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator("", "TokenCache.GetTokens", auditMessageCtx))
            {
                CheckIfInit();

                await CleanIfNeeded(true);

                m_CacheLock.EnterReadLock();
                try
                {
                    // A null filter matches every token; when both are set, both must match.
                    var retTokens = from x in (from x in m_TokenCache.Values select x.Item1)
                                    where
                                        ((userGuid == null || x.User == userGuid.Value) &&
                                         (authType == null || x.AuthType == authType.Value))
                                    select x.Copy();

                    // The query is deferred, so ToList has to run here, while the read lock is
                    // still held.
                    return retTokens.ToList();
                }
                finally
                {
                    m_CacheLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// No CheckIfInit here; call only after Initialize, since the lock is created there.
        /// </summary>
        public Int32 GetAllTokensCount()
        {
            m_CacheLock.EnterReadLock();
            try
            {
                return m_TokenCache.Keys.Count;
            }
            finally
            {
                m_CacheLock.ExitReadLock();
            }
        }

        public Int32 GetAllUsersWithTokensCount()
        {
            m_CacheLock.EnterReadLock();
            try
            {
                // Counts distinct users, so a user holding three tokens counts once.
                return m_TokenCache.Values.Select(x => x.Item1).DistinctBy(x => x.User).Count();
            }
            finally
            {
                m_CacheLock.ExitReadLock();
            }
        }

        public async Task AddToken(TokenInfo tokenInfo, String transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "TokenCache.AddToken", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.TokenCache.AddToken");
                try
                {
                    CheckIfInit();

                    await CleanIfNeeded(true);

                    // The duplicate check and the insert share one write lock, so two concurrent
                    // adds of the same token cannot both succeed. The cache keeps a copy, so later
                    // edits to the caller's object do not reach it.
                    m_CacheLock.EnterWriteLock();
                    try
                    {
                        //Check if this token exists
                        if (m_TokenCache.ContainsKey(tokenInfo.Token))
                            throw new DomainException(DomainExceptionType.STORE_ERROR,
                                                            "This token already exists");

                        //Add token
                        m_TokenCache.Add(tokenInfo.Token, new Tuple<TokenInfo, DateTime>(tokenInfo.Copy(),
                                                                                          DateTime.MinValue));
                    }
                    finally
                    {
                        m_CacheLock.ExitWriteLock();
                    }

                    //Update in store
                    await StoreProvider.GetProvider().GetStore().InsertTokenAsync(tokenInfo, transactionName, auditMessageCtx);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.TokenCache.AddToken");
                }
            }
        }

        /// <summary>
        /// Removes the token from memory, then deletes it from the store either now or through a
        /// queued lazy action. CleanIfNeeded calls this with a null transaction and a null audit
        /// context.
        /// </summary>
        public async Task DeleteToken(String token, String transactionName, AuditMessageCtx auditMessageCtx, Boolean doItLazily)
        {
            using (new StoreStatisticsOperator(transactionName, "TokenCache.DeleteToken", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.TokenCache.DeleteToken");
                try
                {
                    CheckIfInit();

                    // Removing an absent token does nothing, and the store delete is still issued.
                    m_CacheLock.EnterWriteLock();
                    try
                    {
                        //Remove token
                        if (m_TokenCache.ContainsKey(token))
                            m_TokenCache.Remove(token);
                    }
                    finally
                    {
                        m_CacheLock.ExitWriteLock();
                    }

                    //Update in store
                    if (!doItLazily)
                        await StoreProvider.GetProvider().GetStore().DeleteTokenAsync(token, transactionName, auditMessageCtx);
                    else
                        LazyOperationManager.AddAction(
                            delegate (string lazyTransactionName)
                            {
                                // The lazy action runs later, so it works on its own copy of the
                                // audit context and stops that copy's timing in finally.
                                var lazyOperationAuditMessageCtx = LazyOperationManager.CreateCustomCopyOfAuditMessageCtxForLazyOper(auditMessageCtx);
                                try
                                {
                                    StoreProvider.GetProvider().GetStore().DeleteTokenAsync(token,
                                                                                               lazyTransactionName,
                                                                                               lazyOperationAuditMessageCtx).Wait();
                                }
                                finally
                                {
                                    TimePerformanceVer2.GetInstance.StopWholeParent(lazyOperationAuditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, () => string.Empty);
                                }
                            },
                            false);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.TokenCache.DeleteToken");
                }
            }
        }

        /// <summary>
        /// Changes ValidToUtc on the cached instance in place. Without doItLazily, a copy taken
        /// under the lock is written to the store after the lock is released; with it, the entry is
        /// marked for UpdateDbTokenEvent. An unknown token raises STORE_ERROR.
        /// </summary>
        public async Task UpdateTokenValidTo(String token,
                                                   DateTime newValidToUtc,
                                                   String transactionName,
                                                   AuditMessageCtx auditMessageCtx,
                                                   Boolean doItLazily)
        {
            using (new StoreStatisticsOperator(transactionName, "TokenCache.UpdateTokenValidTo", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.TokenCache.UpdateTokenValidTo");
                try
                {
                    CheckIfInit();

                    // With doItLazily false, any expired tokens found here are also deleted from
                    // the store immediately rather than queued.
                    await CleanIfNeeded(doItLazily);

                    TokenInfo tokenInfoToUpdateInStore = null;

                    m_CacheLock.EnterWriteLock();
                    try
                    {
                        var retTokenInfo = GetTokenInternal_NeedReadLock(token);

                        if (retTokenInfo != null)
                        {
                            // The TokenInfo instance itself is also locked, as in
                            // UpdateTokenCustomData.
                            lock (retTokenInfo.Item1)
                            {
                                //Assign new validto time
                                retTokenInfo.Item1.ValidToUtc = newValidToUtc;
                            }

                            // A pending write time is set only when none exists, so repeated
                            // updates do not push it back. An update at t sets t+30s, and another
                            // update at t+20s leaves it at t+30s.
                            if (!doItLazily)
                            {
                                //Copy to be updated in store
                                tokenInfoToUpdateInStore = retTokenInfo.Item1.Copy();
                            }
                            else if (retTokenInfo.Item2 == DateTime.MinValue)
                            {
                                //Set to be updated in store with doItLazily
                                m_TokenCache[token] = new Tuple<TokenInfo, DateTime>(retTokenInfo.Item1, DateTime.UtcNow.AddSeconds(30));
                            }
                        }
                        else
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "This token doesn't exist");
                    }
                    finally
                    {
                        m_CacheLock.ExitWriteLock();
                    }

                    //Update in store
                    if (tokenInfoToUpdateInStore != null)
                        await StoreProvider.GetProvider().GetStore().UpdateTokenInfoValidToAndCustomDataAsync(tokenInfoToUpdateInStore, transactionName, auditMessageCtx);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.TokenCache.UpdateTokenValidTo");
                }
            }
        }

        /// <summary>
        /// Same flow as UpdateTokenValidTo, but for CustomData. Both methods share the entry's
        /// single pending time, so one lazy write carries changes made by either.
        /// </summary>
        public async Task UpdateTokenCustomData(String token,
                                                   String newCustomData,
                                                   String transactionName,
                                                   AuditMessageCtx auditMessageCtx,
                                                   Boolean doItLazily)
        {
            using (new StoreStatisticsOperator(transactionName, "TokenCache.UpdateTokenCustomData", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.TokenCache.UpdateTokenCustomData");
                try
                {
                    CheckIfInit();

                    await CleanIfNeeded(doItLazily);

                    TokenInfo tokenInfoToUpdateInStore = null;

                    m_CacheLock.EnterWriteLock();
                    try
                    {
                        var retTokenInfo = GetTokenInternal_NeedReadLock(token);

                        if (retTokenInfo != null)
                        {
                            lock (retTokenInfo.Item1)
                            {
                                //Assign new custom data
                                retTokenInfo.Item1.CustomData = newCustomData;
                            }

                            // The copy is made while the write lock is held, so it holds exactly
                            // this change plus earlier ones.
                            if (!doItLazily)
                            {
                                //Copy to be updated in store
                                tokenInfoToUpdateInStore = retTokenInfo.Item1.Copy();
                            }
                            else if (retTokenInfo.Item2 == DateTime.MinValue)
                            {
                                //Set to be updated in store with doItLazily
                                m_TokenCache[token] = new Tuple<TokenInfo, DateTime>(retTokenInfo.Item1, DateTime.UtcNow.AddSeconds(30));
                            }
                        }
                        else
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "This token doesn't exist");
                    }
                    finally
                    {
                        m_CacheLock.ExitWriteLock();
                    }

                    //Update in store
                    if (tokenInfoToUpdateInStore != null)
                        await StoreProvider.GetProvider().GetStore().UpdateTokenInfoValidToAndCustomDataAsync(tokenInfoToUpdateInStore, transactionName, auditMessageCtx);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.TokenCache.UpdateTokenCustomData");
                }
            }
        }
        #endregion

        #endregion
    }
}
