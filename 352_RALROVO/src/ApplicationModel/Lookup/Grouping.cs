/*
 * Presents the objects under one key as a single observable sequence built from the sequences in
 * Sequence. A change of Sequence re-subscribes to each distinct non-null member. Any change of the
 * list or of a member rebuilds the flattened contents, compares them with the last snapshot and
 * raises the difference. Readers enumerate that snapshot, which is replaced rather than mutated,
 * under a lock shared with the rebuild.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using RALROVO.Core.Collections;

namespace RALROVO.ApplicationModel.Lookup
{
    /// <summary>
    /// The objects of one lookup key: the concatenation of the sequences in Sequence (one per
    /// lookup that holds the key). Every change of Sequence or of a sequence in it is raised as
    /// the items removed and the items added, never as a reset.
    /// </summary>
    public sealed class Grouping : IGrouping<string, object>, IObservableEnumerable<object>
    {
        /// <summary>
        /// The concatenation follows the order of this list; a sequence placed here twice
        /// contributes its items twice but is hooked only once.
        /// </summary>
        private readonly ObservableCollectionImpl<IObservableEnumerable<object>> m_Sequence = new ObservableCollectionImpl<IObservableEnumerable<object>>();
        private readonly List<IObservableEnumerable<object>> m_Hooked = new List<IObservableEnumerable<object>>();
        private List<object> m_Snapshot = new List<object>();
        private readonly object m_Lock = new object();

        public Grouping(string key)
        {
            Key = key;
            m_Sequence.CollectionChanged += Sequence_CollectionChanged;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public string Key { get; private set; }

        public IObservableList<IObservableEnumerable<object>> Sequence
        {
            get { return m_Sequence; }
        }

        private void Sequence_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            lock (m_Lock)
            {
                // Unhook every member first, then hook each distinct non-null member once, so a
                // member that is listed twice or moved never gets a second handler.
                foreach (var item in m_Hooked)
                    item.CollectionChanged -= Item_CollectionChanged;
                m_Hooked.Clear();
                foreach (var item in m_Sequence.Where(x => x != null).Distinct())
                {
                    item.CollectionChanged += Item_CollectionChanged;
                    m_Hooked.Add(item);
                }
            }
            RaiseDifference();
        }

        private void Item_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaiseDifference();
        }

        private void RaiseDifference()
        {
            List<object> removed;
            List<object> added;
            lock (m_Lock)
            {
                // Null members are skipped.
                var current = m_Sequence.Where(x => x != null).SelectMany(x => x).ToList();
                removed = new List<object>(m_Snapshot);
                added = new List<object>();
                // This is a multiset difference: each current item cancels one equal entry of the
                // old snapshot. E.g. old [a, b, b] and current [b, c]: b cancels one b and c is
                // new, so removed is [a, b] and added is [c].
                foreach (var item in current)
                {
                    if (!removed.Remove(item))
                        added.Add(item);
                }
                m_Snapshot = current;
            }

            // The events are raised outside the lock, removals before additions; when nothing
            // differs, nothing is raised.
            var handler = CollectionChanged;
            if (handler == null)
                return;
            if (removed.Count > 0)
                handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed));
            if (added.Count > 0)
                handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added));
        }

        public IEnumerator<object> GetEnumerator()
        {
            List<object> snapshot;
            lock (m_Lock)
            {
                // m_Snapshot is never changed after it is assigned, so this enumerator stays valid
                // while a later change swaps in a new list.
                snapshot = m_Snapshot;
            }
            return snapshot.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return Key;
        }
    }
}
