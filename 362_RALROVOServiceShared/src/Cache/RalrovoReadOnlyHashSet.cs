/*
 * Wraps an existing HashSet as a read-only view without copying it, so later changes made through
 * the original set show through. Empty is one shared instance around an empty set. Count reports 0
 * when the wrapped set is null.
 */
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.Service.Shared.Cache
{
    public class RalrovoReadOnlyHashSet<T> : IRalrovoReadOnlySet<T>
    {
        public static RalrovoReadOnlyHashSet<T> Empty = new RalrovoReadOnlyHashSet<T>(new HashSet<T>());

        private HashSet<T> m_HashSet;

        public int Count { get => (m_HashSet is not null) ? m_HashSet.Count : 0; }

        public RalrovoReadOnlyHashSet(HashSet<T> hashSet)
        {
            m_HashSet = hashSet;
        }

        public bool Contains(T item)
        {
            return m_HashSet.Contains(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_HashSet.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_HashSet.GetEnumerator();
        }
    }
}
