/*
 * One-way WPF converter that shows a VariableModelReference as its full path. Null or any other
 * value shows the localized text "n/a", and converting back always yields an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;


namespace RALROVO.SharkPLC.IDE.Controls.Converters
{
    public class VariableModelReferenceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not null && value is VariableModelReference reference)
            {
                return reference.GetFullPath();
            }

            return GT._("n/a");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
