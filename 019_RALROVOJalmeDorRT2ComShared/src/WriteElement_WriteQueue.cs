/*
 * Carries pending device writes from callers to the driver's read loop. QueueWriteElement adds
 * items, and the loop dequeues one item per cycle after its read. The volatile flag lets the loop
 * check for work without touching the queue.
 */
using System;
using System.Collections.Concurrent;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    public class WriteQueueItem<RGT, RGET, WET>
        where RGT : ReadGroup<RGET>
        where RGET : ReadElement
        where WET : WriteElement
    {
        public IConversionContext ConversionContext;
        public Device<RGT, RGET, WET> Device;
        public WET WriteElement;
        /// <summary>
        /// Set from DateTime.UtcNow at the moment the write is queued.
        /// </summary>
        public DateTime UtcTimestamp;
        public object Value;
    }

    internal class WriteQueue<RGT, RGET, WET>
        where RGT : ReadGroup<RGET>
        where RGET : ReadElement
        where WET : WriteElement
    {
        private ConcurrentQueue<WriteQueueItem<RGT, RGET, WET>> m_Queue;

        public WriteQueue()
        {
            this.m_Queue = new ConcurrentQueue<WriteQueueItem<RGT, RGET, WET>>();
            this.m_DataToWritePresent = false;
        }

        public void Add(WriteQueueItem<RGT, RGET, WET> item)
        {
            this.m_Queue.Enqueue(item);
            this.m_DataToWritePresent = true;
        }

        public WriteQueueItem<RGT, RGET, WET> Dequeue()
        {
            WriteQueueItem<RGT, RGET, WET> retVal = null;

            // On an empty queue the flag is cleared and null is returned. Otherwise the flag stays
            // raised while items remain.
            if (!this.m_Queue.TryDequeue(out retVal))
            {
                this.m_DataToWritePresent = false;
                return null;
            }
            else
            {
                this.m_DataToWritePresent = !this.m_Queue.IsEmpty;
            }

            return retVal;
        }

        public volatile bool m_DataToWritePresent;
    }
}
