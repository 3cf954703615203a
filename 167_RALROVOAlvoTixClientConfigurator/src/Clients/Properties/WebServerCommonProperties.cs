/*
 * Edit panel for web server client-wide settings. One group holds protocol, port, HTTPS key file
 * and key password; another holds login name, password, PIN and timeout. The input controls are
 * internal so configuration classes in the same assembly can read and fill them directly. A browse
 * button fills the key file box.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Client.Configurator.Clients.Properties
{
	public class WebServerCommonProperties : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		internal System.Windows.Forms.TextBox tbPIN;
		internal System.Windows.Forms.TextBox tbPassword;
		internal System.Windows.Forms.TextBox tbUserName;
		/// <summary>
		/// Shown as HH:mm:ss with up-down arrows, so the user edits only hours, minutes and
		/// seconds.
		/// </summary>
		internal System.Windows.Forms.DateTimePicker dtTimeout;
		private System.Windows.Forms.GroupBox gbAlvoTixWebServerCommon;
		private System.Windows.Forms.GroupBox gbWebServerSettings;
		private System.Windows.Forms.Label label7;
		internal System.Windows.Forms.ComboBox cmbProtocol;
		private System.Windows.Forms.Label label8;
		/// <summary>
		/// The range is 0 to 65535: Maximum is set below, and Minimum keeps the NumericUpDown
		/// default of 0.
		/// </summary>
		internal System.Windows.Forms.NumericUpDown nmPort;
		private System.Windows.Forms.Label label9;
		internal System.Windows.Forms.TextBox tbKeyFile;
		private System.Windows.Forms.Label label10;
		internal System.Windows.Forms.TextBox tbKeyPassword;
		private System.Windows.Forms.Button btOpenKeyfile;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public WebServerCommonProperties()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.gbAlvoTixWebServerCommon = new System.Windows.Forms.GroupBox();
			this.dtTimeout = new System.Windows.Forms.DateTimePicker();
			this.tbPIN = new System.Windows.Forms.TextBox();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.tbUserName = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.gbWebServerSettings = new System.Windows.Forms.GroupBox();
			this.btOpenKeyfile = new System.Windows.Forms.Button();
			this.tbKeyPassword = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.tbKeyFile = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.nmPort = new System.Windows.Forms.NumericUpDown();
			this.label8 = new System.Windows.Forms.Label();
			this.cmbProtocol = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.gbAlvoTixWebServerCommon.SuspendLayout();
			this.gbWebServerSettings.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nmPort)).BeginInit();
			this.SuspendLayout();
			// 
			// gbAlvoTixWebServerCommon
			// 
			this.gbAlvoTixWebServerCommon.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
					| System.Windows.Forms.AnchorStyles.Left) 
					| System.Windows.Forms.AnchorStyles.Right;
			this.gbAlvoTixWebServerCommon.Controls.Add(this.dtTimeout);
			this.gbAlvoTixWebServerCommon.Controls.Add(this.tbPIN);
			this.gbAlvoTixWebServerCommon.Controls.Add(this.tbPassword);
			this.gbAlvoTixWebServerCommon.Controls.Add(this.tbUserName);
			this.gbAlvoTixWebServerCommon.Controls.Add(this.label6);
			this.gbAlvoTixWebServerCommon.Controls.Add(this.label5);
			this.gbAlvoTixWebServerCommon.Controls.Add(this.label4);
			this.gbAlvoTixWebServerCommon.Controls.Add(this.label3);
			this.gbAlvoTixWebServerCommon.Controls.Add(this.label2);
			this.gbAlvoTixWebServerCommon.Controls.Add(this.label1);
			this.gbAlvoTixWebServerCommon.Location = new System.Drawing.Point(0, 168);
			this.gbAlvoTixWebServerCommon.Name = "gbAlvoTixWebServerCommon";
			this.gbAlvoTixWebServerCommon.Size = new System.Drawing.Size(368, 192);
			this.gbAlvoTixWebServerCommon.TabIndex = 1;
			this.gbAlvoTixWebServerCommon.TabStop = false;
			this.gbAlvoTixWebServerCommon.Text = "AlvoTix Web Panel properties";
			// 
			// dtTimeout
			// 
			this.dtTimeout.CustomFormat = "HH:mm:ss";
			this.dtTimeout.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtTimeout.Location = new System.Drawing.Point(104, 160);
			this.dtTimeout.Name = "dtTimeout";
			this.dtTimeout.ShowUpDown = true;
			this.dtTimeout.Size = new System.Drawing.Size(96, 20);
			this.dtTimeout.TabIndex = 3;
			// 
			// tbPIN
			// 
			this.tbPIN.Location = new System.Drawing.Point(104, 136);
			this.tbPIN.Name = "tbPIN";
			this.tbPIN.TabIndex = 2;
			this.tbPIN.Text = "";
			// 
			// tbPassword
			// 
			this.tbPassword.Location = new System.Drawing.Point(104, 72);
			this.tbPassword.Name = "tbPassword";
			this.tbPassword.PasswordChar = '*';
			this.tbPassword.Size = new System.Drawing.Size(104, 20);
			this.tbPassword.TabIndex = 1;
			this.tbPassword.Text = "";
			// 
			// tbUserName
			// 
			this.tbUserName.Location = new System.Drawing.Point(104, 48);
			this.tbUserName.Name = "tbUserName";
			this.tbUserName.Size = new System.Drawing.Size(104, 20);
			this.tbUserName.TabIndex = 0;
			this.tbUserName.Text = "";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(16, 112);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(67, 16);
			this.label6.TabIndex = 5;
			this.label6.Text = "WriteAccess";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(32, 160);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(45, 16);
			this.label5.TabIndex = 4;
			this.label5.Text = "Timeout";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(32, 136);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(23, 16);
			this.label4.TabIndex = 3;
			this.label4.Text = "PIN";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(32, 72);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(54, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "Password";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(32, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(34, 16);
			this.label2.TabIndex = 1;
			this.label2.Tag = "";
			this.label2.Text = "Name";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(16, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(32, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Login";
			// 
			// gbWebServerSettings
			// 
			this.gbWebServerSettings.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
					| System.Windows.Forms.AnchorStyles.Right;
			this.gbWebServerSettings.Controls.Add(this.btOpenKeyfile);
			this.gbWebServerSettings.Controls.Add(this.tbKeyPassword);
			this.gbWebServerSettings.Controls.Add(this.label10);
			this.gbWebServerSettings.Controls.Add(this.tbKeyFile);
			this.gbWebServerSettings.Controls.Add(this.label9);
			this.gbWebServerSettings.Controls.Add(this.nmPort);
			this.gbWebServerSettings.Controls.Add(this.label8);
			this.gbWebServerSettings.Controls.Add(this.cmbProtocol);
			this.gbWebServerSettings.Controls.Add(this.label7);
			this.gbWebServerSettings.Location = new System.Drawing.Point(0, 0);
			this.gbWebServerSettings.Name = "gbWebServerSettings";
			this.gbWebServerSettings.Size = new System.Drawing.Size(368, 160);
			this.gbWebServerSettings.TabIndex = 2;
			this.gbWebServerSettings.TabStop = false;
			this.gbWebServerSettings.Text = "Web Server Settings";
			// 
			// btOpenKeyfile
			// 
			this.btOpenKeyfile.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btOpenKeyfile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btOpenKeyfile.Location = new System.Drawing.Point(312, 86);
			this.btOpenKeyfile.Name = "btOpenKeyfile";
			this.btOpenKeyfile.Size = new System.Drawing.Size(40, 23);
			this.btOpenKeyfile.TabIndex = 10;
			this.btOpenKeyfile.Text = "...";
			this.btOpenKeyfile.Click += new System.EventHandler(this.btOpenKeyfile_Click);
			// 
			// tbKeyPassword
			// 
			this.tbKeyPassword.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
					| System.Windows.Forms.AnchorStyles.Right;
			this.tbKeyPassword.Location = new System.Drawing.Point(104, 128);
			this.tbKeyPassword.Name = "tbKeyPassword";
			this.tbKeyPassword.Size = new System.Drawing.Size(248, 20);
			this.tbKeyPassword.TabIndex = 9;
			this.tbKeyPassword.Text = "";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(24, 112);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(200, 16);
			this.label10.TabIndex = 8;
			this.label10.Tag = "";
			this.label10.Text = "Key password (for HTTPS certification)";
			// 
			// tbKeyFile
			// 
			this.tbKeyFile.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
					| System.Windows.Forms.AnchorStyles.Right;
			this.tbKeyFile.Location = new System.Drawing.Point(104, 88);
			this.tbKeyFile.Name = "tbKeyFile";
			this.tbKeyFile.Size = new System.Drawing.Size(200, 20);
			this.tbKeyFile.TabIndex = 7;
			this.tbKeyFile.Text = "";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(24, 72);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(166, 16);
			this.label9.TabIndex = 6;
			this.label9.Tag = "";
			this.label9.Text = "Key file (for HTTPS certification)";
			// 
			// nmPort
			// 
			this.nmPort.Location = new System.Drawing.Point(104, 48);
			this.nmPort.Maximum = new System.Decimal(new int[] {
																   65535,
																   0,
																   0,
																   0});
			this.nmPort.Name = "nmPort";
			this.nmPort.TabIndex = 5;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(24, 48);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(25, 16);
			this.label8.TabIndex = 4;
			this.label8.Tag = "";
			this.label8.Text = "Port";
			// 
			// cmbProtocol
			// 
			this.cmbProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbProtocol.Items.AddRange(new object[] {
															 "HTTP",
															 "HTTPS"});
			this.cmbProtocol.Location = new System.Drawing.Point(104, 24);
			this.cmbProtocol.Name = "cmbProtocol";
			this.cmbProtocol.Size = new System.Drawing.Size(121, 21);
			this.cmbProtocol.TabIndex = 3;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(24, 26);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(46, 16);
			this.label7.TabIndex = 2;
			this.label7.Tag = "";
			this.label7.Text = "Protocol";
			// 
			// WebServerCommonProperties
			// 
			this.Controls.Add(this.gbWebServerSettings);
			this.Controls.Add(this.gbAlvoTixWebServerCommon);
			this.Name = "WebServerCommonProperties";
			this.Size = new System.Drawing.Size(368, 360);
			this.gbAlvoTixWebServerCommon.ResumeLayout(false);
			this.gbWebServerSettings.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nmPort)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void btOpenKeyfile_Click(object sender, System.EventArgs e)
		{
			using(System.Windows.Forms.OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Filter = "Keyfile (*.p12)|*.p12|All files (*.*)|*.*";
				dlg.DefaultExt = "*.p12";
				// Starts browsing in the folder of the current entry; a relative entry is resolved
				// against the process's current directory.
				if (this.tbKeyFile.Text != "")
				{
					dlg.InitialDirectory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(this.tbKeyFile.Text));
				}
				
				// Cancelling leaves the existing path in place.
				if(dlg.ShowDialog() == DialogResult.OK)
				{
					this.tbKeyFile.Text = dlg.FileName; 
				}
			}
		}
	}
}
