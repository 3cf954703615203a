/*
 * An ObservableCollection that delivers change notifications to each subscriber on that
 * subscriber's own thread context. OnCollectionChanged walks the invocation list and sends each
 * handler through the Dispatcher of a DispatcherObject target, or through
 * ISynchronizeInvoke.Invoke for a target that implements it. Any other handler is called directly.
 * BindableCollectionWithDictionary adds a key-to-value dictionary that its keyed Add, Remove and
 * Clear keep beside the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;
using System.Threading;
using System.ComponentModel;

namespace RALROVO.DataModel.Collections {
    [Serializable()]
    public class BindableCollection<T> : ObservableCollection<T> {
        #region Constructor
        public BindableCollection() : base() { }
        public BindableCollection(List<T> list) : base(list) { }
        /// <summary>
        /// Items go into the inner list directly, so building from a sequence raises no
        /// CollectionChanged events; a null sequence throws ArgumentOutOfRangeException.
        /// </summary>
        public BindableCollection(IEnumerable<T> list) : base() {
            if (list == null)
                throw new ArgumentOutOfRangeException("The list parameter cannot be null.");

            foreach (T item in list)
                Items.Add(item);
        }
        #endregion

        #region CollectionChanged event

        /// <summary>
        /// Overriding the event gives this class its own delegate field, which OnCollectionChanged
        /// reads to choose a thread for each handler.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
            if (CollectionChanged != null) {
                // BlockReentrancy marks the collection busy while handlers run, and
                // Dispatcher.Invoke and ISynchronizeInvoke.Invoke both wait for the handler, so
                // every notification finishes before the changing method returns.
                using (BlockReentrancy()) {
                    Delegate[] delegates = CollectionChanged.GetInvocationList();
                    foreach (Delegate handler in delegates) {
                        var handler2 = (NotifyCollectionChangedEventHandler)handler;
                        // Static methods have a null Target and therefore fall through to the
                        // direct call.
                        DispatcherObject dispatcherObject = handler.Target as DispatcherObject;
                        ISynchronizeInvoke target = handler.Target as ISynchronizeInvoke;
                        if (dispatcherObject != null) {
                            dispatcherObject.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                               (ThreadStart)(() => handler2.Invoke(this, e)));
                        } else if (target != null) {
                            target.Invoke(handler, new object[] {
                                                       this,
                                                       e
                                                   });
                        } else {
                            handler2.Invoke(this, e);
                        }
                    }
                }
            }
        }

        #endregion
    }

    [Serializable()]
    public class BindableCollectionWithDictionary<TKey, TValue> : BindableCollection<TValue> {
        public Dictionary<TKey, TValue> Dictionary {
            get {
                return m_Dictionary;
            }
        }
        private Dictionary<TKey, TValue> m_Dictionary = new Dictionary<TKey, TValue>();

        public BindableCollectionWithDictionary()
            : base() {
        }
        public void Add(TKey key, TValue value) {
            using (BlockReentrancy()) {
                // The dictionary is updated first, so a duplicate key throws here before the list
                // changes and the two stay in step.
                m_Dictionary.Add(key, value);
                base.Add(value);
            }
        }
        public void Remove(TKey key) {
            using (BlockReentrancy()) {
                // A missing key throws KeyNotFoundException before anything is removed.
                // base.Remove drops the first equal value in the list, which may be a different
                // occurrence when the same value is stored under several keys.
                TValue value = m_Dictionary[key];
                m_Dictionary.Remove(key);
                base.Remove(value);
            }
        }
        /// <summary>
        /// Declared without override, so this Clear runs only when called through this type; a call
        /// through a base-typed reference clears the list alone.
        /// </summary>
        public void Clear() {
            using (BlockReentrancy()) {
                m_Dictionary.Clear();
                base.Clear();
            }
        }
        public bool ContainsKey(TKey key) {
            using (BlockReentrancy()) {
                return m_Dictionary.ContainsKey(key);
            }
        }
        public bool TryGetValue(TKey key, out TValue value) {
            using (BlockReentrancy()) {
                value = default(TValue);
                if (m_Dictionary.ContainsKey(key)) {
                    value = m_Dictionary[key];
                    return true;
                } else {
                    return false;
                }
            }
        }
        public TValue GetValue(TKey key) {
            using (BlockReentrancy()) {
                return m_Dictionary[key];
            }        }
    }
}
