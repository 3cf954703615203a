/*
 * Lets the property grid choose a buffer file name that does not exist yet, by turning off the
 * dialog's file and path existence checks.
 */
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
    public class BufferFileNameEditor :  System.Windows.Forms.Design.FileNameEditor
    {
#region FileNameEditor Members

        protected override void InitializeDialog(OpenFileDialog openFileDialog)
        {

            base.InitializeDialog(openFileDialog);
            openFileDialog.CheckPathExists = false;
            openFileDialog.CheckFileExists = false;
        }
#endregion
    }
}
