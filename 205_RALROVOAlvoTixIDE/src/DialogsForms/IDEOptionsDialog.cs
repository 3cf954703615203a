/*
 * Edits one setting, the COM port of the hardware licence key, with a check box meaning no key.
 * HWKeyPort folds both into one int, 0 for no key. Its setter sets the check box and a clamped
 * port.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.IDE.DialogsForms
{
	/// <summary>
	/// The IDE's options: the serial port of the hardware licence key (0: no key is used).
	/// </summary>
	public class IDEOptionsDialog : Form
	{
		private CheckBox cbDontUseHWKey;
		private NumericUpDown nmHWKeyPort;

		public IDEOptionsDialog()
		{
			Text = "Options";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(300, 110);
			cbDontUseHWKey = new CheckBox();
			cbDontUseHWKey.Text = "Don't use the hardware key";
			cbDontUseHWKey.SetBounds(12, 12, 276, 20);
			// The port box is disabled while no key is used. The handler fires only when the check
			// state changes.
			cbDontUseHWKey.CheckedChanged += delegate { nmHWKeyPort.Enabled = !cbDontUseHWKey.Checked; };
			Label lbPort = new Label();
			lbPort.Text = "Hardware key on COM";
			lbPort.SetBounds(12, 43, 150, 20);
			nmHWKeyPort = new NumericUpDown();
			// COM ports 1 to 255. The value 0 is never a port; it means no key.
			nmHWKeyPort.Minimum = 1;
			nmHWKeyPort.Maximum = 255;
			nmHWKeyPort.SetBounds(170, 40, 60, 20);
			Button btOK = new Button();
			btOK.Text = "OK";
			btOK.DialogResult = DialogResult.OK;
			btOK.SetBounds(132, 76, 75, 25);
			Button btCancel = new Button();
			btCancel.Text = "Cancel";
			btCancel.DialogResult = DialogResult.Cancel;
			btCancel.SetBounds(213, 76, 75, 25);
			Controls.AddRange(new Control[] { cbDontUseHWKey, lbPort, nmHWKeyPort, btOK, btCancel });
			AcceptButton = btOK;
			CancelButton = btCancel;
		}

		public bool DontUseHWKey
		{
			get { return cbDontUseHWKey.Checked; }
			set { cbDontUseHWKey.Checked = value; }
		}

		/// <summary>0 when no key is used.</summary>
		public int HWKeyPort
		{
			get { return DontUseHWKey ? 0 : (int)nmHWKeyPort.Value; }
			// NumericUpDown rejects out-of-range values, hence the clamp. Setting 0 checks the box
			// and shows port 1. Setting 300 shows 255 with the key used, and the getter then
			// reports 255.
			set { DontUseHWKey = value == 0; nmHWKeyPort.Value = Math.Max(nmHWKeyPort.Minimum, Math.Min(nmHWKeyPort.Maximum, value)); }
		}
	}
}
