/*
 * Keeps typed per-target values in the property dictionaries and reads them back through the
 * ResolveValue overload that takes a dictionary sequence. The sequence depends on the state: an
 * internal-flagged state uses only InternalPropertyRepository, and any other state uses the
 * current backing store's dictionaries. Writes go to the internal repository or to the store's
 * last, writable dictionary. A static bool? cache, keyed by property key, remembers whether a key
 * holds its default. Each write marks it false, an unset write passes UnsetValue to it, and
 * HasDefaultValueInternal fills it on a miss. GetLastAndPredecessor resolves the layers below the
 * writable dictionary separately from the writable dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    using RALROVO.ApplicationModel.Definitions;

    public partial class AggregablePropertyDefinition<T>
        : PropertyDefinitionBase<T>
    {
        /// <summary>
        /// Neither constructor supplies a fallback, so this stays null when the caller passes no
        /// combining function.
        /// </summary>
        public Func<T, T, T> Aggregator { get; private set; }

        /// <summary>
        /// It is static in a generic class, so one cache is shared by every instance with the same
        /// T. A null entry means not yet computed, false means a value was written, and true means
        /// a computed default.
        /// </summary>
        private static SimplePropertyDefinition<bool?> m_DefaultValues = new SimplePropertyDefinition<bool?>(
           "aggregablePropertyDefinition", default(bool?), null, isInternal: false, isReadonly: false, flags: PropertyFlags.CategoryInternal);
        
        public AggregablePropertyDefinition(string name, T defaultvalue = default(T),
            Func<object, T> initializer = null,
            Func<T, T, T> aggr = null,
            PropertyFlags flags = PropertyFlags.Normal)
            : base(name, defaultvalue, initializer, flags: flags)
        {
            this.Aggregator = aggr;
        }

        public AggregablePropertyDefinition(
            PropertyDefinitionBase<T> baseprop,
            T defaultvalue = default(T),
            Func<object, T> initializer = null,
            Func<T, T, T> aggr = null)
            : base(baseprop, defaultvalue, initializer)
        {
            this.Aggregator = aggr;
        }

        protected override void RefreshInternal(PropertyFlagsState state)
        {
            RaisePropertyChangedOnTarget(state.Target);
        }

        /// <summary>
        /// Returns false both when the key is absent and when the stored object is not a T. A
        /// stored null also fails the is-check, so it reads as absent even for reference types.
        /// </summary>
        internal bool TryGetValueFrom(object target, PropertyDictionary dict, out T value)
        {
            object val = null;
            value = default(T);

            if (dict.TryGetValue(GetPropertyKey(target), out val))
            {
                if (val is T)
                {
                    value = (T)val;
                    return true;
                }
            }

            return false;
        }

        internal void SetValueTo(object target, PropertyDictionary dict, T value)
            => SetValueTo(target, dict, (object)value);

        internal void SetValueTo(object target, PropertyDictionary dict, object value)
        {
            // UnsetValue is matched by reference. Removing the entry and resetting the cache
            // together make the next HasDefaultValueInternal call recompute instead of returning a
            // stale false.
            if (value == UnsetValue)
            {
                dict.Remove(GetPropertyKey(target));
                m_DefaultValues.Set(GetPropertyKey(target), UnsetValue);

            }
            else
            {
                dict[GetPropertyKey(target)] = value;
                m_DefaultValues.Set(GetPropertyKey(target), false);
            }
        }

        /// <summary>
        /// Same as the target overload, but uses the key already held by the state instead of
        /// rebuilding it from the target.
        /// </summary>
        private void SetValueTo(PropertyFlagsState state, PropertyDictionary dict, object value)
        {


            if (value == UnsetValue)
            {
                dict.Remove(state.Key);
                m_DefaultValues.Set(state.Key, UnsetValue);
            }
            else
            {
                dict[state.Key] = value;
                m_DefaultValues.Set(state.Key, false);
            }
        }

        protected override object GetInternal(PropertyFlagsState state)
        {
            return this.ResolveValue(state);
        }

        protected override void SetInternal(PropertyFlagsState state, object value)
        {
            this.SetValueTo(state, GetWriteRepository(state), value);
        }

        /// <summary>
        /// Item1 resolves over every layer except the writable one, and Item2 over the writable one
        /// only. For an internal-flagged state, both read InternalPropertyRepository because the
        /// chain argument is ignored.
        /// </summary>
        public Tuple<T, T> GetLastAndPredecessor(object target)
        {
            return new Tuple<T, T>(this.ResolveAllButWritable(GetState(target)), this.ResolveWritable(GetState(target)));
        }

        /// <summary>
        /// Reads the writable dictionary directly, whatever the internal flag. It yields default(T)
        /// when that layer has no value.
        /// </summary>
        public T GetLast(object target)
        {
            T value;
            TryGetValueFrom(target, PropertyBackingStore.Current.WritableDictionary, out value);
            return value;
        }

        /// <summary>
        /// Lazily yields only those configuration dictionaries that actually hold a T for this
        /// target. Enumerating twice repeats the global lookup.
        /// </summary>
        public IEnumerable<PropertyDictionary> GetModifiedRepository(object target)
        {
            var state = this.GetState(target);
            T value;

            foreach (var dict in this.GetReadRepository(state, GlobalContext
                    .LookupManager
                    .GlobalLookup["configuration"]
                    .Where(x => BaseProperties.ConfigurationBackstore.IsDefinedFor(x))
                    .Select(x => BaseProperties.ConfigurationBackstore.Get(x))))
            {
                if (TryGetValueFrom(state.Target, dict, out value))
                    yield return dict;
            }
        }


        private IEnumerable<PropertyDictionary> GetReadRepository(PropertyFlagsState state)
        {
            return GetReadRepository(state, PropertyBackingStore.Current.Dictionaries);
        }

        /// <summary>
        /// An internal flag replaces the whole supplied chain with the single internal repository.
        /// </summary>
        private IEnumerable<PropertyDictionary> GetReadRepository(PropertyFlagsState state, IEnumerable<PropertyDictionary> baseRepository)
        {
            if (state.HasInternalFlag)
            {
                yield return InternalPropertyRepository;
            }
            else
            {
                foreach (var item in baseRepository)
                    yield return item;
            }
        }

        //Used when writing
        private PropertyDictionary GetWriteRepository(PropertyFlagsState state)
        {
            if (state.HasInternalFlag)
                return InternalPropertyRepository;
            else
                return PropertyBackingStore.Current.WritableDictionary;
        }

        protected T ResolveValue(PropertyFlagsState state)
        {
            return ResolveValue(state, this.GetReadRepository(state));
        }

        protected T ResolveAllButWritable(PropertyFlagsState state)
        {
            return ResolveValue(state, this.GetReadRepository(state, PropertyBackingStore.Current.AllButWritable));
        }

        protected T ResolveWritable(PropertyFlagsState state)
        {
            return ResolveValue(state, this.GetReadRepository(state, new[] { PropertyBackingStore.Current.WritableDictionary }));
        }

        /// <summary>
        /// A cached answer wins. Otherwise the scan stops at the first configuration dictionary
        /// holding a value. A present initializer also forces false, and the result is cached
        /// either way.
        /// </summary>
        protected override bool HasDefaultValueInternal(PropertyFlagsState state)
        {
            var verified = m_DefaultValues.Get(state.Key);
            if (verified.HasValue)
                return verified.Value;

            bool defValidation = true;
            T value;

            foreach (var repo in this.GetReadRepository(state, GlobalContext
                    .LookupManager
                    .GlobalLookup["configuration"]
                    .Where(x => BaseProperties.ConfigurationBackstore.IsDefinedFor(x))
                    .Select(x => BaseProperties.ConfigurationBackstore.Get(x))))
            {
                defValidation &= !TryGetValueFrom(state.Target, repo, out value);

                if (!defValidation)
                    break;
            }
            defValidation &= this.Initializer == null;

            m_DefaultValues.Set(state.Key, defValidation);

            return defValidation;
        }
    }
}
