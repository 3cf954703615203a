/*
 * Buffers WorkItems in a normal and a priority FIFO queue per queue index, each guarded by a lock
 * on the queue object itself. Producers enqueue through AddWorkItem, optionally registering a
 * DataStorageCallbackSynchronization under a fresh Id stored in the item's CallbackParams.
 * Consumers drain the queues with GetWorkItems and poll them with QueueEmpty, while
 * CanAcceptRecords and WaitForQueues let callers hold back or wait for draining. Storage responses
 * arrive through the IDataStorageCallback methods, which fire and remove the matching callback and
 * time out stale registrations under the register's lock.
 */
using RALROVO.Db.Server.DataStorage;
using RALROVO.Db.Server.Shared;
using System;
using System.Collections.Generic;
using System.Threading;

namespace RALROVO.Db.Server.Engine
{
    /// <summary>
    /// Holds work items, normal priority /or/ high priority.
    /// Sets the stage before the DataStorageUnit can pick-up the items.
    /// </summary>
    internal class WorkDistributionUnit : IDataStorageCallback
    {
        /// <summary>
        /// Read once per process from application settings; CanAcceptRecords compares the normal
        /// queues' length against it.
        /// </summary>
        private static readonly int m_MaxDistributionQueueLength = RALROVO.Core.Configuration.AppSettingsGetter.GetInt32("MaxDistributionQueueLength", 15000, 10000, 250000);
        /// <summary>
        /// A single shared exception instance is handed to every timed-out callback.
        /// </summary>
        private static readonly Exception m_OperationCancelledForTimeout = new TimeoutException("Operation cancelled for timeout.");
        /// <summary>
        /// With one queue, every loop over queue indexes covers only index 0.
        /// </summary>
        private const int MaxQueues = 1;

        /// <summary>
        /// Pending callbacks keyed by CallbackParams.Id; every access is made under a lock on this
        /// dictionary.
        /// </summary>
        private Dictionary<string, DataStorageCallbackSynchronization> m_CallbackRegister;
        private Queue<WorkItem>[] m_WorkQueues;
        private Queue<WorkItem>[] m_PriorityQueues;

        /// <summary>
        /// Sets up a new instance.
        /// </summary>
        internal WorkDistributionUnit()
        {
            m_WorkQueues = new Queue<WorkItem>[MaxQueues];
            m_PriorityQueues = new Queue<WorkItem>[MaxQueues];
            m_CallbackRegister = new Dictionary<string, DataStorageCallbackSynchronization>();

            for (int i = 0; i < MaxQueues; i++)
            {
                m_WorkQueues[i] = new Queue<WorkItem>(1000);
                m_PriorityQueues[i] = new Queue<WorkItem>(10);
            }
        }

        /// <summary>
        /// Passes a bunch of WorksItems to the standard work queue.
        /// </summary>
        internal void AddWorkItems(IEnumerable<WorkItem> items, bool priorityQueue)
        {
            foreach (WorkItem item in items)
            {
                AddWorkItem(item, priorityQueue);
            }
        }

        /// <summary>
        /// Passes the WorkItem to the standard work queue.
        /// </summary>
        /// <param name="item">Work Item to pass to the distributor.</param>
        internal void AddWorkItem(WorkItem item, bool priorityQueue, DataStorageCallbackSynchronization callbackSynchronization)
        {
            // Add callback params and remember.

            CallbackParams cp = item.CallbackParams ?? new CallbackParams();
            // A fresh Id replaces any Id already in the item's CallbackParams. Registration
            // happens before enqueueing, so a response cannot arrive for an Id that is not yet in
            // the register.
            cp.Id = Guid.NewGuid().ToString();
            item.CallbackParams = cp;

            lock (m_CallbackRegister)
            {
                m_CallbackRegister.Add(cp.Id, callbackSynchronization);
            }

            AddWorkItem(item, priorityQueue);
        }

        /// <summary>
        /// Passes the WorkItem to the standard work queue.
        /// </summary>
        /// <param name="item">Work Item to pass to the distributor.</param>
        internal void AddWorkItem(WorkItem item, bool priorityQueue)
        {
            // CalculateQueueIndex returns 0 for every item, so all work lands in queue 0.
            int queueIndex = CalculateQueueIndex(item);

            if (priorityQueue)
            {
                lock (m_PriorityQueues[queueIndex])
                {
                    m_PriorityQueues[queueIndex].Enqueue(item);
                }
            }
            else
            {
                lock (m_WorkQueues[queueIndex])
                {
                    m_WorkQueues[queueIndex].Enqueue(item);
                }
            }
        }

        private int CalculateQueueIndex(WorkItem item)
        {
            return 0;
        }

        /// <summary>
        /// Pulls work items from the distributor in FIFO sequence.
        /// </summary>
        /// <param name="priorityQueue">Whether or not to take from the priority queue.</param>
        /// <param name="queueId">The queue id.</param>
        /// <param name="valuesToFill">List to hold returned values.</param>
        /// <param name="countLimit">Maximum number of records.</param>
        internal void GetWorkItems(bool priorityQueue, int queueId, List<WorkItem> valuesToFill, int countLimit)
        {
            if (valuesToFill == null)
                throw new ArgumentNullException("valuesToFill");

            // Both arrays have MaxQueues entries, so this bound also holds for the priority queue.
            if (queueId < 0 || queueId >= m_WorkQueues.Length)
                throw new ArgumentException("queueId");

            Queue<WorkItem> q;
            if (priorityQueue)
            {
                q = m_PriorityQueues[queueId];
            }
            else
            {
                q = m_WorkQueues[queueId];
            }

            lock (q)
            {
                // A countLimit of zero or less takes nothing. Items are appended to valuesToFill
                // without clearing it, and holding the lock keeps the batch in FIFO order while
                // other threads add items.
                while (countLimit-- > 0 && q.Count > 0)
                {
                    valuesToFill.Add(q.Dequeue());
                }
            }
        }

        /// <summary>
        /// Waits until all work queues are empty.
        /// </summary>
        internal void WaitForQueues()
        {
            // Polls every 10 ms until one pass finds all queues empty. An empty queue only means
            // the items were taken, not that they were processed, and the sleep runs on the last
            // pass too.
            bool loop;
            do
            {
                loop = false;
                for (int i = 0; i < MaxQueues; i++)
                {
                    lock(m_PriorityQueues[i])
                    {
                        if (m_PriorityQueues[i].Count > 0)
                            loop = true;
                    }

                    lock (m_WorkQueues[i])
                    {
                        if (m_WorkQueues[i].Count > 0)
                            loop = true;
                    }
                }

                Thread.Sleep(10);

            } while (loop);
        }


        /// <summary>
        /// Only the normal queues are counted. With a limit of 15000 and a recordCount of 500, max
        /// is 14500, so a queue holding 14501 items refuses and one holding 14500 accepts.
        /// </summary>
        internal bool CanAcceptRecords(int recordCount)
        {
            int max = m_MaxDistributionQueueLength - recordCount;

            for (int i = 0; i < MaxQueues; i++)
            {
                lock (m_WorkQueues[i])
                {
                    if (m_WorkQueues[i].Count > max)
                        return false;
                }
            }

            return true;
        }

        internal bool QueueEmpty(bool priorityQueue, int queueId)
        {
            Queue<WorkItem> q;
            if (priorityQueue)
            {
                q = m_PriorityQueues[queueId];
            }
            else
            {
                q = m_WorkQueues[queueId];
            }

            // The result is a snapshot taken under the queue's lock and can change as soon as the
            // lock is released.
            lock (q)
            {
                return q.Count == 0;
            }
        }


        #region IDataStorageCallback implementation

        public void GetDataResponse(string callbackId, IEnumerable<StoredValue> values, bool moreDataAvailable, Exception error)
        {
            // Each response type funnels into DataResponse; this one passes moreDataAvailable as
            // the second argument, while the other two pass null.
            DataResponse(callbackId, values, moreDataAvailable, error);
        }

        public void GetParticularDataResponse(string callbackId, Dictionary<string, IList<StoredValue>> values, Exception error)
        {
            DataResponse(callbackId, values, null, error);
        }

        public void GetVariableStatsResponse(string callbackId, IEnumerable<VariableStatistics> values, Exception error)
        {
            DataResponse(callbackId, values, null, error);
        }

        private void DataResponse(string callbackId, object result, object parm1, Exception error)
        {
            lock (m_CallbackRegister)
            {
                DataStorageCallbackSynchronization dscs;
                // Unknown or already removed Ids are ignored, which covers a response that arrives
                // after its registration timed out; the callback runs while the register lock is
                // held.
                if (m_CallbackRegister.TryGetValue(callbackId, out dscs))
                {
                    dscs.DoCallback(result, parm1, error);
                    m_CallbackRegister.Remove(callbackId);
                }

                // Expired registrations are swept on every response, so a timeout is noticed only
                // when some response arrives.
                RemoveExpiredCallbacks_ReqCallBackRegisterLock(DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Callers must hold the m_CallbackRegister lock. Keys are collected first and removed
        /// after the loop because a Dictionary cannot be modified while it is being enumerated; an
        /// entry whose Expiration equals utcNow counts as expired.
        /// </summary>
        private void RemoveExpiredCallbacks_ReqCallBackRegisterLock(DateTime utcNow)
        {
            List<string> removed = null;

            foreach (var kvp in m_CallbackRegister)
            {
                if (kvp.Value.Expiration <= utcNow)
                {
                    if (removed == null)
                        removed = new List<string>();

                    removed.Add(kvp.Key);

                    // Signal the consumers of the expiration.
                    kvp.Value.DoCallback(null, null, m_OperationCancelledForTimeout);
                }
            }

            if (removed!=null)
            {
                for (int i = 0; i < removed.Count; i++)
                {
                    m_CallbackRegister.Remove(removed[i]);
                }
            }
        }

        #endregion
    }
}
