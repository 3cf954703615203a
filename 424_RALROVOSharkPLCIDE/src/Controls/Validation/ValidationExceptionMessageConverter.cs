/*
 * One-way converter for validation displays: an Exception becomes its Message text, any other
 * value, including null, becomes null, and converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;


namespace RALROVO.SharkPLC.IDE.Controls.Validation
{
    /// <summary>
    /// Returns Exception Message
    /// </summary>
    public class ValidationExceptionMessageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Exception exception)
            {
                return exception.Message;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
