/*
 * Builds a fixed-size modal dialog that asks for a host, a port and a login. The four fields are
 * internal so the code that shows the dialog can fill and read them. Label and field pairs are
 * laid out in a loop, one row every 28 pixels. Connect and Cancel close the dialog through their
 * DialogResult, and Enter and Escape are mapped to them.
 */
using System.Drawing;
using System.Windows.Forms;
using RALROVO.AlvoTix.IDE.Automation;

namespace RALROVO.AlvoTix.IDE.VariablesAccess
{
	/// <summary>
	/// Asks where the remote runtime is (host, port) and the login to it; the caller fills in the
	/// project's last values and reads the fields back.
	/// </summary>
	public class RemoteDeviceAccess : Form
	{
		internal ComboBox cmbHost;
		internal NumericUpDown nmPort;
		internal TextBox tbUserName;
		internal TextBox tbPassword;

		public RemoteDeviceAccess(IIDEAutomation ide_automation)
		{
			Text = "Connect to a device";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(320, 160);

			cmbHost = new ComboBox();
			nmPort = new NumericUpDown();
			// Accepts port numbers from the default minimum of 0 up to 65535.
			nmPort.Maximum = 65535;
			tbUserName = new TextBox();
			tbPassword = new TextBox();
			// Masks typed characters with the system password character.
			tbPassword.UseSystemPasswordChar = true;
			Control[] fields = { cmbHost, nmPort, tbUserName, tbPassword };
			string[] captions = { "Host", "Port", "User name", "Password" };
			for (int i = 0; i < fields.Length; i++)
			{
				Label lb = new Label();
				lb.Text = captions[i];
				lb.SetBounds(12, 15 + i * 28, 90, 20);
				fields[i].SetBounds(110, 12 + i * 28, 198, 20);
				Controls.Add(lb);
				Controls.Add(fields[i]);
			}

			Button btOK = new Button();
			btOK.Text = "Connect";
			btOK.DialogResult = DialogResult.OK;
			btOK.SetBounds(152, 126, 75, 25);
			Button btCancel = new Button();
			btCancel.Text = "Cancel";
			btCancel.DialogResult = DialogResult.Cancel;
			btCancel.SetBounds(233, 126, 75, 25);
			Controls.Add(btOK);
			Controls.Add(btCancel);
			AcceptButton = btOK;
			CancelButton = btCancel;
		}
	}
}
