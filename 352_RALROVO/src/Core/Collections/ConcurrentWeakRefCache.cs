using System;

namespace RALROVO.Core.Collections
{
    /// <summary>A weak reference-key cache safe to use from several threads (the base locks).</summary>
    public class ConcurrentWeakRefCache<T> : WeakCacheBase<T, WeakReferenceRefKey<T>> where T : class
    {
        public ConcurrentWeakRefCache(int capacity = 3) : base(capacity) { }

        protected override WeakReferenceRefKey<T> CreateKey(T value, int hash)
        {
            return new WeakReferenceRefKey<T>(hash, new WeakReference(value));
        }
    }
}
