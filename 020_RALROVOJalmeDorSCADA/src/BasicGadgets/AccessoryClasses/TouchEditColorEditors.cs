using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses
{
	/// <summary>
	/// Shows a TouchEditColor in the property grid by its colour name, with Color and Alpha below it.
	/// </summary>
	public class TouchEditColorTypeConverter : ExpandableObjectConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is TouchEditColor)
			{
				return ((TouchEditColor)value).Color.Name;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	/// <summary>
	/// Edits a TouchEditColor through the shared TouchEditColor.Dialog; the alpha stays as it is.
	/// </summary>
	public class TouchEditColorUITypeEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			TouchEditColor color = value as TouchEditColor;
			if (color != null)
			{
				TouchEditColor.Dialog.Color = color.Color;
				if (TouchEditColor.Dialog.ShowDialog() == DialogResult.OK)
				{
					color.Color = TouchEditColor.Dialog.Color;
				}
			}
			return value;
		}
	}

	/// <summary>
	/// The colour picker of TouchEditColor.Color.
	/// </summary>
	public class TouchEditColorPropertyUITypeEditor : ColorEditor
	{
	}
}
