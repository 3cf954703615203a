/*
 * Turns a bool binding value into an int, one way only. True gives the "true" number, and anything
 * else (false, null or a non-bool) gives the "false" number; these default to 1 and 0. A string
 * converter parameter can override them.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Xml;

    [ValueConversion(typeof(bool), typeof(int))]
    public class BoolToIntConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int falseValue = 0;
            int trueValue = 1;

            if (parameter is string)
            {
                // The parameter is read as "false;true" or as a lone true value. For example,
                // "5;7" gives 5 and 7, while "9" keeps false at 0 and makes true 9. Parts past the
                // second are ignored, and XmlConvert throws on a part that is not an integer.
                var values = (parameter as string).ToLowerInvariant().Split(';');
                if (values.Length >= 2)
                {
                    falseValue = XmlConvert.ToInt32(values[0]);
                    trueValue = XmlConvert.ToInt32(values[1]);
                }
                else if (values.Length >= 1)
                {
                    trueValue = XmlConvert.ToInt32(values[0]);
                }
            }

            if (value == null || !(value is bool) || !((bool)value))
            {
                return falseValue;
            }
            else
            {
                return trueValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only source-to-target bindings are supported.
            throw new NotSupportedException();
        }

        #endregion IValueConverter Members
    }
}
