/*
 * Base class for a dictionary of items that carry their own expiration time, with periodic removal
 * of expired items. The dictionary itself is the lock object: Add takes the lock, while members
 * ending in _ReqItemsLock expect the caller to already hold it. Derived classes decide when to
 * call RunCleaning_ReqItemsLock.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Collections.ExpirableCollections
{
    public abstract class SynchronizedDictionaryOfExpirableItems<K, T> where T : IExpirableItem
    {
        protected Dictionary<K, T> m_Items_ReqItemsLock;

        private TimeSpan m_CleaningPeriod;
        private DateTime m_NextCleaningTime;

        public SynchronizedDictionaryOfExpirableItems(TimeSpan cleaningPeriod)
        {
            m_Items_ReqItemsLock = new Dictionary<K, T>();
            m_CleaningPeriod = cleaningPeriod;
            m_NextCleaningTime = DateTime.UtcNow + cleaningPeriod;
        }

        protected void Add_ReqItemsLock(K key, T item)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so an existing entry is
            // never replaced here.
            m_Items_ReqItemsLock.Add(key, item);
        }

        public void Add(K key, T item)
        {
            lock (m_Items_ReqItemsLock)
                Add_ReqItemsLock(key, item);
        }

        /// <summary>
        /// Cleans only once the scheduled time has arrived, and returns whether it did. Example:
        /// with a 60 s period set at time 0, a call at 30 s returns false, while a call at 65 s
        /// removes items expiring at or before 65 s and schedules the next cleaning for 125 s.
        /// </summary>
        protected bool RunCleaning_ReqItemsLock(DateTime utcNow, bool forceClean)
        {
            if (m_NextCleaningTime <= utcNow)
            {
                // - Remove old expired items -

                // Prepare next cleaning
                m_NextCleaningTime = utcNow + m_CleaningPeriod;

                // Search for expired items
                List<K> removeListOfKeys = null;
                // Keys are collected first and removed after the loop, because removing from a
                // Dictionary while enumerating it throws.
                foreach (var kvp in m_Items_ReqItemsLock)
                {
                    if (kvp.Value.Expiration <= utcNow)
                    {
                        // Initialize the removeListOfKeys
                        if (removeListOfKeys == null)
                            removeListOfKeys = new List<K>();

                        // Add key to the list of keys to remove.
                        removeListOfKeys.Add(kvp.Key);
                    }
                }

                // If there are old expired items
                if (removeListOfKeys != null)
                {
                    // For each key to remove
                    for (int i = 0; i < removeListOfKeys.Count; i++)
                    {
                        // Remove it
                        m_Items_ReqItemsLock.Remove(removeListOfKeys[i]);
                    }
                }

                return true;
            }

            return false;
        }
    }
}
