/*
 * Read-only wrapper over a HashSet that exposes only Count, Contains and enumeration. It keeps the
 * given set by reference, so changes made to that set show through.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.Service.Shared.Cache.Obsolete
{
    public class RalrovoReadOnlyHashSet<T> : IEnumerable<T>, IRalrovoReadOnlySet<T>
    {
        HashSet<T> m_HashSet;
        public int Count { get => m_HashSet?.Count ?? 0; }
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

        /// <summary>
        /// Empty is one shared instance per T.
        /// </summary>
        public static RalrovoReadOnlyHashSet<T> Empty = new RalrovoReadOnlyHashSet<T>(new HashSet<T>());
    }
}
