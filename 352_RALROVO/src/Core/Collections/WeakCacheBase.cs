using System.Collections.Generic;

namespace RALROVO.Core.Collections
{
    /// <summary>
    /// A cache of weak keys, one per distinct value (by Equals): GetRef gives the key already made
    /// for an equal value, or makes one. Keys are bucketed by the value's hash; a key that can tell
    /// it is dead (IWeakReferenceProvider) is dropped once the cache outgrows SizeBeforeLoh, and a
    /// comparable key (IWeakReferenceComparable) may take over a new value when its own has died.
    /// </summary>
    public abstract class WeakCacheBase<T, Tkey>
        where T : class
        where Tkey : class
    {
        private readonly Dictionary<int, List<Tkey>> m_Buckets;
        private int m_Count;

        protected WeakCacheBase(int capacity = 3)
        {
            m_Buckets = new Dictionary<int, List<Tkey>>(capacity);
        }

        /// <summary>
        /// Number of keys the cache holds before it drops dead ones (by default what keeps 16-byte
        /// entries off the large-object heap).
        /// </summary>
        protected virtual int SizeBeforeLoh
        {
            get { return 85000 / (sizeof(int) * 4); }
        }

        protected abstract Tkey CreateKey(T value, int hash);

        /// <summary>
        /// Finds the key of a value equal to <paramref name="value"/>; when there is none and
        /// <paramref name="create"/> is set, makes one. Returns whether a key is given.
        /// </summary>
        public bool GetRef(T value, bool create, out Tkey key, out bool created)
        {
            var hash = value.GetHashCode();
            lock (m_Buckets)
            {
                List<Tkey> bucket;
                if (m_Buckets.TryGetValue(hash, out bucket))
                {
                    foreach (var candidate in bucket)
                    {
                        var comparable = candidate as IWeakReferenceComparable<T>;
                        T own;
                        if (comparable != null ? comparable.TryEquals(value, out own) : candidate.Equals(value))
                        {
                            key = candidate;
                            created = false;
                            return true;
                        }
                    }
                }

                if (!create)
                {
                    key = null;
                    created = false;
                    return false;
                }

                if (m_Count >= SizeBeforeLoh)
                    PurgeCollected();

                if (!m_Buckets.TryGetValue(hash, out bucket))
                    m_Buckets.Add(hash, bucket = new List<Tkey>(1));
                key = CreateKey(value, hash);
                bucket.Add(key);
                m_Count++;
                created = true;
                return true;
            }
        }

        private void PurgeCollected()
        {
            var empty = new List<int>();
            foreach (var bucket in m_Buckets)
            {
                m_Count -= bucket.Value.RemoveAll(k => k is IWeakReferenceProvider && !((IWeakReferenceProvider)k).IsAlive);
                if (bucket.Value.Count == 0) empty.Add(bucket.Key);
            }
            foreach (var hash in empty)
                m_Buckets.Remove(hash);
        }
    }
}
