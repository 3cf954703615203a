/*
 * Defines the validator contract. Callers see the untyped base, which reports the target property,
 * whether the target object matters, the value type, and a Validate on object values. The generic
 * layer fixes the value type, keeps the property passed to its constructor, and forwards untyped
 * calls to the typed Validate.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Validation
{
    public abstract class PropertyValueValidatorBase
    {
        public abstract PropertyDefinitionBase PropertyBase { get; }

        public abstract bool CaresAboutTarget { get; }

        public abstract Type ValueType { get; }

        public abstract ValidationResult Validate(object target, object value);
    }

    public abstract class PropertyValueValidatorBase<TValue> : PropertyValueValidatorBase
    {
        private readonly PropertyDefinitionBase m_TargetProperty;

        public abstract ValidationResult Validate(object target, TValue value);

        public sealed override PropertyDefinitionBase PropertyBase { get { return m_TargetProperty; } }

        public override Type ValueType { get { return typeof(TValue); } }

        public PropertyValueValidatorBase(PropertyDefinitionBase targetProperty)
        {
            m_TargetProperty = targetProperty;
        }

        public override ValidationResult Validate(object target, object value)
        {
            // The cast is unchecked. A value of another type throws InvalidCastException, and null
            // throws when TValue is a value type.
            return Validate(target, (TValue)value);
        }
    }
}
