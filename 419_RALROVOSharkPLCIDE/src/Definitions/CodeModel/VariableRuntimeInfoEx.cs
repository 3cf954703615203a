/*
 * Keeps per-variable property values in a locked dictionary that fills lazily from each property
 * definition's initializer. Get looks for a stored value first; on a miss it runs the initializer
 * and stores the result. The initializer is reached through a generic method built by reflection,
 * and the resulting delegate is cached per property definition in a shared static dictionary. Init
 * must run before Get, Set or HasDefaultValue, because they lock on m_PropertyDictionary and
 * locking on null throws.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using System.Reflection;
    using System.Collections.Generic;
    using System;
    using RALROVO.Core.Extensions; // for Dictionary extension GetCreate

    /// <summary>
    /// VariableRuntimeInfo for use by sharkplc.ide (can't be final app - actually not accessible outside framework
    /// </summary>
    public class VariableRuntimeInfoEx : VariableRuntimeInfo, IPropertyDefinitionOverride
    {
        /// <summary>
        /// Instance built from default keys and used only as the argument to IsDefinedFor, so that
        /// answer depends on the property definition and not on this variable.
        /// </summary>
        static readonly VariableRuntimeInfo m_Empty = new VariableRuntimeInfo(default(Core.Collections.WeakReferenceKey<RALROVO.ApplicationModel.Infrastructure.Document.Item>), default(Core.Collections.WeakReferenceKey<VariableModel>));
        static readonly MethodInfo m_TryGetInitializer = typeof(VariableRuntimeInfoEx).GetMethod("TryGetInitializerImpl", BindingFlags.Static | BindingFlags.NonPublic);
        /// <summary>
        /// Shared by all instances, keyed by property definition, so each definition's reflection
        /// work is done once per process.
        /// </summary>
        static readonly Dictionary<PropertyDefinitionBase, Func<object, Tuple<bool, object>>> m_Cache = new Dictionary<PropertyDefinitionBase, Func<object, Tuple<bool, object>>>();
        Dictionary<PropertyDefinitionBase, object> m_PropertyDictionary;
        internal VariableRuntimeInfoEx(Core.Collections.WeakReferenceKey<RALROVO.ApplicationModel.Infrastructure.Document.Item> controllerRef, Core.Collections.WeakReferenceKey<VariableModel> variableKey)
            : base(controllerRef, variableKey)
        {
        }
        internal void Init()
        {
            m_PropertyDictionary = new Dictionary<PropertyDefinitionBase, object>(5);
        }
        public bool IsDefinedFor(PropertyDefinitionBase prop)
        {
            return prop.IsDefinedFor(m_Empty);
        }
        public bool HasDefaultValue(PropertyDefinitionBase prop)
        {
            // Only stored values are checked and the initializer is never run, so a property with
            // no stored value counts as default.
            object val;
            bool found;
            lock (m_PropertyDictionary)
            {
                found = m_PropertyDictionary.TryGetValue(prop, out val);
            }
            if (found && Equals(val, prop.DefaultValue)) return true;
            return !found;
        }
        public object Get(PropertyDefinitionBase prop)
        {
            object value;
            lock (m_PropertyDictionary)
            {
                if (m_PropertyDictionary.TryGetValue(prop, out value)) return value;
            }
            // Runs outside the lock, and the dictionary is checked again before adding, so a value
            // another thread stored meanwhile wins.
            if (TryGetInitializer(prop, this, out value))
            {
                lock (m_PropertyDictionary)
                {
                    if (!m_PropertyDictionary.TryGetValue(prop, out var val))
                    {
                        val = value;
                        m_PropertyDictionary.Add(prop, val);
                    }
                    return val;
                }
            }
            // On a failed initializer this is the boxed null that TryGetInitializerImpl returns.
            return value;
        }
        private static bool TryGetInitializer(PropertyDefinitionBase prop, object target, out object value)
        {
            Func<object, Tuple<bool, object>> fact;
            bool cached;
            lock (m_Cache)
            {
                cached = m_Cache.TryGetValue(prop, out fact);
            }
            // The delegate is built outside the lock so reflection doesn't block other lookups.
            // Two threads may both build one; the cache keeps a single entry and the delegate
            // GetCreate returns is the one used.
            if (!cached)
            {
                // Closes the generic helper over the property's value type; the target argument is
                // ignored because the method is static.
                fact = (Func<object, Tuple<bool, object>>)m_TryGetInitializer.MakeGenericMethod(prop.PropertyValueType).Invoke(target, new object[] { prop });
                lock (m_Cache)
                {
                    fact = m_Cache.GetCreate(prop, () => fact);
                }
            }
            var r = fact(target);
            value = r.Item2;
            return r.Item1;
        }
        static Func<object, Tuple<bool, object>> TryGetInitializerImpl<T>(PropertyDefinitionBase<T> prop)
        {
            return target =>
            {
                var found = PropertyDefinitionBase<T>.TryGetInitializer(prop, target, out T ret);
                object val;
                // A failed lookup yields null, not default(T), so value types also come back as
                // null.
                if (found) val = ret; else val = null;
                return Tuple.Create(found, val);
            };
        }
        public void Set(PropertyDefinitionBase prop, object value)
        {
            lock (m_PropertyDictionary)
            {
                // Passing UnsetValue removes the entry, so the next Get runs the initializer
                // again.
                if (value == PropertyDefinitionBase.UnsetValue)
                {
                    m_PropertyDictionary.Remove(prop);
                    return;
                }
                m_PropertyDictionary[prop] = value;
            }
        }
        public void Refresh()
        {
        }
    }
}
