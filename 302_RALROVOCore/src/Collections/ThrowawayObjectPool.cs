using System;
using System.Collections.Concurrent;
using System.Threading;

namespace RALROVO.Core.Collections
{
	/// <summary>
	/// A bounded pool of reusable objects: Get takes a pooled one or creates a new one, Return
	/// resets an object and keeps it while the pool has room, else throws it away.
	/// </summary>
	public class ThrowawayObjectPool<T> where T : class
	{
		private readonly ConcurrentBag<T> m_Items = new ConcurrentBag<T>();
		private readonly int m_MaxCount;
		private readonly Func<T> m_Create;
		private readonly Action<T> m_Reset;
		private readonly Action<T> m_ThrowAway;
		private int m_Count;

		/// <summary>
		/// throwAway (419's per-model lock pool disposes its locks) gets each returned
		/// object the full pool does not keep.
		/// </summary>
		public ThrowawayObjectPool(int maxCount, Func<T> create, Action<T> reset = null, Action<T> throwAway = null)
		{
			m_MaxCount = maxCount;
			m_Create = create ?? throw new ArgumentNullException(nameof(create));
			m_Reset = reset;
			m_ThrowAway = throwAway;
		}

		public T Get()
		{
			if (m_Items.TryTake(out var item))
			{
				Interlocked.Decrement(ref m_Count);
				return item;
			}
			return m_Create();
		}

		public void Return(T item)
		{
			if (item == null)
				return;
			m_Reset?.Invoke(item);
			if (Interlocked.Increment(ref m_Count) <= m_MaxCount)
				m_Items.Add(item);
			else
			{
				Interlocked.Decrement(ref m_Count);
				m_ThrowAway?.Invoke(item);
			}
		}
	}
}
