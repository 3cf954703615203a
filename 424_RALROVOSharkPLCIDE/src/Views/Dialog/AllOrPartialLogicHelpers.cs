/*
 * Combines a yes/no flag across many items into one tri-state value and writes one value back to
 * all of them. EvaluateState reduces each item's nullable flag to a single state plus a partial
 * marker. SetAll applies one value to every item. CreateOnItemStateChangedSubscription returns one
 * disposable that listens to a named property on every item. When the list raises
 * collection-change notifications, that disposable tears down and rebuilds the per-item listeners
 * after every change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    // it helps to avoid partial dialog with all or partial logic, so it provides very simple state set operations
    public static class AllOrPartialLogicHelpers
    {
        /// <summary>
        /// Owns one disposable per item plus the list's change subscription. m_Locker serialises a
        /// rebuild against Dispose.
        /// </summary>
        private class CollectionDisposable : IDisposable
        {
            private readonly object m_Locker = new object();
            private bool m_Disposed = false;
            private IDisposable m_CollectionSubscription = null;
            private IDisposable[] m_ToDispose = null;

            public static IDisposable Create<TItem>(IList<TItem> items, Func<TItem, IDisposable> factory)
            {
                var result = new CollectionDisposable();
                result.m_ToDispose = new IDisposable[items.Count];
                for (var i = 0; i < items.Count; i++) result.m_ToDispose[i] = factory(items[i]);
                if (items is INotifyCollectionChanged)
                {
                    // Any collection change disposes every per-item subscription and recreates
                    // them from the list's current contents instead of applying the change's
                    // delta. The m_Disposed check stops a late event from resubscribing after
                    // Dispose.
                    result.m_CollectionSubscription = ((INotifyCollectionChanged)items).AddCollectionChangedHandler((sender, args) =>
                        {
                            lock (result.m_Locker)
                            {
                                if (result.m_Disposed) return;
                                result.ClearToDispose();
                                result.m_ToDispose = new IDisposable[items.Count];
                                for (var i = 0; i < items.Count; i++) result.m_ToDispose[i] = factory(items[i]);

                            }
                        });
                }
                return result;
            }

            private void ClearToDispose()
            {
                // Disposes in reverse order of creation and skips null entries returned by the
                // factory.
                for (var i = m_ToDispose.Length - 1; i >= 0; i--)
                {
                    var itemToDispose = m_ToDispose[i];
                    if (itemToDispose != null) itemToDispose.Dispose();
                }
            }

            #region IDisposable Members
            void IDisposable.Dispose()
            {
                lock (m_Locker)
                {
                    // A second Dispose throws ObjectDisposedException rather than doing nothing.
                    if (m_Disposed) throw new ObjectDisposedException(String.Empty);
                    m_Disposed = true;
                    if (m_CollectionSubscription != null)
                    {
                        m_CollectionSubscription.Dispose();
                        m_CollectionSubscription = null;
                    }
                    ClearToDispose();
                }
            }

            #endregion
        }

        /// <summary>
        /// Items whose getter returns null are ignored. A null or empty list, or one where every
        /// item returns null, yields state false and partial false. For example, [null, true, true]
        /// gives state true, partial false, while [true, null, false] gives state null, partial
        /// true. The first non-null item's getter is called twice.
        /// </summary>
        public static void EvaluateState<TItem>(IList<TItem> items, Func<TItem, bool?> importGetter, out bool? state, out bool partial)
        {
            state = false;
            partial = false;
            if (items == null || items.Count == 0) return;
            bool equal = true;
            var i = 0;
            for (; i < items.Count; i++)
                if (importGetter(items[i]).HasValue)
                    break;
            if (i >= items.Count) return;
            bool lastNotNullValue = importGetter(items[i]).Value;
            for (var j = i + 1; j < items.Count; j++)
            {
                var currentValue = importGetter(items[j]);
                if (!currentValue.HasValue) continue;
                if (currentValue.Value != lastNotNullValue)
                {
                    equal = false;
                    break;
                }
            }
            if (equal)
            {
                partial = false;
                state = lastNotNullValue;
            }
            else
            {
                partial = true;
                state = null;
            }
        }

        public static IDisposable CreateOnItemStateChangedSubscription<TItem>(IList<TItem> items, string propertyName, Action<TItem> onImportChanged)
            where TItem : INotifyPropertyChanged
        {
            return CollectionDisposable.Create(items, item => item.AddPropertyChangedHandler(onImportChanged, propertyName));
        }

        /// <summary>
        /// A null value is treated as true, and resultState reports the value actually written. For
        /// example, SetAll(null, …) sets every item to true and returns true.
        /// </summary>
        public static void SetAll<TItem>(bool? value, IList<TItem> items, Action<TItem, bool> importSetter, out bool resultState)
        {
            resultState = value ?? true;
            for (var i = 0; i < items.Count; i++) importSetter(items[i], resultState);
        }
    }
}
