/*
 * Mirrors a wrapped collection into an outer list a piece at a time. Each incoming change is split
 * into one-item Add or Remove events, which are replayed on the current thread's dispatcher at
 * Background priority in slices of about 50 ms, so a large change does not block the thread. Each
 * replayed event updates the outer collection and is then raised through the base class. A counter
 * of batches still in flight drives IsUpdated, which turns false when a batch starts and true once
 * the last pending batch is done.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;

namespace RALROVO.Core.Collections
{
    /// <summary>
    /// the class provides slightly different behavior from ObservableCollectionWrapper.<br />
    /// the difference lies in the way the wrapped collection changes are propagated.
    /// the wrapped collection changes are splitted by single items, and changes are propagated asynchronously,
    /// that provide more fluent behaivour and the ability to cancel changes processing  
    /// </summary>
    public class ObservableCollectionDefferedWrapper<T> : ObservableCollectionWrapper<T>
    {
        private bool m_IsUpdated;
        /// <summary>
        /// Number of split batches that have been posted but not yet fully replayed; several
        /// batches can overlap when changes arrive faster than they drain.
        /// </summary>
        private int m_UpdatingCounter;

        /// <summary>
        /// the flag is equal to false when any change in warpped exists, but not propagated in <br />
        /// aggregator. flags becomes true when all changes were processed. 
        /// </summary>
        public bool IsUpdated
        {
            get { return m_IsUpdated; }
            private set
            {
                m_IsUpdated = value;
                OnPropertyChanged(this, new PropertyChangedEventArgs("IsUpdated"));
            }
        }

        /// <summary>
        /// The base receives factories that hand the wrapped collection's change events to
        /// DelayedCollectionChanged instead of applying them at once, and hand its property changes
        /// to OnPropertyChanged.
        /// </summary>
        public ObservableCollectionDefferedWrapper()
            : base(new EnumerableToListAdapter<T>() { Wrapped = new ObservableCollectionImpl<T>() },
            new EnumerableToListAdapter<T>(),
            x => new NotifyCollectionChangedEventHandler(((ObservableCollectionDefferedWrapper<T>)x).DelayedCollectionChanged),
            x => new PropertyChangedEventHandler(((ObservableCollectionDefferedWrapper<T>)x).OnPropertyChanged))
        {

        }

        private void DelayedCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // ToList takes all split events at once, so a Reset reads this list and Wrapped as
            // they are when the change arrives, not when the slices later run.
            var enumer = SplitChangedEvent(sender, args).ToList().GetEnumerator();
            if (!enumer.MoveNext())
                return;

            ++m_UpdatingCounter;
            IsUpdated = false;
            // Assigned null first so the lambda below can refer to itself through postdel and
            // repost the same enumerator.
            Action<IEnumerator<NotifyCollectionChangedEventArgs>> delayedHandler = null;
            SendOrPostCallback postdel = x => delayedHandler((IEnumerator<NotifyCollectionChangedEventArgs>)x);

            delayedHandler = state =>
            {
                var start = DateTime.UtcNow;
                // The current event is always replayed before the clock is checked, so each slice
                // makes progress; the loop stops once 50 ms have passed or the events run out.
                do
                {
                    this.OnCollectionChanged(sender, state.Current);
                }
                while (DateTime.UtcNow - start <= TimeSpan.FromMilliseconds(50) && state.MoveNext());

                // If the loop stopped on time, Current was already replayed and MoveNext advances
                // to the next unreplayed event; if it stopped because the events ran out, this
                // call returns false as well and the batch ends.
                if (state.MoveNext())
                    Dispatcher.CurrentDispatcher.BeginInvoke(postdel, DispatcherPriority.Background, state);
                else
                {
                    --m_UpdatingCounter;
                    state.Dispose();
                    // Only the last of several overlapping batches sets IsUpdated back to true.
                    if (m_UpdatingCounter == 0)
                        IsUpdated = true;
                }
            };


            // on enumerating thread provide
            Dispatcher.CurrentDispatcher.BeginInvoke(postdel, DispatcherPriority.Background, enumer);
        }

        private IEnumerable<NotifyCollectionChangedEventArgs> SplitChangedEvent(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < args.NewItems.Count; i++)
                        yield return new NotifyCollectionChangedEventArgs(
                            args.Action,
                            new T[] { (T)args.NewItems[i] } );
                    break;

                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < args.OldItems.Count; i++)
                        yield return new NotifyCollectionChangedEventArgs(
                            args.Action,
                            new T[] { (T)args.OldItems[i] });                        
                    break;

                case NotifyCollectionChangedAction.Replace:
                    // remove all old items
                    for (int i = 0; i < args.OldItems.Count; i++)
                        yield return new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Remove,
                            new T[] { (T)args.OldItems[i] } );

                    for (int i = 0; i < args.NewItems.Count; i++)
                        yield return new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Add,
                            new T[] { (T)args.NewItems[i] });
                    break;

                case NotifyCollectionChangedAction.Reset:

                    // Reset becomes a Remove for each item currently in this list followed by an
                    // Add for each item in Wrapped; for example, a list holding 3 items reset to a
                    // wrapped collection of 2 items yields 5 events.
                    for (int i = 0; i < this.Count; i++)
                        yield return new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Remove,
                            new T[] { this[i] } );

                    if (Wrapped != null)
                        foreach (var v in Wrapped)
                            yield return new NotifyCollectionChangedEventArgs(
                                NotifyCollectionChangedAction.Add,
                                new T[] { v } );
                    break;
            }

            yield break;
        }

        /// <summary>
        /// Only Add and Remove touch OuterCollection, and these are the only actions
        /// SplitChangedEvent produces.
        /// </summary>
        protected override void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < args.NewItems.Count; i++)
                        OuterCollection.Add((T)args.NewItems[i]);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < args.OldItems.Count; i++)
                        OuterCollection.Remove((T)args.OldItems[i]);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    break;

                case NotifyCollectionChangedAction.Move:
                    break;

                case NotifyCollectionChangedAction.Reset:
                    break;
            }

            base.OnCollectionChanged(sender, args);
        }
    }
}
