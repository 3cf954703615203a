using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using Bindable.Linq;

using TargetCollection = System.Collections.Generic.List<System.WeakReference>;
using RALROVO.ApplicationModel.Infrastructure;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.Validation
{
    /// <summary>
    /// Wraps a delegate as a validator, so validators can be declared inline as exported fields.
    /// </summary>
    public class ValidatorImplementation<TValue> : PropertyValueValidatorBase<TValue>
    {
        private readonly Func<object, TValue, ValidationResult> m_Validation;
        private readonly bool m_CaresAboutTarget;

        public override bool CaresAboutTarget { get { return m_CaresAboutTarget; } }

        private readonly bool m_ValidateNullAndEmpty;

        /// <summary>
        /// caresAboutTarget defaults to true; validators that check only the value pass false. (375's
        /// validators name it): without validateNullAndEmpty a null or empty value passes unchecked; by default
        /// every value reaches the validation.
        /// </summary>
        public ValidatorImplementation(PropertyDefinitionBase targetProperty, Func<object, TValue, ValidationResult> validation, bool caresAboutTarget = true, bool validateNullAndEmpty = true, bool coerceOnInvalid = false, bool hasCustomValidation = false)
            : base(targetProperty)
        {
            CoerceOnInvalid = coerceOnInvalid;
            HasCustomValidation = hasCustomValidation;
            m_Validation = validation;
            m_CaresAboutTarget = caresAboutTarget;
            m_ValidateNullAndEmpty = validateNullAndEmpty;
        }

        /// <summary>The page-size validators (357) mark an invalid value as one to be coerced; no setter path
        /// of the property system coerces yet, so the value is only reported.</summary>
        public bool CoerceOnInvalid { get; }

        /// <summary>The text-menu page's validators (346) mark themselves as custom; nothing reads it.</summary>
        public bool HasCustomValidation { get; }

        public override ValidationResult Validate(object target, TValue value)
        {
            if (!m_ValidateNullAndEmpty && (value == null || (value is string text && text.Length == 0)))
                return ValidationResult.OK;
            return m_Validation(target, value);
        }
    }
}
