/*
 * A property-grid converter for AnalogPlusMinusGadget. Because it derives from
 * ExpandableObjectConverter, the grid can expand the gadget's properties, while the collapsed row
 * shows the gadget's own ToString text.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.BasicGadgets;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets.PropertyGridImplementation.GadgetsPropertyGridImplementation
{
	internal class AnalogPlusMinusGadgetTypeConverter : ExpandableObjectConverter
	{
		/// <summary>
		/// Conversion to AnalogPlusMinusGadget itself is reported as supported. Every other target
		/// type is decided by the base converter.
		/// </summary>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(AnalogPlusMinusGadget))
			{
				return true;
			}
			return base.CanConvertTo (context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			// Only a string target with a gadget value uses the gadget's ToString. Everything else
			// falls back to the base converter.
			if (destinationType == typeof(string)&& value is AnalogPlusMinusGadget)
			{
				AnalogPlusMinusGadget g = (AnalogPlusMinusGadget)value;
				return g.ToString();
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

}
