using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace RALROVO.Core.Nt.Boxing
{
	public static class BoxingCache
	{
		/// <summary>
		/// Gets a boxed value from in the cache
		/// If the value hasn't already been boxed, it store a boxed copy in the cache
		/// If you give this a mutable type, it will return an older boxed copy,
		/// where the values may not match!
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="value"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static object GetBoxed<T>(T value) where T : unmanaged, IEquatable<T>
		{
			// This typeof comparison is resolved per instantiation, so bool always maps to one of
			// two shared boxes.
			if (typeof(T) == typeof(bool))
			{
				if (Unsafe.As<T, bool>(ref value))
				{
					return m_TrueBool;
				}
				return m_FalseBool;
			}
			return BoxingCache.BoxingWrapper<T>.Get(value);
		}

		private static readonly object m_TrueBool = (object)true;

		private static readonly object m_FalseBool = (object)false;

		/// <summary>
		/// Generic cache that holds boxed types
		/// </summary>
		/// <typeparam name="T"></typeparam>
		private static class BoxingWrapper<T> where T : unmanaged, IEquatable<T>
		{
			/// <summary>
			/// BufferMask must stay BufferLength minus one, and the length a power of two, for the
			/// masked index to cover every slot.
			/// </summary>
			private const int BufferLength = 8;

			private const int BufferMask = 7;

			private static readonly object m_BoxedZero;

			private static readonly object[] m_Buffer;

			private static int m_Index;

			public static object BoxedZero
			{
				get
				{
					return BoxingCache.BoxingWrapper<T>.m_BoxedZero;
				}
			}

			public static T Zero
			{
				get
				{
					return default(T);
				}
			}

			static BoxingWrapper()
			{
				BoxingCache.BoxingWrapper<T>.m_Buffer = new object[BufferLength];
				BoxingCache.BoxingWrapper<T>.m_BoxedZero = (object)default(T);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static object Get(T value)
			{
				object[] buffer = BoxingCache.BoxingWrapper<T>.m_Buffer;
				// Default values never enter the ring buffer; they always return the single boxed
				// zero.
				if (EqualityComparer<T>.Default.Equals(default(T), value))
				{
					return BoxingCache.BoxingWrapper<T>.m_BoxedZero;
				}
				int slotCount = buffer.Length;
				// Linear scan of at most 8 slots; empty slots are null and fail the type test.
				for (int i = 0; i < slotCount; i++)
				{
					object cached = buffer[i];
					if (cached is T)
					{
						T cachedValue = (T)cached;
						if (EqualityComparer<T>.Default.Equals(value, cachedValue))
						{
							return cached;
						}
					}
				}
				object result = value;
				// Interlocked keeps concurrent callers from sharing a slot; the newest box
				// overwrites the oldest, so a value can be boxed again after eviction.
				buffer[Interlocked.Increment(ref BoxingCache.BoxingWrapper<T>.m_Index) & 7] = result;
				return result;
			}
		}
	}
}
