/*
 * Provides a generic key/value cache, guarded by one lock, and specialises it for ApplicationInfo
 * keyed by UInt32. Removals and full resets asked for while a named transaction is set are held
 * back until that transaction ends. Every operation takes m_CacheAllDataLock and first settles any
 * pending work whose transaction the Store no longer reports as set. Only then does it act on the
 * SimpleCache. So a held-back removal or reset happens on some later call, not at the moment the
 * transaction ends.
 */
using RALROVO.Core.Caching;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Domain2.Store.Cache
{
    /// <summary>
    /// Application entries are keyed by a UInt32; all behaviour comes from the base class.
    /// </summary>
    internal class ApplicationCache : ItemCacheBase<UInt32, ApplicationInfo>
    {
        #region Constructor
        internal ApplicationCache(CacheConfig cacheConfig) : base(cacheConfig)
        { }
        #endregion
    }

    abstract class ItemCacheBase<K, V>
    {
        #region Properties
        private SimpleCache<K, V> m_Cache;

        /// <summary>
        /// Lifetime handed to SetItem for each entry; CacheElementValidity is read as milliseconds,
        /// so 60000 gives one minute.
        /// </summary>
        private TimeSpan m_CacheElementValidity;
        /// <summary>
        /// Passed to every new SimpleCache built by ResetCache.
        /// </summary>
        private TimeSpan m_CacheCheckElementsValidity;

        /// <summary>
        /// Keyed by transaction name; each transaction holds every key it has held back.
        /// </summary>
        private Dictionary<String, List<K>> m_DelayedItemsToClear;

        /// <summary>
        /// Name of the transaction whose end triggers a full rebuild; null when no reset is
        /// pending. Only one name is kept, so a later request replaces an earlier one.
        /// </summary>
        private String m_DelayedResetCache;

        /// <summary>
        /// Guards the cache, the pending lists and the pending reset. Monitor locks are reentrant,
        /// so ResetCache can lock again while a caller already holds it.
        /// </summary>
        private Object m_CacheAllDataLock;
        #endregion

        #region Constructor
        internal ItemCacheBase(CacheConfig cacheConfig)
        {
            try
            {
                if (cacheConfig == null)
                    throw new DomainException(DomainExceptionType.STORE_ERROR, "cacheConfig is null");

                m_CacheElementValidity = new TimeSpan(0, 0, 0, 0, (int)cacheConfig.CacheElementValidity);
                m_CacheCheckElementsValidity = new TimeSpan(0, 0, 0, 0, (int)cacheConfig.CacheCheckElementsValidity);
                // Must exist before ResetCache runs, because ResetCache locks on it; ResetCache
                // then creates the cache and the empty pending state.
                m_CacheAllDataLock = new Object();

                ResetCache();
            }
            catch (Exception ex)
            {
                // A null config is first raised as STORE_ERROR and then rewrapped here as
                // UNKNOWN_ERROR, with that exception as the inner one.
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Error during cache init!", ex);
            }
        }
        #endregion

        #region Set/Get/Clear/ResetCache
        internal void SetItemToCache(K key, V value)
        {
            lock (m_CacheAllDataLock)
            {
                CheckAndClearDelayedItemsToClearOrResetCache_NeedToAllDataLock();

                m_Cache.SetItem(key, value, m_CacheElementValidity, true);
            }
        }

        internal V GetCachedItem(K key)
        {
            lock (m_CacheAllDataLock)
            {
                CheckAndClearDelayedItemsToClearOrResetCache_NeedToAllDataLock();

                return m_Cache.GetItem(key);
            }
        }

        internal void ClearCachedItem(K key, string transactionName)
        {
            lock (m_CacheAllDataLock)
            {
                CheckAndClearDelayedItemsToClearOrResetCache_NeedToAllDataLock();

                // Outside a set transaction the key is removed at once. Inside one it is queued
                // under the transaction name, duplicates included, and removed by a later call
                // once the transaction is no longer set.
                if (!Store.GetInstance().IsTransactionSet(transactionName))
                    m_Cache.RemoveItem(key);
                else
                {
                    if (!m_DelayedItemsToClear.ContainsKey(transactionName))
                        m_DelayedItemsToClear[transactionName] = new List<K>();
                    m_DelayedItemsToClear[transactionName].Add(key);
                }
            }
        }

        internal void ResetCache(String transactionName)
        {
            lock (m_CacheAllDataLock)
            {
                CheckAndClearDelayedItemsToClearOrResetCache_NeedToAllDataLock();

                // Outside a set transaction the cache is rebuilt now; otherwise only the
                // transaction name is recorded, for CheckAndClear to act on later.
                if (!Store.GetInstance().IsTransactionSet(transactionName))
                    ResetCache();
                else
                    m_DelayedResetCache = transactionName;
            }
        }

        private void ResetCache()
        {
            lock (m_CacheAllDataLock)
            {
                // Replacing the instance drops every entry. Pending removals and the pending reset
                // are cleared too, since a full rebuild already covers them.
                m_Cache = new SimpleCache<K, V>(m_CacheCheckElementsValidity);

                m_DelayedItemsToClear = new Dictionary<String, List<K>>();
                m_DelayedResetCache = null;
            }
        }

        /// <summary>
        /// Callers must already hold m_CacheAllDataLock.
        /// </summary>
        private void CheckAndClearDelayedItemsToClearOrResetCache_NeedToAllDataLock()
        {
            // A finished pending reset takes precedence and skips the per-key pass, because the
            // rebuild empties everything anyway.
            if ((!String.IsNullOrEmpty(m_DelayedResetCache)) && (!Store.GetInstance().IsTransactionSet(m_DelayedResetCache)))
                ResetCache();
            else
            {
                // Walks by position from the end because entries are removed inside the loop. For
                // example, with three pending transactions, removing the last one leaves the two
                // still to be visited where they were.
                for (var i = m_DelayedItemsToClear.Count - 1; i >= 0; i--)
                {
                    var item = m_DelayedItemsToClear.ElementAt(i);

                    if (!Store.GetInstance().IsTransactionSet(item.Key))
                    {
                        foreach (var delayedKey in item.Value)
                            m_Cache.RemoveItem(delayedKey);
                        m_DelayedItemsToClear.Remove(item.Key);
                    }
                }
            }
        }
        #endregion

    }
}
