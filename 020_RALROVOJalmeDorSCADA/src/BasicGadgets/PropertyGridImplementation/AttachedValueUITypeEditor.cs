/*
 * Makes the property grid edit the value through a modal dialog button. EditValue is inherited
 * from UITypeEditor, which returns the value unchanged.
 */
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
namespace RALROVO.JalmeDor.SCADA.BasicGadgets.PropertyGridImplementation
{
	public class AttachedValueUITypeEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
