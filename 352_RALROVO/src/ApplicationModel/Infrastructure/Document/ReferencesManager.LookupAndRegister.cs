using System;
using System.Linq;
using RALROVO.Core.Collections;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// The forms 419's references call (written from those callers): a plain lookup, a
    /// registration that reports the instance already registered under an equal key, the lookup or
    /// registration without the element type argument, and updaters that get each group as an array.
    /// </summary>
    public static partial class ReferencesManager
    {
        /// <summary>
        /// Looks the reference up without registering it: true and the first instance registered
        /// under an equal key, or false and null.
        /// </summary>
        public static bool TryGetExisting<T, U>(T reference, out T existing) where T : DeferredReference<U>
        {
            Registration item;
            if (m_Map.TryGetValue(reference, out item))
            {
                existing = (T)item.Key;
                return true;
            }
            existing = null;
            return false;
        }

        /// <summary>
        /// Registers the instance as RegisterNew does; existing is the instance registered earlier
        /// under an equal key, or null when this one is the first.
        /// </summary>
        public static void RegisterNew<T, U>(T reference, out T existing) where T : DeferredReference<U>
        {
            RegisterNew<T>(reference, out existing);
        }

        /// <summary>RegisterNew with the element type left out.</summary>
        public static void RegisterNew<T>(T reference, out T existing) where T : class
        {
            var item = m_Map.GetOrAdd(reference, (x) => Registration.CreateNew(x));
            item.Bag.Add(new WeakReferenceKey<object>(reference));
            existing = ReferenceEquals(item.Key, reference) ? null : (T)item.Key;
        }

        /// <summary>GetExistingOrRegisterNew with the element type left out.</summary>
        public static T GetExistingOrRegisterNew<T>(T reference, out bool isNew) where T : class
        {
            bool created = false;
            var item = m_Map.GetOrAdd(reference, (x) => { created = true; return Registration.CreateNew(x); });
            isNew = created && ReferenceEquals(item.Key, reference);
            return (T)item.Key;
        }

        /// <summary>
        /// Registers an updater whose state comes from updaterInit; it is called with the first
        /// instance of a group and the group's instances as an array (collected ones as null) with
        /// their count.
        /// </summary>
        public static void RegisterUpdater(string tid, Func<object> updaterInit, Action<object, object, object[], int> updater)
        {
            m_Updaters[tid] = Tuple.Create(updaterInit, (Action<object, object, System.Collections.Generic.IEnumerable<WeakReferenceKey<object>>>)
                ((p, x, elm) =>
                {
                    var references = elm.Select(t => t.Target).ToArray();
                    updater(p, x, references, references.Length);
                }));
        }
    }
}
