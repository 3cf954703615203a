using System;
using System.Collections.Generic;

namespace RALROVO.Core.Collections.ExpirableCollections
{
    /// <summary>
    /// The threadsafe dictionary of IExpirableItem items.You can derive from this class and implement domain specific functionality.
    /// </summary>
    /// <typeparam name="K">Type of the key</typeparam>
    /// <typeparam name="T">Type of the IExpirableItem item</typeparam>
    public abstract class SynchronizedDictionaryOfExpirableItems<K, T>
        where T : IExpirableItem
    {
        /// <summary>
        /// Cleaning runs at most once per period, and only when RunCleaning_ReqItemsLock is called.
        /// No timer drives it.
        /// </summary>
        TimeSpan m_CleaningPeriod;
        private DateTime m_NextCleaningTime;

        /// <summary>
        /// The _ReqItemsLock suffix means the caller must hold lock on this dictionary when
        /// touching the member. The dictionary itself is the lock object.
        /// </summary>
        protected Dictionary<K, T> m_Items_ReqItemsLock;

        /// <summary>
        /// Cleaning mechanism is based on the cleaning period value
        /// </summary>
        /// <param name="cleaningPeriod"></param>
        public SynchronizedDictionaryOfExpirableItems(TimeSpan cleaningPeriod)
        {
            m_Items_ReqItemsLock = new Dictionary<K, T>();
            m_CleaningPeriod = cleaningPeriod;
            m_NextCleaningTime = DateTime.UtcNow + cleaningPeriod;
        }

        // for derived classes
        protected void Add_ReqItemsLock(K key, T item)
        {
            m_Items_ReqItemsLock.Add(key, item);
        }

        /// <summary>
        /// Add an item to collection with a specific keu
        /// </summary>
        /// <param name="key">Key of the item you want to add</param>
        /// <param name="item">The item that will be added to collection</param>
        public void Add(K key, T item)
        {
            lock (m_Items_ReqItemsLock)
            {
                Add_ReqItemsLock(key, item);
            }
        }

        // fro derived classes
        protected bool RunCleaning_ReqItemsLock(DateTime utcNow, bool forceClean)
        {
            // Before the due time this returns false and does nothing, even when forceClean is
            // true.
            if (m_NextCleaningTime <= utcNow)
            {
                //clean
                m_NextCleaningTime = utcNow + m_CleaningPeriod;

                // Keys are gathered first because removing entries while enumerating a Dictionary
                // throws.
                List<K> remove_ReqItemsLock = null;

                // prepare keys to remove
                foreach (var kvp in m_Items_ReqItemsLock)
                {
                    // An item whose Expiration equals utcNow counts as expired. The utcNow passed
                    // in should be UTC, to match the UtcNow schedule.
                    if (kvp.Value.Expiration <= utcNow)
                    {
                        if (remove_ReqItemsLock == null)
                        {
                            remove_ReqItemsLock = new List<K>();
                        }

                        remove_ReqItemsLock.Add(kvp.Key);
                    }
                }

                // do we have any thing to remove?
                if (remove_ReqItemsLock != null)
                {
                    for (int i = 0; i < remove_ReqItemsLock.Count; i++)
                    {
                        m_Items_ReqItemsLock.Remove(remove_ReqItemsLock[i]);
                    }
                }

                // True means a cleaning pass ran, even if it removed nothing.
                return true;
            }

            return false;
        }
    }
}
