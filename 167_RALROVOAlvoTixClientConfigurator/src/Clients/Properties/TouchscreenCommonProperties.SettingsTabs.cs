/*
 * Provides a settings panel for the touchscreen client whose values live only in its controls,
 * with no data object in between. The owning form writes the public and internal fields before
 * showing the panel and reads them back afterwards. InitializeComponent lays out a basic tab, an
 * advanced tab for window size and position, and an alarms group docked below the tabs. The browse
 * buttons fill their text boxes through one folder dialog and two file dialogs that several
 * buttons share, so each handler prepares its dialog again before showing it. The panel checks
 * nothing while the user types, and ValidateValues is its only check of the entered values.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using RALROVO.AlvoTix.Client;
using RALROVO.AlvoTix.Client.Configurator;
using RALROVO.AlvoTix.DataAccess;

namespace RALROVO.AlvoTix.Client.Configurator.Clients.Properties
{
	/// <summary>
	/// Settings panel for the touchscreen client. The owner reads and writes the public and
	/// internal controls directly, so their names are part of its contract. Call ValidateValues
	/// before saving.
	/// </summary>
	public class TouchscreenCommonProperties : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox gbAlarmSettings;
		public System.Windows.Forms.TextBox tbDefaultWavFilesPath;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.Button btBrowseWavPath;
		public System.Windows.Forms.CheckBox cbPlayAlarmSounds;
		public System.Windows.Forms.TextBox tbAlarmsDefinitonFile;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Button btBrowseAlarmsDefinitonFile;
		public System.Windows.Forms.CheckBox cbShowAlarmDialog;
		public System.Windows.Forms.TextBox tbAlarmHistoryFile;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Button btBrowseAlarmHistoryFile;
		/// <summary>
		/// Accepts whole numbers from 0 to 65535 and starts at 100. Minimum is left at the
		/// NumericUpDown default of zero.
		/// </summary>
		public System.Windows.Forms.NumericUpDown udAlarmHistoryCount;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.FolderBrowserDialog fbBrowser;
		private System.Windows.Forms.SaveFileDialog dgSaveFile;
		private System.Windows.Forms.OpenFileDialog dgOpenFile;
		public System.Windows.Forms.CheckBox cbAlarmControlWithoutLogin;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tpBasic;
		private System.Windows.Forms.GroupBox gbTouchscreenBasic;
		/// <summary>
		/// Shows only the time of day as HH:mm:ss with a spinner, so the delay it holds runs from
		/// 00:00:00 to 23:59:59. The date part is never visible to the user.
		/// </summary>
		public System.Windows.Forms.DateTimePicker dtTimeoutAfterStart;
		private System.Windows.Forms.Label label1;
		public System.Windows.Forms.CheckBox cbShowCouldNotConnectDialog;
		public System.Windows.Forms.DateTimePicker dtLogoutTimeout;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label12;
		public System.Windows.Forms.CheckBox cbStartUnlocked;
		public System.Windows.Forms.TextBox tbConfirmOperatePassword;
		public System.Windows.Forms.TextBox tbConfirmLoginPassword;
		public System.Windows.Forms.TextBox tbCommErrorVariable;
		private System.Windows.Forms.Label label6;
		public System.Windows.Forms.TextBox tbOperatePassword;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// This box sits next to the "Service password" label, while tbOperatePassword sits next to
		/// "User password". Match by field name, not by label text, when reading these values.
		/// </summary>
		public System.Windows.Forms.TextBox tbLoginPassword;
		private System.Windows.Forms.Label label2;
		public System.Windows.Forms.TextBox tbDefaultBitmapPath;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button btBrowseBitmapPath;
		public System.Windows.Forms.TextBox tbVisualDefinitionFile;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Button btBrowseVisualDefinitionFile;
		private System.Windows.Forms.TabPage tpAdvanced;
		private System.Windows.Forms.GroupBox groupBox2;
		/// <summary>
		/// The mask "999999" allows up to six digits and no sign, so a position or size of 0 to
		/// 999999 can be entered but a negative one cannot. The box may also be left empty.
		/// </summary>
		internal System.Windows.Forms.MaskedTextBox tbPositionTop;
		internal System.Windows.Forms.MaskedTextBox tbPositionLeft;
		internal System.Windows.Forms.MaskedTextBox tbWindowHeight;
		internal System.Windows.Forms.MaskedTextBox tbWindowWidth;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label5;
		internal System.Windows.Forms.CheckBox cbRunInWindow;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public TouchscreenCommonProperties()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer-held components are released only on an explicit Dispose, not when the call
			// comes from finalization.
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
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tpBasic = new System.Windows.Forms.TabPage();
			this.gbTouchscreenBasic = new System.Windows.Forms.GroupBox();
			this.dtTimeoutAfterStart = new System.Windows.Forms.DateTimePicker();
			this.label1 = new System.Windows.Forms.Label();
			this.cbShowCouldNotConnectDialog = new System.Windows.Forms.CheckBox();
			this.dtLogoutTimeout = new System.Windows.Forms.DateTimePicker();
			this.label11 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.cbStartUnlocked = new System.Windows.Forms.CheckBox();
			this.tbConfirmOperatePassword = new System.Windows.Forms.TextBox();
			this.tbConfirmLoginPassword = new System.Windows.Forms.TextBox();
			this.tbCommErrorVariable = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.tbOperatePassword = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.tbLoginPassword = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.tbDefaultBitmapPath = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.btBrowseBitmapPath = new System.Windows.Forms.Button();
			this.tbVisualDefinitionFile = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.btBrowseVisualDefinitionFile = new System.Windows.Forms.Button();
			this.tpAdvanced = new System.Windows.Forms.TabPage();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.cbRunInWindow = new System.Windows.Forms.CheckBox();
			this.tbPositionTop = new System.Windows.Forms.MaskedTextBox();
			this.tbPositionLeft = new System.Windows.Forms.MaskedTextBox();
			this.tbWindowHeight = new System.Windows.Forms.MaskedTextBox();
			this.tbWindowWidth = new System.Windows.Forms.MaskedTextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.gbAlarmSettings = new System.Windows.Forms.GroupBox();
			this.cbAlarmControlWithoutLogin = new System.Windows.Forms.CheckBox();
			this.tbDefaultWavFilesPath = new System.Windows.Forms.TextBox();
			this.label16 = new System.Windows.Forms.Label();
			this.btBrowseWavPath = new System.Windows.Forms.Button();
			this.cbPlayAlarmSounds = new System.Windows.Forms.CheckBox();
			this.tbAlarmsDefinitonFile = new System.Windows.Forms.TextBox();
			this.label15 = new System.Windows.Forms.Label();
			this.btBrowseAlarmsDefinitonFile = new System.Windows.Forms.Button();
			this.cbShowAlarmDialog = new System.Windows.Forms.CheckBox();
			this.tbAlarmHistoryFile = new System.Windows.Forms.TextBox();
			this.label14 = new System.Windows.Forms.Label();
			this.btBrowseAlarmHistoryFile = new System.Windows.Forms.Button();
			this.udAlarmHistoryCount = new System.Windows.Forms.NumericUpDown();
			this.label13 = new System.Windows.Forms.Label();
			this.fbBrowser = new System.Windows.Forms.FolderBrowserDialog();
			this.dgSaveFile = new System.Windows.Forms.SaveFileDialog();
			this.dgOpenFile = new System.Windows.Forms.OpenFileDialog();
			this.groupBox1.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tpBasic.SuspendLayout();
			this.gbTouchscreenBasic.SuspendLayout();
			this.tpAdvanced.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.gbAlarmSettings.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.udAlarmHistoryCount)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.tabControl1);
			this.groupBox1.Controls.Add(this.gbAlarmSettings);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(707, 503);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Touchscreen common properties";
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tpBasic);
			this.tabControl1.Controls.Add(this.tpAdvanced);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(3, 16);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(701, 287);
			this.tabControl1.TabIndex = 4;
			// 
			// tpBasic
			// 
			this.tpBasic.Controls.Add(this.gbTouchscreenBasic);
			this.tpBasic.Location = new System.Drawing.Point(4, 22);
			this.tpBasic.Name = "tpBasic";
			this.tpBasic.Padding = new System.Windows.Forms.Padding(3);
			this.tpBasic.Size = new System.Drawing.Size(693, 261);
			this.tpBasic.TabIndex = 0;
			this.tpBasic.Text = "Basic settings";
			this.tpBasic.UseVisualStyleBackColor = true;
			// 
			// gbTouchscreenBasic
			// 
			this.gbTouchscreenBasic.Controls.Add(this.dtTimeoutAfterStart);
			this.gbTouchscreenBasic.Controls.Add(this.label1);
			this.gbTouchscreenBasic.Controls.Add(this.cbShowCouldNotConnectDialog);
			this.gbTouchscreenBasic.Controls.Add(this.dtLogoutTimeout);
			this.gbTouchscreenBasic.Controls.Add(this.label11);
			this.gbTouchscreenBasic.Controls.Add(this.label7);
			this.gbTouchscreenBasic.Controls.Add(this.label12);
			this.gbTouchscreenBasic.Controls.Add(this.cbStartUnlocked);
			this.gbTouchscreenBasic.Controls.Add(this.tbConfirmOperatePassword);
			this.gbTouchscreenBasic.Controls.Add(this.tbConfirmLoginPassword);
			this.gbTouchscreenBasic.Controls.Add(this.tbCommErrorVariable);
			this.gbTouchscreenBasic.Controls.Add(this.label6);
			this.gbTouchscreenBasic.Controls.Add(this.tbOperatePassword);
			this.gbTouchscreenBasic.Controls.Add(this.label3);
			this.gbTouchscreenBasic.Controls.Add(this.tbLoginPassword);
			this.gbTouchscreenBasic.Controls.Add(this.label2);
			this.gbTouchscreenBasic.Controls.Add(this.tbDefaultBitmapPath);
			this.gbTouchscreenBasic.Controls.Add(this.label4);
			this.gbTouchscreenBasic.Controls.Add(this.btBrowseBitmapPath);
			this.gbTouchscreenBasic.Controls.Add(this.tbVisualDefinitionFile);
			this.gbTouchscreenBasic.Controls.Add(this.label8);
			this.gbTouchscreenBasic.Controls.Add(this.btBrowseVisualDefinitionFile);
			this.gbTouchscreenBasic.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbTouchscreenBasic.Location = new System.Drawing.Point(3, 3);
			this.gbTouchscreenBasic.Name = "gbTouchscreenBasic";
			this.gbTouchscreenBasic.Size = new System.Drawing.Size(687, 255);
			this.gbTouchscreenBasic.TabIndex = 3;
			this.gbTouchscreenBasic.TabStop = false;
			// 
			// dtTimeoutAfterStart
			// 
			this.dtTimeoutAfterStart.CustomFormat = "HH:mm:ss";
			this.dtTimeoutAfterStart.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtTimeoutAfterStart.Location = new System.Drawing.Point(152, 192);
			this.dtTimeoutAfterStart.Name = "dtTimeoutAfterStart";
			this.dtTimeoutAfterStart.ShowUpDown = true;
			this.dtTimeoutAfterStart.Size = new System.Drawing.Size(96, 20);
			this.dtTimeoutAfterStart.TabIndex = 96;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 194);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(120, 16);
			this.label1.TabIndex = 97;
			this.label1.Text = "Startup delay";
			// 
			// cbShowCouldNotConnectDialog
			// 
			this.cbShowCouldNotConnectDialog.Location = new System.Drawing.Point(152, 216);
			this.cbShowCouldNotConnectDialog.Name = "cbShowCouldNotConnectDialog";
			this.cbShowCouldNotConnectDialog.Size = new System.Drawing.Size(312, 24);
			this.cbShowCouldNotConnectDialog.TabIndex = 95;
			this.cbShowCouldNotConnectDialog.Text = "Show dialog when could not connect to runtime";
			// 
			// dtLogoutTimeout
			// 
			this.dtLogoutTimeout.CustomFormat = "HH:mm:ss";
			this.dtLogoutTimeout.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtLogoutTimeout.Location = new System.Drawing.Point(152, 168);
			this.dtLogoutTimeout.Name = "dtLogoutTimeout";
			this.dtLogoutTimeout.ShowUpDown = true;
			this.dtLogoutTimeout.Size = new System.Drawing.Size(96, 20);
			this.dtLogoutTimeout.TabIndex = 10;
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(264, 26);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(48, 16);
			this.label11.TabIndex = 94;
			this.label11.Text = "confirm";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(264, 50);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(48, 16);
			this.label7.TabIndex = 93;
			this.label7.Text = "confirm";
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(16, 170);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(120, 16);
			this.label12.TabIndex = 92;
			this.label12.Text = "Logout timeout";
			// 
			// cbStartUnlocked
			// 
			this.cbStartUnlocked.Location = new System.Drawing.Point(432, 22);
			this.cbStartUnlocked.Name = "cbStartUnlocked";
			this.cbStartUnlocked.Size = new System.Drawing.Size(96, 24);
			this.cbStartUnlocked.TabIndex = 4;
			this.cbStartUnlocked.Text = "Start unlocked";
			// 
			// tbConfirmOperatePassword
			// 
			this.tbConfirmOperatePassword.Location = new System.Drawing.Point(320, 24);
			this.tbConfirmOperatePassword.Name = "tbConfirmOperatePassword";
			this.tbConfirmOperatePassword.PasswordChar = '*';
			this.tbConfirmOperatePassword.Size = new System.Drawing.Size(96, 20);
			this.tbConfirmOperatePassword.TabIndex = 3;
			// 
			// tbConfirmLoginPassword
			// 
			this.tbConfirmLoginPassword.Location = new System.Drawing.Point(320, 48);
			this.tbConfirmLoginPassword.Name = "tbConfirmLoginPassword";
			this.tbConfirmLoginPassword.PasswordChar = '*';
			this.tbConfirmLoginPassword.Size = new System.Drawing.Size(96, 20);
			this.tbConfirmLoginPassword.TabIndex = 1;
			// 
			// tbCommErrorVariable
			// 
			this.tbCommErrorVariable.Location = new System.Drawing.Point(152, 80);
			this.tbCommErrorVariable.Name = "tbCommErrorVariable";
			this.tbCommErrorVariable.Size = new System.Drawing.Size(336, 20);
			this.tbCommErrorVariable.TabIndex = 5;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(16, 82);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(128, 16);
			this.label6.TabIndex = 90;
			this.label6.Text = "Comm error variable";
			// 
			// tbOperatePassword
			// 
			this.tbOperatePassword.Location = new System.Drawing.Point(152, 24);
			this.tbOperatePassword.Name = "tbOperatePassword";
			this.tbOperatePassword.PasswordChar = '*';
			this.tbOperatePassword.Size = new System.Drawing.Size(96, 20);
			this.tbOperatePassword.TabIndex = 2;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 26);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(128, 16);
			this.label3.TabIndex = 89;
			this.label3.Text = "User password";
			// 
			// tbLoginPassword
			// 
			this.tbLoginPassword.Location = new System.Drawing.Point(152, 48);
			this.tbLoginPassword.Name = "tbLoginPassword";
			this.tbLoginPassword.PasswordChar = '*';
			this.tbLoginPassword.Size = new System.Drawing.Size(96, 20);
			this.tbLoginPassword.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 50);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(128, 16);
			this.label2.TabIndex = 88;
			this.label2.Text = "Service password";
			// 
			// tbDefaultBitmapPath
			// 
			this.tbDefaultBitmapPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbDefaultBitmapPath.Location = new System.Drawing.Point(152, 136);
			this.tbDefaultBitmapPath.Name = "tbDefaultBitmapPath";
			this.tbDefaultBitmapPath.Size = new System.Drawing.Size(485, 20);
			this.tbDefaultBitmapPath.TabIndex = 8;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 138);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(128, 16);
			this.label4.TabIndex = 87;
			this.label4.Text = "Default bitmap path";
			// 
			// btBrowseBitmapPath
			// 
			this.btBrowseBitmapPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btBrowseBitmapPath.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btBrowseBitmapPath.Location = new System.Drawing.Point(645, 135);
			this.btBrowseBitmapPath.Name = "btBrowseBitmapPath";
			this.btBrowseBitmapPath.Size = new System.Drawing.Size(24, 23);
			this.btBrowseBitmapPath.TabIndex = 9;
			this.btBrowseBitmapPath.Text = "...";
			this.btBrowseBitmapPath.Click += new System.EventHandler(this.btBrowseBitmapPath_Click);
			// 
			// tbVisualDefinitionFile
			// 
			this.tbVisualDefinitionFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbVisualDefinitionFile.Location = new System.Drawing.Point(152, 112);
			this.tbVisualDefinitionFile.Name = "tbVisualDefinitionFile";
			this.tbVisualDefinitionFile.Size = new System.Drawing.Size(485, 20);
			this.tbVisualDefinitionFile.TabIndex = 6;
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(16, 114);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(128, 16);
			this.label8.TabIndex = 86;
			this.label8.Text = "Visual definition file";
			// 
			// btBrowseVisualDefinitionFile
			// 
			this.btBrowseVisualDefinitionFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btBrowseVisualDefinitionFile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btBrowseVisualDefinitionFile.Location = new System.Drawing.Point(645, 111);
			this.btBrowseVisualDefinitionFile.Name = "btBrowseVisualDefinitionFile";
			this.btBrowseVisualDefinitionFile.Size = new System.Drawing.Size(24, 23);
			this.btBrowseVisualDefinitionFile.TabIndex = 7;
			this.btBrowseVisualDefinitionFile.Text = "...";
			this.btBrowseVisualDefinitionFile.Click += new System.EventHandler(this.btBrowseVisualDefinitionFile_Click);
			// 
			// tpAdvanced
			// 
			this.tpAdvanced.Controls.Add(this.groupBox2);
			this.tpAdvanced.Location = new System.Drawing.Point(4, 22);
			this.tpAdvanced.Name = "tpAdvanced";
			this.tpAdvanced.Padding = new System.Windows.Forms.Padding(3);
			this.tpAdvanced.Size = new System.Drawing.Size(693, 261);
			this.tpAdvanced.TabIndex = 1;
			this.tpAdvanced.Text = "Advanced";
			this.tpAdvanced.UseVisualStyleBackColor = true;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.cbRunInWindow);
			this.groupBox2.Controls.Add(this.tbPositionTop);
			this.groupBox2.Controls.Add(this.tbPositionLeft);
			this.groupBox2.Controls.Add(this.tbWindowHeight);
			this.groupBox2.Controls.Add(this.tbWindowWidth);
			this.groupBox2.Controls.Add(this.label9);
			this.groupBox2.Controls.Add(this.label5);
			this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox2.Location = new System.Drawing.Point(3, 3);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(687, 255);
			this.groupBox2.TabIndex = 99;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Advanced";
			// 
			// cbRunInWindow
			// 
			this.cbRunInWindow.AutoSize = true;
			this.cbRunInWindow.Location = new System.Drawing.Point(9, 19);
			this.cbRunInWindow.Name = "cbRunInWindow";
			this.cbRunInWindow.Size = new System.Drawing.Size(96, 17);
			this.cbRunInWindow.TabIndex = 99;
			this.cbRunInWindow.Text = "Run in window";
			this.cbRunInWindow.UseVisualStyleBackColor = true;
			// 
			// tbPositionTop
			// 
			this.tbPositionTop.Location = new System.Drawing.Point(108, 63);
			this.tbPositionTop.Mask = "999999";
			this.tbPositionTop.Name = "tbPositionTop";
			this.tbPositionTop.PromptChar = ' ';
			this.tbPositionTop.Size = new System.Drawing.Size(42, 20);
			this.tbPositionTop.TabIndex = 105;
			// 
			// tbPositionLeft
			// 
			this.tbPositionLeft.Location = new System.Drawing.Point(60, 63);
			this.tbPositionLeft.Mask = "999999";
			this.tbPositionLeft.Name = "tbPositionLeft";
			this.tbPositionLeft.PromptChar = ' ';
			this.tbPositionLeft.Size = new System.Drawing.Size(42, 20);
			this.tbPositionLeft.TabIndex = 104;
			// 
			// tbWindowHeight
			// 
			this.tbWindowHeight.Location = new System.Drawing.Point(108, 42);
			this.tbWindowHeight.Mask = "999999";
			this.tbWindowHeight.Name = "tbWindowHeight";
			this.tbWindowHeight.PromptChar = ' ';
			this.tbWindowHeight.Size = new System.Drawing.Size(42, 20);
			this.tbWindowHeight.TabIndex = 103;
			// 
			// tbWindowWidth
			// 
			this.tbWindowWidth.Location = new System.Drawing.Point(60, 42);
			this.tbWindowWidth.Mask = "999999";
			this.tbWindowWidth.Name = "tbWindowWidth";
			this.tbWindowWidth.PromptChar = ' ';
			this.tbWindowWidth.Size = new System.Drawing.Size(42, 20);
			this.tbWindowWidth.TabIndex = 102;
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(6, 63);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(44, 13);
			this.label9.TabIndex = 101;
			this.label9.Text = "Position";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(6, 45);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(27, 13);
			this.label5.TabIndex = 100;
			this.label5.Text = "Size";
			// 
			// gbAlarmSettings
			// 
			this.gbAlarmSettings.Controls.Add(this.cbAlarmControlWithoutLogin);
			this.gbAlarmSettings.Controls.Add(this.tbDefaultWavFilesPath);
			this.gbAlarmSettings.Controls.Add(this.label16);
			this.gbAlarmSettings.Controls.Add(this.btBrowseWavPath);
			this.gbAlarmSettings.Controls.Add(this.cbPlayAlarmSounds);
			this.gbAlarmSettings.Controls.Add(this.tbAlarmsDefinitonFile);
			this.gbAlarmSettings.Controls.Add(this.label15);
			this.gbAlarmSettings.Controls.Add(this.btBrowseAlarmsDefinitonFile);
			this.gbAlarmSettings.Controls.Add(this.cbShowAlarmDialog);
			this.gbAlarmSettings.Controls.Add(this.tbAlarmHistoryFile);
			this.gbAlarmSettings.Controls.Add(this.label14);
			this.gbAlarmSettings.Controls.Add(this.btBrowseAlarmHistoryFile);
			this.gbAlarmSettings.Controls.Add(this.udAlarmHistoryCount);
			this.gbAlarmSettings.Controls.Add(this.label13);
			this.gbAlarmSettings.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.gbAlarmSettings.Location = new System.Drawing.Point(3, 303);
			this.gbAlarmSettings.Name = "gbAlarmSettings";
			this.gbAlarmSettings.Size = new System.Drawing.Size(701, 197);
			this.gbAlarmSettings.TabIndex = 3;
			this.gbAlarmSettings.TabStop = false;
			this.gbAlarmSettings.Text = "Alarms settings";
			// 
			// cbAlarmControlWithoutLogin
			// 
			this.cbAlarmControlWithoutLogin.Location = new System.Drawing.Point(152, 144);
			this.cbAlarmControlWithoutLogin.Name = "cbAlarmControlWithoutLogin";
			this.cbAlarmControlWithoutLogin.Size = new System.Drawing.Size(208, 24);
			this.cbAlarmControlWithoutLogin.TabIndex = 91;
			this.cbAlarmControlWithoutLogin.Text = "Allow alarm control without login";
			// 
			// tbDefaultWavFilesPath
			// 
			this.tbDefaultWavFilesPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbDefaultWavFilesPath.Location = new System.Drawing.Point(152, 170);
			this.tbDefaultWavFilesPath.Name = "tbDefaultWavFilesPath";
			this.tbDefaultWavFilesPath.Size = new System.Drawing.Size(499, 20);
			this.tbDefaultWavFilesPath.TabIndex = 7;
			// 
			// label16
			// 
			this.label16.Location = new System.Drawing.Point(16, 172);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(128, 16);
			this.label16.TabIndex = 90;
			this.label16.Text = "Default wav files path";
			// 
			// btBrowseWavPath
			// 
			this.btBrowseWavPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btBrowseWavPath.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btBrowseWavPath.Location = new System.Drawing.Point(659, 169);
			this.btBrowseWavPath.Name = "btBrowseWavPath";
			this.btBrowseWavPath.Size = new System.Drawing.Size(24, 23);
			this.btBrowseWavPath.TabIndex = 8;
			this.btBrowseWavPath.Text = "...";
			this.btBrowseWavPath.Click += new System.EventHandler(this.btBrowseWavPath_Click);
			// 
			// cbPlayAlarmSounds
			// 
			this.cbPlayAlarmSounds.Location = new System.Drawing.Point(152, 120);
			this.cbPlayAlarmSounds.Name = "cbPlayAlarmSounds";
			this.cbPlayAlarmSounds.Size = new System.Drawing.Size(208, 24);
			this.cbPlayAlarmSounds.TabIndex = 6;
			this.cbPlayAlarmSounds.Text = "Play alarm sounds";
			// 
			// tbAlarmsDefinitonFile
			// 
			this.tbAlarmsDefinitonFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbAlarmsDefinitonFile.Location = new System.Drawing.Point(152, 22);
			this.tbAlarmsDefinitonFile.Name = "tbAlarmsDefinitonFile";
			this.tbAlarmsDefinitonFile.Size = new System.Drawing.Size(499, 20);
			this.tbAlarmsDefinitonFile.TabIndex = 0;
			// 
			// label15
			// 
			this.label15.AutoSize = true;
			this.label15.Location = new System.Drawing.Point(16, 24);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(99, 13);
			this.label15.TabIndex = 64;
			this.label15.Text = "Alarms definition file";
			// 
			// btBrowseAlarmsDefinitonFile
			// 
			this.btBrowseAlarmsDefinitonFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btBrowseAlarmsDefinitonFile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btBrowseAlarmsDefinitonFile.Location = new System.Drawing.Point(659, 21);
			this.btBrowseAlarmsDefinitonFile.Name = "btBrowseAlarmsDefinitonFile";
			this.btBrowseAlarmsDefinitonFile.Size = new System.Drawing.Size(24, 23);
			this.btBrowseAlarmsDefinitonFile.TabIndex = 1;
			this.btBrowseAlarmsDefinitonFile.Text = "...";
			this.btBrowseAlarmsDefinitonFile.Click += new System.EventHandler(this.btBrowseAlarmsDefinitonFile_Click);
			// 
			// cbShowAlarmDialog
			// 
			this.cbShowAlarmDialog.Location = new System.Drawing.Point(152, 96);
			this.cbShowAlarmDialog.Name = "cbShowAlarmDialog";
			this.cbShowAlarmDialog.Size = new System.Drawing.Size(208, 24);
			this.cbShowAlarmDialog.TabIndex = 5;
			this.cbShowAlarmDialog.Text = "Show new alarm dialog";
			// 
			// tbAlarmHistoryFile
			// 
			this.tbAlarmHistoryFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbAlarmHistoryFile.Location = new System.Drawing.Point(152, 72);
			this.tbAlarmHistoryFile.Name = "tbAlarmHistoryFile";
			this.tbAlarmHistoryFile.Size = new System.Drawing.Size(499, 20);
			this.tbAlarmHistoryFile.TabIndex = 3;
			// 
			// label14
			// 
			this.label14.AutoSize = true;
			this.label14.Location = new System.Drawing.Point(16, 74);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(112, 13);
			this.label14.TabIndex = 60;
			this.label14.Text = "Alarm history buffer file";
			// 
			// btBrowseAlarmHistoryFile
			// 
			this.btBrowseAlarmHistoryFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btBrowseAlarmHistoryFile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btBrowseAlarmHistoryFile.Location = new System.Drawing.Point(659, 71);
			this.btBrowseAlarmHistoryFile.Name = "btBrowseAlarmHistoryFile";
			this.btBrowseAlarmHistoryFile.Size = new System.Drawing.Size(24, 23);
			this.btBrowseAlarmHistoryFile.TabIndex = 4;
			this.btBrowseAlarmHistoryFile.Text = "...";
			this.btBrowseAlarmHistoryFile.Click += new System.EventHandler(this.btBrowseAlarmHistoryFile_Click);
			// 
			// udAlarmHistoryCount
			// 
			this.udAlarmHistoryCount.Location = new System.Drawing.Point(152, 48);
			this.udAlarmHistoryCount.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
			this.udAlarmHistoryCount.Name = "udAlarmHistoryCount";
			this.udAlarmHistoryCount.Size = new System.Drawing.Size(96, 20);
			this.udAlarmHistoryCount.TabIndex = 2;
			this.udAlarmHistoryCount.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(16, 50);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(96, 13);
			this.label13.TabIndex = 57;
			this.label13.Text = "Alarm history count";
			// 
			// dgSaveFile
			// 
			this.dgSaveFile.DefaultExt = "*.alrhist";
			this.dgSaveFile.Filter = "AlvoTix alarm history (*.alrhist)|*.alrhist";
			this.dgSaveFile.RestoreDirectory = true;
			// 
			// dgOpenFile
			// 
			this.dgOpenFile.DefaultExt = "*.touch";
			this.dgOpenFile.Filter = "AlvoTix touchscreen visual definiton (*.touch)|*.touch";
			this.dgOpenFile.RestoreDirectory = true;
			// 
			// TouchscreenCommonProperties
			// 
			this.Controls.Add(this.groupBox1);
			this.Name = "TouchscreenCommonProperties";
			this.Size = new System.Drawing.Size(707, 503);
			this.groupBox1.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.tpBasic.ResumeLayout(false);
			this.gbTouchscreenBasic.ResumeLayout(false);
			this.gbTouchscreenBasic.PerformLayout();
			this.tpAdvanced.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.gbAlarmSettings.ResumeLayout(false);
			this.gbAlarmSettings.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.udAlarmHistoryCount)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Uses a save dialog so that a history file that does not exist yet can be named.
		/// dgSaveFile serves only this button, so the .alrhist filter set in InitializeComponent is
		/// never replaced.
		/// </summary>
		private void btBrowseAlarmHistoryFile_Click(object sender, System.EventArgs e)
		{
			dgSaveFile.FileName = tbAlarmHistoryFile.Text;
			// Path.GetFullPath throws on an empty string, so the initial directory is set only
			// when a path was entered.
			if (tbAlarmHistoryFile.Text!= "")
			{
				dgSaveFile.InitialDirectory = System.IO.Path.GetFullPath(tbAlarmHistoryFile.Text);
			}
			// On Cancel the text box keeps its previous value.
			if (dgSaveFile.ShowDialog() == DialogResult.OK)
			{
				tbAlarmHistoryFile.Text = dgSaveFile.FileName;
			}
		}

		private void btBrowseAlarmsDefinitonFile_Click(object sender, System.EventArgs e)
		{
			// dgOpenFile is shared with the visual definition browser, so the filter and extension
			// are set on every click. Otherwise the last one used would still apply.
			dgOpenFile.Filter = "AlvoTix alarms definiton (alarms.config)|alarms.config|All files (*.*)|*.*";
			dgOpenFile.DefaultExt = "*.config";
			// Preselects the current entry so the dialog opens with that file name filled in.
			dgOpenFile.FileName = tbAlarmsDefinitonFile.Text;
			if (tbAlarmsDefinitonFile.Text != "")
			{
				dgOpenFile.InitialDirectory = System.IO.Path.GetFullPath(tbAlarmsDefinitonFile.Text);
			}
			// On Cancel the text box keeps its previous value.
			if (dgOpenFile.ShowDialog() == DialogResult.OK)
			{
				tbAlarmsDefinitonFile.Text = dgOpenFile.FileName;
			}
		}

		private void btBrowseVisualDefinitionFile_Click(object sender, System.EventArgs e)
		{
			// Resets the filter that the alarms definition browser may have left on the shared
			// dialog.
			dgOpenFile.Filter = "AlvoTix touchscreen visual definiton (*.touch)|*.touch";
			dgOpenFile.DefaultExt = "*.touch";
			// Preselects the current entry. Any InitialDirectory set earlier stays on the shared
			// dialog when this box is empty.
			dgOpenFile.FileName = tbVisualDefinitionFile.Text;
			if (tbVisualDefinitionFile.Text != "")
			{
				dgOpenFile.InitialDirectory = System.IO.Path.GetFullPath(tbVisualDefinitionFile.Text);
			}
			if (dgOpenFile.ShowDialog() == DialogResult.OK)
			{
				tbVisualDefinitionFile.Text = dgOpenFile.FileName;
			}
		}

		private void btBrowseBitmapPath_Click(object sender, System.EventArgs e)
		{
			// fbBrowser is shared by the bitmap and wav path buttons, so it is preset from this
			// box's own text each time.
			fbBrowser.SelectedPath = tbDefaultBitmapPath.Text;
			if (fbBrowser.ShowDialog() == DialogResult.OK)
			{
				tbDefaultBitmapPath.Text = fbBrowser.SelectedPath;
			}
		}

		private void btBrowseWavPath_Click(object sender, System.EventArgs e)
		{
			fbBrowser.SelectedPath = tbDefaultWavFilesPath.Text;
			// On Cancel the wav path box keeps its previous value.
			if (fbBrowser.ShowDialog() == DialogResult.OK)
			{
				tbDefaultWavFilesPath.Text = fbBrowser.SelectedPath;
			}
		}
		/// <summary>
		/// Checks both password pairs and then their contents, in that order, and stops at the
		/// first failure, so only one message is ever shown. Pass false for show_info to get the
		/// result without any dialog. Empty passwords pass every check, since two empty boxes match
		/// and IsOnlyNumbers accepts an empty string.
		/// </summary>
		internal bool ValidateValues(bool show_info)
		{
			// The "Service password" box is checked first and the "User password" box second, so a
			// mismatch in the first is reported even when both differ.
			if (this.tbLoginPassword.Text != this.tbConfirmLoginPassword.Text)
			{
				// show_info only suppresses the message box, and the returned result is the same
				// either way.
				if (show_info == true)
				{
					MessageBox.Show("The login password and the confirmation don't match.", "Login password", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				return false;
			}
			else if (this.tbOperatePassword.Text != this.tbConfirmOperatePassword.Text)
			{
				if (show_info == true)
				{
					MessageBox.Show("The operate password and the confirmation don't match.", "Operate password", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				return false;
			}
			else if (this.IsOnlyNumbers(this.tbLoginPassword.Text) == false)
			{
				if (show_info == true)
				{
					MessageBox.Show("The login password can only consist of numbers.", "Login password", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				return false;
			}
			else if (this.IsOnlyNumbers(this.tbOperatePassword.Text) == false)
			{
				if (show_info == true)
				{
					MessageBox.Show("The operate password can only consist of numbers.", "Operate password", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				return false;
			}
			return true;
		}
		/// <summary>
		/// Returns true only when every character is an ASCII digit '0' to '9'. Other Unicode
		/// digits, spaces and signs are rejected. An empty string returns true because the loop
		/// never runs, and null returns false.
		/// </summary>
		private bool IsOnlyNumbers(string s)
		{
			// An empty string skips the loop and returns true, while null falls through and
			// returns false.
			if (s != null)
			{
				for (int i=0; i<s.Length; i++)
				{
					// Compares UTF-16 code values against the range '0' to '9'. For "12 3", index
					// 2 holds a space, which is below '0', so the method returns false.
					if ((s[i] < '0') || (s[i] > '9'))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}
	}
}
