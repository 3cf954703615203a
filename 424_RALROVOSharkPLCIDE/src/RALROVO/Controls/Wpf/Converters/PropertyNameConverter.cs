/*
 * One-way converter that builds a two-line label for a property definition from its metadata
 * display name, hint and raw Name. Other values show the localized "n/a", and converting back
 * always yields an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;


namespace RALROVO.Controls.Wpf.Converters
{
    public class PropertyNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not null && value is PropertyDefinitionBase propertyDefinition)
            {
                var uiName = MetadataProperties.DisplayName.Get(value);
                var uiDescription = MetadataProperties.Hint.Get(value);
                // The metadata display name is preferred, and the definition's Name is used when
                // it is null.
                var result = uiName ?? (value as PropertyDefinitionBase).Name;
                // A hint other than the empty string is appended in parentheses using the
                // localized "Description: {0}" format.
                if (uiDescription != "")
                {
                    result += " (" + SH.Format(GT._("Description: {0}"), uiDescription) + ")";
                }

                // The raw Name always goes on a second line. For example, "Speed", "Max rpm" and
                // "speed_max" give "Speed (Description: Max rpm)" and then "speed_max".
                result += "\r\n" + (value as PropertyDefinitionBase).Name;
                return result;
            }

            return GT._("n/a");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
