using System;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// Represents a typed PropertyDefinitionBase.
    /// </summary>
    /// <typeparam name="T">Type of the property value.</typeparam>
    public abstract class PropertyDefinitionBase<T>
        : PropertyDefinitionBase
    {
        protected readonly Func<object, T> Initializer;

        //To improve performance (no need for typeof)
        public bool IsValueType { get; private set; }

        public T DefaultValue { get; private set; }

        public override Type PropertyValueType
            => typeof(T);

        public PropertyDefinitionBase(string name, T defaultvalue = default(T),
            Func<object, T> initializer = null,
            PropertyFlags flags = PropertyFlags.Normal, object metadata = null)
            :base(name, flags, metadata)
        {
            // The IsValueType check is computed once here, so setters can branch on it without
            // calling typeof on every call.
            IsValueType = typeof(T).IsValueType;
            base.DefaultValue = defaultvalue;
            DefaultValue = defaultvalue;
            Initializer = initializer;
        }

        /// <summary>
        /// This derives from an existing definition. Metadata falls back to the base property's
        /// metadata, and the untyped default of the base class is not assigned here.
        /// </summary>
        public PropertyDefinitionBase(
            PropertyDefinitionBase<T> baseprop,
            T defaultvalue = default(T),
            Func<object, T> initializer = null,
            object metadata = null)
            : base(
                 baseprop,
                metadata: metadata ?? baseprop.Metadata)
        {
            IsValueType = typeof(T).IsValueType;
            DefaultValue = defaultvalue;
            Initializer = initializer;
        }

        /// <summary>
        /// The value the property's initializer gives for the target; false (and default) when it
        /// has none (written from 419's VariableRuntimeInfoEx).
        /// </summary>
        public static bool TryGetInitializer(PropertyDefinitionBase<T> property, object target, out T value)
        {
            if (property.Initializer != null)
            {
                value = property.Initializer(target);
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// This casts the untyped result. A null result for a value type T throws here.
        /// </summary>
        public new T Get(object target)
            => (T)base.Get(target);

        public void Set(object target, T value)
            => base.Set(target, value);
    }
}
