using System;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.AlvoTix.IDE.Automation;

namespace RALROVO.AlvoTix.IDE
{
	/// <summary>
	/// Shown while the IDE loads its plug-ins; MainForm writes each loading step into lbStatus.
	/// </summary>
	public class SplashForm : Form
	{
		internal Label lbStatus;

		public SplashForm()
		{
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			ClientSize = new Size(360, 120);
			Label lbTitle = new Label();
			lbTitle.Text = "AlvoTix IDE";
			lbTitle.Font = new Font(Font.FontFamily, 16, FontStyle.Bold);
			lbTitle.SetBounds(16, 20, 328, 36);
			lbStatus = new Label();
			lbStatus.SetBounds(16, 80, 328, 20);
			Controls.Add(lbTitle);
			Controls.Add(lbStatus);
		}
	}

	/// <summary>
	/// The IDE's version and licence (REGISTERED or DEMO, as MainForm's licence check left it).
	/// </summary>
	public class AboutForm : Form
	{
		public AboutForm(IIDEAutomation ide_automation)
		{
			Text = "About AlvoTix IDE";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(360, 130);
			Label lbInfo = new Label();
			lbInfo.SetBounds(16, 16, 328, 64);
			lbInfo.Text = "AlvoTix IDE " + Application.ProductVersion + Environment.NewLine +
				(MainForm.LicenseInformation.Authorized ? "REGISTERED" : "DEMO");
			Button btOK = new Button();
			btOK.Text = "OK";
			btOK.DialogResult = DialogResult.OK;
			btOK.SetBounds(269, 92, 75, 25);
			Controls.Add(lbInfo);
			Controls.Add(btOK);
			AcceptButton = btOK;
		}
	}

	/// <summary>
	/// Asks for one line of text (e.g. a new directory's name); the answer is in tbInput.
	/// </summary>
	public class InputBoxForm : Form
	{
		internal TextBox tbInput;

		public InputBoxForm(string caption, string default_text)
		{
			Text = caption;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(320, 80);
			tbInput = new TextBox();
			tbInput.Text = default_text;
			tbInput.SetBounds(12, 12, 296, 20);
			Button btOK = new Button();
			btOK.Text = "OK";
			btOK.DialogResult = DialogResult.OK;
			btOK.SetBounds(152, 44, 75, 25);
			Button btCancel = new Button();
			btCancel.Text = "Cancel";
			btCancel.DialogResult = DialogResult.Cancel;
			btCancel.SetBounds(233, 44, 75, 25);
			Controls.Add(tbInput);
			Controls.Add(btOK);
			Controls.Add(btCancel);
			AcceptButton = btOK;
			CancelButton = btCancel;
		}
	}
}

namespace RALROVO.AlvoTix.IDE.DialogsForms
{
	/// <summary>
	/// A modeless progress window for a long wait; the user can't close it until the caller sets
	/// CloseAllowed.
	/// </summary>
	public class ProgressDialog : Form
	{
		internal ProgressBar pbProgress;
		public bool CloseAllowed;

		public ProgressDialog(string text)
		{
			Text = text;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = false;
			ControlBox = false;
			ClientSize = new Size(320, 48);
			pbProgress = new ProgressBar();
			pbProgress.SetBounds(12, 12, 296, 23);
			Controls.Add(pbProgress);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (!CloseAllowed && e.CloseReason == CloseReason.UserClosing)
				e.Cancel = true;
			base.OnFormClosing(e);
		}
	}
}
