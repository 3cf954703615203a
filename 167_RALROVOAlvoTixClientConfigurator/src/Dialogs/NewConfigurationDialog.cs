using System.Windows.Forms;

namespace RALROVO.AlvoTix.Client.Configurator.Dialogs
{
	/// <summary>
	/// Asks which kind of client the new configuration is for; the form fills cmbClientType with the
	/// client types and reads the chosen one's text on OK.
	/// </summary>
	public class NewConfigurationDialog : Form
	{
		public ComboBox cmbClientType;

		public NewConfigurationDialog()
		{
			Label label = new Label();
			label.Text = "Client type:";
			label.SetBounds(12, 15, 80, 20);
			cmbClientType = new ComboBox();
			cmbClientType.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbClientType.SetBounds(95, 12, 220, 21);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(159, 48, 75, 23);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(240, 48, 75, 23);
			Controls.AddRange(new Control[] { label, cmbClientType, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new System.Drawing.Size(327, 83);
			Text = "New configuration";
		}
	}
}
