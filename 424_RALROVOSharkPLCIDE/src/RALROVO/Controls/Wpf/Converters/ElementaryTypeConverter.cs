/*
 * One-way converter that shows an ElementaryType as the type name looked up from its Type value.
 * Any other input shows the localized "n/a", and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;


namespace RALROVO.Controls.Wpf.Converters
{
    public class ElementaryTypeConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ElementaryType eValue)
            {
                // The name comes from a static lookup keyed by eValue.Type, and its Value is what
                // is displayed.
                return ElementaryType.GetTypename(eValue.Type).Value;
            }

            return GT._("n/a");
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
