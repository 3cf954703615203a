/*
 * Keeps its items in ascending comparer order: Add finds each new item's slot with a binary search
 * over the inner list, and the other collection members pass straight through to that list. There
 * is no indexed setter and no Insert, so Add is the only way in and the order holds. Contains and
 * Remove use the list's own equality, not the comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.View.Sorting;

namespace RALROVO.Core.Collections
{
    public class SortingList<T> : ICollection<T>
    {
        private List<T> m_InnerList;
        private IComparer<T> m_Comparer;

        /// <summary>
        /// Adapts a SortBase to IComparer&lt;T&gt; by passing each pair of items to its Compare
        /// method.
        /// </summary>
        public SortingList(SortBase sort, int capacity = 4)
            : this(Comparer<T>.Create((a, b) => sort.Compare(a, b)), capacity)
        {
        }

        public SortingList(IComparer<T> comparer, int capacity = 4)
        {
            m_InnerList = new List<T>();
            m_Comparer = comparer;
        }

        public T this[int index] => m_InnerList[index];

        public void Add(T item)
        {
            // FindIndex(0, -1) would also return 0 here, so this branch only skips the search.
            if (m_InnerList.Count == 0)
            {
                m_InnerList.Add(item);
                return;
            }
            int i = FindIndex(0, m_InnerList.Count - 1, item);
            m_InnerList.Insert(i, item);
        }

        /// <summary>
        /// Recursive binary search for the insertion point within [low, high]. Example with [1, 3,
        /// 5] and item 4: mid 1 compares 3 &lt; 4, then mid 2 compares 5 &gt; 4, the range becomes
        /// (2, 1), and high + 1 = 2 gives [1, 3, 4, 5]. On an equal element it returns the slot
        /// just after that element, which may still come before other equal elements.
        /// </summary>
        private int FindIndex(int low, int high, T item)
        {
            if (high >= low)
            {
                int mid = low + (high - low) / 2;
                int res = m_Comparer.Compare(m_InnerList[mid], item);
                if (res == 0)
                    return mid + 1;

                if (res < 0)
                    return FindIndex(mid + 1, high, item);
                else
                    return FindIndex(low, mid - 1, item);
            }
            return high + 1;
        }

        #region ICollection methods
        public int Count => m_InnerList.Count;

        public bool IsReadOnly => ((ICollection<T>)m_InnerList).IsReadOnly;

        public void Clear()
        {
            ((ICollection<T>)m_InnerList).Clear();
        }

        public bool Contains(T item)
        {
            return ((ICollection<T>)m_InnerList).Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            ((ICollection<T>)m_InnerList).CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((ICollection<T>)m_InnerList).GetEnumerator();
        }

        public bool Remove(T item)
        {
            return ((ICollection<T>)m_InnerList).Remove(item);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((ICollection<T>)m_InnerList).GetEnumerator();
        }
        #endregion
    }
}
