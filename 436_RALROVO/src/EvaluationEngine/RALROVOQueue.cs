/*
 * Wraps a System.Collections.Queue and also remembers the object most recently enqueued. Counting,
 * copying, enumeration and synchronization members pass straight to the inner queue, and Dequeue
 * discards the removed item instead of returning it.
 */
using System;
using System.Collections;

namespace RALROVO.EvaluationEngine
{
	public class RALROVOQueue : ICollection, ICloneable
	{
		/// <summary>
		/// Set only by Enqueue, so it is null before the first Enqueue. Dequeue and Clear leave it
		/// unchanged, so it can still name an object no longer in the queue.
		/// </summary>
		private object m_youngest;
  		private Queue m_queue;

		public object YoungestItem {get{return m_youngest;}}
		/// <summary>
		/// Like Peek, this throws InvalidOperationException when the queue is empty.
		/// </summary>
		public object OldestItem {get{return m_queue.Peek();}}

		public RALROVOQueue(int capacity)
		{
			m_queue = new Queue(capacity);
			m_youngest = null;
		}

		public RALROVOQueue()
		{
			m_queue = new Queue();
			m_youngest = null;
		}
		
		public void Enqueue(object obj)
		{
			m_queue.Enqueue(obj);
			m_youngest = obj;
		}

		public void Dequeue()
		{
			m_queue.Dequeue();
		}

		public void Clear()
		{
			m_queue.Clear();
		}

		public object Peek()
		{
			return m_queue.Peek();
		}
		#region ICollection Members

		public bool IsSynchronized
		{
			get
			{
				return m_queue.IsSynchronized;
			}
		}

		public int Count
		{
			get
			{
				return m_queue.Count;
			}
		}

		public void CopyTo(Array array, int index)
		{
			m_queue.CopyTo(array, index);
		}

		public object SyncRoot
		{
			get
			{
				return m_queue.SyncRoot;
			}
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return m_queue.GetEnumerator();
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// This returns a shallow System.Collections.Queue clone, not a RALROVOQueue, so the
		/// youngest-item tracking is lost.
		/// </summary>
		public object Clone()
		{
			return m_queue.Clone();
		}

		#endregion
	}
}//end namespace RALROVO.EvaluationEngine
