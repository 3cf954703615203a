using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using RALROVO.Core.Collections;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// Weak references and weak change subscriptions: the source holds only a weak listener, the
    /// handler is kept alive by the returned subscription; disposing the subscription (or losing
    /// it to the collector) ends it.
    /// </summary>
    public static class WeakExtensions
    {
        public static WeakReferenceKey<T> AsWeakKey<T>(this T target) where T : class
        {
            return new WeakReferenceKey<T>(target);
        }

        public static WeakReference AsWeakRef(this object target)
        {
            return new WeakReference(target);
        }

        public static bool TryGetTarget(this WeakReference reference, out object target)
        {
            target = reference.Target;
            return target != null;
        }

        /// <summary>The typed form (419's undo items read their document back this way).</summary>
        public static bool TryGetTarget<T>(this WeakReference reference, out T target) where T : class
        {
            target = reference.Target as T;
            return target != null;
        }

        public static T TryWeakDeref<T>(this WeakReference reference) where T : class
        {
            return reference == null ? null : reference.Target as T;
        }

        /// <summary>
        /// A handler that holds the given one weakly: it calls it while something else keeps it
        /// alive, and once it has been collected calls <paramref name="unregister"/> (if given)
        /// with itself.
        /// </summary>
        public static EventHandler AsWeak(this EventHandler handler, Action<EventHandler> unregister = null)
        {
            var reference = new WeakReference(handler);
            EventHandler weak = null;
            weak = (sender, args) =>
            {
                var target = (EventHandler)reference.Target;
                if (target != null) target(sender, args);
                else if (unregister != null) unregister(weak);
            };
            return weak;
        }

        public static PropertyChangedEventHandler AsWeak(this PropertyChangedEventHandler handler, Action<PropertyChangedEventHandler> unregister = null)
        {
            var reference = new WeakReference(handler);
            PropertyChangedEventHandler weak = null;
            weak = (sender, args) =>
            {
                var target = (PropertyChangedEventHandler)reference.Target;
                if (target != null) target(sender, args);
                else if (unregister != null) unregister(weak);
            };
            return weak;
        }

        /// <summary>
        /// Calls the handler with the source when a named property changes (any property when
        /// no name, or an empty or null one, is given).
        /// </summary>
        public static IDisposable AddPropertyChangedHandler<T>(this T source, Action<T> handler, params string[] propertyNames)
            where T : INotifyPropertyChanged
        {
            return source.AddPropertyChangedHandler((Action<T, string>)((x, name) => handler(x)), propertyNames);
        }

        /// <summary>As above, the handler given the source and the changed property's name.</summary>
        public static IDisposable AddPropertyChangedHandler<T>(this T source, Action<T, string> handler, params string[] propertyNames)
            where T : INotifyPropertyChanged
        {
            var subscription = new Subscription(handler);
            var weak = new WeakReference(subscription);
            PropertyChangedEventHandler listener = null;
            listener = (sender, args) =>
            {
                var s = (Subscription)weak.Target;
                if (s == null || s.Disposed)
                {
                    source.PropertyChanged -= listener;
                    return;
                }
                if (propertyNames == null || propertyNames.Length == 0 || propertyNames.Any(string.IsNullOrEmpty) || string.IsNullOrEmpty(args.PropertyName) || propertyNames.Contains(args.PropertyName))
                    ((Action<T, string>)s.Handler)(source, args.PropertyName);
            };
            source.PropertyChanged += listener;
            subscription.Unsubscribe = () => source.PropertyChanged -= listener;
            return subscription;
        }

        /// <summary>Calls the handler with the source and the change on each collection change.</summary>
        public static IDisposable AddCollectionChangedHandler(this INotifyCollectionChanged source, Action<INotifyCollectionChanged, NotifyCollectionChangedEventArgs> handler)
        {
            var subscription = new Subscription(handler);
            var weak = new WeakReference(subscription);
            NotifyCollectionChangedEventHandler listener = null;
            listener = (sender, args) =>
            {
                var s = (Subscription)weak.Target;
                if (s == null || s.Disposed)
                {
                    source.CollectionChanged -= listener;
                    return;
                }
                ((Action<INotifyCollectionChanged, NotifyCollectionChangedEventArgs>)s.Handler)(source, args);
            };
            source.CollectionChanged += listener;
            subscription.Unsubscribe = () => source.CollectionChanged -= listener;
            return subscription;
        }

        /// <summary>
        /// Calls <paramref name="added"/> for each item added, <paramref name="removed"/> for each
        /// item removed (both for a replaced one) and <paramref name="reset"/> on a reset. The
        /// source is any sequence that announces its changes (an observable collection, a lookup's
        /// items): its callers hand it over as a plain sequence.
        /// </summary>
        public static IDisposable AddCollectionChangedHandler<T>(this IEnumerable<T> source, Action<T> added, Action<T> removed, Action reset = null)
        {
            return ((INotifyCollectionChanged)source).AddCollectionChangedHandler((sender, args) => Dispatch(args, added, removed, null, reset));
        }

        /// <summary>
        /// Like AddCollectionChangedHandler, but first calls <paramref name="added"/> for the items
        /// already there; a move goes to <paramref name="moved"/>.
        /// </summary>
        public static IDisposable SubscribeWay<T>(this IObservableEnumerable<T> source, Action<T> added, Action<T> removed, Action<NotifyCollectionChangedEventArgs> moved, Action reset)
        {
            foreach (var item in source.ToArray())
                added(item);
            return source.AddCollectionChangedHandler((sender, args) => Dispatch(args, added, removed, moved, reset));
        }

        private static void Dispatch<T>(NotifyCollectionChangedEventArgs args, Action<T> added, Action<T> removed, Action<NotifyCollectionChangedEventArgs> moved, Action reset)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    // 419's callers give no reset handler
                    if (reset != null) reset();
                    return;
                case NotifyCollectionChangedAction.Move:
                    if (moved != null) moved(args);
                    return;
            }
            if (args.OldItems != null)
                foreach (T item in args.OldItems)
                    removed(item);
            if (args.NewItems != null)
                foreach (T item in args.NewItems)
                    added(item);
        }

        private sealed class Subscription : IDisposable
        {
            public readonly Delegate Handler;
            public Action Unsubscribe;
            public bool Disposed;

            public Subscription(Delegate handler)
            {
                Handler = handler;
            }

            public void Dispose()
            {
                if (Disposed) return;
                Disposed = true;
                Unsubscribe?.Invoke();
            }
        }
    }
}
