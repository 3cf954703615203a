/*
 * Keeps items in list order. Adding at the end can optionally skip items already present, and
 * removing an item takes out every copy.
 */
using System;
using System.Collections.Generic;


namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
	internal class UpdateQueue<T>
	{
		private List<T> m_Queue;


		public UpdateQueue(int capacity)
		{
			m_Queue = new List<T>(capacity);
		}


		public void AddToEnd(T item, bool addEvenIfExists)
		{
			if (!addEvenIfExists && m_Queue.Contains(item))
			{
				return;
			}

			m_Queue.Add(item);
		}


		public void InsertAtPosition(int index, T item)
		{
			m_Queue.Insert(index, item);
		}


		public void RemoveFromPosition(int index)
		{
			m_Queue.RemoveAt(index);
		}


		public void RemoveItem(T item)
		{
			// Removes all occurrences: for [a, b, a], RemoveItem(a) leaves [b].
			while (m_Queue.Contains(item))
			{
				m_Queue.Remove(item);
			}
		}


		public int Count
		{
			get
			{
				return m_Queue.Count;
			}
		}


		public T this[int index]
		{
			get
			{
				return m_Queue[index];
			}
		}
	}
}
