namespace RALROVO.Core.Multithreading
{
    #region .net

    using System;
    using System.Collections.Generic;
    using System.Threading;

    using RALROVO.Core.Time;

    #endregion

    /// <summary>
    ///    Specialized class that helps to execute user code on the queue of objects with repeated attempts.
    /// </summary>
    /// <typeparam name="T">
    ///    The type of the input data.
    /// </typeparam>
    public class ThreadRepeatedWorkerQueue<T>
    {
        private readonly Int32 m_MaxAttempts;
        private readonly TimeSpan m_FailPause;

        /// <summary>
        ///    Using reversed priority queue, so first item has always the highest time stamp
        /// </summary>
        private SortedList<DateTime, WorkItem> m_RevList;

        /// <summary>
        ///    0 - idle, 1 - processing
        /// </summary>
        private volatile Boolean m_Processing_ReqQueueLock;

        // --- User stuff ---
        private ProcessItemRepeatedDelegate m_ProcessItem;

        public Int32 Count
        {
            get
            {
                lock (m_RevList)
                {
                    return m_RevList.Count;
                }
            }
        }

        /// <summary>
        ///    Constructor of the class
        /// </summary>
        public ThreadRepeatedWorkerQueue(ProcessItemRepeatedDelegate processItem, Int32 maxAttempts, TimeSpan failPause)
        {
            if (processItem == null)
            {
                throw new ArgumentNullException(nameof(processItem));
            }
            // A single attempt is rejected; at least two are required, so the last-attempt flag is
            // false on the first call.
            if (maxAttempts <= 1) // MUST be greater then 1
            {
                throw new ArgumentOutOfRangeException(nameof(maxAttempts));
            }
            // A zero or negative pause is rejected, so a retried item always lands strictly later
            // than the moment it failed.
            if (failPause.Ticks <= 0) // MUST NOT be less then zero.
            {
                throw new ArgumentOutOfRangeException(nameof(failPause));
            }

            // Assign
            this.m_Processing_ReqQueueLock = false;
            this.m_ProcessItem = processItem;
            this.m_MaxAttempts = maxAttempts;
            this.m_FailPause = failPause;
            // The descending comparer keeps the earliest stamp at the last index, so Execute takes
            // the next due item with RemoveAt on the end instead of shifting the whole list.
            this.m_RevList = new SortedList<DateTime, WorkItem>(DateTimeDescComparer.Default);
        }

        /// <summary>
        ///    Add item into queue. This method never blocks calling thread
        /// </summary>
        private void AddToQueue_ReqQueueLock(WorkItem item)
        {
            while (true)
            {
                // Stamps are the sorted-list keys and must be unique, so a colliding stamp is
                // pushed one tick later until it finds a free slot; the item then runs at most a
                // tick after its intended time.
                if (!this.m_RevList.ContainsKey(item.StampUtc))
                {
                    this.m_RevList.Add(item.StampUtc, item);
                    break;
                }

                item.StampUtc = item.StampUtc.AddTicks(1);
            }
        }

        /// <summary>
        ///    This method adds object to the queue. Queue is swiftly locked in this method
        /// </summary>
        public void Add(T item)
        {
            lock (this.m_RevList)
            {
                // Item to store in the queue
                var queuedItem = new WorkItem(DateTime.UtcNow, item);

                // Insert at first place
                this.AddToQueue_ReqQueueLock(queuedItem);

                // Ensure processing is underway
                this.StartProcessing_ReqQueueLock();
            }
        }

        /// <summary>
        ///    This method add many objects into the queue
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            lock (this.m_RevList)
            {
                // One shared start stamp plus one tick per item keeps the range in the order it
                // was given, since items run oldest stamp first.
                var nowUtc = DateTime.UtcNow;
                foreach (var s in items)
                {
                    // Add item into queue
                    var wi = new WorkItem(nowUtc, s);
                    this.AddToQueue_ReqQueueLock(wi);

                    // Move clock a little bit ahead
                    nowUtc = nowUtc.AddTicks(1);
                }

                // Ensure processing is underway
                this.StartProcessing_ReqQueueLock();
            }
        }

        /// <summary>
        ///    Removes all items from the queue
        /// </summary>
        public void Clear()
        {
            lock (this.m_RevList)
            {
                this.m_RevList.Clear();
            }
        }

        /// <summary>
        ///    Trims the capacity of the queue to the number of pending items
        /// </summary>
        public void TrimExcess()
        {
            lock (this.m_RevList)
            {
                this.m_RevList.TrimExcess();
            }
        }

        /// <summary>
        ///    This method ensures that multiple processing threads are
        ///    not active at the same time.
        /// </summary>
        private void StartProcessing_ReqQueueLock()
        {
            // Called only while the list lock is held, so the check and the set of the flag cannot
            // interleave with another adder and at most one worker is queued.
            if (!this.m_Processing_ReqQueueLock)
            {
                this.m_Processing_ReqQueueLock = true;
                ThreadPool.QueueUserWorkItem(this.Execute);
            }
        }

        /// <summary>
        ///    Thread method
        /// </summary>
        private void Execute(Object state)
        {
            while (true)
            {
                // A default WorkItem has a null ExternalItem, which below means "nothing was due
                // yet".
                var workItem = new WorkItem();
                lock (this.m_RevList)
                {
                    if (this.m_RevList.Count > 0)
                    {
                        // The last index holds the earliest stamp because the list is sorted in
                        // descending order.
                        var index = this.m_RevList.Count - 1;
                        // Test if item matches time criteria
                        if (this.m_RevList.Values[index].StampUtc <= DateTime.UtcNow)
                        {
                            // Get Item
                            workItem = this.m_RevList.Values[index];
                            this.m_RevList.RemoveAt(index);
                        }
                    }
                    else
                    {
                        // Stop processing
                        this.m_Processing_ReqQueueLock = false;

                        // optimalize
                        this.m_RevList.TrimExcess();
                        break;
                    }
                }

                // Items still waiting on a retry pause keep the worker alive; it polls every 500
                // ms, so a retry can run up to half a second later than its pause.
                if (workItem.ExternalItem == null)
                {
                    // We are waiting for some item in the list. Try again in Half second.
                    Thread.Sleep(500);
                    continue;
                }

                // Process
                if (!this.m_ProcessItem.Invoke(workItem.Attempt == this.m_MaxAttempts, (T)workItem.ExternalItem))
                {
                    // handle attempt
                    if (workItem.Attempt < this.m_MaxAttempts)
                    {
                        // Lock
                        lock (this.m_RevList)
                        {
                            // Assign variables
                            workItem.Attempt += 1;
                            // The retry is stamped pause-from-now, so with a 5 s pause and 3
                            // attempts an item is tried at about 0 s, 5 s and 10 s plus processing
                            // time.
                            workItem.StampUtc = DateTime.UtcNow.Add(this.m_FailPause);

                            // Add to queue
                            this.AddToQueue_ReqQueueLock(workItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        ///    Repeated work item delegate. The implementor shall know of last attempt.
        /// </summary>
        /// <param name="lastAttempt">
        ///    'true' if this is the last attempt.
        /// </param>
        /// <param name="item">
        ///    The item to process.
        /// </param>
        public delegate Boolean ProcessItemRepeatedDelegate(Boolean lastAttempt, T item);

        /// <summary>
        ///    Structure that represent item in the queue
        /// </summary>
        private struct WorkItem
        {
            // Time in which is the item available to be processed from queue
            internal DateTime StampUtc;
            // Processing attempt
            internal Int32 Attempt;
            // Item to process
            internal Object ExternalItem;

            /// <summary>
            /// New items always start at attempt 1.
            /// </summary>
            internal WorkItem(DateTime stampUtc, T item)
            {
                this.StampUtc = stampUtc;
                this.Attempt = 1;
                this.ExternalItem = item;
            }
        }
    }
}
