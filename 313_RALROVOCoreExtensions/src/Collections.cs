/*
 * Extension helpers for collections and arrays. They cover bulk add and remove that return the
 * collection for chaining, and a paged slice of an array that reports the next offset. They also
 * provide key-based distinct and duplicate checks, element-wise equality of sequences, a ForEach
 * that reports the index and first/last position, and array copies with one item appended or
 * removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;


namespace RALROVO.Core.Extensions
{
	public static partial class Collections
	{
		public static ICollection<T> AddRange<T>(this ICollection<T> colls, IEnumerable<T> items)
		{
			foreach( var item in items )
			{
				colls.Add( item );
			}

			return colls;
		}

		public static ICollection<T> AddRange<T>(this ICollection<T> colls, params T[] items)
		{
			return colls.AddRange( (IEnumerable<T>)items );
		}

		public static IList AddRange(this IList colls, IEnumerable items)
		{
			foreach( var item in items )
			{
				colls.Add( item );
			}

			return colls;
		}

		/// <summary>
		/// Flattens mixed arguments into the collection. An IEnumerable&lt;T&gt; is added whole,
		/// and any other IEnumerable contributes only its elements of type T. A single T is added
		/// directly, and anything else is silently skipped.
		/// </summary>
		public static ICollection<T> AddRangeOfType<T>(this ICollection<T> colls, params object[] items)
		{
			foreach (var item in items)
			{
				if (item is IEnumerable<T>)
				{
					colls.AddRange( (IEnumerable<T>)item );
				}
				else if (item is IEnumerable)
				{
					foreach (var subitem in (IEnumerable)item)
					{
						if (subitem is T)
						{
							colls.Add( (T)subitem );
						}
					}
				}
				else if (item is T)
				{
					colls.Add( (T)item );
				}
			}

			return colls;
		}

		public static ICollection<T> RemoveRange<T>(this ICollection<T> colls, IEnumerable<T> items)
		{
			foreach( var item in items )
			{
				colls.Remove( item );
			}

			return colls;
		}

		public static ICollection<T> RemoveRange<T>(this ICollection<T> colls, params T[] items)
		{
			return colls.RemoveRange( (IEnumerable<T>)items );
		}

		public static IList RemoveRange(this IList colls, IEnumerable items)
		{
			foreach( var item in items )
			{
				colls.Remove( item );
			}

			return colls;
		}

		/// <summary>
		/// Returns up to count items starting at offset and sets nextOffset for the following page,
		/// or -1 when nothing remains. With length 10, offset 3 and count 4, it returns items 3..6
		/// and nextOffset is 7. With offset 8 and count 5, it returns items 8..9 and nextOffset is
		/// -1.
		/// </summary>
		public static T[] ExtractArray<T>(this T[] source, int offset, int count, out int nextOffset)
		{
			if( offset < 0 ) {
				throw new ArgumentOutOfRangeException("offset");
			}
			if( count <= 0 ) {
				throw new ArgumentOutOfRangeException("count");
			}

			// An exact end, such as offset 6 and count 4 on length 10, also yields -1, because no
			// items are left after this slice.
			if( (offset + count) >= source.Length ) {
				nextOffset = -1;
			} else {
				nextOffset = offset + count;
			}


			// An offset at or beyond the end returns an empty array rather than throwing.
			if( offset < source.Length ) {
				count = Math.Min(source.Length - offset, count);

				T[] result = new T[count];
				Array.Copy( source, offset, result, 0, count );

				return result;
			} else {
				return new T[0];
			}
		}	

		/// <summary>
		/// Lazily yields the first element for each distinct key, keeping the source order.
		/// HashSet.Add returns false for a key already seen.
		/// </summary>
		public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
		{
			var seenKeys = new HashSet<TKey>();
			foreach (TSource element in source)
			{
				if ( seenKeys.Add( keySelector(element) ) )
				{
					yield return element;
				}
			}
		}

		/// <summary>
		/// Null-aware equality: two nulls are equal, exactly one null is unequal, and otherwise
		/// IEquatable&lt;T&gt;.Equals decides.
		/// </summary>
		public static bool EqualsPair<T>(this T item1, T item2) where T : IEquatable<T>
		{
			if( item1 == null && item2 == null)
				return true;

			if( (item1 != null && item2 == null) || (item1 == null && item2 != null) ) {
				return false;
			}

			return item1.Equals( item2 );
		}

		/// <summary>
		/// Passes no key selector, so the two sequences are compared element by element in their
		/// enumeration order.
		/// </summary>
		public static bool EqualsUnsorted<T>(this IEnumerable<T> list, IEnumerable<T> other) where T : IEquatable<T>
		{
			return list.EqualsSorted( other, (Func<T, string>)null );
		}

		/// <summary>
		/// Sequences are equal when both are null, or when they have the same count and equal
		/// elements pairwise after ordering each one by keySelector. A null selector keeps the
		/// original order.
		/// </summary>
		public static bool EqualsSorted<T, Key>(this IEnumerable<T> list, IEnumerable<T> other, Func<T, Key> keySelector) where T : IEquatable<T>
		{
			if( list == null || other == null ) {
				return (list == other);
			}

			// Count() may enumerate each sequence, and ToArray below enumerates it again, so both
			// inputs must be safe to enumerate more than once.
			if( list.Count() != other.Count() ) {
				return false;
			}

			var lhs = (keySelector != null) ? list.OrderBy(keySelector).ToArray() : list.ToArray();
			var rhs = (keySelector != null) ? other.OrderBy(keySelector).ToArray() : other.ToArray();
				
			for( int i = 0 ; i < rhs.Length ; ++i ) {
				if( !lhs[i].EqualsPair( rhs[i] ) ) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// True as soon as any item's key repeats. With ignoreNullItems set, null items are skipped
		/// before keySelector is called, and a null list yields false.
		/// </summary>
		public static bool AreAnyDuplicates<T, Key>(this IEnumerable<T> list, Func<T, Key> keySelector, bool ignoreNullItems = true)
		{
			if( list == null )
				return false;

			HashSet<Key> hashset = new HashSet<Key>();

			// Any stops at the first repeat, so the remaining keys are never computed.
			return list.Any( item => {
				if( item == null && ignoreNullItems )
					return false;
				return !hashset.Add( keySelector(item) );
			});
		}

		public delegate void ElementAction<in T>(T element, ElementInfo info);

		public struct ElementInfo
		{
			public ElementInfo(int index, bool isFirst, bool isLast) : this()
			{
				Index = index;
				IsFirst = isFirst;
				IsLast = isLast;
			}

			public int Index { get; private set; }
			public bool IsFirst { get; private set; }
			public bool IsLast { get; private set; }
		}

		/// <summary>
		/// Invokes action for each element with its zero-based index and with flags for the first
		/// and last element.
		/// </summary>
		public static void ForEach<T>(this IEnumerable<T> elements, ElementAction<T> action)
		{
			var en = elements.GetEnumerator();

			bool isFirst = true;
			bool HasNext = en.MoveNext();
			int current = 0;

			for( ; HasNext ; ) {

				var currentItem = en.Current;

				// Reading one element ahead is what tells the action whether the current element
				// is the last one.
				HasNext = en.MoveNext();

				action( currentItem, new ElementInfo(current, isFirst, !HasNext) );

				isFirst = false;

				current++;
			}
		}

		/// <summary>
		/// Returns a new array one longer with newItem at the end; a null array becomes a
		/// one-element array.
		/// </summary>
		public static T[] AddToEnd<T>(this T[] array, T newItem)
		{
			if( array == null ) {
				return new[]{ newItem };
			}

			var newarray = new T[array.Length + 1];
			newarray[array.Length] = newItem;

			if( array.Length > 0 ) {
				System.Array.Copy(array, 0, newarray, 0, array.Length);
			}

			return newarray;
		}

        /// <summary>
        /// Returns a new array without the item at index. A null array or an out-of-range index
        /// throws ArgumentOutOfRangeException. For array {a,b,c} and index 1, the first copy takes
        /// a, the second takes c, and the result is {a,c}.
        /// </summary>
        public static T[] ExceptIndex<T>(this T[] array, int index)
        {
            if ( array == null || index < 0 || index >= array.Length )
            {
                throw new ArgumentOutOfRangeException();
            }

            T[] result = new T[array.Length-1];
            if ( index > 0 )
            {
                System.Array.Copy( array, 0, result, 0, index );
            }
            if ( index < (array.Length-1) )
            {
                System.Array.Copy( array, index+1, result, index, array.Length-(index+1) );
            }
            return result;
        }
    }
}
