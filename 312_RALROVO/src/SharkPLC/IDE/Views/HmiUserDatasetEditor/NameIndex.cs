namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Utility;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Name lookups and collision checks over a set of registered views. Each view is
    /// subscribed to its Name changes, which re-index it.
    ///
    /// Entries are identified by reference, not equality.
    /// Names are compared with the invariant culture. Not thread-safe.
    /// </summary>
    /// <typeparam name="TView">The dataset-entry view type; must expose <see cref="INamedEntry.Name"/>.</typeparam>
    internal sealed class NameIndex<TView> : IDisposable
        where TView : class, INamedEntry
    {
        /// <summary>Reference equality.</summary>
        internal sealed class ReferenceComparer<T> : IEqualityComparer<T> where T : class
        {
            /// <summary>
            /// Compares by identity, so overridden Equals or GetHashCode on views cannot merge two
            /// distinct entries.
            /// </summary>
            public static readonly ReferenceComparer<T> Instance = new ReferenceComparer<T>();

            public bool Equals(T x, T y) => ReferenceEquals(x, y);

            public int GetHashCode(T obj) => RuntimeHelpers.GetHashCode(obj);
        }

        /// <summary>
        /// The name a view was indexed under is stored with it, because after a Name change the old
        /// key is still needed to find and remove its bucket.
        /// </summary>
        private sealed class Registration
        {
            public TView View;
            public IDisposable Subscription;
            public string IndexedName;
        }

        private readonly Dictionary<TView, Registration> m_ByView =
            new Dictionary<TView, Registration>(ReferenceComparer<TView>.Instance);

        private readonly Dictionary<string, List<Registration>> m_ByName =
            new Dictionary<string, List<Registration>>(StringComparer.InvariantCulture);

        private bool m_Disposed;

        /// <summary>
        /// Index the view by its current Name and subscribe Name changes, which re-index it.
        /// The subscription created by the caller's factory is held with the registration
        /// and disposed on deregistration. Idempotent.
        /// </summary>
        public void Register(TView view, Func<TView, IDisposable> subscriptionFactory)
        {
            ThrowIfDisposed();
            if (view == null)
                throw new ArgumentNullException(nameof(view));
            if (m_ByView.ContainsKey(view))
                return; /* idempotent */

            var reg = new Registration
            {
                View = view,
                IndexedName = Key(view.Name)
            };
            // Both the caller's subscription and the Name watcher are bundled, so Deregister and
            // Clear release them together.
            reg.Subscription = CompoundDisposable.Create(
                subscriptionFactory(view),
                view.AddPropertyChangedHandler(
                     _ => Reindex(reg),
                     nameof(INamedEntry.Name)));

            m_ByView.Add(view, reg);
            AddToNameIndex(reg);
        }

        /// <summary>Deindex and unsubscribe; false if the view was not registered.</summary>
        public bool Deregister(TView view)
        {
            if (view == null || !m_ByView.TryGetValue(view, out var reg))
                return false;
            m_ByView.Remove(view);
            reg.Subscription?.Dispose();
            RemoveFromNameIndex(reg);
            return true;
        }

        /// <summary>
        /// Drop every registration and dispose its subscriptions. Views stay alive and can
        /// be registered again.
        /// </summary>
        public void Clear()
        {
            foreach (var reg in m_ByView.Values)
                reg.Subscription?.Dispose();
            m_ByView.Clear();
            m_ByName.Clear();
        }

        /// <summary>Empty result when nothing carries that name (no exception). NEVER null.</summary>
        public IReadOnlyList<TView> GetByName(string name)
        {
            // Copies into a new array, so callers can keep the result while the index changes.
            if (!m_ByName.TryGetValue(Key(name), out var bucket) || bucket.Count == 0)
                return Array.Empty<TView>();
            var result = new TView[bucket.Count];
            for (int i = 0; i < bucket.Count; i++)
                result[i] = bucket[i].View;
            return result;
        }

        /// <summary>
        /// This can be exact without checking the count, because empty buckets are always removed.
        /// </summary>
        public bool ContainsName(string name) => m_ByName.ContainsKey(Key(name));

        /// <summary>True iff two or more registered views carry this name.</summary>
        public bool HasCollision(string name)
        {
            return m_ByName.TryGetValue(Key(name), out var bucket) && bucket.Count > 1;
        }

        /// <summary>
        /// True iff at least one OTHER registered view carries this name.
        /// </summary>
        public bool IsNameTakenByOther(TView self, string name)
        {
            // self may be null or unregistered; then any holder of the name counts as another
            // view.
            if (!m_ByName.TryGetValue(Key(name), out var bucket))
                return false;
            for (int i = 0; i < bucket.Count; i++)
            {
                if (!ReferenceEquals(bucket[i].View, self))
                    return true;
            }
            return false;
        }

        public void Dispose()
        {
            if (m_Disposed)
                return;
            m_Disposed = true;
            Clear();
        }

        private void AddToNameIndex(Registration reg)
        {
            if (!m_ByName.TryGetValue(reg.IndexedName, out var bucket))
                m_ByName[reg.IndexedName] = bucket = new List<Registration>(1);
            bucket.Add(reg);
        }

        private void RemoveFromNameIndex(Registration reg)
        {
            if (!m_ByName.TryGetValue(reg.IndexedName, out var bucket))
                return;
            bucket.Remove(reg);
            // Empty buckets are removed so that ContainsName stays true only for names that are
            // actually in use.
            if (bucket.Count == 0)
                m_ByName.Remove(reg.IndexedName);
        }

        private void Reindex(Registration reg)
        {
            var newName = Key(reg.View.Name);
            // Names that are equal under the index comparer keep their bucket, which avoids
            // needless churn.
            if (m_ByName.Comparer.Equals(reg.IndexedName, newName))
                return;
            RemoveFromNameIndex(reg);
            reg.IndexedName = newName;
            AddToNameIndex(reg);
        }

        private void ThrowIfDisposed()
        {
            if (m_Disposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        private static string Key(string name) => name ?? string.Empty;
    }
}
