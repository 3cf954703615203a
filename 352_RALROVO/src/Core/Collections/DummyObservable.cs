namespace RALROVO.Core.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A fixed list offered where an observable one is taken (written from its callers,
    /// the IDE's dialogs and state models: the choices of a combo box, a controller's read state):
    /// made once from its items and never changed afterwards, so it tells of no change.
    /// <see cref="Create()"/> without items lists every value of an enum <typeparamref name="T"/>
    /// (the value kinds the mapping views offer).
    /// </summary>
    public class DummyObservable<T> : ObservableCollectionImpl<T>
    {
        private DummyObservable(IEnumerable<T> items) : base(items) { }

        public static DummyObservable<T> Create(IEnumerable<T> items) => new DummyObservable<T>(items ?? Enumerable.Empty<T>());

        public static DummyObservable<T> Create(params T[] items) =>
            items.Length == 0 && typeof(T).IsEnum
                ? new DummyObservable<T>(Enum.GetValues(typeof(T)).Cast<T>())
                : new DummyObservable<T>(items);

        public static DummyObservable<T> Empty() => new DummyObservable<T>(Enumerable.Empty<T>());
    }
}
