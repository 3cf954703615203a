using System;
using System.Collections.Specialized;
using System.Threading;
using RALROVO.Core.Collections;
using RALROVO.Core.Utility;

namespace RALROVO.Core.Extensions
{
    public static partial class Collections
    {
        /// <summary>
        /// Calls the handler for every change of the collection, in the given context (posted
        /// there unless it is the current one; directly without one); disposing the result stops
        /// it. Written from its caller (the shell's context-menu adapter).
        /// </summary>
        public static IDisposable ObservableBindings<T>(this IObservableEnumerable<T> coll, SynchronizationContext context, NotifyCollectionChangedEventHandler handler)
        {
            NotifyCollectionChangedEventHandler changed = (sender, args) =>
            {
                if (context == null || context == SynchronizationContext.Current)
                {
                    handler(sender, args);
                }
                else
                {
                    context.Post(_ => handler(sender, args), null);
                }
            };
            coll.CollectionChanged += changed;
            return new ActionDisposable(() => coll.CollectionChanged -= changed);
        }
    }
}
