/*
 * Modal property-grid editor that asks for a sound file with an open-file dialog and returns the
 * chosen path.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;

namespace RALROVO.JalmeDor.SCADA.Prototype.Components.VariablesAccess {
    public class WavFilePropertyEditor : UITypeEditor  {
        public WavFilePropertyEditor() {}

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.DefaultExt = "wav";
            // The first filter pair is selected at first, so .wav files are listed by default.
            ofd.Filter = "WAV files (*.wav)|*.wav|All files (*.*)|*.*";

            if (ofd.ShowDialog() == DialogResult.OK) {
                return ofd.FileName;
            }

            // Cancelling the dialog keeps the previous value.
            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
            return UITypeEditorEditStyle.Modal;
        }

        public override void PaintValue(PaintValueEventArgs e) {
            base.PaintValue(e);
        }
    }
}
