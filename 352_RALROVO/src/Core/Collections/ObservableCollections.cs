/*
 * Provides the observable list types the application builds on. These are the observable
 * interfaces, an ObservableCollection that implements them, an adapter that gives any sequence a
 * list interface, a wrapper that re-raises the changes of a wrapped sequence, and a list that
 * reports added and removed items to callbacks. The out parameter of IObservableEnumerable lets a
 * sequence of a derived type stand where a sequence of object is expected.
 * ObservableCollectionWrapper reads and writes through an EnumerableToListAdapter and forwards the
 * wrapped sequence's collection and property events as its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace RALROVO.Core.Collections
{
    /// <summary>A sequence that announces its changes.</summary>
    public interface IObservableEnumerable<out T> : IEnumerable<T>, INotifyCollectionChanged
    {
    }

    /// <summary>A list that announces its changes.</summary>
    public interface IObservableList<T> : IObservableEnumerable<T>, IList<T>
    {
    }

    /// <summary>An observable collection that is an IObservableList.</summary>
    public class ObservableCollectionImpl<T> : ObservableCollection<T>, IObservableList<T>
    {
        public ObservableCollectionImpl() { }

        public ObservableCollectionImpl(IEnumerable<T> items) : base(items) { }
    }

    /// <summary>
    /// A list over any sequence: read by position (the sequence's own list when it is one), and
    /// changed through it when it is a list (a plain sequence is read-only).
    /// </summary>
    public class EnumerableToListAdapter<T> : IList<T>, IList, IEnumerableWrapper<T>
    {
        public EnumerableToListAdapter() { }

        public EnumerableToListAdapter(IEnumerable<T> wrapped) { Wrapped = wrapped; }

        public IEnumerable<T> Wrapped { get; set; }

        IEnumerable IEnumerableWrapper.Wrapped
        {
            get { return Wrapped; }
            set { Wrapped = (IEnumerable<T>)value; }
        }

        /// <summary>
        /// Null when the wrapped sequence is not a list; reads then fall back to enumerating it.
        /// </summary>
        private IList<T> List { get { return Wrapped as IList<T>; } }

        private IList<T> WritableList
        {
            get
            {
                var wrappedList = List;
                // Every write goes through here, so writing to a plain sequence, a null one or a
                // read-only list throws NotSupportedException before anything changes.
                if (wrappedList == null || wrappedList.IsReadOnly) throw new NotSupportedException("The wrapped sequence is read-only.");
                return wrappedList;
            }
        }

        /// <summary>
        /// A null Wrapped reads as empty.
        /// </summary>
        private IEnumerable<T> Items { get { return Wrapped ?? Enumerable.Empty<T>(); } }

        public T this[int index]
        {
            // Without a list, ElementAt walks the sequence up to the index on each call, and it
            // throws ArgumentOutOfRangeException for an index past the end.
            get { return List != null ? List[index] : Items.ElementAt(index); }
            set { WritableList[index] = value; }
        }

        /// <summary>
        /// Counting a plain sequence enumerates all of it on every call.
        /// </summary>
        public int Count { get { return List != null ? List.Count : Items.Count(); } }

        /// <summary>
        /// Also true when Wrapped is null.
        /// </summary>
        public bool IsReadOnly { get { return List == null || List.IsReadOnly; } }

        public void Add(T item) { WritableList.Add(item); }
        public void Clear() { WritableList.Clear(); }
        public bool Contains(T item) { return Items.Contains(item); }
        /// <summary>
        /// Copies into a temporary list first, so a plain sequence and a list are copied the same
        /// way.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex) { Items.ToList().CopyTo(array, arrayIndex); }
        public int IndexOf(T item) { return List != null ? List.IndexOf(item) : Items.ToList().IndexOf(item); }
        public void Insert(int index, T item) { WritableList.Insert(index, item); }
        public bool Remove(T item) { return WritableList.Remove(item); }
        public void RemoveAt(int index) { WritableList.RemoveAt(index); }
        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        object IList.this[int index] { get { return this[index]; } set { this[index] = (T)value; } }
        bool IList.IsFixedSize { get { return false; } }
        /// <summary>
        /// Reports Count - 1 as the new item's index, which is the position of an appended item.
        /// </summary>
        int IList.Add(object value) { Add((T)value); return Count - 1; }
        /// <summary>
        /// A value that is not T, including null, is reported as absent; IndexOf gives -1 and
        /// Remove ignores it.
        /// </summary>
        bool IList.Contains(object value) { return value is T && Contains((T)value); }
        int IList.IndexOf(object value) { return value is T ? IndexOf((T)value) : -1; }
        void IList.Insert(int index, object value) { Insert(index, (T)value); }
        void IList.Remove(object value) { if (value is T) Remove((T)value); }
        object ICollection.SyncRoot { get { return this; } }
        bool ICollection.IsSynchronized { get { return false; } }
        void ICollection.CopyTo(Array array, int index) { Items.Cast<object>().ToArray().CopyTo(array, index); }
    }

    /// <summary>
    /// An observable list over another sequence (Wrapped): it passes on the sequence's changes as its
    /// own. With a list of its own (the first constructor argument, OuterCollection) a derived
    /// wrapper keeps a copy that it updates as it passes changes on (later, or on another thread).
    /// </summary>
    public class ObservableCollectionWrapper<T> : IObservableList<T>, IList, IEnumerableWrapper<T>, INotifyPropertyChanged
    {
        /// <summary>
        /// The list that every read and write of this wrapper goes through; it is the same object
        /// as m_Source unless a separate view was passed in.
        /// </summary>
        private readonly EnumerableToListAdapter<T> m_View;
        /// <summary>
        /// Holds the wrapped sequence.
        /// </summary>
        private readonly EnumerableToListAdapter<T> m_Source;
        /// <summary>
        /// Created once in the constructor so that Detach removes exactly the delegate that Attach
        /// added.
        /// </summary>
        private readonly NotifyCollectionChangedEventHandler m_CollectionHandler;
        private readonly PropertyChangedEventHandler m_PropertyHandler;

        public ObservableCollectionWrapper() : this(null, new EnumerableToListAdapter<T>()) { }

        public ObservableCollectionWrapper(EnumerableToListAdapter<T> view, EnumerableToListAdapter<T> source)
            : this(view, source, null, null) { }

        /// <summary>
        /// Each factory is called once with this wrapper. The handler it returns replaces
        /// OnCollectionChanged or OnPropertyChanged as the one attached to the wrapped sequence,
        /// and the collection handler is also the one used for the reset.
        /// </summary>
        public ObservableCollectionWrapper(EnumerableToListAdapter<T> view, EnumerableToListAdapter<T> source,
            Func<object, NotifyCollectionChangedEventHandler> collectionChangedHandlerFactory,
            Func<object, PropertyChangedEventHandler> propertyChangedHandlerFactory)
        {
            // With no source, a fresh empty adapter is used; with no view, the wrapper reads and
            // writes the source directly.
            m_Source = source ?? new EnumerableToListAdapter<T>();
            m_View = view ?? m_Source;
            m_CollectionHandler = collectionChangedHandlerFactory != null ? collectionChangedHandlerFactory(this) : OnCollectionChanged;
            m_PropertyHandler = propertyChangedHandlerFactory != null ? propertyChangedHandlerFactory(this) : OnPropertyChanged;
        }

        public IEnumerable<T> Wrapped
        {
            get { return m_Source.Wrapped; }
            set
            {
                var old = m_Source.Wrapped;
                // Reference comparison: assigning the same instance again does nothing and raises
                // no reset.
                if (old == value) return;
                // Unsubscribe from the old sequence before the swap so its later changes stop
                // arriving, then subscribe to the new one.
                if (old is INotifyCollectionChanged) Detach((INotifyCollectionChanged)old);
                if (old is INotifyPropertyChanged) Detach((INotifyPropertyChanged)old);
                m_Source.Wrapped = value;
                if (value is INotifyCollectionChanged) Attach((INotifyCollectionChanged)value);
                if (value is INotifyPropertyChanged) Attach((INotifyPropertyChanged)value);
                // A reset is sent through the handler even when the new value is null, with the
                // new sequence as sender rather than this wrapper.
                m_CollectionHandler(value, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        IEnumerable IEnumerableWrapper.Wrapped
        {
            get { return Wrapped; }
            set { Wrapped = (IEnumerable<T>)value; }
        }

        /// <summary>
        /// The one-argument hooks pick the stored handlers. A derived class can override either
        /// level, as the weak-event wrapper does with the two-argument one.
        /// </summary>
        protected virtual void Attach(INotifyCollectionChanged wrapped) { Attach(wrapped, m_CollectionHandler); }
        protected virtual void Detach(INotifyCollectionChanged wrapped) { Detach(wrapped, m_CollectionHandler); }
        protected virtual void Attach(INotifyPropertyChanged wrapped) { wrapped.PropertyChanged += m_PropertyHandler; }
        protected virtual void Detach(INotifyPropertyChanged wrapped) { wrapped.PropertyChanged -= m_PropertyHandler; }
        protected virtual void Attach(INotifyCollectionChanged wrapped, NotifyCollectionChangedEventHandler handler) { wrapped.CollectionChanged += handler; }
        protected virtual void Detach(INotifyCollectionChanged wrapped, NotifyCollectionChangedEventHandler handler) { wrapped.CollectionChanged -= handler; }

        /// <summary>The list the wrapper shows (its own copy when one was given, else the wrapped sequence).</summary>
        protected EnumerableToListAdapter<T> OuterCollection { get { return m_View; } }

        /// <summary>The wrapped sequence as a list.</summary>
        protected EnumerableToListAdapter<T> InnerCollection { get { return m_Source; } }

        /// <summary>Passes a change of the wrapped sequence on; a wrapper with its own copy updates it first (override).</summary>
        protected virtual void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            var handler = CollectionChanged;
            if (handler != null) handler(this, args);
            // Count and Item[] are the property names that bindings watch for a collection's size
            // and indexer; they are raised after the collection event.
            OnPropertyChanged(this, new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(this, new PropertyChangedEventArgs("Item[]"));
        }

        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var handler = PropertyChanged;
            // Forwarded property changes carry this wrapper as sender.
            if (handler != null) handler(this, args);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Writes through the view throw NotSupportedException when it wraps a plain sequence or a
        /// read-only list.
        /// </summary>
        public T this[int index] { get { return m_View[index]; } set { m_View[index] = value; } }
        public int Count { get { return m_View.Count; } }
        public bool IsReadOnly { get { return m_View.IsReadOnly; } }
        public void Add(T item) { m_View.Add(item); }
        public void Clear() { m_View.Clear(); }
        public bool Contains(T item) { return m_View.Contains(item); }
        public void CopyTo(T[] array, int arrayIndex) { m_View.CopyTo(array, arrayIndex); }
        public int IndexOf(T item) { return m_View.IndexOf(item); }
        public void Insert(int index, T item) { m_View.Insert(index, item); }
        public bool Remove(T item) { return m_View.Remove(item); }
        public void RemoveAt(int index) { m_View.RemoveAt(index); }
        /// <summary>
        /// Enumerates a copy, so the caller may keep iterating while the wrapped collection
        /// changes.
        /// </summary>
        public IEnumerator<T> GetEnumerator() { return m_View.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        object IList.this[int index] { get { return this[index]; } set { this[index] = (T)value; } }
        bool IList.IsFixedSize { get { return false; } }
        int IList.Add(object value) { Add((T)value); return Count - 1; }
        bool IList.Contains(object value) { return value is T && Contains((T)value); }
        int IList.IndexOf(object value) { return value is T ? IndexOf((T)value) : -1; }
        void IList.Insert(int index, object value) { Insert(index, (T)value); }
        void IList.Remove(object value) { if (value is T) Remove((T)value); }
        object ICollection.SyncRoot { get { return this; } }
        bool ICollection.IsSynchronized { get { return false; } }
        void ICollection.CopyTo(Array array, int index) { m_View.Cast<object>().ToArray().CopyTo(array, index); }
    }
}

namespace RALROVO.Core.Collections
{
    /// <summary>A list over another list: items added or removed through it are told to the actions.</summary>
    public class CollectionWrapper<T> : IList<T>, IEnumerableWrapper<T>
    {
        /// <summary>
        /// Optional; a null action means no notification.
        /// </summary>
        public Action<T> AddedAction { get; set; }
        public Action<T> RemovedAction { get; set; }
        public IList<T> Wrapped { get; set; }

        IEnumerable<T> IEnumerableWrapper<T>.Wrapped { get { return Wrapped; } set { Wrapped = (IList<T>)value; } }
        IEnumerable IEnumerableWrapper.Wrapped { get { return Wrapped; } set { Wrapped = (IList<T>)value; } }

        private void Added(T item) { if (AddedAction != null) AddedAction(item); }
        private void Removed(T item) { if (RemovedAction != null) RemovedAction(item); }

        public T this[int index]
        {
            get { return Wrapped[index]; }
            set
            {
                // The actions run after the write: the old item is reported removed, then the new
                // one added, even when both are the same item.
                var old = Wrapped[index];
                Wrapped[index] = value;
                Removed(old);
                Added(value);
            }
        }

        public int Count { get { return Wrapped.Count; } }
        public bool IsReadOnly { get { return Wrapped.IsReadOnly; } }
        /// <summary>
        /// If the wrapped list's Add throws, no action is called.
        /// </summary>
        public void Add(T item) { Wrapped.Add(item); Added(item); }
        public void Insert(int index, T item) { Wrapped.Insert(index, item); Added(item); }
        /// <summary>
        /// Only an item that was actually removed is reported.
        /// </summary>
        public bool Remove(T item) { bool removed = Wrapped.Remove(item); if (removed) Removed(item); return removed; }
        /// <summary>
        /// The item is read before removing, since afterwards the index no longer refers to it.
        /// </summary>
        public void RemoveAt(int index) { var item = Wrapped[index]; Wrapped.RemoveAt(index); Removed(item); }
        /// <summary>
        /// Copies the items before clearing, then reports each one removed in list order.
        /// </summary>
        public void Clear() { var items = Wrapped.ToList(); Wrapped.Clear(); foreach (var item in items) Removed(item); }
        public bool Contains(T item) { return Wrapped.Contains(item); }
        public void CopyTo(T[] array, int arrayIndex) { Wrapped.CopyTo(array, arrayIndex); }
        public int IndexOf(T item) { return Wrapped.IndexOf(item); }
        public IEnumerator<T> GetEnumerator() { return Wrapped.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
