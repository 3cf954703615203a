/*
 * WPF ValidationRule that rejects integer text whose value is zero or below.
 */
using System.Globalization;
using System.Windows.Controls;

using RALROVO.Core.Gettext;

namespace RALROVO.Controls.Wpf.Validators
{
    /// <summary>
    /// Wpf validator, which checks if string contains integer greater than 0.
    /// </summary>
    public sealed class IntegerPositiveValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Text that is null or does not parse as int passes this rule; only a parsed value of
            // zero or less fails.
            if (int.TryParse(value?.ToString(), out int number))
            {
                if (number <= 0)
                {
                    return new ValidationResult(false, GT._("Value must be greater than zero."));
                }
            }

            return ValidationResult.ValidResult;
        }
    }
}
