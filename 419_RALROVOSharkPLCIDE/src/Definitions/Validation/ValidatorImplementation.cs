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

        /// <summary>
        /// caresAboutTarget defaults to true; validators that check only the value pass false.
        /// </summary>
        public ValidatorImplementation(PropertyDefinitionBase targetProperty, Func<object, TValue, ValidationResult> validation, bool caresAboutTarget = true)
            : base(targetProperty)
        {
            m_Validation = validation;
            m_CaresAboutTarget = caresAboutTarget;
        }

        public override ValidationResult Validate(object target, TValue value)
        {
            return m_Validation(target, value);
        }
    }
}
