using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using RALROVO.Core.Collections;

namespace RALROVO.ApplicationModel.Lookup
{
    /// <summary>
    /// A contract lookup: named sequences of objects (by contract key, e.g. "ICommandable",
    /// "ActiveDocument"), composable from child lookups. Subscribers are told of every change of
    /// a key's sequence; inside a transaction the changes are held back and merged until the
    /// outermost transaction ends.
    /// </summary>
    public abstract class LookupBase : ILookup<string, object>
    {
        private readonly object m_TransactionLock = new object();
        private readonly List<WeakReference> m_Subscriptions = new List<WeakReference>();
        private int m_Transaction;

        public event EventHandler<NotifyDictionaryChangedEventArgs<string, IEnumerable<object>>> ItemChanged;

        public abstract bool Contains(string key);

        public abstract int Count { get; }

        public abstract IEnumerable<object> this[string key] { get; }

        public abstract IEnumerator<IGrouping<string, object>> GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public abstract void SetValue(string key, object value);

        /// <summary>
        /// (371's alarm rows, 340's deploy rows): several values under the key at once (a sequence value).
        /// </summary>
        public void SetValue(string key, object first, object second, params object[] more)
        {
            SetValue(key, (object)new[] { first, second }.Concat(more).ToArray());
        }

        public abstract void AddChild(LookupBase child);

        public abstract void RemoveChild(LookupBase child);

        public abstract IEnumerable<string> CurrentKeySet { get; }

        /// <summary>The depth of open transactions (0 outside any).</summary>
        public int Transaction
        {
            get { return m_Transaction; }
        }

        public void StartTransaction()
        {
            lock (m_TransactionLock)
            {
                m_Transaction++;
            }
        }

        /// <summary>Ends a transaction; the outermost end raises the changes held back.</summary>
        public void StopTransaction()
        {
            CompositeSubscription[] pending = null;
            lock (m_TransactionLock)
            {
                if (m_Transaction == 0)
                    throw new InvalidOperationException("no lookup transaction is open");
                if (--m_Transaction == 0)
                {
                    m_Subscriptions.RemoveAll(x => !x.IsAlive);
                    pending = m_Subscriptions.Select(x => x.Target).OfType<CompositeSubscription>().ToArray();
                }
            }
            if (pending != null)
                foreach (var subscription in pending)
                    subscription.RaiseIfChanged();
        }

        protected void RaiseItemChanged(string key)
        {
            var handler = ItemChanged;
            if (handler != null)
                handler(this, new NotifyDictionaryChangedEventArgs<string, IEnumerable<object>>(key, false, null, true, this[key]));
        }

        /// <summary>
        /// Calls the action with the key's current sequence (as a reset) and on each of its
        /// changes, with the items of type T; the subscription lasts until it is disposed.
        /// </summary>
        public IDisposable Subscribe<T>(string key, Action<IEnumerable<T>, NotifyCollectionChangedEventArgs> action)
        {
            var source = this[key] as IObservableEnumerable<object>;
            if (source == null)
                throw new NotSupportedException("lookup key '" + key + "' is not observable");

            var composite = new CompositeSubscription(this, source);
            lock (m_TransactionLock)
            {
                m_Subscriptions.Add(new WeakReference(composite));
            }
            var subscription = new Subscription<T>(composite, action);
            CollectionChangedEventManager.AddListener(composite, subscription);
            action(composite.OfType<T>(), new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            return new SubscriptionHolder(subscription, composite);
        }

        public IDisposable Subscribe(string key, Action<IEnumerable<object>, NotifyCollectionChangedEventArgs> action)
        {
            return Subscribe<object>(key, action);
        }

        /// <summary>Keeps the weakly listening subscription alive until disposed.</summary>
        private sealed class SubscriptionHolder : IDisposable
        {
            private IDisposable m_Subscription;
            private object m_Source;

            public SubscriptionHolder(IDisposable subscription, object source)
            {
                m_Subscription = subscription;
                m_Source = source;
            }

            public void Dispose()
            {
                if (m_Subscription != null)
                    m_Subscription.Dispose();
                m_Subscription = null;
                m_Source = null;
            }
        }
    }
}
