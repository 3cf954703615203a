/*
 * One-way WPF converter that shows the plain full name of the type of the element a
 * VariableModelReference points to. Null, other values and unresolved references show the
 * localized "n/a".
 */
using System;
using System.Globalization;
using System.Windows.Data;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;


namespace RALROVO.SharkPLC.IDE.Controls.Converters
{
    public class VariableModelReferenceTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The IsResolved check comes first, so Element is only read on a resolved reference.
            if (value is not null && value is VariableModelReference { IsResolved: true } reference)
            {
                return reference.Element.Type.GetFullNamePlain();
            }

            return GT._("n/a");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
