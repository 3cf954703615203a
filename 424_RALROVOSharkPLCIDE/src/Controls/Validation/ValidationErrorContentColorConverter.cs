/*
 * One-way converter that chooses a brush for a WPF ValidationError shown in the UI. Any value that
 * is not a ValidationError gives null, and converting back throws.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;


namespace RALROVO.SharkPLC.IDE.Controls.Validation
{
    /// <summary>
    /// Returns Brushes.Red for Errors Brushes.Orange for Warnings
    /// </summary>
    public class ValidationErrorContentColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not ValidationError validationError)
            {
                return null;
            }

            // A WarningException in either the error content or the exception is enough to show
            // the error as a warning.
            return validationError.ErrorContent is WarningException || validationError.Exception is WarningException ? Brushes.Orange : Brushes.Red;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
