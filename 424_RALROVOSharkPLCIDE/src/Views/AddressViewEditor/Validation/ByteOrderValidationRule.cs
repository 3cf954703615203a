using System.Globalization;
using System.Windows.Controls;
namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor.Validation
{
    using Resources = RALROVO.SharkPLC.IDE.Definitions.Hw.Base.Resources;

    /// <summary>
    /// Binding rule that rejects a byte order that is not a positive int before the view model
    /// validates its digits.
    /// </summary>
    internal class ByteOrderValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Edited value is Value from TextBox. It has to be Int type to apply to logic.
            // Value of ByteOrder has to be greater than 0.
            var values = value as object[];

            // The bound value arrives as an object array; only a positive int in the first slot is
            // accepted.
            if (values != null && values[0] is int && (int)values[0] > 0)
                return new ValidationResult(true, null);

            return new ValidationResult(false, Resources.Strings.InvalidValue);
        }
    }
}
