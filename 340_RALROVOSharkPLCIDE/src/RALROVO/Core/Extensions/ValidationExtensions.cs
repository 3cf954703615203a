using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// Provides extension methods related to validation of (E)ePLC document values.
    /// </summary>
    public static class ValidationExtensions
    {
        /// <summary>
        /// Validates the property of <paramref name="target"/> against it's assigned validators and returns all the non-null results.
        /// </summary>
        /// <param name="target">The non-null object thats value is to be validated.</param>
        /// <param name="platform">The current <see cref="DeployPlatformRegistration" />.</param>
        /// <param name="targetDevice">The target device <see cref="Item"/>.</param>
        /// <param name="minLevel">The minimum <see cref="ValidationResult.Levels" /> required to return a validation result.</param>
        /// <param name="validatorKeys">The keys of the property validators used to perform validation.</param>
        public static IEnumerable<Tuple<PropertyDefinitionBase, ValidationResult>> CommonPropertyValidation(this object target, DeployPlatformRegistration platform, Item targetDevice, ValidationResult.Levels minLevel = ValidationResult.Levels.Warning, params string[] validatorKeys)
        {
            // A null target yields an empty sequence rather than throwing; since this is an
            // iterator, the check runs only when enumeration starts.
            if (target == null)
                yield break;

            // Validators are grouped by property so each property value is read once and shared by
            // all of its validators.
            foreach (var validatorGroup in ValidationManager.Current.GetPropertyValidatorsForTarget(target, validatorKeys).GroupBy(v => v.PropertyBase))
            {
                var property = validatorGroup.Key;
                var valueType = property.PropertyValueType;
                // The value is read before any validator runs, so every validator in the group
                // sees the same snapshot.
                var propertyValue = property.Get(target);

                foreach (var validator in validatorGroup)
                {
                    // Validators whose value type is not assignable to the property's declared
                    // value type are skipped silently, so a mismatched validator never receives a
                    // value it cannot handle.
                    if (!valueType.IsAssignableFrom(validator.ValueType))
                        continue;

                    var result = validator.Validate(target, propertyValue, platform, targetDevice);

                    // A null result means there was nothing to validate; results below minLevel
                    // are dropped, so with the default Warning only warnings and higher are
                    // returned.
                    if (result == null || result.Level < minLevel)
                        continue;

                    yield return Tuple.Create(property, result);
                }
            }
        }

        /// <summary>
        /// Validates the <paramref name="target"/>'s property value.
        /// </summary>
        /// <param name="validator">The current <see cref="PropertyValueValidatorBase" />.</param>
        /// <param name="target">The property value target.</param>
        /// <param name="value">The property value.</param>
        /// <param name="platform">The current <see cref="DeployPlatformRegistration" />.</param>
        /// <param name="targetDevice">The target device <see cref="Item" />.</param>
        /// <returns>An instance of <see cref="ValidationResult" />, or null if there is nothing to validate.</returns>
        public static ValidationResult Validate(this PropertyValueValidatorBase validator, object target, object value, DeployPlatformRegistration platform, Item targetDevice)
        {
            // Platform-sensitive validators receive the platform and target device; all others get
            // only the target and value, so those arguments are ignored for them.
            if (validator is IDeployPlatformSensitivePropertyValueValidator contextSensitiveValidator)
                return contextSensitiveValidator.Validate(target, value, platform, targetDevice);

            return validator.Validate(target, value);
        }
    }
}
