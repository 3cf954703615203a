/*
 * Holds every token in memory, loaded from the store when the single instance is built, and
 * mirrors changes to the store either at once or through LazyOperationManager. A
 * ReaderWriterLockSlim guards the dictionary. Each entry pairs a TokenInfo with the due time of a
 * deferred save, where DateTime.MinValue means none is pending. Lazy edits of ValidToUtc or
 * CustomData set that due time, and UpdateDbTokenEvent, shaped as a System.Timers elapsed handler,
 * queues saves for due entries. Most public calls first run CleanIfNeeded, which at most once per
 * configured period removes tokens whose ValidToUtc has passed.
 */
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.LazyOperations;
using RALROVO.Domain2.Store.Store;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.Cache
{
  internal class TokenCache
  {
    #region Singleton

    public static TokenCache GetInstance()
    {
      // if m_constructorLock is not locked:
      //    - lock m_constructorLock
      //    - if m_Instance is null:
      //      - create new TokenCache instance
      //
      // return m_Instance
      lock (m_constructorLock)
      {
        if (m_Instance == null)
        {
          m_Instance = new TokenCache();
        }
      }

      return m_Instance;
    }

    /// <summary>
    /// Guards m_CleanIfNeededRunning so only one caller at a time claims a cleanup pass.
    /// </summary>
    private object m_CleanIfNeededRunningLock = new object();

    private TokenCache()
    {
      Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
      try
      {
        // The setting is whole milliseconds, so 60000 gives a 60-second period; a missing key,
        // non-numeric text or a value of zero or less ends as a DomainException, since the catch
        // also wraps the range check's exception.
        m_CleaningPeriod = new TimeSpan(0, 0, 0, 0, Int32.Parse(config.AppSettings.Settings["CacheCheckElementsValidity"].Value));
        if (m_CleaningPeriod <= TimeSpan.Zero)
          throw new ArgumentOutOfRangeException("Cleaning period must be greater than zero.");
      }
      catch (Exception ex)
      {
        throw new DomainException(DomainExceptionType.DomainInitiallization_ErrorDuringModuleInicialize, "Error during token cache init!", ex);
      }

      m_CacheLock = new ReaderWriterLockSlim();
      m_TokenCache = new Dictionary<string, Tuple<TokenInfo, DateTime>>();

      m_NextCleaning = DateTime.UtcNow.Add(m_CleaningPeriod);

      // Blocks on the store call; every existing token enters with MinValue, so nothing is pending
      // to save.
      List<TokenInfo> tokenInfos = StoreProvider.GetProvider().GetStore().GetTokenInfoAsync().Result;
      foreach (TokenInfo tokenInfo in tokenInfos)
        this.m_TokenCache.Add(tokenInfo.Token, new Tuple<TokenInfo, DateTime>(tokenInfo, DateTime.MinValue));

      // The timer's deferred saves write only these two columns, the two fields the lazy update
      // methods change.
      this.m_UpdateDbTokenColumns = new List<TokenInfo.TokenInfoKeys>(new TokenInfo.TokenInfoKeys[] { TokenInfo.TokenInfoKeys.ValidToUtc, TokenInfo.TokenInfoKeys.CustomData });
    }

    // object used for locking in constructor
    private static object m_constructorLock = new object();

    #endregion

    /// <summary>
    /// The upgradeable read lock lets the scan run beside plain readers and then take the write
    /// lock without releasing; only one thread can hold that mode, so two ticks cannot pick the
    /// same due entries.
    /// </summary>
    internal void UpdateDbTokenEvent(object sender, System.Timers.ElapsedEventArgs e)
    {
      // Get DateTime(MinValue) tokenInfos first
      m_CacheLock.EnterUpgradeableReadLock();
      try
      {
        // Picks entries with a pending save whose due time has passed; an edit at time t, due at
        // t+30 s, is picked by the first tick after t+30 s.
        KeyValuePair<string, Tuple<TokenInfo, DateTime>>[] cachedTokenInfos = m_TokenCache.Where(x => x.Value.Item2 != DateTime.MinValue && x.Value.Item2 < DateTime.UtcNow).ToArray();

        if (cachedTokenInfos.Length > 0)
        {
          m_CacheLock.EnterWriteLock();
          try
          {
            foreach (var cachedTokenInfo in cachedTokenInfos)
            {
              // Item1 means TokenInfo
              TokenInfo tokenInfoCopy = cachedTokenInfo.Value.Item1.Copy();

              // Lazy SaveToken
              LazyOperationManager.AddAction(delegate (string lazyTransactionName)
              {
                // The action writes a copy taken at this tick, so later in-place edits do not
                // change what it saves; such edits schedule their own save, because the entry is
                // reset to MinValue here.
                StoreProvider.GetProvider().GetStore().UpdateTokenInfoAsync(tokenInfoCopy, this.m_UpdateDbTokenColumns, lazyTransactionName).Wait();
              });

              // Refresh DateTime in cache
              m_TokenCache[cachedTokenInfo.Key] = new Tuple<TokenInfo, DateTime>(cachedTokenInfo.Value.Item1, DateTime.MinValue);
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

    /// <summary>
    /// The flag makes a concurrent caller skip cleaning rather than wait; the finally clears it
    /// even when a delete throws, so later calls can clean again.
    /// </summary>
    private async Task CleanIfNeeded(bool doItLazily)
    {
      bool updateCache = false;

      lock (m_CleanIfNeededRunningLock)
      {
        // Do we need to clear some items ?
        if (!m_CleanIfNeededRunning)
        {
          m_CleanIfNeededRunning = true;
          updateCache = true;
        }
      }

      if (updateCache)
      {
        try
        {
        DateTime now = DateTime.UtcNow;

        // Before the due time this is a cheap no-op. After a pass the next time is set from the
        // pass start, so with a 60 s period a pass at t schedules the next at t+60 s.
        if (m_NextCleaning <= now)
        {
          // Read-only for faster gathering list of expired tokens
          List<string> toBeDeleted = null;
          // Expired keys are only gathered here and deleted after release, because DeleteToken
          // takes the write lock, which ReaderWriterLockSlim's default policy forbids while the
          // same thread holds a read lock.
          m_CacheLock.EnterReadLock();
          try
          {
            // Check all tokens - and delete the obsolete ones
            foreach (KeyValuePair<string, Tuple<TokenInfo, DateTime>> cachedToken in m_TokenCache)
            {
              if (cachedToken.Value.Item1.ValidToUtc <= now)
              {
                if (toBeDeleted == null)
                  toBeDeleted = new List<string>();

                toBeDeleted.Add(cachedToken.Key);
              }
            }
          }
          finally
          {
            m_CacheLock.ExitReadLock();
          }

          if (toBeDeleted != null)
          {
            // Deletes get no transaction or audit context; with doItLazily set, the store deletes
            // are queued, not awaited.
            for (int i = 0; i < toBeDeleted.Count; i++)
              await DeleteToken(toBeDeleted[i], null, null, doItLazily);
          }

          // Calculate the next check
          m_NextCleaning = now.Add(m_CleaningPeriod);
        }
        }
        finally
        {
        lock (m_CleanIfNeededRunningLock)
        {
          m_CleanIfNeededRunning = false;
        }
        }
      }
    }

    #region private

    #region Data

    private readonly TimeSpan m_CleaningPeriod;
    private DateTime m_NextCleaning;
    /// <summary>
    /// Keyed by the token string; the DateTime is the due time of a pending deferred save, or
    /// MinValue when none is pending.
    /// </summary>
    private Dictionary<string, Tuple<TokenInfo, DateTime>> m_TokenCache;
    private ReaderWriterLockSlim m_CacheLock;
    private static TokenCache m_Instance;
    private bool m_CleanIfNeededRunning;
    private List<TokenInfo.TokenInfoKeys> m_UpdateDbTokenColumns;

    #endregion

    #region Private functions

    // MUST BE CALLED IN THE CACHE READ-LOCKED AREA !!!
    private Tuple<TokenInfo, DateTime> GetTokenInternal_NeedReadLock(string token)
    {
      // Returns the live tuple, not a copy; the update methods call it under the write lock, which
      // also meets the read requirement.
      if (m_TokenCache.ContainsKey(token))
        return m_TokenCache[token];

      return null;
    }

    #endregion

    #endregion

    #region Wrappers

    /// <summary>
    /// Runs no cleanup, so a token past its ValidToUtc still counts as present until a pass removes
    /// it.
    /// </summary>
    public bool IsTokenExists(string token)
    {
      m_CacheLock.EnterReadLock();
      try
      {
        return m_TokenCache.ContainsKey(token);
      }
      finally
      {
        m_CacheLock.ExitReadLock();
      }
    }

    /// <summary>
    /// Will always return a copy of the cache entry
    /// </summary>
    /// <param name="token"></param>
    /// <returns></returns>
    public async Task<TokenInfo> GetToken(string token)
    {
      // Returns null for an unknown token and a copy otherwise, so callers cannot change the
      // cached TokenInfo.
      using (new StoreStatisticsOperator("", "TokenCache.GetToken"))
      {
        // clean cache if needed
        await CleanIfNeeded(true);

        // Lock here to prevent the race condition (reading while writing)
        m_CacheLock.EnterReadLock();
        try
        {
          Tuple<TokenInfo, DateTime> e = GetTokenInternal_NeedReadLock(token);
          if (e == null)
            return null;

          return e.Item1?.Copy();
        }
        finally
        {
          m_CacheLock.ExitReadLock();
        }
      }
    }

    /// <summary>
    /// Will always return a copies of the cache entries
    /// </summary>
    /// <returns></returns>
    public async Task<List<TokenInfo>> GetTokens(Guid? userGuid, AuthInfo.AuthInfoKeys_Type? authType)
    {
      using (new StoreStatisticsOperator("", "TokenCache.GetTokens"))
      {
        // clean cache if needed
        await CleanIfNeeded(true);

        // Lock here to prevent the race condition (reading while writing)
        m_CacheLock.EnterReadLock();
        try
        {
          return
            m_TokenCache.Values
              .Select(x => x.Item1)
              .Where(x =>
              {
                bool retVal = true;
                // A null filter is skipped, so with both null every cached token is returned; with
                // both set a token must match user and auth type.
                if (userGuid.HasValue)
                  retVal &= x.User == userGuid.Value;
                if (authType.HasValue)
                  retVal &= x.AuthType == authType.Value;
                return retVal;
              })
              .Select(x => x.Copy())
              .ToList();
        }
        finally
        {
          m_CacheLock.ExitReadLock();
        }
      }
    }

    public async Task AddToken(TokenInfo tokenInfo, string transactionName, AuditMessageCtx auditMessageCtx)
    {
      using (new StoreStatisticsOperator(transactionName, "TokenCache.AddToken"))
      {
        // clean cache if needed
        await CleanIfNeeded(true);

        // Lock the cache
        m_CacheLock.EnterWriteLock();
        try
        {
          // Does the token exist already ?
          if (m_TokenCache.ContainsKey(tokenInfo.Token))
            throw new DomainException(DomainExceptionType.ServiceParameterError_AlreadyExist, "This token already exists");

          // Insert into the cache
          m_TokenCache.Add(tokenInfo.Token, new Tuple<TokenInfo, DateTime>(tokenInfo.Copy(), DateTime.MinValue));
        }
        finally
        {
          // Unlock the cache
          m_CacheLock.ExitWriteLock();
        }

        // The cache keeps its own copy, so later changes the caller makes to tokenInfo do not
        // reach the cache; the store insert runs after the lock is released.
        await StoreProvider.GetProvider().GetStore().InsertTokenAsync(tokenInfo, transactionName);
      }
    }

    /// <summary>
    /// Runs no cleanup itself, since CleanIfNeeded calls this method for each expired token. An
    /// unknown token is not an error: the cache stays unchanged and the store delete still happens.
    /// </summary>
    public async Task DeleteToken(string token, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily)
    {
      using (new StoreStatisticsOperator(transactionName, "TokenCache.DeleteToken"))
      {
        // Lock the cache
        m_CacheLock.EnterWriteLock();
        try
        {
          // Delete entry from the cache
          if (m_TokenCache.ContainsKey(token))
            m_TokenCache.Remove(token);
        }
        finally
        {
          // Unlock the cache
          m_CacheLock.ExitWriteLock();
        }

        // Lazy delete
        if (!doItLazily)
          await StoreProvider.GetProvider().GetStore().DeleteTokenAsync(token, transactionName);
        else
        {
          LazyOperationManager.AddAction(delegate (string lazyTransactionName)
          {
            StoreProvider.GetProvider().GetStore().DeleteTokenAsync(token, lazyTransactionName).Wait();
          });
        }
      }
    }

    public async Task UpdateTokenValidTo(string token, DateTime newValidToUtc, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily)
    {
      using (new StoreStatisticsOperator(transactionName, "TokenCache.UpdateTokenValidTo"))
      {
        // clean cache if needed
        await CleanIfNeeded(doItLazily);
        TokenInfo xxx = null;
        // Lock the cache
        m_CacheLock.EnterWriteLock();
        try
        {
          // Does the token exist already ?
          Tuple<TokenInfo, DateTime> tokenFromCache = GetTokenInternal_NeedReadLock(token);
          if (tokenFromCache != null)
          {
            // The returned cache entry is a reference - so, just update
            lock (tokenFromCache.Item1)
            {
              // The cached object changes in place, so later reads and the timer's copy see the
              // new value.
              tokenFromCache.Item1.ValidToUtc = newValidToUtc;
            }

            // When not lazy, a copy is taken under the lock and written after release with only
            // the ValidToUtc column. When lazy, the entry becomes due 30 seconds out unless a save
            // is already pending, so edits at t and t+10 s share the save due at t+30 s.
            if (!doItLazily)
              xxx = tokenFromCache.Item1.Copy();
            else
            {
              if (tokenFromCache.Item2 == DateTime.MinValue) // it this token not planed to store
              {
                m_TokenCache[token] = new Tuple<TokenInfo, DateTime>(tokenFromCache.Item1, DateTime.UtcNow.AddSeconds(30.0));
              }
            }
          }
          else
            throw new DomainException(DomainExceptionType.ServiceParameterError_AlreadyExist, "This token doesn't exist");
        }
        finally
        {
          // Unlock the cache
          m_CacheLock.ExitWriteLock();
        }

        // Is this an update outside the lazy operation ?
        if (xxx != null)
        {
          // Update in the DB
          await StoreProvider.GetProvider().GetStore().UpdateTokenInfoAsync(xxx, new List<TokenInfo.TokenInfoKeys>(new TokenInfo.TokenInfoKeys[] { TokenInfo.TokenInfoKeys.ValidToUtc }), transactionName);
        }
      }
    }

    /// <summary>
    /// Works like UpdateTokenValidTo, but changes CustomData and, when not lazy, writes only the
    /// CustomData column; an unknown token throws, with the write lock released by the finally.
    /// </summary>
    public async Task UpdateTokenCustomData(string token, string newCustomData, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily)
    {
      using (new StoreStatisticsOperator(transactionName, "TokenCache.UpdateTokenCustomData"))
      {
        // clean cache if needed
        await CleanIfNeeded(doItLazily);
        TokenInfo xxx = null;
        // Lock the cache
        m_CacheLock.EnterWriteLock();
        try
        {
          // Does the token exist already ?
          Tuple<TokenInfo, DateTime> tokenFromCache = GetTokenInternal_NeedReadLock(token);
          if (tokenFromCache != null)
          {
            // The returned cache entry is a reference - so, just update
            lock (tokenFromCache.Item1)
            {
              tokenFromCache.Item1.CustomData = newCustomData;
            }

            if (!doItLazily)
              xxx = tokenFromCache.Item1.Copy();
            else
            {
              if (tokenFromCache.Item2 == DateTime.MinValue) // it this token not planed to store
              {
                m_TokenCache[token] = new Tuple<TokenInfo, DateTime>(tokenFromCache.Item1, DateTime.UtcNow.AddSeconds(30.0));
              }
            }
          }
          else
            throw new DomainException(DomainExceptionType.ServiceParameterError_AlreadyExist, "This token doesn't exist");
        }
        finally
        {
          // Unlock the cache
          m_CacheLock.ExitWriteLock();
        }

        // Is this an update outside the lazy operation ?
        if (xxx != null)
        {
          // Update in the DB
          await StoreProvider.GetProvider().GetStore().UpdateTokenInfoAsync(xxx, new List<TokenInfo.TokenInfoKeys>(new TokenInfo.TokenInfoKeys[] { TokenInfo.TokenInfoKeys.CustomData }), transactionName);
        }
      }
    }
    #endregion
  }
}
