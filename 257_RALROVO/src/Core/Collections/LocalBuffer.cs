using System;
using System.Collections.Generic;

namespace RALROVO.Core.Collections
{
    /// <summary>
    /// A growable list over an array the caller hands in (often a pooled one). It is a struct that is
    /// passed by ref; when it outgrows its array it moves to a larger one, which <see cref="Array"/>
    /// then gives back.
    /// </summary>
    public struct LocalBuffer<T>
    {
        public T[] Array;
        public int Count;

        public LocalBuffer(T[] array)
        {
            Array = array;
            Count = 0;
        }

        /// <summary>(369's namespace scope lookup): the items held, as a segment of the array.</summary>
        public ArraySegment<T> AsSegment() => new ArraySegment<T>(Array ?? global::System.Array.Empty<T>(), 0, Count);

        public void Init(T[] array, int count)
        {
            Array = array;
            Count = count;
        }

        public void EnsureCapacity(int capacity)
        {
            if (Array == null)
                Array = new T[Math.Max(capacity, 4)];
            else if (Array.Length < capacity)
                System.Array.Resize(ref Array, Math.Max(capacity, Array.Length * 2));
        }

        public void Add(T item)
        {
            EnsureCapacity(Count + 1);
            Array[Count++] = item;
        }

        public void AddRange(ReadOnlySpan<T> items)
        {
            EnsureCapacity(Count + items.Length);
            items.CopyTo(new Span<T>(Array, Count, items.Length));
            Count += items.Length;
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item);
        }

        public void RemoveRange(int index, int count)
        {
            System.Array.Copy(Array, index + count, Array, index, Count - index - count);
            System.Array.Clear(Array, Count - count, count);
            Count -= count;
        }

        public void Reset()
        {
            if (Array != null)
                System.Array.Clear(Array, 0, Count);
            Count = 0;
        }

        public Span<T> Span() => Array == null ? default : new Span<T>(Array, 0, Count);

        public T[] ToArray() => Span().ToArray();
    }
}
