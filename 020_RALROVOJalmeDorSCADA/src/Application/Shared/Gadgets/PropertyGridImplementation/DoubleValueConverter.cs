/*
 * A property-grid converter for double values that shows them as text rounded to one decimal
 * place; every other conversion goes to the standard DoubleConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;


namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.PropertyGridImplementation
{
 
	internal class DoubleValueConverter : DoubleConverter
	{
	
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(double))
			{
				return true;
			}
			return base.CanConvertTo (context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string)&& value is double)
			{
				// The "0.0" pattern rounds to one decimal, so 3.14159 shows as "3.1" and 12 as
				// "12.0". String.Format without a provider uses the current thread culture, not
				// the culture argument.
				return String.Format("{0:0.0}", value);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}


}
