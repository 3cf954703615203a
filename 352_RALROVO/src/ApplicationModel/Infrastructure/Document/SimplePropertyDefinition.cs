/*
 * Stores values in the internal or basic repository, chosen by the state's internal flag, and
 * returns DefaultValue when nothing is stored. With an initializer, the first read computes a
 * value and stores it outside undo/redo tracking, so later reads return the stored value. A write
 * equal to DefaultValue, or UnsetValue, removes the entry when there is no initializer, keeping
 * HasDefaultValueInternal accurate. Refresh runs only when Remove or Set returns non-null.
 */
using System;
using System.Collections.Generic;
using static RALROVO.Core.Extensions.Collections;
using RALROVO.ApplicationModel.Definitions;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// Defines a property that has all the basic functions.
    /// </summary>
    /// <typeparam name="T">the type of property values</typeparam>
    public class SimplePropertyDefinition<T>
        : PropertyDefinitionBase<T>
    {
        #region Functions

        /// <summary>
        /// An isinternal value of true discards the supplied flags entirely and keeps ReadOnly. For
        /// example, flags X with both switches true gives CategoryInternal | ReadOnly, and X is
        /// lost.
        /// </summary>
        public static PropertyFlags GetFlags(
            bool isreadonly = false, bool isinternal = false, PropertyFlags flags = PropertyFlags.Normal)
        {
            var val = flags;

            if (isinternal)
                val = PropertyFlags.CategoryInternal;

            val |= isreadonly ? PropertyFlags.ReadOnly : 0;

            return val;
        }

        #endregion
        #region Constructors

        public SimplePropertyDefinition(string name, T defaultvalue = default(T),
            Func<object, T> initializer = null,
            bool isInternal = false, bool isReadonly = false,
            PropertyFlags flags = PropertyFlags.Normal)
            : base(name, defaultvalue, initializer,
                  GetFlags(isReadonly, isInternal, flags))
        { }

        public SimplePropertyDefinition(PropertyDefinitionBase<T> baseprop, T defaultvalue = default(T),
            Func<object, T> initializer = null)
            : base(baseprop, defaultvalue, initializer)
        { }

        #endregion
        #region Implementation

        protected override void RefreshInternal(PropertyFlagsState state)
        {
            RaisePropertyChangedOnTarget(state.Target);
        }

        protected override object GetInternal(PropertyFlagsState state)
        {
            object val;
            
            if (Initializer == null)
            {
                // A dummy state whose tuple key is unknown to KeyManager gets the default without
                // touching any repository.
                if (state.IsDummyState
                    && !KeyManager.m_KeyMap.ContainsKey(state.TupleKey))
                    return DefaultValue;

                if (!GetRepository(state).TryGetValue(state.Key, out val))
                    return DefaultValue;

                return val;
            }
            else
            {
                var dict = GetRepository(state);

                if (!dict.TryGetValue(state.Key, out val))
                {
                    // The initializer's result is stored without an undo entry, so the first read
                    // of a value cannot be undone.
                    using (new SuppressUndoRedoContext(state.Key))
                    {
                        val = Initializer(state.Target);
                        dict[state.Key] = val;
                    }
                }

                return val;
            }
        }

        protected override void SetInternal(PropertyFlagsState state, object value)
        {
            if (IsValueType)
            {
                // With an initializer, removing the entry would make the next read run the
                // initializer again instead of returning DefaultValue. So a default-equal value is
                // stored rather than removed.
                if (value == UnsetValue
                    || (EqualityComparer<T>.Default.Equals((T)value, DefaultValue)
                        && Initializer == null))
                {
                    if (GetRepository(state).Remove(state.Key) != null)
                        state.Refresh();
                }
                else
                {
                    if (GetRepository(state).Set(state.Key, value) != null)
                        state.Refresh();
                }
            }
            else
            {
                // For reference types, a value equal to the default is removed only when no
                // initializer exists.
                if (value == UnsetValue
                    || (EqualityComparer<T>.Default.Equals((T)value, DefaultValue)
                        && Initializer == null))
                {
                    if (GetRepository(state).Remove(state.Key) != null)
                        state.Refresh();
                }
                else
                {
                    if (GetRepository(state).Set(state.Key, value) != null)
                        state.Refresh();
                }
            }
        }

        private PropertyDictionary GetRepository(PropertyFlagsState state)
        {
            if (state.HasInternalFlag)
                return InternalPropertyRepository;
            else
                return BasicPropertyRepository;
        }

        protected override bool HasDefaultValueInternal(PropertyFlagsState state)
        {
            // Any property with an initializer never counts as default, even before its first
            // read.
            return Initializer == null
                && !GetRepository(state).ContainsKey(state.Key);
        }

        /// <summary>
        /// Gives a quick answer only when there is no initializer and the tuple key is not mapped.
        /// A mapped key returns false, telling the caller to take the full check. With an
        /// initializer, both result and the return value are false.
        /// </summary>
        protected override bool TryHasDefaultValueInternalFastPath(PropertyFlagsState state, out bool result)
        {
            result = Initializer == null;

            if (KeyManager.m_KeyMap.ContainsKey(state.TupleKey))
                return false;

            return result;
        }
        #endregion
    }
}
