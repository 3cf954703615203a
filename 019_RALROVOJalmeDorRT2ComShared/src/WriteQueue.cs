/*
 * Holds pending writes in first-in, first-out order, at most one per write element, under a lock
 * on the list. Add either replaces an element's queued entry in place, keeping its position but
 * taking the newest value, or appends a new entry; Dequeue removes the front entry.
 * m_DataToWritePresent tracks whether entries remain, and is volatile so it can be polled without
 * the lock.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    internal class WriteQueue<RGT, RGET, WET> where RGT : ReadGroup<RGET> where RGET : ReadElement where WET : WriteElement
    {
        private List<WriteQueueItem<RGT, RGET, WET>> m_Queue_ReqOwnLock;

        internal volatile bool m_DataToWritePresent = false;

        public WriteQueue()
        {
            m_Queue_ReqOwnLock = new List<WriteQueueItem<RGT, RGET, WET>>();
        }

        public void Add(WriteQueueItem<RGT, RGET, WET> item)
        {
            bool present = false;
            lock (m_Queue_ReqOwnLock)
            {
                for (int i = 0; i < m_Queue_ReqOwnLock.Count; i++)
                {
                    // Compares write elements by reference.
                    if (m_Queue_ReqOwnLock[i].WriteElement == item.WriteElement)
                    {
                        m_Queue_ReqOwnLock[i] = item;
                        present = true;
                        break;
                    }
                }
                if (!present)
                    m_Queue_ReqOwnLock.Add(item);
                m_DataToWritePresent = true;
            }
        }

        internal WriteQueueItem<RGT, RGET, WET> Dequeue()
        {
            lock (m_Queue_ReqOwnLock)
            {
                // Callers must dequeue only when entries remain; an empty queue throws
                // ArgumentException.
                if (m_Queue_ReqOwnLock.Count == 0)
                    throw new ArgumentException("No items in the queue.");
                WriteQueueItem<RGT, RGET, WET> wqi = m_Queue_ReqOwnLock[0];
                m_Queue_ReqOwnLock.RemoveAt(0);
                if (m_Queue_ReqOwnLock.Count == 0)
                    m_DataToWritePresent = false;
                return wqi;
            }
        }
    }
}
