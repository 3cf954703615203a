/*
 * Lets a property grid show a UiTabPanel by its Text. Conversion to the panel type is reported as
 * possible, and a panel converted to string yields its Text. Every other case goes to the
 * UITabLayoutConverter base.
 */
using Janus.Windows.UI.Tab;
using System;
using System.ComponentModel;

namespace RALROVO.JalmeDor.SCADA.Prototype.SchemaEditor.PropertyGridImplementation
{
	class UiTabPanelTypeConverter : UITabLayoutConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(UiTabPanel) ? true : base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			return destinationType == typeof(string) && value is UiTabPanel ? ((UiTabPanel)value).Text : base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
