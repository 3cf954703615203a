/*
 * Extension methods that wrap sequences and lists in the library's wrapper types: observable,
 * deferred, context-bound, callback-carrying or disposable. Each wrapper method builds one new
 * wrapper object and sets its Wrapped property to the given collection. The two aggregation
 * methods call Aggregate on the items and return the resulting handles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Collections;
using System.Threading;
using RALROVO.Core.Utility;

namespace RALROVO.Core.Extensions
{
    public static partial class Collections
    {
        /// <summary>(419's data-point rules): the one item as a sequence.</summary>
        public static IEnumerable<T> Yield<T>(this T item)
        {
            // This is an iterator, so each enumeration returns the item once, and a null item
            // still gives one null element.
            yield return item;
        }

        public static IObservableEnumerable<T> AsObservable<T>(this IEnumerable<T> coll, bool weak = false)
        {
            return new ObservableCollectionWrapper<T> {Wrapped = coll};
        }

        public static IObservableList<T> AsObservableList<T>(this IEnumerable<T> coll, bool weak = false)
        {
            // Builds the same wrapper type as AsObservable, returned through the list interface.
            return new ObservableCollectionWrapper<T> { Wrapped = coll };
        }

        public static IObservableList<T> AsDeffered<T>(this IEnumerable<T> coll, bool weak = false)
        {
            return new ObservableCollectionDefferedWrapper<T> { Wrapped = coll };
        }

        public static IObservableList<T> AsObservableListCurrentContext<T>(this IEnumerable<T> coll, SynchronizationContext sc = null, bool weak = false)
        {
            return new ObservableCollectionContextWrapper<T>(sc) { Wrapped = coll };
        }

        public static IList<T> AddActions<T>(this IList<T> coll, Action<T> added, Action<T> removed)
        {
            // The wrapper stores the added and removed callbacks alongside the list.
            return new CollectionWrapper<T>
            {
                AddedAction = added,
                RemovedAction = removed,
                Wrapped = coll,
            };
        }

        public static IDisposable ToDisposable<T>(this IEnumerable<T> coll)
            where T : IDisposable
        {
            return new CompoundDisposable<T>(coll);
        }

        public static IEnumerable<IDisposable> AggregateChanges<T>(this IEnumerable<T> coll)
            where T : IChangeAggregationSupport
        {
            // ToArray runs every Aggregate call now; a lazy Select would delay the calls until the
            // result was enumerated and repeat them on each enumeration.
            return coll.Select(c => c.Aggregate()).ToArray();
        }

        public static IEnumerable<IDisposable> TryAggregateChanges<T>(this IEnumerable<T> coll)
        {
            // Items without IChangeAggregationSupport give a null entry, so the array keeps one
            // slot per input item, in order, and callers disposing the handles must skip nulls.
            return coll.Select(c => (IDisposable)(c is IChangeAggregationSupport ? ((IChangeAggregationSupport)c).Aggregate() : null)).ToArray();
        }


        public static IObservableEnumerable<Y> Cast<T, Y>(this IObservableEnumerable<T> coll, bool weak = false)
            where T : class, Y
        {
            // T derives from Y and is a reference type, so the source items can be viewed as Y.
            return new ObservableCollectionWrapper<Y> { Wrapped = coll };
        }

        public static IObservableList<Y> Cast<T, Y>(this IObservableList<T> coll, bool weak = false)
            where T : class, Y
        {
            return new ObservableCollectionWrapper<Y> { Wrapped = coll };
        }
    }
}
