/*
 * Collects a password on a touchscreen through an embedded LoginKeyboard control, with OK and
 * Cancel buttons that set the form's dialog result. Password is pushed into the keyboard when set
 * and read back from it only when OK is clicked.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Touchscreen
{

	public class LoginForm : System.Windows.Forms.Form
	{

		private string m_password;
		private Button btOK;
		private Button btCancel;
		internal LoginKeyboard loginKeyb;
		private System.ComponentModel.Container components;

		public string Password {
			get { return m_password; }
			set {
				m_password = value;
				// Setting both keeps the keyboard showing the value the caller supplied.
				this.loginKeyb.Password = value;
			}
		}

		public bool ShowEditedText {
			get { return this.loginKeyb.ShowEditedText; }
			set { this.loginKeyb.ShowEditedText = value; }
		}

		public LoginForm()
		{
			// Required for the Windows Form Designer
			InitializeComponent();
			this.loginKeyb.Password = m_password;
			this.loginKeyb.ShowEditedText = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.loginKeyb = new LoginKeyboard();
			this.btOK = new Button();
			this.btCancel = new Button();
			this.SuspendLayout();

			this.loginKeyb.Location = new Point(0, 0);
			this.loginKeyb.Name = "loginKeyb";
			this.loginKeyb.Password = "";
			this.loginKeyb.ShowEditedText = false;
			this.loginKeyb.Size = new Size(240, 352);
			this.loginKeyb.TabIndex = 0;
			// 
			// btOK
			// 
			this.btOK.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left);
			this.btOK.DialogResult = DialogResult.OK;
			this.btOK.FlatStyle = FlatStyle.Flat;
			this.btOK.Location = new Point(120, 352);
			this.btOK.Name = "btOK";
			this.btOK.Size = new Size(120, 40);
			this.btOK.TabIndex = 1;
			this.btOK.Text = "OK";
			this.btOK.Click += new EventHandler(this.btOK_Click);

			this.btCancel.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left);
			this.btCancel.DialogResult = DialogResult.Cancel;
			this.btCancel.FlatStyle = FlatStyle.Flat;
			this.btCancel.Location = new Point(0, 352);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new Size(120, 40);
			this.btCancel.TabIndex = 2;
			this.btCancel.Text = "Cancel";
			this.AcceptButton = this.btOK;
			this.AutoScaleBaseSize = new Size(5, 13);
			this.CancelButton = this.btCancel;

			this.ClientSize = new Size(242, 394);

			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.loginKeyb);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Name = "LoginForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "LoginForm";
			this.ResumeLayout(false);
		}

		private void btOK_Click(object sender, EventArgs e)
		{
			// Cancel has no handler, so after a cancelled dialog Password still returns the
			// previously set value, not what was typed.
			m_password = loginKeyb.Password;
		}
	}
}
