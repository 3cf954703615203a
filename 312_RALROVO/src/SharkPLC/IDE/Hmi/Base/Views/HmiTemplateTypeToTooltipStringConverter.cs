/*
 * WPF value converter that turns an HmiTemplateType into a tooltip string, one fixed text per
 * known template kind passed through GT._. Any value that is not an HmiTemplateType, and any enum
 * value without a case, yields null. Conversion back is not supported and throws.
 */
using System;
using System.Linq;

using System.Windows.Data;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

using System.Windows;
using System.Windows.Controls;

using System.ComponentModel;            //For custom and standard type converters!

using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
    [ValueConversion(typeof(HmiTemplateType), typeof(String))]
    public class HmiTemplateTypeToTooltipStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value or a value of another type fails this check and falls through to return
            // null.
            if (value is HmiTemplateType)
            {
                var hmiTemplateType = (HmiTemplateType)value;
                switch (hmiTemplateType)
                {
                    case HmiTemplateType.FunctionBlock: return GT._("Template containing variables from a function block");
                    case HmiTemplateType.Program: return GT._("Template containing variables from a program");
                    case HmiTemplateType.PLC: return GT._("Template with a single connection to a runtime");
                    case HmiTemplateType.Terminal: return GT._("Template with multiple connections to one or more runtimes");
                    // Enum values without a case, including undefined numeric ones, return null.
                    default: break;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
