using System;
using System.Collections.Concurrent;

namespace RALROVO.ApplicationModel.View
{
    public static partial class ViewsManager
    {
        static ConcurrentDictionary<Tuple<ViewFactoryKey, Type>, Delegate> m_Factories = new ConcurrentDictionary<Tuple<ViewFactoryKey, Type>, Delegate>();

        /// <summary>The name of a view key: the view key and the object key ("??" for none), as the registrations are keyed.</summary>
        public static string CreateKeyName(string viewKey, string objectKey)
        {
            return CreateKey(viewKey, objectKey, typeof(object)).Item1;
        }

        /// <summary>
        /// Registers the factory (taking the target and the key's arguments) of the key's views
        /// for targets of type TTarget; a later registration replaces it.
        /// </summary>
        public static void RegisterViewFactory<TTarget, TResult>(ViewFactoryKey key, Delegate factory)
            where TResult : class
        {
            if (key == null) throw new ArgumentNullException();
            if (factory == null) throw new ArgumentNullException();

            m_Factories[Tuple.Create(key, typeof(TTarget))] = factory;
        }

        /// <summary>
        /// The view a <see cref="ViewFactoryKey{TResult, TArg1}"/> registered under the view key for the
        /// target's type (or the nearest base type), made with the argument (357's page views take their gadget-view
        /// factory); null when none is registered.
        /// </summary>
        public static TResult GetView<TResult, TArg1>(string viewKey, object target, TArg1 arg1)
            where TResult : class
        {
            ViewFactoryKey key = new ViewFactoryKey<TResult, TArg1>(viewKey);
            for (var type = target?.GetType(); type != null; type = type.BaseType)
            {
                if (m_Factories.TryGetValue(Tuple.Create(key, type), out var factory))
                    return ((Func<object, TArg1, TResult>)factory)(target, arg1);
            }
            return null;
        }
    }
}
