/*
 * Maps a view key and an object's type, optionally refined by a per-type object key, to a
 * view-model factory. A lookup walks the instance's type and then its base types. Persistent
 * registrations cache one view per view key and object instance in a weak dictionary, which a
 * timer purges every ten seconds once any registration or lookup has started it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using RALROVO.Core.Collections;
using System.Threading;
using System.Runtime.CompilerServices;

namespace RALROVO.ApplicationModel.View
{
    /* Why does this class use weak references?
     * When serializing to XAML and deserializing again, equally-references items become distinct. That is why reference counting does not work.
     * Example: We cannot assume, that the view assigned to an object has been created using the key generator. If the target object is replaced
     * (as described above), the view should be re-used and not changed.
     */
    public static partial class ViewsManager
    {
        /// <summary>
        /// Key generators are found only by exact type; each one turns an instance into the object
        /// key used for specialized registrations.
        /// </summary>
        static ConcurrentDictionary<Type, Func<object, string>> m_KeyGenerators = new ConcurrentDictionary<Type, Func<object, string>>();

        public static void RegisterKeyGenerator<T>(Func<T, string> keyGenerator)
        {
            // Registering again for the same type replaces the earlier generator.
            m_KeyGenerators[typeof(T)] = (x => keyGenerator((T)x));
        }

        static ConcurrentDictionary<Tuple<string, Type>, Tuple<bool, Func<object, IViewModel>>> m_Dictionary = new ConcurrentDictionary<Tuple<string, Type>, Tuple<bool, Func<object, IViewModel>>>();
        /// <summary>
        /// Cache for persistent views, keyed by view key and object instance.
        /// </summary>
        static WeakDictionary<Tuple<string, object>, WeakReferenceKey<IViewModel>> m_PersDictionary = new WeakDictionary<Tuple<string, object>, WeakReferenceKey<IViewModel>>();

        public static void RegisterView<Tobject, Tview>(string viewkey, string objectkey = null, bool persistent = false)
            where Tview : class, IViewModel
        {
            // Tview needs a public constructor that Activator can match with the target object as
            // its only argument.
            RegisterView<Tobject, Tview>(viewkey, target => (Tview)Activator.CreateInstance(typeof(Tview), target), objectkey, persistent);
        }

        /// <summary>
        /// Lazy, so the timer is created on the first Touch, first fires after 10 seconds, then
        /// repeats every 10 seconds.
        /// </summary>
        static Lazy<Timer> m_Timer = new Lazy<Timer>(() => new Timer(x =>
        {
            m_PersDictionary.PurgeCollected();
        }, null, 10 * 1000, 10 * 1000));

        public static void RegisterView<Tobject, Tview>(string viewkey, Func<object, Tview> viewgenerator, string objectkey = null, bool persistent = false)
            where Tview : class, IViewModel
        {
            // activate timer
            m_Timer.Touch();

            if (viewkey == null) throw new ArgumentNullException();
            if (viewgenerator == null) throw new ArgumentNullException();

            var value = Tuple.Create(persistent, (Func<object, IViewModel>)viewgenerator);
            // A later registration for the same view key, object key and type replaces the earlier
            // one.
            m_Dictionary.AddOrUpdate(CreateKey(viewkey, objectkey, typeof(Tobject)), value, (key, oldvalue) => value);
        }

        static private Tuple<string, Type> CreateKey(string viewkey, string objectkey, Type type)
        {
            // Example: view key "editor" with no object key gives "editor, ??", paired with the
            // object type.
            return Tuple.Create(String.Join(", ", viewkey, objectkey ?? "??"), type);
        }

        public static IViewModel GetView(string viewkey, object objectInstance)
        {
            // Never returns null; DummyView stands in when no registration matches.
            return GetViewOrDefault(viewkey, objectInstance) ?? new DummyView();
        }

        public static T GetView<T>(string viewkey, object objectInstance)
            where T : IViewModel
        {
            // The found view, or the DummyView fallback, must be a T for the cast to succeed.
            return (T)GetView(viewkey, objectInstance);
        }

        public static IViewModel GetViewOrDefault(string viewkey, object objectInstance)
        {
            m_Timer.Touch();

            if (viewkey == null || objectInstance == null) throw new ArgumentNullException();

            var objectType = objectInstance.GetType();

            IViewModel view = null;
            // The runtime type is tried first, then each base type; the walk stops before object,
            // so registrations for object itself are never found.
            for (; objectType != typeof(object) && view == null; view = GetView(viewkey, objectType, objectInstance), objectType = objectType.BaseType) ;

            return view;
        }

        public static T GetViewOrDefault<T>(string viewkey, object objectInstance)
            where T : IViewModel
        {
            return (T)GetViewOrDefault(viewkey, objectInstance);
        }

        private static IViewModel GetView(string viewkey, Type objectType, object objectInstance)
        {
            Tuple<bool, Func<object, IViewModel>> viewType;

            // Try the more specialized one
            var objkey = m_KeyGenerators.ContainsKey(objectType) ? m_KeyGenerators[objectType](objectInstance) : null;
            IViewModel result = null;
            // A registration for the instance's object key takes precedence over the type-wide one
            // without an object key.
            if (m_Dictionary.TryGetValue(CreateKey(viewkey, objkey, objectType), out viewType) ||
                m_Dictionary.TryGetValue(CreateKey(viewkey, null, objectType), out viewType))
            {
                Func<IViewModel> factory = () => viewType.Item2 != null ? viewType.Item2(objectInstance) : null;

                // Persistent views are reused for the same view key and instance while still
                // alive; otherwise the factory builds one and it is stored, and non-persistent
                // views are built anew on every call.
                result = viewType.Item1 ? m_PersDictionary.GetOrAdd(new WeakReferenceKey<Tuple<string, object>>(Tuple.Create(viewkey, objectInstance)), x => new WeakReferenceKey<IViewModel>(factory())).Target
                    : factory();
            }

            return result;
        }
    }
}
