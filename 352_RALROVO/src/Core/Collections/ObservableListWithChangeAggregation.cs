/*
 * Lets a list hold back its change notifications during a transaction. Aggregate starts one, and
 * collection changes raised meanwhile are buffered. Disposing the returned handle merges the
 * buffer into a single event and raises it. AggregationBeginEndEvent reports true when a
 * transaction starts and false after the flush.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections;
using proj = RALROVO.Core.Utility;

namespace RALROVO.Core.Collections
{
    /// <summary>
    /// simple derivation of observable ist, implemented access for
    /// changes aggregation.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ObservableListWithChangeAggregation<T> : ObservableCollectionImpl<T>, IChangeAggregationSupport
    {
        private static readonly IList m_Empty = new object[] { };
        private readonly List<NotifyCollectionChangedEventArgs> Args = new List<NotifyCollectionChangedEventArgs>();
        IDisposable m_Transaction;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if(IsAggregating)
                Args.Add(e);
            else
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Any buffered Reset collapses everything to one Reset. Otherwise each item's adds and
        /// removes are counted and equal counts cancel; for example, add A, remove A, add B leaves
        /// only B, raised as a Replace with B as the new item and no old items.
        /// </summary>
        private void MergeAndCleanChanges()
        {
            if (Args.Count == 0)
                return;

            // get the actions that can be presented as itemset
            if (Args.Any(arg => arg.Action == NotifyCollectionChangedAction.Reset))
            {
                Args.Clear();
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                return;
            }

            // combine the changes to Add/Remove 
            var buffer = Args.SelectMany(x => (x.NewItems ?? m_Empty).OfType<object>().Select(y => Tuple.Create(y, false)).Concat(
                                            (x.OldItems ?? m_Empty).OfType<object>().Select(y => Tuple.Create(y, true))))
                             .GroupBy(item => item.Item1)
                             .Where(grouped => grouped.Count(i => i.Item2) != grouped.Count(i => !i.Item2))
                             .GroupBy(grouped => grouped.Count(i => i.Item2) > grouped.Count(i => !i.Item2));

            // Materialised once so the groups below are not recomputed; at most two groups exist,
            // keyed true for net removals and false for net additions.
            buffer = buffer.ToArray();

            if (!buffer.Any())
            {
                Args.Clear();
                return;
            }

            // Which group comes first depends on item order, so the Key decides which group is
            // added and which removed; a missing group becomes an empty list.
            var added = (buffer.First().Key ? buffer.ElementAtOrDefault(1) : buffer.First());
            var removed = (buffer.First().Key ? buffer.First() : buffer.ElementAtOrDefault(1));

            var merged = new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Replace,
                added != null ? added.Select(x => x.Key).ToArray() : m_Empty,
                removed != null ? removed.Select(x => x.Key).ToArray() : m_Empty);

            Args.Clear();

            // call onchanged directly
            OnCollectionChanged(merged);
        }

        public event Action<bool> AggregationBeginEndEvent;

        private void RaiseTransactionEvent(bool transactionStarted)
        {
            if (AggregationBeginEndEvent != null)
                AggregationBeginEndEvent(transactionStarted);
        }

        public bool IsAggregating { get { return m_Transaction != null; } }

        /// <summary>
        /// Transactions do not nest: a second call before the handle is disposed throws
        /// InvalidOperationException.
        /// </summary>
        public IDisposable Aggregate()
        {
            if (m_Transaction != null)
                throw new InvalidOperationException();

            m_Transaction = new proj.ActionDisposable(() =>
            {
                // Cleared before the flush so the merged event sees IsAggregating as false and
                // reaches the base instead of being buffered again.
                m_Transaction = null;
                // flush changes
                MergeAndCleanChanges();
                RaiseTransactionEvent(false);

            });

            RaiseTransactionEvent(true);
            return m_Transaction;
        }
    }    
}
