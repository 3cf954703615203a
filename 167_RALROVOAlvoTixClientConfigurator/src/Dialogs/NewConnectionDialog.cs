/*
 * Builds a fixed-size dialog in code that collects a new connection's id, host, port and login;
 * the caller reads the public controls after ShowDialog returns OK. The field helper places each
 * label and input by row. The OK handler closes the dialog only when the id passes the check
 * against the list handed to the constructor.
 */
using System.Collections;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Client.Configurator.Dialogs
{
	/// <summary>
	/// Asks for a new connection's id, runtime host and port and login; the form reads the fields on
	/// OK. An empty id or one of the given existing connection ids is refused.
	/// </summary>
	public class NewConnectionDialog : Form
	{
		public TextBox tbCID, tbHost, tbUserName, tbPassword;
		public NumericUpDown nmPort;
		private ArrayList m_connections;

		public NewConnectionDialog(ArrayList connections)
		{
			// Kept by reference, so the check sees the list as it is when OK is pressed.
			m_connections = connections;
			tbCID = Field("Connection ID:", 0, new TextBox());
			tbHost = Field("Host:", 1, new TextBox());
			tbHost.Text = "localhost";
			nmPort = Field("Port:", 2, new NumericUpDown());
			nmPort.Maximum = 65535;
			nmPort.Value = 12345;
			tbUserName = Field("User name:", 3, new TextBox());
			tbPassword = Field("Password:", 4, new TextBox());
			tbPassword.PasswordChar = '*';
			Button ok = new Button();
			ok.Text = "OK";
			ok.SetBounds(124, 150, 75, 23);
			ok.Click += delegate
			{
				// The trimmed test refuses a blank or whitespace-only id, while the Contains test
				// compares the text as typed. When DialogResult is not set, the form stays open.
				if (tbCID.Text.Trim() == "" || m_connections.Contains(tbCID.Text))
					MessageBox.Show("Enter a connection ID that is not used yet.", "New connection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				else
					DialogResult = DialogResult.OK;
			};
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(205, 150, 75, 23);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new System.Drawing.Size(292, 185);
			Text = "New connection";
		}

		/// <summary>
		/// Rows are 27 pixels apart and each label sits 3 pixels lower than its control: row 2 puts
		/// the label at y 69 and the control at y 66.
		/// </summary>
		private T Field<T>(string label, int row, T control) where T : Control
		{
			Label l = new Label();
			l.Text = label;
			l.SetBounds(12, 15 + row * 27, 95, 20);
			control.SetBounds(110, 12 + row * 27, 170, 20);
			Controls.Add(l);
			Controls.Add(control);
			return control;
		}
	}
}
