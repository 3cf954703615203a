/*
 * Lets call sites write property.CreateValidator(delegate), with the value type inferred from the
 * property; the null and empty handling, coerce and custom flags keep their constructor defaults.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Definitions.Validation
{
    public static class ValidationExtensions
    {
        public static ValidatorImplementation<T> CreateValidator<T>(this PropertyDefinitionBase<T> property, Func<object, T, ValidationResult> validation, bool caresAboutTarget = true)
        {
            return new ValidatorImplementation<T>(property, validation, caresAboutTarget);
        }
    }
}
