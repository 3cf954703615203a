using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Validation
{
    /// <summary>
    /// Written from its callers (419's ValidationExtensions and property-grid rules). The property
    /// validators the modules export (<c>[Export(typeof(PropertyValueValidatorBase))]</c> with one or more
    /// <see cref="PropertyValueValidatorMetadataAttribute"/>s: a target type, optionally a target type id, a
    /// validator group) are gathered from the application's container once, when first asked for.
    /// </summary>
    public sealed class ValidationManager
    {
        private static readonly Lazy<ValidationManager> m_Current = new Lazy<ValidationManager>(() => new ValidationManager(), true);

        public static ValidationManager Current => m_Current.Value;

        [ImportMany]
        private Lazy<PropertyValueValidatorBase, IValidatorMetadata>[] m_Validators = null;

        private ValidationManager()
        {
            AttributedModelServices.ComposeParts(GlobalContext.Container, this);
        }

        /// <summary>
        /// The validators registered for the target in one of the groups given (in any group when none is
        /// given): one of the export's attributes names a type the target is of and, if it names a type id,
        /// the target's type id.
        /// </summary>
        public IEnumerable<PropertyValueValidatorBase> GetPropertyValidatorsForTarget(object target, params string[] validatorKeys)
        {
            if (target == null)
                return Enumerable.Empty<PropertyValueValidatorBase>();

            return m_Validators.Where(x => IsFor(x.Metadata, target, validatorKeys)).Select(x => x.Value);
        }

        /// <summary>The validators registered for the target (as above) that validate the property given.</summary>
        public IEnumerable<PropertyValueValidatorBase> GetPropertyValidatorsForTarget(PropertyDefinitionBase property, object target, params string[] validatorKeys)
        {
            return GetPropertyValidatorsForTarget(target, validatorKeys).Where(x => x.PropertyBase == property);
        }

        /// <summary>
        /// (written from its callers, 332's variable choices for IEC 104 points): the validators of the groups
        /// given that validate the property for targets of the type given (and of the type id, when one is given): those
        /// a target of that type would be checked by.
        /// </summary>
        public IEnumerable<PropertyValueValidatorBase> GetPropertyValidatorsForType(PropertyDefinitionBase property, Type targetType, string targetTypeId, params string[] validatorKeys)
        {
            return m_Validators.Where(x => x.Value.PropertyBase == property && Enumerable.Range(0, x.Metadata.TargetType.Length).Any(i =>
                    (validatorKeys == null || validatorKeys.Length == 0 || validatorKeys.Contains(x.Metadata.ValidatorKey[i]))
                    && x.Metadata.TargetType[i] != null && x.Metadata.TargetType[i].IsAssignableFrom(targetType)
                    && (x.Metadata.TargetTypeId[i] == null || x.Metadata.TargetTypeId[i] == targetTypeId)))
                .Select(x => x.Value);
        }

        /// <summary>Whether any validator of the groups given (of any group when none is given) validates the property.</summary>
        public bool HasPropertyValidatorsForProperty(PropertyDefinitionBase property, params string[] validatorKeys)
        {
            return m_Validators.Any(x => InGroups(x.Metadata, validatorKeys) && x.Value.PropertyBase == property);
        }

        /// <summary>
        /// (written from its callers: 424's state-mapping and 312's link dialogs, 159): a validation of a value
        /// of the property against every target, by the validators of the groups given registered for each; null when
        /// no target has any.
        /// </summary>
        public Func<T, IEnumerable<ValidationResult>> BuildMultiValidation<T>(IEnumerable<object> targets, PropertyDefinitionBase property, params string[] validatorKeys)
        {
            var validators = (targets ?? Enumerable.Empty<object>())
                .SelectMany(target => GetPropertyValidatorsForTarget(property, target, validatorKeys).Select(validator => (target, validator)))
                .ToArray();
            if (validators.Length == 0)
                return null;
            return value => validators.Select(x => x.validator.Validate(x.target, value));
        }

        /// <summary>As above, the value's type given by the property's.</summary>
        public Func<T, IEnumerable<ValidationResult>> BuildMultiValidation<T>(IEnumerable<object> targets, PropertyDefinitionBase<T> property, params string[] validatorKeys)
        {
            return BuildMultiValidation<T>(targets, (PropertyDefinitionBase)property, validatorKeys);
        }

        /// <summary>
        /// (written from its callers, 255's BACnet server editor and 357): the value validated for the target
        /// by the target's validators of the property in the groups given, the highest-priority result (OK without any).
        /// </summary>
        public static ValidationResult ValidateThroughValidators<T>(object target, T value, PropertyDefinitionBase property, params string[] validatorKeys)
        {
            return Current.GetPropertyValidatorsForTarget(property, target, validatorKeys).Select(x => x.Validate(target, value)).PickHighestPriorityResult();
        }

        private static bool InGroups(IValidatorMetadata metadata, string[] validatorKeys)
        {
            return validatorKeys == null || validatorKeys.Length == 0 || metadata.ValidatorKey.Any(validatorKeys.Contains);
        }

        /// <summary>Each attribute of an export gives one entry in each of the metadata's arrays, at the same index.</summary>
        private static bool IsFor(IValidatorMetadata metadata, object target, string[] validatorKeys)
        {
            for (int i = 0; i < metadata.TargetType.Length; i++)
            {
                if ((validatorKeys == null || validatorKeys.Length == 0 || validatorKeys.Contains(metadata.ValidatorKey[i]))
                    && metadata.TargetType[i] != null && metadata.TargetType[i].IsInstanceOfType(target)
                    && (metadata.TargetTypeId[i] == null || target.IsItem(metadata.TargetTypeId[i])))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
