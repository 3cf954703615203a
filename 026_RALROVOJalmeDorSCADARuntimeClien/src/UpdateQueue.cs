/*
 * An ordered list of UpdaterItem objects backed by a synchronized ArrayList, so each single call
 * is thread-safe. Compound steps such as RemoveItem lock SyncRoot. Callers that enumerate should
 * also lock SyncRoot, because the enumerator itself is not synchronized.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.ClientUpdater
{
	using System;
	using System.Collections;

	using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

	public class UpdateQueue : IEnumerable
	{
		private ArrayList m_queue;

		public UpdateQueue(int capacity)
		{
			m_queue = ArrayList.Synchronized(new ArrayList(capacity));
		}

		public void AddToEnd(UpdaterItem item, bool add_even_if_exists)
		{
			// When add_even_if_exists is false, an item already present (by Equals) is not
			// appended again. When it is true, duplicates are allowed.
			if(!add_even_if_exists && m_queue.Contains(item)) return;
			m_queue.Add(item);
		}

		public void InsertAtPosition(int index, UpdaterItem item)
		{
			m_queue.Insert(index, item);
		}

		public void RemoveFromPosition(int index)
		{
			m_queue.RemoveAt(index);
		}

		public void RemoveItem(UpdaterItem item)
		{
			lock(m_queue.SyncRoot)
			{
				// Remove deletes only the first occurrence, so the loop repeats until every copy
				// is gone.
				while(m_queue.Contains(item))
					m_queue.Remove(item);				
			}
		}

		public int Count
		{
			get { return m_queue.Count; }
		}

		public UpdaterItem this[int index]
		{
			// Entries that are not UpdaterItem objects come back as null, and an out-of-range
			// index throws.
			get { return m_queue[index] as UpdaterItem; }
		}

		public object SyncRoot
		{
			get { return m_queue.SyncRoot; }
		}

		public IEnumerator GetEnumerator()
		{
			return m_queue.GetEnumerator();
		}
	}
}
