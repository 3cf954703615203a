/*
 * Lets a property grid pick a file through a modal open-file dialog filtered to WAV files, with an
 * all-files option; the chosen path replaces the value, while Cancel returns the old value
 * unchanged.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.IDE.VariablesAccess
{
    public class WavFilePropertyEditor : UITypeEditor
    {
        public WavFilePropertyEditor()
        {
            
        }

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.DefaultExt = "wav";
            ofd.Filter = "WAV files (*.wav)|*.wav|All files (*.*)|*.*";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                return ofd.FileName;
            }

            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            
            // Modal style makes the grid show an ellipsis button that calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }

        public override void  PaintValue(PaintValueEventArgs e)
        {
 	        base.PaintValue(e);
        }
    }
}
