using System;
using System.Collections.Generic;

namespace RALROVO.Core.Caching
{
    /// <summary>
    /// Represents a very simple in-memory cache that stores items where items can have a relative expiration. 
    /// </summary>
    /// <typeparam name="K">Type of the key to use.</typeparam>
    /// <typeparam name="V">Type of the value to use.</typeparam>
    public class SimpleCache<K, V>
    {
        /// <summary>
        /// Define how often the cleanup should run to remove expired items.
        /// </summary>
        private readonly TimeSpan m_CleaningPeriod;

        /// <summary>
        /// Defines the time when the cleaning should run at latest.
        /// </summary>
        private DateTime m_NextCleaning_ReqTableLock;

        /// <summary>
        /// Table of cached items.
        /// </summary>
        private Dictionary<K, CacheItem<V>> m_Table_ReqLock;

        /// <summary>
        /// Represents a cached item.
        /// </summary>
        private struct CacheItem<VT>
        {
            /// <summary>
            /// If true each use prolongs life of the item for the amount of ValiditySpan.
            /// When false, item is valid just for period of ValiditySpan from creation.
            /// </summary>
            public bool SlidingExpiration;

            /// <summary>
            /// Determines how long beyond the last use the item should live.
            /// Used to compute the value of Expiration.
            /// </summary>
            public TimeSpan ValiditySpan;

            /// <summary>
            /// Moment when the item expires.
            /// </summary>
            public DateTime Expiration;

            /// <summary>
            /// Cached value.
            /// </summary>
            public VT Value;
        }

        /// <summary>
        /// Initializes new instance.
        /// </summary>
        /// <param name="cleaningPeriod">Determines the period between clean runs. 
        /// Old expired items are removed during a cleaning run. Must be greater than zero.</param>
        public SimpleCache(TimeSpan cleaningPeriod)
        {
            // A zero or negative period would make every call run a full cleaning scan.
            if (cleaningPeriod <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException("Cleaning period must be greater than zero.");

            m_Table_ReqLock = new Dictionary<K, CacheItem<V>>();
            m_CleaningPeriod = cleaningPeriod;
            // The first cleaning is due one period after construction.
            m_NextCleaning_ReqTableLock = DateTime.UtcNow.Add(cleaningPeriod);
        }

        /// <summary>
        /// Performs cleaning if it is needed, require lock for m_Table_ReqLock.
        /// </summary>
        private void CleanIfNeeded_ReqTableLock(DateTime utcNow)
        {
            // Cleaning is amortized into normal calls; there is no timer. Until it runs, expired
            // entries stay in the table and still count in Count. The caller must hold the lock on
            // m_Table_ReqLock.
            List<K> removeListOfKeys = null;

            // If it is time to run cleaning
            if (m_NextCleaning_ReqTableLock <= utcNow)
            {
                // Search for expired items
                foreach (var i in m_Table_ReqLock)
                {
                    // If iterated item expired
                    if (i.Value.Expiration <= utcNow)
                    {
                        // Initialize the removeListOfKeys
                        if (removeListOfKeys == null)
                            removeListOfKeys = new List<K>();

                        // Add the item keys to the list of item keys to remove.
                        removeListOfKeys.Add(i.Key);
                    }
                }

                // If there are old expired items
                if (removeListOfKeys != null)
                {
                    // For each key to remove
                    for (int i = 0; i < removeListOfKeys.Count; i++)
                    {
                        // Remove it
                        m_Table_ReqLock.Remove(removeListOfKeys[i]);
                    }
                }

                // Prepare next cleaning
                m_NextCleaning_ReqTableLock = utcNow.Add(m_CleaningPeriod);
            }
        }

        /// <summary>
        /// Gets the count of cached items ( regardless whether the items are expired or not, as it might not be cleaned yet ).
        /// </summary>
        public int Count
        {
            // Runs any due cleaning first, but entries expired since the last scan are still
            // counted.
            get
            {
                lock (m_Table_ReqLock)
                {
                    CleanIfNeeded_ReqTableLock(DateTime.UtcNow);
                    return m_Table_ReqLock.Count;
                }
            }
        }

        /// <summary>
        /// Adds, modifies or updates the cached item.
        /// </summary>
        /// <param name="key">Key of the item to modify.</param>
        /// <param name="value">Value to be associated with given key.</param>
        /// <param name="validitySpan">Determines for how long the item remains valid.</param>
        /// <param name="slidingExpiration">If true each read of the item prolongs lifetime of the item at least for the amount
        /// specified in validitySpan parameter. When false, the only way to prolong the value of the item is to set new value
        /// to the item.</param>
        public void SetItem(K key, V value, TimeSpan validitySpan, bool slidingExpiration)
        {
            // One timestamp is used for both the expiration and the cleaning check, so they agree.
            // Example: validitySpan of 5 minutes set at 12:00 expires at 12:05.
            DateTime utcNow = DateTime.UtcNow;

            CacheItem<V> ci = new CacheItem<V>()
            {
                Expiration = utcNow.Add(validitySpan),
                ValiditySpan = validitySpan,
                SlidingExpiration = slidingExpiration,
                Value = value
            };

            lock (m_Table_ReqLock)
            {
                // Cleaning runs before the insert, so the new item cannot be removed by this same
                // pass.
                CleanIfNeeded_ReqTableLock(utcNow);

                // The indexer overwrites any existing entry, which resets its expiration and
                // sliding flag.
                m_Table_ReqLock[key] = ci;
            }
        }

        /// <summary>
        /// Gets the cached item.
        /// </summary>
        /// <param name="key">Key of the cached item.</param>
        /// <returns>If the item was found, the value associated with the item. Otherwise, the default value for
        /// type specified for V is returned.</returns>
        public V GetItem(K key)
        {
            DateTime utcNow = DateTime.UtcNow;

            lock (m_Table_ReqLock)
            {
                CleanIfNeeded_ReqTableLock(utcNow);

                CacheItem<V> ci;
                // The expiration is checked here too, because cleaning runs only periodically and
                // an expired entry may still be in the table.
                if (m_Table_ReqLock.TryGetValue(key, out ci) && ci.Expiration > utcNow)
                {
                    if (ci.SlidingExpiration)
                    {
                        // CacheItem is a struct, so the local copy changes and must be written
                        // back for the new expiration to stick. Example: a 5 minute span read at
                        // 12:03 now lasts until 12:08.
                        ci.Expiration = utcNow.Add(ci.ValiditySpan);
                        m_Table_ReqLock[key] = ci;
                    }

                    return ci.Value;
                }
            }
            // A miss and an expired hit both return default(V), which the caller cannot tell apart
            // from a stored default value.
            return default(V);
        }

        /// <summary>
        /// Attempts to remove the cached item.
        /// </summary>
        /// <param name="key">Key of the cached item to remove.</param>
        /// <returns>True if the item was found in the cache, otherwise false is returned.</returns>
        public bool RemoveItem(K key)
        {
            lock (m_Table_ReqLock)
            {
                // Returns true even for an entry that had already expired but was not yet cleaned.
                return m_Table_ReqLock.Remove(key);
            }
        }
    }
}
