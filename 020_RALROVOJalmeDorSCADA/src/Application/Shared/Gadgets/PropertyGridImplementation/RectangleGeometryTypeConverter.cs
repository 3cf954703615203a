/*
 * Converts RectangleGeometry for a property grid: the base ExpandableObjectConverter supplies the
 * sub-properties, and the string conversion gives the summary on the collapsed row.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Globalization;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.PropertyGridImplementation
{
    public class RectangleGeometryTypeConverter : System.ComponentModel.ExpandableObjectConverter
    {
        public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, Type destinationType)
        {
            // Reports conversion to RectangleGeometry as supported, on top of whatever the base
            // allows.
            if (destinationType == typeof(RectangleGeometry))
            {
                return true;
            }
            // Always call base, otherwise Expandable Properties will not work!
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is RectangleGeometry)
            {
                RectangleGeometry il = (RectangleGeometry)value;
                // Formats as [(X,Y),(Width,Height)]; X=10, Y=20, Width=100, Height=50 gives
                // "[(10,20),(100,50)]".
                return ("[(" + il.X + "," + il.Y + "),(" + il.Width + "," + il.Height + ")]");
            }

            // Always call base, otherwise Expandable Properties will not work!
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
