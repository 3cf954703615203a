/*
 * Time-limited key/value cache guarded by a lock on its dictionary. Each entry records an absolute
 * expiration, which is renewed on every read when sliding expiration is set. Reads do not filter
 * expired entries. Expired entries are removed only by a sweep that Count, SetItem and GetItem
 * trigger at most once per cleaning period, so GetItem can return an expired value until the next
 * sweep.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Caching
{
	public class SimpleCache<K, V>
	{
		public SimpleCache(TimeSpan cleaningPeriod)
		{
			// A zero or negative period is rejected. The first sweep becomes due one period after
			// construction.
			if(cleaningPeriod <= TimeSpan.Zero) {
				throw new ArgumentOutOfRangeException("Cleaning period must be greater than zero.");
			}
			m_Table_ReqLock = new Dictionary<K, CacheItem<V>>();
			m_CleaningPeriod = cleaningPeriod;
			m_NextCleaning_ReqTableLock = DateTime.UtcNow.Add(cleaningPeriod);
		}

		public int Count {
			get {
				lock (m_Table_ReqLock) {
					this.CleanIfNeeded_ReqTableLock(DateTime.UtcNow);
					return m_Table_ReqLock.Count;
				}
			}
		}

		public void SetItem(K key, V value, TimeSpan validitySpan, bool slidingExpiration = false)
		{
			var now = DateTime.UtcNow;
			var entry = new CacheItem<V>() {
				Expiration = now.Add(validitySpan),
				ValiditySpan = validitySpan,
				SlidingExpiration = slidingExpiration,
				Value = value
			};

			lock (m_Table_ReqLock) {
				// first, clean - otherwise, if we use a key comparer overloading equality, the old and new key might collide
				this.CleanIfNeeded_ReqTableLock(now);
				m_Table_ReqLock[key] = entry;
			}
		}

		/// <summary>
		/// Returns default(V) when the key is absent, so a stored default value and a missing key
		/// look the same to the caller.
		/// </summary>
		public V GetItem(K key)
		{
			DateTime now = DateTime.UtcNow;
			lock (m_Table_ReqLock) {

				this.CleanIfNeeded_ReqTableLock(now);
				if(m_Table_ReqLock.TryGetValue(key, out var cachedInfo)) {
					// A sliding entry gets a full ValiditySpan counted from this read. For
					// example, a 5-minute span read at 12:00 now expires at 12:05.
					if (cachedInfo.SlidingExpiration) {
						cachedInfo.Expiration = now.Add(cachedInfo.ValiditySpan);
						m_Table_ReqLock[key] = cachedInfo; // needs to be written back as it is a struct = value type
					}
					return cachedInfo.Value;
				}

				return default;
			}
		}

		/// <summary>
		/// Removal does not trigger a sweep.
		/// </summary>
		public bool RemoveItem(K key)
		{
			lock (m_Table_ReqLock) {
				return m_Table_ReqLock.Remove(key);
			}
		}

		private struct CacheItem<VT>
		{
			public bool SlidingExpiration;
			public TimeSpan ValiditySpan;
			public DateTime Expiration;
			public VT Value;
		}

		private readonly TimeSpan m_CleaningPeriod;
		private DateTime m_NextCleaning_ReqTableLock;
		private Dictionary<K, CacheItem<V>> m_Table_ReqLock;

		/// <summary>
		/// The caller must hold the lock on m_Table_ReqLock. Expired keys are collected first and
		/// removed after the loop, because a Dictionary cannot be modified while it is being
		/// enumerated. The list is allocated only if something has expired.
		/// </summary>
		private void CleanIfNeeded_ReqTableLock(DateTime utcNow)
		{
			List<K> removedKeys = null;
			if(m_NextCleaning_ReqTableLock <= utcNow) {
				foreach(var kvp in m_Table_ReqLock) {
					if(kvp.Value.Expiration <= utcNow) {
						if(removedKeys == null) {
							removedKeys = new List<K>();
						}
						removedKeys.Add(kvp.Key);
					}
				}

				if(removedKeys != null) {
					for(int i=0; i<removedKeys.Count; ++i) {
						m_Table_ReqLock.Remove(removedKeys[i]);
					}
				}

				// The next sweep is scheduled from the time of this call, not from the previous
				// due time.
				m_NextCleaning_ReqTableLock =  utcNow.Add(m_CleaningPeriod);
			}
		}
	}
}
