/*
 * A WPF validation rule that rejects input parsing as the integer zero with a localized message,
 * while null or non-numeric text passes.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base.Resources;
using System.Globalization;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor.Validation
{
    internal class NonZeroValueValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int result;

            // For example, "0", "-0" and "00" all parse to zero and fail.
            if (int.TryParse(value?.ToString(), out result))
            {
                if (result == 0)
                {
                    return new ValidationResult(false, Strings.ValueCantBeZero);
                }
            }

            return ValidationResult.ValidResult;
        }
    }
}
