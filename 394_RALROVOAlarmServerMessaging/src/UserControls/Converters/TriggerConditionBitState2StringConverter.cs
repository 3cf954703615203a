/*
 * Turns a nullable trigger-condition bit into display text: null means the bit is ignored, and
 * true and false become set and not set.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace RALROVO.AlarmServer.Messaging.UserControls.Converters
{
    public class TriggerConditionBitState2StringConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return "Don't care";
            else
            {
                // Any non-null value must be a boxed bool, otherwise this cast throws
                // InvalidCastException.
                if ((bool)value)
                    return "Set";
                else
                    return "Not set";
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
