using System.Collections.Concurrent;
using System.Collections.Generic;

namespace RALROVO.Core.Collections
{
    /// <summary>
    /// A thread-safe set that hands back the instance it holds for a value equal to the one asked
    /// for (an intern pool).
    /// </summary>
    public class ConcurrentHashset<T>
    {
        private readonly ConcurrentDictionary<T, T> m_Items;

        public ConcurrentHashset(int concurrencyLevel, int capacity, bool addIfMissing, IEqualityComparer<T> comparer)
        {
            m_Items = new ConcurrentDictionary<T, T>(concurrencyLevel, capacity, comparer ?? EqualityComparer<T>.Default);
        }

        /// <summary>
        /// Gives the held instance equal to value in existing; when there is none and add is set,
        /// value is added (created = true). Returns whether existing holds an instance.
        /// </summary>
        public bool GetValue(T value, bool add, out T existing, out bool created)
        {
            created = false;
            if (m_Items.TryGetValue(value, out existing))
                return true;
            if (!add)
                return false;
            existing = m_Items.GetOrAdd(value, value);
            created = ReferenceEquals(existing, value);
            return true;
        }
    }
}
