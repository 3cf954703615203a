/*
 * Buffers change notifications from a wrapped observable collection and replays them onto
 * OuterCollection later, on the dispatcher at Background priority. Each change is queued by
 * DelayedCollectionChanged, and a single posted callback drains the queue in time slices bounded
 * by MaxCallbackProcessingTime, so a burst of changes does not hold the UI thread in one go. When
 * IsDelaying is false, or ForceProcessQueue is called, the whole queue is applied at once.
 * m_QueueLocker guards the queue, the scheduling flag and both settings, and because Monitor is
 * reentrant the forced path can lock and then re-enter in ProcessQueueImpl.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using RALROVO.Core.Collections;

namespace RALROVO.SharkPLC.IDE.Views.FbdPropertyGrid
{
    public class ObservableCollectionDelayedChangesWrapper<T> : ObservableCollectionWrapper<T>
    {
        public bool IsDelaying
        {
            get { return m_IsDelaying; }
            // Taken under the lock so a change does not interleave with the IsDelaying check in
            // DelayedCollectionChanged.
            set
            {
                Monitor.Enter(m_QueueLocker);
                m_IsDelaying = value;
                Monitor.Exit(m_QueueLocker);
            }
        }
        public TimeSpan MaxCallbackProcessingTime
        {
            get { return m_MaxCallbackProcessingTime; }
            set
            {
                Monitor.Enter(m_QueueLocker);
                m_MaxCallbackProcessingTime = value;
                Monitor.Exit(m_QueueLocker);
            }
        }

        /// <summary>
        /// Delaying starts on, with a 40 ms budget per dispatcher callback.
        /// </summary>
        public ObservableCollectionDelayedChangesWrapper()
            : base(
                new EnumerableToListAdapter<T>(new ObservableCollectionImpl<T>()),
                new EnumerableToListAdapter<T>())
        {
            m_IsDelaying = true;
            m_DelayedArgsQueue = new Queue<NotifyCollectionChangedEventArgs>();
            m_MaxCallbackProcessingTime = TimeSpan.FromMilliseconds(40);
        }
        /// <summary>
        /// Collection changes from the wrapped collection are routed through the queue, while
        /// property changes go straight through.
        /// </summary>
        protected override void Attach(INotifyCollectionChanged wrapped)
        {
            wrapped.CollectionChanged += DelayedCollectionChanged;
        }
        protected override void Attach(INotifyPropertyChanged wrapped)
        {
            wrapped.PropertyChanged += OnPropertyChanged;
        }
        protected override void Detach(INotifyCollectionChanged wrapped)
        {
            wrapped.CollectionChanged -= DelayedCollectionChanged;
        }
        protected override void Detach(INotifyPropertyChanged wrapped)
        {
            wrapped.PropertyChanged -= OnPropertyChanged;
        }
        /// <summary>
        /// The args are queued even when not delaying, so an immediate flush still applies earlier
        /// queued changes first and keeps their order.
        /// </summary>
        void DelayedCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            try
            {
                Monitor.Enter(m_QueueLocker);
                m_DelayedArgsQueue.Enqueue(args);
                if (m_IsDelaying == false)
                {
                    ForceProcessQueue();
                }
                else if (m_QueueProcessingScheduled == false)
                {
                    m_QueueProcessingScheduled = true;
                    // CurrentDispatcher is the dispatcher of the thread raising the change, so the
                    // callback runs on that thread.
                    Dispatcher.CurrentDispatcher.BeginInvoke(
                        new SendOrPostCallback(ProcessQueueCallback), DispatcherPriority.Background, false);
                }
            }
            finally
            {
                Monitor.Exit(m_QueueLocker);
            }
        }
        /// <summary>
        /// Drains the whole queue now with no time limit; the outer lock makes the forced drain
        /// wait for, rather than skip past, a drain running on another thread.
        /// </summary>
        public void ForceProcessQueue()
        {
            try
            {
                Monitor.Enter(m_QueueLocker);
                ProcessQueueImpl(true);
            }
            finally
            {
                Monitor.Exit(m_QueueLocker);
            }
        }
        void ProcessQueueCallback(object state)
        {
            ProcessQueueImpl(false);
        }
        /// <summary>
        /// TryEnter does not block: if another thread holds the lock, the work is re-posted instead
        /// of waited for.
        /// </summary>
        void ProcessQueueImpl(bool forced)
        {
            bool processingNeeded = false;
            bool lockTaken = false;
            try
            {
                if (Monitor.TryEnter(m_QueueLocker))
                {
                    DateTime startTime = DateTime.UtcNow;
                    if (!forced)
                    {
                        // This is the scheduled callback running, so the flag is cleared to let a
                        // later change, or this method, schedule the next one.
                        m_QueueProcessingScheduled = false;
                    }
                    lockTaken = true;
                    if (m_DelayedArgsQueue.Count > 0)
                    {
                        while (m_DelayedArgsQueue.Count > 0)
                        {
                            var args = m_DelayedArgsQueue.Dequeue();
                            OnCollectionChanged(this, args);
                            // The time is checked after each change, so every slice applies at
                            // least one. Example: with a 40 ms budget and 15 ms per change, the
                            // loop stops after the third change (15, 30, 45 ms) and the rest wait
                            // for the next callback.
                            if (!forced && DateTime.UtcNow - startTime >= m_MaxCallbackProcessingTime)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    // A forced drain always empties the queue, so only a time-limited slice can
                    // leave work behind and need a follow-up callback.
                    processingNeeded = !forced && m_DelayedArgsQueue.Count > 0;
                    if (processingNeeded)
                    {
                        m_QueueProcessingScheduled = true;
                    }
                    Monitor.Exit(m_QueueLocker);
                }
                else
                {
                    processingNeeded = true;
                }
            }
            // Posted after the lock is released, so the callback is not queued while the lock is
            // still held.
            if (processingNeeded)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(
                    new SendOrPostCallback(ProcessQueueCallback), DispatcherPriority.Background, false);
            }
        }
        /// <summary>
        /// Mirrors each change onto OuterCollection by index, then calls the base, so base
        /// listeners see the outer list already updated.
        /// </summary>
        protected override void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Example: two new items at NewStartingIndex 2 are inserted at 2 and 3.
                    for (int i = 0; i < args.NewItems.Count; i++)
                    {
                        OuterCollection.Insert(i + args.NewStartingIndex,
                                               (T)args.NewItems[i]);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < args.OldItems.Count; i++)
                    {
                        // Every removal uses the same index because the items after it shift down
                        // by one each time.
                        OuterCollection.RemoveAt(args.OldStartingIndex);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    for (int i = 0; i < args.NewItems.Count; i++)
                    {
                        OuterCollection[args.NewStartingIndex + i] = (T)args.NewItems[i];
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    // A move is done as a removal at the old index followed by an insert at the
                    // new one.
                    for (int i = 0; i < args.OldItems.Count; i++)
                    {
                        OuterCollection.RemoveAt(args.OldStartingIndex);
                    }
                    for (int i = 0; i < args.NewItems.Count; i++)
                    {
                        OuterCollection.Insert(i + args.NewStartingIndex,
                                               (T)args.NewItems[i]);
                    }
                    break;
                // Reset rebuilds from the current wrapped contents, which already include the
                // changes still waiting in the queue, so those queued changes are dropped.
                case NotifyCollectionChangedAction.Reset:
                    // The queue is assigned only in the constructor body, after the base
                    // constructor has run, so it can still be null if this is reached earlier.
                    if (m_DelayedArgsQueue != null)
                    {
                        lock (m_QueueLocker)
                        {
                            m_DelayedArgsQueue.Clear();
                        }
                    }
                    OuterCollection.Clear();
                    if (Wrapped != null)
                    {
                        foreach (var item in Wrapped)
                        {
                            OuterCollection.Add(item);
                        }
                    }
                    break;
            }

            base.OnCollectionChanged(sender, args);
        }

        /// <summary>
        /// Guards the queue, both flags and the time budget.
        /// </summary>
        readonly object m_QueueLocker = new object();
        bool m_IsDelaying;
        Queue<NotifyCollectionChangedEventArgs> m_DelayedArgsQueue;
        bool m_QueueProcessingScheduled;
        TimeSpan m_MaxCallbackProcessingTime;
    }
}
