/*
 * Lets a PropertyGrid show a VisualAttributes value as an expandable node whose collapsed text
 * lists its background colour, border visibility and font in parentheses. Expanding the node, and
 * every other conversion, is left to ExpandableObjectConverter.
 */
using System;
using System.ComponentModel;

using RALROVO.JalmeDor.SCADA.Application.Shared.Schemas;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using System.Globalization;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.PropertyGridImplementation
{
    class VisualAttributesTypeConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context,
           Type destinationType)
        {
            if (destinationType == typeof(VisualAttributes))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,object value,
           Type destinationType)
        {
            // For example, a value whose three parts print as A, B and C gives "(A,B,C)". Each
            // part goes through string concatenation, so a null part adds nothing between the
            // commas.
            if (destinationType == typeof(string) && value is VisualAttributes)
            {
                VisualAttributes va = (VisualAttributes)value;

                return "(" + va.BackgroundColor + "," +  va.BorderVisibility + "," + va.Font + ")";
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
