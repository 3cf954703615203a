/*
 * First-in, first-out queue of request stamps that also remembers the last stamp added;
 * RequestCache uses it to trim old stamps and count recent ones.
 */
using System.Collections.Generic;
using System;

namespace RALROVO.WebServer.Protection
{
	internal class TimeQueue
	{
		readonly Queue<DateTime> m_Queue;
		/// <summary>
		/// Kept separately, so it still returns the last added stamp after Clear or OmitFirst has
		/// emptied the queue.
		/// </summary>
		DateTime m_LastStamp;

		public TimeQueue(DateTime stamp)
		{
			m_Queue = new Queue<DateTime>();
			m_Queue.Enqueue(stamp);
			m_LastStamp = stamp;
		}

		internal bool Any
		{
			get
			{
				return m_Queue.Count > 0;
			}
		}

		internal DateTime First
		{
			get
			{
				// Queue.Peek throws InvalidOperationException on an empty queue, so callers test
				// Any first.
				return m_Queue.Peek();
			}
		}

		internal DateTime Last
		{
			get
			{
				return m_LastStamp;
			}
		}

		internal void OmitFirst()
		{
			m_Queue.Dequeue();
		}

		internal void Clear()
		{
			m_Queue.Clear();
		}

		internal int Add(DateTime stamp)
		{
			m_Queue.Enqueue(stamp);
			m_LastStamp = stamp;
			return m_Queue.Count;
		}
	}
}
