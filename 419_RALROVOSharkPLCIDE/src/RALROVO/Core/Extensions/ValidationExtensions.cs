/*
 * Links the property validators to ValidationResult levels and to exceptions. It runs every
 * applicable validator over an object's properties, converts results to and from exceptions by
 * level, and picks the most severe result from a set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.Core.Extensions
{
    public static class ValidationExtensions
    {
        /// <summary>
        /// This is a lazy iterator, so the null check, the validator lookup and the property reads
        /// run only when the result is enumerated. Grouping by property means each value is read
        /// once and shared by all of that property's validators.
        /// </summary>
        public static IEnumerable<(PropertyDefinitionBase Property, ValidationResult Result)> CommonPropertyValidation(
            this object target,
            ValidationResult.Levels minLevel = ValidationResult.Levels.Warning,
            params string[] validatorKeys)
        {
            if (target == null)
                yield break;

            var groups = ValidationManager.Current.GetPropertyValidatorsForTarget(target, validatorKeys)
                .GroupBy(v => v.PropertyBase);

            foreach (var group in groups)
            {
                var property = group.Key;
                var propertyType = property.PropertyValueType;
                var value = property.Get(target);

                foreach (var validator in group)
                {
                    // Validators whose ValueType is not assignable to the property's value type
                    // are skipped instead of being called with a value of the wrong type.
                    if (!propertyType.IsAssignableFrom(validator.ValueType)) 
                        continue;
                    var r = validator.Validate(target, value);
                    // Null results and results below minLevel (Warning by default) are dropped.
                    if (r is null || r.Level < minLevel) 
                        continue;
                    yield return (property, r);
                }
            }           
        }

        public static Exception ToException(this ValidationResult result)
        {
            if (result != null)
            {
                // Error and above become ValidationException, and Warning up to Error becomes
                // WarningException; lower levels and a null result give null.
                if (result.Level >= ValidationResult.Levels.Error)
                    return new ValidationException(result.Message);
                if (result.Level >= ValidationResult.Levels.Warning)
                    return new WarningException(result.Message);
            }

            return null;
        }

        public static ValidationResult ToValidationResult(this Exception exception)
        {
            if (exception != null)
            {
                // Only WarningException becomes a warning; every other exception becomes an error,
                // so warnings and errors survive a round trip through ToException.
                if (exception is WarningException)
                    return ValidationResult.CreateWarning(exception.Message);
                return ValidationResult.CreateError(exception.Message);
            }

            return null;
        }

        /// <summary>
        /// Null, empty or all-null input gives ValidationResult.OK. The first result at Error or
        /// above is returned at once without reading the rest. Otherwise the highest level wins,
        /// and the strict comparison keeps the earliest of equal levels, so [warning A, null,
        /// warning B] gives A.
        /// </summary>
        public static ValidationResult PickHighestPriorityResult(this IEnumerable<ValidationResult> pool)
        {
            if (pool == null)
                return ValidationResult.OK;

            using (var enu = pool.GetEnumerator())
            {
                if (!enu.MoveNext())
                    return ValidationResult.OK;

                ValidationResult max = null;
                do
                {
                    if (!(enu.Current is null) && enu.Current.Level >= ValidationResult.Levels.Error)
                        return enu.Current;

                    if (!(enu.Current is null) && (max is null || max.Level < enu.Current.Level))
                        max = enu.Current;
                } while (enu.MoveNext());

                return max ?? ValidationResult.OK;
            }
        }
    }
}
