/*
 * Property-grid converter that shows a TimeButton as an expandable node and renders it as text
 * through TimeButton.ToString. CanConvertTo also reports true when the target is the TimeButton
 * type itself. Every other conversion falls back to ExpandableObjectConverter.
 */
using System;
using System.ComponentModel;
using RALROVO.JalmeDor.SCADA.BasicGadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses.PropertyGridImplementation
{
  class TimeButtonTypeConverter : ExpandableObjectConverter
  {
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      if (destinationType == typeof(TimeButton))
      {
        return true;
      }
      return base.CanConvertTo(context, destinationType);
    }
    public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
    {
      // Only a TimeButton going to string is handled here; any other pair goes to the base
      // converter.
      if (destinationType == typeof(string) && value is TimeButton)
      {
        TimeButton ziw = (TimeButton)value;
        return ziw.ToString();
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }
  }
}
