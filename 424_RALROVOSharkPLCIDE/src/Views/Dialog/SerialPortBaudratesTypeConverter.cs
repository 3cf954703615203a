/*
 * Shows a SerialPortBaudRates value in bindings as its enum name without the CBR_ prefix. Other
 * values get a localized placeholder. Conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;


namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class SerialPortBaudratesTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SerialPortBaudRates)
            {
                // The prefix is cut by its length, so a member named CBR_9600 displays as 9600.
                return value.ToString().Substring("CBR_".Length);
            }
            else
            {
                return GT.@_("<unknown>");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
