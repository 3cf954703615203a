using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using RALROVO.Core.Collections;
using RALROVO.Core.Utility;

namespace RALROVO.Diagrams
{
    /// <summary>
    /// The collection helpers the diagram files call (issue 17: no part declares them; the IDE's
    /// modules call the same names from RALROVO.Core.Extensions). Internal and in the diagrams'
    /// own namespace, so they never clash with the library's or RALROVO.AppCore's when those come.
    /// </summary>
    internal static class DiagramCollectionExtensions
    {
        /// <summary>
        /// Calls added for each item added to the collection, removed for each item removed (a
        /// replaced item is removed, its successor added) and reset when the collection is reset;
        /// disposing the result stops it.
        /// </summary>
        public static IDisposable AddCollectionChangedHandler<T>(this IObservableEnumerable<T> source,
            Action<T> added, Action<T> removed, Action reset)
        {
            NotifyCollectionChangedEventHandler handler = (sender, e) =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Reset:
                        reset();
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    default:
                        ForEach(e.OldItems, removed);
                        ForEach(e.NewItems, added);
                        break;
                }
            };
            source.CollectionChanged += handler;
            return new ActionDisposable(() => source.CollectionChanged -= handler);
        }

        private static void ForEach<T>(IList items, Action<T> action)
        {
            if (items == null)
                return;
            foreach (T item in items)
                action(item);
        }

        /// <summary>The value under the key, created (and stored) first when there is none.</summary>
        public static TValue GetCreate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> create)
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value))
            {
                value = create();
                dictionary[key] = value;
            }
            return value;
        }
    }
}
