/*
 * Wraps a System.Collections.Queue and also remembers the most recently enqueued object. Enqueue,
 * Dequeue, Peek, Count, enumeration and copying all delegate to the inner queue in first-in,
 * first-out order. YoungestItem lives in a separate field that only Enqueue sets. Dequeue discards
 * the removed item instead of returning it, so callers read it with Peek or OldestItem before
 * dequeuing.
 */
using System;
using System.Collections;

namespace RALROVO.EvaluationEngine
{
    public class RALROVOQueue : ICollection, ICloneable
    {
        private Queue   m_queue;
        private object  m_youngest;

        public object YoungestItem
        {
            get
            {
                return m_youngest;
            }
        }
        public object OldestItem
        {
            get
            {
                // Queue.Peek throws InvalidOperationException on an empty queue; Peek and Dequeue
                // below behave the same way.
                return m_queue.Peek();
            }
        }

        /// <summary>
        /// capacity is only the inner queue's initial size; the queue grows past it as needed.
        /// </summary>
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

        public void Enqueue(Object obj)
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
        // Obecne Queue metody pro ICollection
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
        public IEnumerator GetEnumerator()
        {
            return m_queue.GetEnumerator();
        }
        // Obecne Queue metody pro ICloneable
        public object Clone()
        {
            // Returns a plain Queue copy, not an RALROVOQueue, so YoungestItem is lost.
            return m_queue.Clone();
        }
    }
}
