/*
 * Growable array-backed lists that expose their storage directly. ListBuffer<TItem> returns items
 * by reference and as spans or segments. The two-type variant keeps two parallel arrays that share
 * one count, so index i in each belongs together. Items sit at indices 0 to count-1, and growth
 * copies them into a larger array sized by ArrayUtils.GetNextArrayCapacity, so spans, segments,
 * refs or reserved arrays taken earlier keep pointing at the old storage. Reset drops the count
 * without clearing, Clear empties the used slots and Free empties the whole array. Derived types
 * can claim a block with ReserveRange and fill it themselves.
 */
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RALROVO.Core.Nt.Collections;

namespace RALROVO.Core.Collections
{
    public class ListBuffer<TItem> : IList<TItem>
    {
        /// <summary>
        /// Backing store whose length is the capacity; slots at and past m_Count hold defaults or,
        /// after Reset, stale items.
        /// </summary>
        private TItem[] m_Array;
        private int m_Count;

        /// <summary>
        /// Returns a reference into the backing array, so callers can write in place. The reference
        /// targets the array current at the call and no longer reflects the list once growth
        /// replaces that array.
        /// </summary>
        public ref TItem this[int index]
        {
            get
            {
                // Only the upper bound is checked here; a negative index is rejected by the array
                // access itself.
                if (index >= m_Count)
                    ListBuffer.ThrowIndexOutOfRange();

                return ref m_Array[index];
            }
        }

        TItem IList<TItem>.this[int index]
        {
            get => this[index];
            // Assigns through the reference returned by the indexer.
            set => this[index] = value;
        }

        public int Count => m_Count;

        public bool IsReadOnly => false;

        public ListBuffer(int initialSize = 4)
        {
            m_Count = 0;
            // A zero size uses the shared empty array, so the first Add goes through AddAndResize.
            m_Array = (initialSize == 0) ? Array.Empty<TItem>() : new TItem[initialSize];
        }

        /// <summary>
        /// Requests a new range of items.
        /// </summary>
        /// <param name="rangeSize">The size of the range.</param>
        /// <param name="items">A references to the list buffer's items.</param>
        /// <param name="writeOffset">The writing offset in the items array</param>
        /// <remarks>The post-condition is that [writeOffset; writeOffset+rangeSize-1] is available in items array.</remarks>
        protected void ReserveRange(int rangeSize, out TItem[] items, out int writeOffset)
        {
            // The count grows by rangeSize before the caller writes, so the reserved slots count
            // as items while still holding whatever was there.
            writeOffset = m_Count;
            EnsureCapacity(writeOffset + rangeSize);

            items = m_Array;
            m_Count += rangeSize;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Add(TItem item)
        {
            var items = m_Array;
            var count = m_Count;

            // The unsigned comparison keeps the fast path to one bounds test; a full array goes to
            // the non-inlined AddAndResize so this method stays small.
            if ((uint)count < (uint)items.Length)
            {
                m_Count = count + 1;
                items[count] = item;
            }
            else
            {
                AddAndResize(item);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void AddAndResize(TItem item)
        {
            var count = m_Count;
            // Grows first so that the write at the old count lands in the new array.
            EnsureCapacity(count + 1);

            m_Count = count + 1;
            m_Array[count] = item;
        }

        public void AddRange(TItem[] items)
        {
            if (items.Length != 0)
            {
                EnsureCapacity(m_Count + items.Length);
                // Copies straight into the slots after m_Count; an empty array leaves capacity
                // untouched.
                items.CopyTo(m_Array, m_Count);

                m_Count += items.Length;
            }
        }

        public void AddRange(IEnumerable<TItem> items)
        {
            // A collection with a known positive count is copied in one block after a single
            // growth. Anything else, including an empty collection, is enumerated and added one
            // item at a time.
            if (items is ICollection<TItem> collection && collection.Count is var collectionCount && collectionCount > 0)
            {
                EnsureCapacity(m_Count + collectionCount);
                collection.CopyTo(m_Array, m_Count);

                m_Count += collectionCount;
            }
            else
            {
                using var enumerator = items.GetEnumerator();
                while (enumerator.MoveNext())
                    Add(enumerator.Current);
            }
        }

        /// <summary>
        /// Resize container so its capacity is at least <paramref name="min"/>. It copies everything too.
        /// </summary>
        /// <param name="min">Minimum capacity</param>
        protected void EnsureCapacity(int min)
        {
            if (m_Array.Length < min)
            {
                // Only the used slots, indices below m_Count, are copied into the new array; the
                // capacity past them starts as default values.
                var nextArrayCapacity = ArrayUtils.GetNextArrayCapacity(m_Array.Length, min);

                var newItems = new TItem[nextArrayCapacity];
                Array.Copy(m_Array, 0, newItems, 0, m_Count);
                m_Array = newItems;
            }
        }

        /// <summary>
        /// Resets the list buffer, so it can be refilled.
        /// </summary>
        /// <remarks>No items are cleared, this is intended to be used when the full array capacity has to be used again.</remarks>
        public void Reset() => m_Count = 0;

        /// <summary>
        /// Free the buffer, clearing all items in it.
        /// </summary>
        public void Free()
        {
            // Clears the whole capacity, including stale items left by Reset, unlike Clear, which
            // clears only the used slots.
            Array.Clear(m_Array, 0, m_Array.Length);
            m_Count = 0;
        }

        public void Clear()
        {
            Array.Clear(m_Array, 0, m_Count);
            m_Count = 0;
        }

        public bool Contains(TItem item) => IndexOf(item) != -1;

        /// <summary>
        /// Copies only the used slots, so the destination needs room for m_Count items from
        /// arrayIndex.
        /// </summary>
        public void CopyTo(TItem[] array, int arrayIndex) => Array.Copy(m_Array, 0, array, arrayIndex, m_Count);

        /// <summary>
        /// Searches only the used slots, so stale items past m_Count after Reset are never found.
        /// </summary>
        public int IndexOf(TItem item) => Array.IndexOf(m_Array, item, 0, m_Count);

        public ReadOnlySpan<TItem> AsSpan() => m_Array.AsSpan(0, m_Count);

        public ArraySegment<TItem> AsSegment() => new ArraySegment<TItem>(m_Array, 0, m_Count);

        public IEnumerator<TItem> GetEnumerator() => new Enumerator(this);

        IEnumerator IEnumerable.GetEnumerator() => new Enumerator(this);

        public void Insert(int index, TItem item)
        {
            // index may equal m_Count, which appends; the unsigned cast also rejects negative
            // values.
            if ((uint)index > (uint)m_Count)
                ListBuffer.ThrowIndexOutOfRange();

            var count = m_Count;
            if (count == m_Array.Length)
                EnsureCapacity(count + 1);

            // Shifts the items from index to count-1 one slot right before writing; for example,
            // inserting x at 1 into [a,b,c] gives [a,x,b,c].
            if (index < count)
                Array.Copy(m_Array, index, m_Array, index + 1, count - index);

            m_Array[index] = item;
            m_Count++;
        }

        public bool Remove(TItem item)
        {
            var index = IndexOf(item);
            if (index >= 0)
            {
                RemoveAt(index);
                return true;
            }

            return false;
        }

        public void RemoveAt(int index)
        {
            if ((uint)index >= (uint)m_Count)
                ListBuffer.ThrowIndexOutOfRange();

            // Decrementing first makes m_Count the index of the old last item, whose slot is reset
            // after the shift. Example: removing index 1 from [a,b,c] copies c over b and clears
            // slot 2.
            m_Count--;
            if (index < m_Count)
                Array.Copy(m_Array, index + 1, m_Array, index, m_Count - index);

            m_Array[m_Count] = default;
        }

        public void RemoveRange(int index, int count)
        {
            if (index < 0)
                ListBuffer.ThrowIndexOutOfRange();

            if (count < 0)
                ListBuffer.ThrowCountOutOfRange();

            // Rejects a range running past the used slots; for example, index 2 with count 3 on 4
            // items throws because 4 - 2 < 3.
            if (m_Count - index < count)
                ListBuffer.ThrowCountOutOfRange();

            if (count > 0)
            {
                m_Count -= count;
                if (index < m_Count)
                    Array.Copy(m_Array, index + count, m_Array, index, m_Count - index);

                // Clears the count slots freed at the end once the tail has shifted left.
                Array.Clear(m_Array, m_Count, count);
            }
        }

        /// <summary>
        /// Reads the owner's live count and array on each step and keeps no version, so changes
        /// made during enumeration affect what it yields.
        /// </summary>
        private struct Enumerator : IEnumerator<TItem>
        {
            ListBuffer<TItem> m_Owner;
            int m_Index;
            TItem m_Current;

            public TItem Current => m_Current;
            object IEnumerator.Current => Current;

            internal Enumerator(ListBuffer<TItem> list)
            {
                m_Owner = list;
                m_Index = 0;
                m_Current = default;
            }

            public void Dispose()
            {
            }

            public bool MoveNext()
            {
                // Use unsigned comparison since we set index to dlist.count+1 when the list is exhausted.
                var owner = m_Owner;
                if ((uint)m_Index < (uint)owner.m_Count)
                {
                    m_Current = owner.m_Array[m_Index];
                    m_Index++;
                    return true;
                }

                return MoveNextRare();
            }

            bool MoveNextRare()
            {
                m_Index = m_Owner.Count + 1;
                m_Current = default;
                return false;
            }

            void IEnumerator.Reset()
            {
                m_Index = 0;
                m_Current = default;
            }
        }

        /// <summary>
        /// Gives ListBufferHelpers the raw array and count without a public member for them.
        /// </summary>
        internal static class InternalAccessor
        {
            internal static TItem[] GetInternal(ListBuffer<TItem> listBuffer, out int count)
            {
                count = listBuffer.m_Count;
                return listBuffer.m_Array;
            }
        }
    }

    public static class ListBufferHelpers
    {
        /// <summary>
        /// Converts the current internal list buffer array to an ArraySegment of type <typeparamref name="TTo"/>.
        /// </summary>
        /// <typeparam name="TTo">A destination reference type that is a base type of <typeparamref name="TItem"/>.</typeparam>
        /// <returns>The internal array as an ArraySegment.</returns>
        public static ArraySegment<TTo> AsCastedSegment<TTo, TItem>(this ListBuffer<TItem> listBuffer)
            where TTo : class
            where TItem : TTo
        {
            var buffer = ListBuffer<TItem>.InternalAccessor.GetInternal(listBuffer, out var count);
            // Uses array covariance to view the TItem[] as TTo[] without copying, so the segment
            // shares storage with the list and goes stale after growth.
            return new ArraySegment<TTo>((TTo[])(object)buffer, 0, count);
        }
    }

    /// <summary>
    /// Keeps m_Items1 and m_Items2 the same length with one shared m_Count. Every add, insert,
    /// remove and growth updates both arrays together.
    /// </summary>
    public class ListBuffer<TItem1, TItem2>
    {
        private TItem1[] m_Items1;
        private TItem2[] m_Items2;
        private int m_Count;

        public int Count => m_Count;

        public ListBuffer(int initialSize = 4)
        {
            m_Items1 = (initialSize == 0) ? Array.Empty<TItem1>() : new TItem1[initialSize];
            m_Items2 = (initialSize == 0) ? Array.Empty<TItem2>() : new TItem2[initialSize];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Add(TItem1 item1, TItem2 item2)
        {
            var items1 = m_Items1;
            var items2 = m_Items2;
            var count = m_Count;

            // Only m_Items1 is bounds-tested, which depends on both arrays always having the same
            // length.
            if ((uint)count < (uint)items1.Length)
            {
                m_Count = count + 1;
                items1[count] = item1;
                items2[count] = item2;
            }
            else
            {
                AddAndResize(item1, item2);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void AddAndResize(TItem1 item1, TItem2 item2)
        {
            var count = Count;
            EnsureCapacity(count + 1);

            m_Count = count + 1;
            m_Items1[count] = item1;
            m_Items2[count] = item2;
        }

        protected void EnsureCapacity(int min)
        {
            // Grows when min is equal to or above the current length. Both new arrays get the same
            // capacity and the first m_Count items of each.
            if (min >= m_Items1.Length)
            {
                var nextArrayCapacity = ArrayUtils.GetNextArrayCapacity(m_Items1.Length, min);

                var currentCount = m_Count;
                var items1 = new TItem1[nextArrayCapacity];
                var items2 = new TItem2[nextArrayCapacity];
                Array.Copy(m_Items1, items1, currentCount);
                Array.Copy(m_Items2, items2, currentCount);

                m_Items1 = items1;
                m_Items2 = items2;
            }
        }

        protected void ReserveRange(int rangeSize, out TItem1[] items1, out TItem2[] items2, out int writeOffset)
        {
            writeOffset = m_Count;
            EnsureCapacity(writeOffset + rangeSize);

            items1 = m_Items1;
            items2 = m_Items2;
            m_Count += rangeSize;
        }

        public void Insert(int index, TItem1 item1, TItem2 item2)
        {
            if ((uint)index > (uint)m_Count)
                ListBuffer.ThrowIndexOutOfRange();

            var count = m_Count;
            if (count == m_Items1.Length)
                EnsureCapacity(count + 1);

            if (index < count)
            {
                Array.Copy(m_Items1, index, m_Items1, index + 1, count - index);
                Array.Copy(m_Items2, index, m_Items2, index + 1, count - index);
            }

            m_Items1[index] = item1;
            m_Items2[index] = item2;
            m_Count++;
        }

        public void RemoveAt(int index)
        {
            if ((uint)index >= (uint)m_Count)
                ListBuffer.ThrowIndexOutOfRange();

            m_Count--;
            if (index < m_Count)
            {
                Array.Copy(m_Items1, index + 1, m_Items1, index, (m_Count) - index);
                Array.Copy(m_Items2, index + 1, m_Items2, index, (m_Count) - index);
            }

            // Decrementing first makes m_Count the vacated last slot, which is reset in both
            // arrays.
            m_Items1[m_Count] = default;
            m_Items2[m_Count] = default;
        }

        /// <summary>
        /// Removes the specified range of elements from the List<T>. 
        /// </summary>
        /// <param name="index">The zero-based starting index of the range of elements to remove.</param>
        /// <param name="count">The number of elements to remove</param>
        public void RemoveRange(int index, int count)
        {
            if (index < 0)
                ListBuffer.ThrowIndexOutOfRange();

            if (count < 0)
                ListBuffer.ThrowCountOutOfRange();

            if (m_Count - index < count)
                ListBuffer.ThrowCountOutOfRange();

            if (count > 0)
            {
                m_Count -= count;
                if (index < m_Count)
                {
                    Array.Copy(m_Items1, index + count, m_Items1, index, (m_Count) - index);
                    Array.Copy(m_Items2, index + count, m_Items2, index, (m_Count) - index);
                }

                Array.Clear(m_Items1, m_Count, count);
                Array.Clear(m_Items2, m_Count, count);
            }
        }

        /// <summary>
        /// Determines whether an element is in the list.
        /// </summary>
        /// <param name="item">The object to locate in the list.</param>
        /// <returns><c>true</c> if <paramref name="item"/> is found in the List; otherwise, <c>false</c>.</returns>
        public bool Contains(TItem1 item) => IndexOf(item) >= 0;

        /// <summary>
        /// Searches only the first array, so Contains and IndexOf ignore the second values.
        /// </summary>
        public int IndexOf(TItem1 item) => Array.IndexOf(m_Items1, item, 0, Count);

        public void CopyTo(TItem1[] array, int arrayIndex) => Array.Copy(m_Items1, 0, array, arrayIndex, m_Count);

        /// <summary>
        /// Protected, unlike Free and Reset, so only derived types can empty the list this way.
        /// </summary>
        protected void Clear()
        {
            Array.Clear(m_Items1, 0, Count);
            Array.Clear(m_Items2, 0, Count);

            m_Count = 0;
        }

        /// <summary>
        /// Free the buffer, clearing all items in it.
        /// </summary>
        public void Free()
        {
            Array.Clear(m_Items1, 0, m_Items1.Length);
            Array.Clear(m_Items2, 0, m_Items2.Length);

            m_Count = 0;
        }

        /// <summary>
        /// Resets the list buffer, so it can be refilled.
        /// </summary>
        /// <remarks>No items are cleared, this is intended to be used when the full array capacity has to be used again.</remarks>
        public void Reset() => m_Count = 0;

        /// <summary>
        /// Reference accessors for derived types; like the single-type indexer, they check only the
        /// upper bound.
        /// </summary>
        protected ref TItem1 Item1(int index)
        {
            if (index >= Count)
                ListBuffer.ThrowIndexOutOfRange();

            return ref m_Items1[index];
        }

        protected ref TItem2 Item2(int index)
        {
            if (index >= Count)
                ListBuffer.ThrowIndexOutOfRange();

            return ref m_Items2[index];
        }

        public ReadOnlySpan<TItem1> Items1AsSpan() => m_Items1.AsSpan(0, m_Count);
        public ReadOnlySpan<TItem2> Items2AsSpan() => m_Items2.AsSpan(0, m_Count);

        public ArraySegment<TItem1> Items1AsSegment() => new ArraySegment<TItem1>(m_Items1, 0, m_Count);
        public ArraySegment<TItem2> Items2AsSegment() => new ArraySegment<TItem2>(m_Items2, 0, m_Count);

        /// <summary>
        /// Copies the used slots into arrays rented from the given pools and reports the count.
        /// Rented arrays can be longer than count, so only the first count entries are meaningful.
        /// An empty list yields the shared empty arrays and rents nothing.
        /// </summary>
        public void Snapshot(ArrayPool<TItem1> items1Pool, ArrayPool<TItem2> items2Pool, out TItem1[] items1Snapshot, out TItem2[] items2Snapshot, out int count)
        {
            count = m_Count;
            var items1Buffer = m_Items1;
            var items2Buffer = m_Items2;

            if (count == 0)
            {
                items1Snapshot = Array.Empty<TItem1>();
                items2Snapshot = Array.Empty<TItem2>();
                return;
            }

            items1Snapshot = items1Pool.Rent(count);
            items2Snapshot = items2Pool.Rent(count);

            // If copying fails, both rented arrays go back to their pools cleared before the
            // exception is rethrown.
            try
            {
                Array.Copy(items1Buffer, items1Snapshot, count);
                Array.Copy(items2Buffer, items2Snapshot, count);
            }
            catch
            {
                items1Pool.Return(items1Snapshot, true);
                items2Pool.Return(items2Snapshot, true);
                throw;
            }
        }
    }
}
