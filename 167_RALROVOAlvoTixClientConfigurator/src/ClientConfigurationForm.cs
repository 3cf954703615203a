/*
 * Runs a Windows Forms editor for a client configuration file, with one ClientConfigurationManager
 * whose configuration the form loads, creates, edits and saves. Connections are listed in a combo
 * box, and the fields of the selected connection are copied into fixed controls. The common and
 * connection-specific editors are controls supplied by the chosen client properties and are placed
 * into their own tab pages. m_last_selected_connection names the connection whose values are in
 * the controls, and each switch, save, new, open or close first writes those values back into the
 * model. m_data_changed collects detected edits until a load or save resets it. Saving writes the
 * file directly and, if that throws, writes a temp file and copies it with an elevated helper
 * process.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.Client.Configurator.Dialogs;
using System.IO;
using System.Diagnostics;


namespace RALROVO.AlvoTix.Client.Configurator
{
	/// <summary>
	/// Zusammenfassung für ClientConfigurationForm.
	/// </summary>
	public class ClientConfigurationForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Indices into cmbPredefinedPlatformSetting, which match the item order "Full", "MiniPLC",
		/// "Custom" set in InitializeComponent; GetPredefinedPlatformSettingsIndex returns one of
		/// them.
		/// </summary>
		private const int PLATFORM_INDEX_FULL = 0;
		private const int PLATFORM_INDEX_MINIPLC = 1;
		private const int PLATFORM_INDEX_CUSTOM = 2;

		/// <summary>
		/// Empty string means no file is associated yet; SaveConfigFile then asks for a name, and
		/// SetWindowCaption shows empty brackets.
		/// </summary>
		private string m_config_file_name;
		public string ConfigFileName { get { return m_config_file_name; } }
		
		private CommandLineParser m_command_line;
		/// <summary>
		/// CID of the connection whose values are currently in the edit controls, or "" after
		/// ClearConfig; it is also the key used to write those values back.
		/// </summary>
		private string m_last_selected_connection;
		/// <summary>
		/// Sticky flag: set by any detected or explicit edit, and cleared only by a successful load
		/// or save.
		/// </summary>
		private bool m_data_changed;
		/// <summary>
		/// True while the Closing handler runs its save check, so that the connection combo's
		/// selection handler does nothing during that time.
		/// </summary>
		private bool m_closing;

		ClientConfigurationManager m_client_config_manager;

		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.TabControl tabWholeClientConfiguration;
		private System.Windows.Forms.TabPage tabpCommonSettings;
		private System.Windows.Forms.TabPage tabpConnections;
        private System.Windows.Forms.TabControl tabClientConfiguration;
        private System.Windows.Forms.TabPage tabpConnection;
        private System.Windows.Forms.TabPage tabpClientSpecific;
        private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ComboBox cmbClientConnection;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Button btRemoveClientConnection;
		private System.Windows.Forms.Button btAddClientConnection;
		private System.Windows.Forms.MenuItem miNew;
		private System.Windows.Forms.MenuItem miOpen;
		private System.Windows.Forms.MenuItem miSave;
		private System.Windows.Forms.MenuItem miSaveAs;
		private System.Windows.Forms.MenuItem miExit;
        private System.Windows.Forms.OpenFileDialog dlgOpenConfigFile;
        private System.Windows.Forms.SaveFileDialog dlgSaveConfigFile;
		private System.Windows.Forms.TabPage tabConnectionCommon;
		private System.Windows.Forms.GroupBox gbBasicSettings;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.NumericUpDown udWriteTimeout;
		private System.Windows.Forms.NumericUpDown udReadTimeout;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.NumericUpDown udRefreshRate;
		private System.Windows.Forms.NumericUpDown nmMaxItemsInOneTelegram;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox tbPassword;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.TextBox tbUserName;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox tbConnectionID;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.TextBox tbDataAccessHost;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown nmDataAccessPort;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TabPage tabConnectionPlatform;
		private System.Windows.Forms.GroupBox gbPlatform;
		private System.Windows.Forms.GroupBox gbTCPNative;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.NumericUpDown nmMaxSetValueRequestLength;
		private System.Windows.Forms.NumericUpDown nmMaxDataRequestLength;
		private System.Windows.Forms.GroupBox gbMaxTPGEvents;
		private System.Windows.Forms.NumericUpDown nmMaxTPGTotalEvents;
		private System.Windows.Forms.NumericUpDown nmMaxTPGDailyEvents;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.GroupBox gbLogin;
		private System.Windows.Forms.CheckBox cbSimplifiedLogin;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.ComboBox cmbPredefinedPlatformSetting;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.TabControl tabConnection;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.StatusBarPanel sbpClientType;
		private System.Windows.Forms.StatusBarPanel sbpConfigFile;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.MenuItem miHelp;
		private System.Windows.Forms.MenuItem miAbout;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Button btSave;
		private System.Windows.Forms.Button btExit;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// The order matters: the controls must exist before Initialize and SetConfigEditState
		/// touch them, and command-line loading comes last so it works on a fully set-up form.
		/// </summary>
		public ClientConfigurationForm( string[] arguments )
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();

            m_client_config_manager = new ClientConfigurationManager();
			m_command_line = new CommandLineParser();
			m_config_file_name = "";
			m_last_selected_connection = "";
			m_data_changed = false;

			// Selects "Custom" in the platform combo, which fires its handler and leaves the
			// platform limit controls enabled.
			Initialize();
			// With no connections yet, this disables and hides the connection tabs and disables
			// Add and Remove.
			SetConfigEditState();

			ApplyCommandLineParameters( arguments );
		}

		/// <summary>
		/// Handles the switches parsed by CommandLineParser: "o" opens a file, "e" blocks New, Open
		/// and Save as, "i" creates a new configuration for a client ID, and "t" passes values to
		/// SetClientAvailability.
		/// </summary>
		private void ApplyCommandLineParameters( string[] arguments )
		{
			if ( arguments.Length > 0 )
			{
				m_command_line.ParseParameters( arguments );
				

				bool config_file_loaded = false;
				bool parameter_file_given = false;

				// The switch needs at least one value to count.
				if ( m_command_line.HasKey( "o" ) && m_command_line[ "o" ].Values.Count > 0 )
				{
					// Recorded even if loading fails, so that "i" can keep the given path as the
					// save target.
					parameter_file_given = true;
					// open configuration file	
					config_file_loaded = LoadConfigFile(m_command_line[ "o" ].GetAllValues(), true );
					if ( m_command_line.HasKey( "e" ) )
					{
						// only edit of existing
						miNew.Enabled = false;
						miOpen.Enabled = false;
						miSaveAs.Enabled = false;			
					}
				}
				// Runs only when no file was loaded. Example: "-o new.config -i X" with no
				// new.config on disk creates a configuration for client ID X, and Save writes it
				// to new.config because the name was kept.
				if ( m_command_line.HasKey( "i" ) && !config_file_loaded )
				{
                    // use_description is false here, so the value must match a client ID
                    // (case-insensitive), not a description.
                    NewConfiguration(m_command_line["i"].GetAllValues(), false, parameter_file_given);
					
				}
				if ( m_command_line.HasKey( "t" ) )
				{
					// set availability
                    m_client_config_manager.SetClientAvailability(m_command_line["t"].GetAllValues());
				}
			}
		}


		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Standard form disposal: designer components are released only on an explicit
			// Dispose, not from the finalizer.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


        #region Designer generated code
		/// <summary>
/// Erforderliche Methode für die Designerunterstützung. 
/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
/// </summary>
private void InitializeComponent()
{
this.components = new System.ComponentModel.Container();
System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClientConfigurationForm));
this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
this.menuItem1 = new System.Windows.Forms.MenuItem();
this.miNew = new System.Windows.Forms.MenuItem();
this.miOpen = new System.Windows.Forms.MenuItem();
this.miSave = new System.Windows.Forms.MenuItem();
this.miSaveAs = new System.Windows.Forms.MenuItem();
this.menuItem5 = new System.Windows.Forms.MenuItem();
this.miExit = new System.Windows.Forms.MenuItem();
this.miHelp = new System.Windows.Forms.MenuItem();
this.miAbout = new System.Windows.Forms.MenuItem();
this.tabWholeClientConfiguration = new System.Windows.Forms.TabControl();
this.tabpCommonSettings = new System.Windows.Forms.TabPage();
this.tabpConnections = new System.Windows.Forms.TabPage();
this.tabClientConfiguration = new System.Windows.Forms.TabControl();
this.tabpConnection = new System.Windows.Forms.TabPage();
this.tabConnection = new System.Windows.Forms.TabControl();
this.tabConnectionCommon = new System.Windows.Forms.TabPage();
this.gbBasicSettings = new System.Windows.Forms.GroupBox();
this.groupBox3 = new System.Windows.Forms.GroupBox();
this.udWriteTimeout = new System.Windows.Forms.NumericUpDown();
this.udReadTimeout = new System.Windows.Forms.NumericUpDown();
this.label6 = new System.Windows.Forms.Label();
this.label4 = new System.Windows.Forms.Label();
this.groupBox2 = new System.Windows.Forms.GroupBox();
this.udRefreshRate = new System.Windows.Forms.NumericUpDown();
this.nmMaxItemsInOneTelegram = new System.Windows.Forms.NumericUpDown();
this.label3 = new System.Windows.Forms.Label();
this.label2 = new System.Windows.Forms.Label();
this.groupBox1 = new System.Windows.Forms.GroupBox();
this.tbPassword = new System.Windows.Forms.TextBox();
this.label10 = new System.Windows.Forms.Label();
this.tbUserName = new System.Windows.Forms.TextBox();
this.label9 = new System.Windows.Forms.Label();
this.tbConnectionID = new System.Windows.Forms.TextBox();
this.label18 = new System.Windows.Forms.Label();
this.tbDataAccessHost = new System.Windows.Forms.TextBox();
this.label5 = new System.Windows.Forms.Label();
this.nmDataAccessPort = new System.Windows.Forms.NumericUpDown();
this.label1 = new System.Windows.Forms.Label();
this.tabConnectionPlatform = new System.Windows.Forms.TabPage();
this.gbPlatform = new System.Windows.Forms.GroupBox();
this.gbTCPNative = new System.Windows.Forms.GroupBox();
this.groupBox4 = new System.Windows.Forms.GroupBox();
this.nmMaxSetValueRequestLength = new System.Windows.Forms.NumericUpDown();
this.nmMaxDataRequestLength = new System.Windows.Forms.NumericUpDown();
this.gbMaxTPGEvents = new System.Windows.Forms.GroupBox();
this.nmMaxTPGTotalEvents = new System.Windows.Forms.NumericUpDown();
this.nmMaxTPGDailyEvents = new System.Windows.Forms.NumericUpDown();
this.label12 = new System.Windows.Forms.Label();
this.label11 = new System.Windows.Forms.Label();
this.label8 = new System.Windows.Forms.Label();
this.label7 = new System.Windows.Forms.Label();
this.gbLogin = new System.Windows.Forms.GroupBox();
this.cbSimplifiedLogin = new System.Windows.Forms.CheckBox();
this.panel2 = new System.Windows.Forms.Panel();
this.cmbPredefinedPlatformSetting = new System.Windows.Forms.ComboBox();
this.label13 = new System.Windows.Forms.Label();
this.tabpClientSpecific = new System.Windows.Forms.TabPage();
this.panel1 = new System.Windows.Forms.Panel();
this.cmbClientConnection = new System.Windows.Forms.ComboBox();
this.label17 = new System.Windows.Forms.Label();
this.btRemoveClientConnection = new System.Windows.Forms.Button();
this.btAddClientConnection = new System.Windows.Forms.Button();
this.label14 = new System.Windows.Forms.Label();
this.dlgOpenConfigFile = new System.Windows.Forms.OpenFileDialog();
this.dlgSaveConfigFile = new System.Windows.Forms.SaveFileDialog();
this.statusBar = new System.Windows.Forms.StatusBar();
this.sbpClientType = new System.Windows.Forms.StatusBarPanel();
this.sbpConfigFile = new System.Windows.Forms.StatusBarPanel();
this.panel3 = new System.Windows.Forms.Panel();
this.btExit = new System.Windows.Forms.Button();
this.btSave = new System.Windows.Forms.Button();
this.tabWholeClientConfiguration.SuspendLayout();
this.tabpConnections.SuspendLayout();
this.tabClientConfiguration.SuspendLayout();
this.tabpConnection.SuspendLayout();
this.tabConnection.SuspendLayout();
this.tabConnectionCommon.SuspendLayout();
this.gbBasicSettings.SuspendLayout();
this.groupBox3.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this.udWriteTimeout)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.udReadTimeout)).BeginInit();
this.groupBox2.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this.udRefreshRate)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.nmMaxItemsInOneTelegram)).BeginInit();
this.groupBox1.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this.nmDataAccessPort)).BeginInit();
this.tabConnectionPlatform.SuspendLayout();
this.gbPlatform.SuspendLayout();
this.gbTCPNative.SuspendLayout();
this.groupBox4.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this.nmMaxSetValueRequestLength)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.nmMaxDataRequestLength)).BeginInit();
this.gbMaxTPGEvents.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this.nmMaxTPGTotalEvents)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.nmMaxTPGDailyEvents)).BeginInit();
this.gbLogin.SuspendLayout();
this.panel2.SuspendLayout();
this.panel1.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this.sbpClientType)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this.sbpConfigFile)).BeginInit();
this.panel3.SuspendLayout();
this.SuspendLayout();
// 
// mainMenu
// 
this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                         this.menuItem1,
                                                                         this.miHelp});
// 
// menuItem1
// 
this.menuItem1.Index = 0;
this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                          this.miNew,
                                                                          this.miOpen,
                                                                          this.miSave,
                                                                          this.miSaveAs,
                                                                          this.menuItem5,
                                                                          this.miExit});
this.menuItem1.Text = "&File";
// 
// miNew
// 
this.miNew.Index = 0;
this.miNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
this.miNew.Text = "&New";
this.miNew.Click += new System.EventHandler(this.miNew_Click);
// 
// miOpen
// 
this.miOpen.Index = 1;
this.miOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
this.miOpen.Text = "&Open...";
this.miOpen.Click += new System.EventHandler(this.miOpen_Click);
// 
// miSave
// 
this.miSave.Index = 2;
this.miSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
this.miSave.Text = "&Save";
this.miSave.Click += new System.EventHandler(this.miSave_Click);
// 
// miSaveAs
// 
this.miSaveAs.Index = 3;
this.miSaveAs.Text = "S&ave as...";
this.miSaveAs.Click += new System.EventHandler(this.miSaveAs_Click);
// 
// menuItem5
// 
this.menuItem5.Index = 4;
this.menuItem5.Text = "-";
// 
// miExit
// 
this.miExit.Index = 5;
this.miExit.Text = "E&xit";
this.miExit.Click += new System.EventHandler(this.miExit_Click);
// 
// miHelp
// 
this.miHelp.Index = 1;
this.miHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                       this.miAbout});
this.miHelp.Text = "Help";
// 
// miAbout
// 
this.miAbout.Index = 0;
this.miAbout.Text = "About";
this.miAbout.Click += new System.EventHandler(this.miAbout_Click);
// 
// tabWholeClientConfiguration
// 
this.tabWholeClientConfiguration.Controls.Add(this.tabpCommonSettings);
this.tabWholeClientConfiguration.Controls.Add(this.tabpConnections);
this.tabWholeClientConfiguration.Dock = System.Windows.Forms.DockStyle.Fill;
this.tabWholeClientConfiguration.Location = new System.Drawing.Point(0, 0);
this.tabWholeClientConfiguration.Name = "tabWholeClientConfiguration";
this.tabWholeClientConfiguration.SelectedIndex = 0;
this.tabWholeClientConfiguration.Size = new System.Drawing.Size(724, 519);
this.tabWholeClientConfiguration.TabIndex = 0;
this.tabWholeClientConfiguration.Visible = false;
// 
// tabpCommonSettings
// 
this.tabpCommonSettings.Location = new System.Drawing.Point(4, 22);
this.tabpCommonSettings.Name = "tabpCommonSettings";
this.tabpCommonSettings.Size = new System.Drawing.Size(716, 493);
this.tabpCommonSettings.TabIndex = 0;
this.tabpCommonSettings.Text = "Common settings";
// 
// tabpConnections
// 
this.tabpConnections.Controls.Add(this.tabClientConfiguration);
this.tabpConnections.Controls.Add(this.panel1);
this.tabpConnections.Controls.Add(this.label14);
this.tabpConnections.Location = new System.Drawing.Point(4, 22);
this.tabpConnections.Name = "tabpConnections";
this.tabpConnections.Size = new System.Drawing.Size(616, 463);
this.tabpConnections.TabIndex = 1;
this.tabpConnections.Text = "Connections";
// 
// tabClientConfiguration
// 
this.tabClientConfiguration.Controls.Add(this.tabpConnection);
this.tabClientConfiguration.Controls.Add(this.tabpClientSpecific);
this.tabClientConfiguration.Cursor = System.Windows.Forms.Cursors.Default;
this.tabClientConfiguration.Dock = System.Windows.Forms.DockStyle.Fill;
this.tabClientConfiguration.Location = new System.Drawing.Point(0, 32);
this.tabClientConfiguration.Name = "tabClientConfiguration";
this.tabClientConfiguration.SelectedIndex = 0;
this.tabClientConfiguration.Size = new System.Drawing.Size(616, 431);
this.tabClientConfiguration.TabIndex = 1;
// 
// tabpConnection
// 
this.tabpConnection.Controls.Add(this.tabConnection);
this.tabpConnection.Location = new System.Drawing.Point(4, 22);
this.tabpConnection.Name = "tabpConnection";
this.tabpConnection.Size = new System.Drawing.Size(608, 405);
this.tabpConnection.TabIndex = 0;
this.tabpConnection.Text = "Connection";
// 
// tabConnection
// 
this.tabConnection.Controls.Add(this.tabConnectionCommon);
this.tabConnection.Controls.Add(this.tabConnectionPlatform);
this.tabConnection.Dock = System.Windows.Forms.DockStyle.Fill;
this.tabConnection.ItemSize = new System.Drawing.Size(53, 18);
this.tabConnection.Location = new System.Drawing.Point(0, 0);
this.tabConnection.Name = "tabConnection";
this.tabConnection.SelectedIndex = 0;
this.tabConnection.Size = new System.Drawing.Size(608, 405);
this.tabConnection.TabIndex = 21;
// 
// tabConnectionCommon
// 
this.tabConnectionCommon.Controls.Add(this.gbBasicSettings);
this.tabConnectionCommon.Location = new System.Drawing.Point(4, 22);
this.tabConnectionCommon.Name = "tabConnectionCommon";
this.tabConnectionCommon.Size = new System.Drawing.Size(600, 379);
this.tabConnectionCommon.TabIndex = 0;
this.tabConnectionCommon.Text = "Common";
// 
// gbBasicSettings
// 
this.gbBasicSettings.Controls.Add(this.groupBox3);
this.gbBasicSettings.Controls.Add(this.groupBox2);
this.gbBasicSettings.Controls.Add(this.groupBox1);
this.gbBasicSettings.Controls.Add(this.tbConnectionID);
this.gbBasicSettings.Controls.Add(this.label18);
this.gbBasicSettings.Controls.Add(this.tbDataAccessHost);
this.gbBasicSettings.Controls.Add(this.label5);
this.gbBasicSettings.Controls.Add(this.nmDataAccessPort);
this.gbBasicSettings.Controls.Add(this.label1);
this.gbBasicSettings.Dock = System.Windows.Forms.DockStyle.Fill;
this.gbBasicSettings.Location = new System.Drawing.Point(0, 0);
this.gbBasicSettings.Name = "gbBasicSettings";
this.gbBasicSettings.Size = new System.Drawing.Size(600, 379);
this.gbBasicSettings.TabIndex = 18;
this.gbBasicSettings.TabStop = false;
this.gbBasicSettings.Text = "Connection settings";
// 
// groupBox3
// 
this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
this.groupBox3.Controls.Add(this.udWriteTimeout);
this.groupBox3.Controls.Add(this.udReadTimeout);
this.groupBox3.Controls.Add(this.label6);
this.groupBox3.Controls.Add(this.label4);
this.groupBox3.Location = new System.Drawing.Point(16, 288);
this.groupBox3.Name = "groupBox3";
this.groupBox3.Size = new System.Drawing.Size(568, 80);
this.groupBox3.TabIndex = 5;
this.groupBox3.TabStop = false;
this.groupBox3.Text = "Timeouts";
// 
// udWriteTimeout
// 
this.udWriteTimeout.Location = new System.Drawing.Point(168, 48);
this.udWriteTimeout.Maximum = new System.Decimal(new int[] {
                                                               65535,
                                                               0,
                                                               0,
                                                               0});
this.udWriteTimeout.Name = "udWriteTimeout";
this.udWriteTimeout.Size = new System.Drawing.Size(64, 20);
this.udWriteTimeout.TabIndex = 1;
this.udWriteTimeout.Value = new System.Decimal(new int[] {
                                                             60,
                                                             0,
                                                             0,
                                                             0});
// 
// udReadTimeout
// 
this.udReadTimeout.Location = new System.Drawing.Point(168, 24);
this.udReadTimeout.Maximum = new System.Decimal(new int[] {
                                                              65535,
                                                              0,
                                                              0,
                                                              0});
this.udReadTimeout.Name = "udReadTimeout";
this.udReadTimeout.Size = new System.Drawing.Size(64, 20);
this.udReadTimeout.TabIndex = 0;
this.udReadTimeout.Value = new System.Decimal(new int[] {
                                                            60,
                                                            0,
                                                            0,
                                                            0});
// 
// label6
// 
this.label6.Location = new System.Drawing.Point(16, 48);
this.label6.Name = "label6";
this.label6.Size = new System.Drawing.Size(100, 23);
this.label6.TabIndex = 1;
this.label6.Text = "Write timeout [sec]";
// 
// label4
// 
this.label4.Location = new System.Drawing.Point(16, 24);
this.label4.Name = "label4";
this.label4.Size = new System.Drawing.Size(100, 23);
this.label4.TabIndex = 0;
this.label4.Text = "Read timeout [sec]";
// 
// groupBox2
// 
this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
this.groupBox2.Controls.Add(this.udRefreshRate);
this.groupBox2.Controls.Add(this.nmMaxItemsInOneTelegram);
this.groupBox2.Controls.Add(this.label3);
this.groupBox2.Controls.Add(this.label2);
this.groupBox2.Location = new System.Drawing.Point(16, 200);
this.groupBox2.Name = "groupBox2";
this.groupBox2.Size = new System.Drawing.Size(568, 80);
this.groupBox2.TabIndex = 4;
this.groupBox2.TabStop = false;
this.groupBox2.Text = "Performance";
// 
// udRefreshRate
// 
this.udRefreshRate.Location = new System.Drawing.Point(168, 48);
this.udRefreshRate.Maximum = new System.Decimal(new int[] {
                                                              60000,
                                                              0,
                                                              0,
                                                              0});
this.udRefreshRate.Name = "udRefreshRate";
this.udRefreshRate.Size = new System.Drawing.Size(64, 20);
this.udRefreshRate.TabIndex = 1;
this.udRefreshRate.Value = new System.Decimal(new int[] {
                                                            1000,
                                                            0,
                                                            0,
                                                            0});
// 
// nmMaxItemsInOneTelegram
// 
this.nmMaxItemsInOneTelegram.Location = new System.Drawing.Point(168, 24);
this.nmMaxItemsInOneTelegram.Maximum = new System.Decimal(new int[] {
                                                                        65535,
                                                                        0,
                                                                        0,
                                                                        0});
this.nmMaxItemsInOneTelegram.Name = "nmMaxItemsInOneTelegram";
this.nmMaxItemsInOneTelegram.Size = new System.Drawing.Size(136, 20);
this.nmMaxItemsInOneTelegram.TabIndex = 0;
this.nmMaxItemsInOneTelegram.Value = new System.Decimal(new int[] {
                                                                      12345,
                                                                      0,
                                                                      0,
                                                                      0});
// 
// label3
// 
this.label3.AutoSize = true;
this.label3.Location = new System.Drawing.Point(16, 48);
this.label3.Name = "label3";
this.label3.Size = new System.Drawing.Size(87, 13);
this.label3.TabIndex = 1;
this.label3.Text = "Refresh rate [ms]";
// 
// label2
// 
this.label2.AutoSize = true;
this.label2.Location = new System.Drawing.Point(16, 24);
this.label2.Name = "label2";
this.label2.Size = new System.Drawing.Size(129, 13);
this.label2.TabIndex = 0;
this.label2.Text = "Max items in one telegram";
// 
// groupBox1
// 
this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
this.groupBox1.Controls.Add(this.tbPassword);
this.groupBox1.Controls.Add(this.label10);
this.groupBox1.Controls.Add(this.tbUserName);
this.groupBox1.Controls.Add(this.label9);
this.groupBox1.Location = new System.Drawing.Point(16, 112);
this.groupBox1.Name = "groupBox1";
this.groupBox1.Size = new System.Drawing.Size(568, 80);
this.groupBox1.TabIndex = 3;
this.groupBox1.TabStop = false;
this.groupBox1.Text = "Credentials";
// 
// tbPassword
// 
this.tbPassword.Location = new System.Drawing.Point(168, 48);
this.tbPassword.Name = "tbPassword";
this.tbPassword.PasswordChar = '*';
this.tbPassword.Size = new System.Drawing.Size(136, 20);
this.tbPassword.TabIndex = 1;
this.tbPassword.Text = "rw";
// 
// label10
// 
this.label10.Location = new System.Drawing.Point(12, 48);
this.label10.Name = "label10";
this.label10.Size = new System.Drawing.Size(128, 16);
this.label10.TabIndex = 28;
this.label10.Text = "Data access password";
// 
// tbUserName
// 
this.tbUserName.Location = new System.Drawing.Point(168, 24);
this.tbUserName.Name = "tbUserName";
this.tbUserName.Size = new System.Drawing.Size(136, 20);
this.tbUserName.TabIndex = 0;
this.tbUserName.Text = "admin";
// 
// label9
// 
this.label9.Location = new System.Drawing.Point(12, 24);
this.label9.Name = "label9";
this.label9.Size = new System.Drawing.Size(128, 16);
this.label9.TabIndex = 27;
this.label9.Text = "Data access user name";
// 
// tbConnectionID
// 
this.tbConnectionID.Location = new System.Drawing.Point(184, 24);
this.tbConnectionID.Name = "tbConnectionID";
this.tbConnectionID.Size = new System.Drawing.Size(136, 20);
this.tbConnectionID.TabIndex = 0;
this.tbConnectionID.Text = "DefaultConnection";
this.tbConnectionID.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbConnectionID_KeyPress);
this.tbConnectionID.Leave += new System.EventHandler(this.tbConnectionID_Leave);
// 
// label18
// 
this.label18.Location = new System.Drawing.Point(16, 26);
this.label18.Name = "label18";
this.label18.Size = new System.Drawing.Size(100, 16);
this.label18.TabIndex = 34;
this.label18.Text = "Connection ID";
// 
// tbDataAccessHost
// 
this.tbDataAccessHost.Location = new System.Drawing.Point(184, 56);
this.tbDataAccessHost.Name = "tbDataAccessHost";
this.tbDataAccessHost.Size = new System.Drawing.Size(136, 20);
this.tbDataAccessHost.TabIndex = 1;
this.tbDataAccessHost.Text = "localhost";
// 
// label5
// 
this.label5.Location = new System.Drawing.Point(16, 56);
this.label5.Name = "label5";
this.label5.Size = new System.Drawing.Size(128, 16);
this.label5.TabIndex = 33;
this.label5.Text = "Data access host";
// 
// nmDataAccessPort
// 
this.nmDataAccessPort.Location = new System.Drawing.Point(184, 80);
this.nmDataAccessPort.Maximum = new System.Decimal(new int[] {
                                                                 65535,
                                                                 0,
                                                                 0,
                                                                 0});
this.nmDataAccessPort.Name = "nmDataAccessPort";
this.nmDataAccessPort.Size = new System.Drawing.Size(136, 20);
this.nmDataAccessPort.TabIndex = 2;
this.nmDataAccessPort.Value = new System.Decimal(new int[] {
                                                               12345,
                                                               0,
                                                               0,
                                                               0});
// 
// label1
// 
this.label1.Location = new System.Drawing.Point(16, 80);
this.label1.Name = "label1";
this.label1.Size = new System.Drawing.Size(100, 16);
this.label1.TabIndex = 7;
this.label1.Text = "Data access port";
// 
// tabConnectionPlatform
// 
this.tabConnectionPlatform.Controls.Add(this.gbPlatform);
this.tabConnectionPlatform.Location = new System.Drawing.Point(4, 22);
this.tabConnectionPlatform.Name = "tabConnectionPlatform";
this.tabConnectionPlatform.Size = new System.Drawing.Size(600, 379);
this.tabConnectionPlatform.TabIndex = 1;
this.tabConnectionPlatform.Text = "Platform";
this.tabConnectionPlatform.Visible = false;
// 
// gbPlatform
// 
this.gbPlatform.Controls.Add(this.gbTCPNative);
this.gbPlatform.Controls.Add(this.panel2);
this.gbPlatform.Dock = System.Windows.Forms.DockStyle.Fill;
this.gbPlatform.Location = new System.Drawing.Point(0, 0);
this.gbPlatform.Name = "gbPlatform";
this.gbPlatform.Size = new System.Drawing.Size(600, 379);
this.gbPlatform.TabIndex = 0;
this.gbPlatform.TabStop = false;
this.gbPlatform.Text = "Platform settings";
// 
// gbTCPNative
// 
this.gbTCPNative.Controls.Add(this.groupBox4);
this.gbTCPNative.Controls.Add(this.gbLogin);
this.gbTCPNative.Dock = System.Windows.Forms.DockStyle.Fill;
this.gbTCPNative.Location = new System.Drawing.Point(3, 48);
this.gbTCPNative.Name = "gbTCPNative";
this.gbTCPNative.Size = new System.Drawing.Size(594, 328);
this.gbTCPNative.TabIndex = 1;
this.gbTCPNative.TabStop = false;
this.gbTCPNative.Text = "TCP native";
// 
// groupBox4
// 
this.groupBox4.Controls.Add(this.nmMaxSetValueRequestLength);
this.groupBox4.Controls.Add(this.nmMaxDataRequestLength);
this.groupBox4.Controls.Add(this.gbMaxTPGEvents);
this.groupBox4.Controls.Add(this.label8);
this.groupBox4.Controls.Add(this.label7);
this.groupBox4.Dock = System.Windows.Forms.DockStyle.Fill;
this.groupBox4.Location = new System.Drawing.Point(3, 64);
this.groupBox4.Name = "groupBox4";
this.groupBox4.Size = new System.Drawing.Size(588, 261);
this.groupBox4.TabIndex = 1;
this.groupBox4.TabStop = false;
this.groupBox4.Text = "Limitations";
// 
// nmMaxSetValueRequestLength
// 
this.nmMaxSetValueRequestLength.Location = new System.Drawing.Point(184, 40);
this.nmMaxSetValueRequestLength.Maximum = new System.Decimal(new int[] {
                                                                           65535,
                                                                           0,
                                                                           0,
                                                                           0});
this.nmMaxSetValueRequestLength.Name = "nmMaxSetValueRequestLength";
this.nmMaxSetValueRequestLength.Size = new System.Drawing.Size(136, 20);
this.nmMaxSetValueRequestLength.TabIndex = 1;
this.nmMaxSetValueRequestLength.Value = new System.Decimal(new int[] {
                                                                         100,
                                                                         0,
                                                                         0,
                                                                         0});
// 
// nmMaxDataRequestLength
// 
this.nmMaxDataRequestLength.Location = new System.Drawing.Point(184, 16);
this.nmMaxDataRequestLength.Maximum = new System.Decimal(new int[] {
                                                                       65535,
                                                                       0,
                                                                       0,
                                                                       0});
this.nmMaxDataRequestLength.Name = "nmMaxDataRequestLength";
this.nmMaxDataRequestLength.Size = new System.Drawing.Size(136, 20);
this.nmMaxDataRequestLength.TabIndex = 0;
this.nmMaxDataRequestLength.Value = new System.Decimal(new int[] {
                                                                     100,
                                                                     0,
                                                                     0,
                                                                     0});
// 
// gbMaxTPGEvents
// 
this.gbMaxTPGEvents.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
this.gbMaxTPGEvents.Controls.Add(this.nmMaxTPGTotalEvents);
this.gbMaxTPGEvents.Controls.Add(this.nmMaxTPGDailyEvents);
this.gbMaxTPGEvents.Controls.Add(this.label12);
this.gbMaxTPGEvents.Controls.Add(this.label11);
this.gbMaxTPGEvents.Location = new System.Drawing.Point(8, 72);
this.gbMaxTPGEvents.Name = "gbMaxTPGEvents";
this.gbMaxTPGEvents.Size = new System.Drawing.Size(576, 72);
this.gbMaxTPGEvents.TabIndex = 2;
this.gbMaxTPGEvents.TabStop = false;
this.gbMaxTPGEvents.Text = "Tpg events";
// 
// nmMaxTPGTotalEvents
// 
this.nmMaxTPGTotalEvents.Location = new System.Drawing.Point(112, 40);
this.nmMaxTPGTotalEvents.Maximum = new System.Decimal(new int[] {
                                                                    65535,
                                                                    0,
                                                                    0,
                                                                    0});
this.nmMaxTPGTotalEvents.Name = "nmMaxTPGTotalEvents";
this.nmMaxTPGTotalEvents.Size = new System.Drawing.Size(136, 20);
this.nmMaxTPGTotalEvents.TabIndex = 5;
this.nmMaxTPGTotalEvents.Value = new System.Decimal(new int[] {
                                                                  1000,
                                                                  0,
                                                                  0,
                                                                  0});
// 
// nmMaxTPGDailyEvents
// 
this.nmMaxTPGDailyEvents.Location = new System.Drawing.Point(112, 16);
this.nmMaxTPGDailyEvents.Maximum = new System.Decimal(new int[] {
                                                                    65535,
                                                                    0,
                                                                    0,
                                                                    0});
this.nmMaxTPGDailyEvents.Name = "nmMaxTPGDailyEvents";
this.nmMaxTPGDailyEvents.Size = new System.Drawing.Size(136, 20);
this.nmMaxTPGDailyEvents.TabIndex = 4;
this.nmMaxTPGDailyEvents.Value = new System.Decimal(new int[] {
                                                                  1000,
                                                                  0,
                                                                  0,
                                                                  0});
// 
// label12
// 
this.label12.AutoSize = true;
this.label12.Location = new System.Drawing.Point(16, 42);
this.label12.Name = "label12";
this.label12.Size = new System.Drawing.Size(53, 13);
this.label12.TabIndex = 1;
this.label12.Text = "Total max";
// 
// label11
// 
this.label11.AutoSize = true;
this.label11.Location = new System.Drawing.Point(16, 18);
this.label11.Name = "label11";
this.label11.Size = new System.Drawing.Size(52, 13);
this.label11.TabIndex = 0;
this.label11.Text = "Daily max";
// 
// label8
// 
this.label8.AutoSize = true;
this.label8.Location = new System.Drawing.Point(16, 42);
this.label8.Name = "label8";
this.label8.Size = new System.Drawing.Size(143, 13);
this.label8.TabIndex = 1;
this.label8.Text = "Max set value request length";
// 
// label7
// 
this.label7.AutoSize = true;
this.label7.Location = new System.Drawing.Point(16, 18);
this.label7.Name = "label7";
this.label7.Size = new System.Drawing.Size(121, 13);
this.label7.TabIndex = 0;
this.label7.Text = "Max data request length";
// 
// gbLogin
// 
this.gbLogin.Controls.Add(this.cbSimplifiedLogin);
this.gbLogin.Dock = System.Windows.Forms.DockStyle.Top;
this.gbLogin.Location = new System.Drawing.Point(3, 16);
this.gbLogin.Name = "gbLogin";
this.gbLogin.Size = new System.Drawing.Size(588, 48);
this.gbLogin.TabIndex = 0;
this.gbLogin.TabStop = false;
this.gbLogin.Text = "Login";
// 
// cbSimplifiedLogin
// 
this.cbSimplifiedLogin.Location = new System.Drawing.Point(16, 16);
this.cbSimplifiedLogin.Name = "cbSimplifiedLogin";
this.cbSimplifiedLogin.Size = new System.Drawing.Size(104, 24);
this.cbSimplifiedLogin.TabIndex = 0;
this.cbSimplifiedLogin.Text = "Simplified login";
// 
// panel2
// 
this.panel2.Controls.Add(this.cmbPredefinedPlatformSetting);
this.panel2.Controls.Add(this.label13);
this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
this.panel2.Location = new System.Drawing.Point(3, 16);
this.panel2.Name = "panel2";
this.panel2.Size = new System.Drawing.Size(594, 32);
this.panel2.TabIndex = 0;
// 
// cmbPredefinedPlatformSetting
// 
this.cmbPredefinedPlatformSetting.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this.cmbPredefinedPlatformSetting.Items.AddRange(new object[] {
                                                                  "Full",
                                                                  "MiniPLC",
                                                                  "Custom"});
this.cmbPredefinedPlatformSetting.Location = new System.Drawing.Point(168, 6);
this.cmbPredefinedPlatformSetting.Name = "cmbPredefinedPlatformSetting";
this.cmbPredefinedPlatformSetting.Size = new System.Drawing.Size(248, 21);
this.cmbPredefinedPlatformSetting.TabIndex = 0;
this.cmbPredefinedPlatformSetting.SelectedIndexChanged += new System.EventHandler(this.cmbPredefinedPlatformSetting_SelectedIndexChanged);
// 
// label13
// 
this.label13.AutoSize = true;
this.label13.Location = new System.Drawing.Point(8, 8);
this.label13.Name = "label13";
this.label13.Size = new System.Drawing.Size(135, 13);
this.label13.TabIndex = 0;
this.label13.Text = "Choose predefined settings";
// 
// tabpClientSpecific
// 
this.tabpClientSpecific.Location = new System.Drawing.Point(4, 22);
this.tabpClientSpecific.Name = "tabpClientSpecific";
this.tabpClientSpecific.Size = new System.Drawing.Size(608, 405);
this.tabpClientSpecific.TabIndex = 1;
this.tabpClientSpecific.Text = "Client specific";
this.tabpClientSpecific.Visible = false;
// 
// panel1
// 
this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
this.panel1.Controls.Add(this.cmbClientConnection);
this.panel1.Controls.Add(this.label17);
this.panel1.Controls.Add(this.btRemoveClientConnection);
this.panel1.Controls.Add(this.btAddClientConnection);
this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
this.panel1.Location = new System.Drawing.Point(0, 0);
this.panel1.Name = "panel1";
this.panel1.Size = new System.Drawing.Size(616, 32);
this.panel1.TabIndex = 0;
// 
// cmbClientConnection
// 
this.cmbClientConnection.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
this.cmbClientConnection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this.cmbClientConnection.Location = new System.Drawing.Point(168, 4);
this.cmbClientConnection.Name = "cmbClientConnection";
this.cmbClientConnection.Size = new System.Drawing.Size(264, 21);
this.cmbClientConnection.TabIndex = 0;
this.cmbClientConnection.SelectedIndexChanged += new System.EventHandler(this.cmbClientConnection_SelectedIndexChanged);
// 
// label17
// 
this.label17.Location = new System.Drawing.Point(8, 8);
this.label17.Name = "label17";
this.label17.Size = new System.Drawing.Size(152, 23);
this.label17.TabIndex = 2;
this.label17.Text = "Choose client connection";
// 
// btRemoveClientConnection
// 
this.btRemoveClientConnection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
this.btRemoveClientConnection.Location = new System.Drawing.Point(532, 4);
this.btRemoveClientConnection.Name = "btRemoveClientConnection";
this.btRemoveClientConnection.Size = new System.Drawing.Size(75, 23);
this.btRemoveClientConnection.TabIndex = 3;
this.btRemoveClientConnection.Text = "Remove";
this.btRemoveClientConnection.Click += new System.EventHandler(this.btRemoveClientConnection_Click);
// 
// btAddClientConnection
// 
this.btAddClientConnection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
this.btAddClientConnection.Location = new System.Drawing.Point(448, 4);
this.btAddClientConnection.Name = "btAddClientConnection";
this.btAddClientConnection.Size = new System.Drawing.Size(75, 23);
this.btAddClientConnection.TabIndex = 2;
this.btAddClientConnection.Text = "Add";
this.btAddClientConnection.Click += new System.EventHandler(this.btAddClientConnection_Click);
// 
// label14
// 
this.label14.AutoSize = true;
this.label14.Location = new System.Drawing.Point(8, 40);
this.label14.Name = "label14";
this.label14.Size = new System.Drawing.Size(218, 13);
this.label14.TabIndex = 21;
this.label14.Text = "Use \'Add\' button to create new connection...";
// 
// dlgOpenConfigFile
// 
this.dlgOpenConfigFile.DefaultExt = "*.config";
this.dlgOpenConfigFile.Filter = "AlvoTix Client Config file (*.config)|*.config|All files (*.*)|*.*";
this.dlgOpenConfigFile.RestoreDirectory = true;
// 
// dlgSaveConfigFile
// 
this.dlgSaveConfigFile.DefaultExt = "config";
this.dlgSaveConfigFile.Filter = "AlvoTix Client Config file (*.config)|*.config|All files (*.*)|*.*";
this.dlgSaveConfigFile.RestoreDirectory = true;
// 
// statusBar
// 
this.statusBar.Location = new System.Drawing.Point(0, 551);
this.statusBar.Name = "statusBar";
this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
                                                                             this.sbpClientType,
                                                                             this.sbpConfigFile});
this.statusBar.ShowPanels = true;
this.statusBar.Size = new System.Drawing.Size(724, 22);
this.statusBar.TabIndex = 2;
// 
// sbpClientType
// 
this.sbpClientType.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
this.sbpClientType.Name = "sbpClientType";
this.sbpClientType.Width = 10;
// 
// sbpConfigFile
// 
this.sbpConfigFile.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
this.sbpConfigFile.Name = "sbpConfigFile";
this.sbpConfigFile.Width = 698;
// 
// panel3
// 
this.panel3.Controls.Add(this.btExit);
this.panel3.Controls.Add(this.btSave);
this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
this.panel3.Location = new System.Drawing.Point(0, 519);
this.panel3.Name = "panel3";
this.panel3.Size = new System.Drawing.Size(724, 32);
this.panel3.TabIndex = 1;
// 
// btExit
// 
this.btExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
this.btExit.Location = new System.Drawing.Point(620, 4);
this.btExit.Name = "btExit";
this.btExit.Size = new System.Drawing.Size(96, 23);
this.btExit.TabIndex = 1;
this.btExit.Text = "Exit";
this.btExit.Click += new System.EventHandler(this.btExit_Click);
// 
// btSave
// 
this.btSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
this.btSave.Location = new System.Drawing.Point(516, 4);
this.btSave.Name = "btSave";
this.btSave.Size = new System.Drawing.Size(96, 23);
this.btSave.TabIndex = 0;
this.btSave.Text = "Save";
this.btSave.Click += new System.EventHandler(this.btSave_Click);
// 
// ClientConfigurationForm
// 
this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
this.ClientSize = new System.Drawing.Size(724, 573);
this.Controls.Add(this.tabWholeClientConfiguration);
this.Controls.Add(this.panel3);
this.Controls.Add(this.statusBar);
this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
this.Menu = this.mainMenu;
this.Name = "ClientConfigurationForm";
this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
this.Text = "AlvoTix client configuration";
this.Closing += new System.ComponentModel.CancelEventHandler(this.ClientConfigurationForm_Closing);
this.tabWholeClientConfiguration.ResumeLayout(false);
this.tabpConnections.ResumeLayout(false);
this.tabpConnections.PerformLayout();
this.tabClientConfiguration.ResumeLayout(false);
this.tabpConnection.ResumeLayout(false);
this.tabConnection.ResumeLayout(false);
this.tabConnectionCommon.ResumeLayout(false);
this.gbBasicSettings.ResumeLayout(false);
this.gbBasicSettings.PerformLayout();
this.groupBox3.ResumeLayout(false);
((System.ComponentModel.ISupportInitialize)(this.udWriteTimeout)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.udReadTimeout)).EndInit();
this.groupBox2.ResumeLayout(false);
this.groupBox2.PerformLayout();
((System.ComponentModel.ISupportInitialize)(this.udRefreshRate)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.nmMaxItemsInOneTelegram)).EndInit();
this.groupBox1.ResumeLayout(false);
this.groupBox1.PerformLayout();
((System.ComponentModel.ISupportInitialize)(this.nmDataAccessPort)).EndInit();
this.tabConnectionPlatform.ResumeLayout(false);
this.gbPlatform.ResumeLayout(false);
this.gbTCPNative.ResumeLayout(false);
this.groupBox4.ResumeLayout(false);
this.groupBox4.PerformLayout();
((System.ComponentModel.ISupportInitialize)(this.nmMaxSetValueRequestLength)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.nmMaxDataRequestLength)).EndInit();
this.gbMaxTPGEvents.ResumeLayout(false);
this.gbMaxTPGEvents.PerformLayout();
((System.ComponentModel.ISupportInitialize)(this.nmMaxTPGTotalEvents)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.nmMaxTPGDailyEvents)).EndInit();
this.gbLogin.ResumeLayout(false);
this.panel2.ResumeLayout(false);
this.panel2.PerformLayout();
this.panel1.ResumeLayout(false);
((System.ComponentModel.ISupportInitialize)(this.sbpClientType)).EndInit();
((System.ComponentModel.ISupportInitialize)(this.sbpConfigFile)).EndInit();
this.panel3.ResumeLayout(false);
this.ResumeLayout(false);

}
#endregion

		/// <summary>
		/// Windows Forms and its common dialogs require a single-threaded apartment on the UI
		/// thread.
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			// The raw command-line arguments go straight to the constructor, which applies them
			// after the form is set up.
			Application.Run(new ClientConfigurationForm(args));
		}


		private void Initialize()
		{
			// Starts with an empty connection list; SetConfigEditState relies on this count to
			// hide the connection tabs.
			cmbClientConnection.Items.Clear();

			cmbPredefinedPlatformSetting.SelectedIndex = cmbPredefinedPlatformSetting.Items.IndexOf( "Custom" );
		}

		/// <summary>
		/// A client counts as set only when the configuration, its properties, its connection list
		/// and its common part are all non-null; the Add/Remove buttons, validation and the save
		/// prompt depend on this.
		/// </summary>
		private bool IsClientSet()
		{
            if (m_client_config_manager.ClientConfiguration != null && m_client_config_manager.ClientConfiguration.ClientConfigurationProperties != null && m_client_config_manager.ClientConfiguration.ClientConfig != null && m_client_config_manager.ClientConfiguration.ClientCommon != null)
			{
                return true;
			}
			return false;
		}

		/// <summary>
		/// Rebuilds the tab layout for the current client. The outer control gets "Common settings"
		/// (only if a common editor exists) followed by "Connections". The inner control gets
		/// "Connection" followed by "Client specific" (only if a specific editor exists).
		/// </summary>
		private void SetupControls()
		{
			// Clearing first lets pages be re-added in a fixed order, whatever the previous client
			// had shown.
			tabWholeClientConfiguration.TabPages.Clear();
			tabClientConfiguration.TabPages.Clear();
			
			tabClientConfiguration.TabPages.Add( tabpConnection );

			if ( PlaceCommonEditControl( ) )
			{
				tabWholeClientConfiguration.TabPages.Add( tabpCommonSettings );
			}

			if ( PlaceConnectionSpecificEditControl( ) )
			{
				tabClientConfiguration.TabPages.Add( tabpClientSpecific );
			}
			
			tabWholeClientConfiguration.TabPages.Add( tabpConnections );

			tabWholeClientConfiguration.Visible = true;

			// With no connections, the per-connection tabs stay hidden, but the common page is
			// still shown.
			if ( cmbClientConnection.Items.Count == 0 )
			{
				tabClientConfiguration.Visible = false;
			}
		}

		/// <summary>
		/// Hides all editing UI; it is used when a configuration is cleared before a new one is
		/// loaded or created.
		/// </summary>
		private void ClearControls()
		{
			tabWholeClientConfiguration.TabPages.Clear();
			tabClientConfiguration.TabPages.Clear();
			tabWholeClientConfiguration.Visible = false;

			if ( cmbClientConnection.Items.Count == 0 )
			{
				tabClientConfiguration.Visible = false;
			}
		}

		/// <summary>
		/// Takes an index into ClientConfig and bounds-checks it, so index 0 on an empty list or -1
		/// from an empty combo does nothing. Callers pass combo indices, so combo item i must
		/// correspond to ClientConfig[i].
		/// </summary>
		private void ShowConnectionConfig( int connection_index)
		{
			if ( connection_index >= 0 && connection_index < m_client_config_manager.ClientConfiguration.ClientConfig.Count )
			{
				FillConnectionParameters( m_client_config_manager.ClientConfiguration.ClientConfig[connection_index] );
				// The specific part is looked up by the connection's CID, so it has to be kept in
				// step when the CID is renamed (see SetConnectionParameters).
				GetClientConnectionSpecificProperties( 
					m_client_config_manager.ClientConfiguration.GetClientConnectionSpecific(
					m_client_config_manager.ClientConfiguration.ClientConfig[connection_index].CID ) );
			}
		}
		
		private void AddSpecificControl( Control control )
		{
			tabpClientSpecific.SuspendLayout();
			tabpClientSpecific.Controls.Add( control );
			control.Dock = DockStyle.Fill;
			tabpClientSpecific.ResumeLayout();
		}

        /// <summary>
        /// Copies a connection model into the controls. NumericUpDown throws if a value is outside
        /// its range, for example a port above 65535 or a refresh rate above 60000 ms. Time spans
        /// are shown as whole units: a 1.5 s refresh rate becomes 1500 ms.
        /// </summary>
        private void FillConnectionParameters(ConnectionConfig connection)
        {
            // A null connection leaves the controls unchanged, so they keep whatever was shown
            // before.
            if (connection != null)
            {
                tbConnectionID.Text                         = connection.CID;
                tbDataAccessHost.Text                       = connection.Host;
                nmDataAccessPort.Value                      = connection.Port;

                tbUserName.Text                             = connection.Credentials.User;
                tbPassword.Text                             = connection.Credentials.Password;

                nmMaxItemsInOneTelegram.Value               = connection.Performance.MaxItemsInOneTelegram;
                udRefreshRate.Value                         = (decimal)(connection.Performance.RefreshRate.TotalMilliseconds);

                udReadTimeout.Value                         = (decimal)(connection.Timeouts.Read.TotalSeconds);
                udWriteTimeout.Value                        = (decimal)(connection.Timeouts.Write.TotalSeconds);

                cbSimplifiedLogin.Checked                   = connection.Platform.TCPNativeConfig.SimplifiedLogin;
                nmMaxDataRequestLength.Value                = connection.Platform.TCPNativeConfig.MaxDataRequestLen;
                nmMaxSetValueRequestLength.Value            = connection.Platform.TCPNativeConfig.MaxSetValueRequestLen;
                nmMaxTPGDailyEvents.Value                   = connection.Platform.TCPNativeConfig.MaxTPGDailyEvents;
                nmMaxTPGTotalEvents.Value                   = connection.Platform.TCPNativeConfig.MaxTPGTotalEvents;

                // The preset is derived from the loaded values. Changing the index fires the
                // preset handler, which locks the limit fields for Full or MiniPLC by writing back
                // the same values.
                cmbPredefinedPlatformSetting.SelectedIndex  = GetPredefinedPlatformSettingsIndex();
            }
        }

		/// <summary>
		/// Reverse of FillConnectionParameters: it writes the controls into the connection and then
		/// updates the connection-specific part. connection_id is the CID before any rename.
		/// </summary>
		private void SetConnectionParameters( ConnectionConfig connection, string connection_id )
		{
			if ( connection != null )
			{
                // The comparison must run before the assignments below, because afterwards the
                // model equals the controls and no change could be detected.
                m_data_changed = m_data_changed || GeneralConnectionDataChanged(connection);

                connection.CID                                  = tbConnectionID.Text;
                connection.Host                                 = tbDataAccessHost.Text;
                // NumericUpDown holds a decimal; the cast truncates, and since the designer sets
                // no decimal places the values are whole numbers.
                connection.Port                                 = (int)nmDataAccessPort.Value;
                
                connection.Credentials.User                     = tbUserName.Text;
                connection.Credentials.Password                 = tbPassword.Text;

                connection.Performance.MaxItemsInOneTelegram    = (int)nmMaxItemsInOneTelegram.Value;
                connection.Performance.RefreshRate              = TimeSpan.FromMilliseconds((double)udRefreshRate.Value);

                connection.Timeouts.Read                        = TimeSpan.FromSeconds((double)udReadTimeout.Value);
                connection.Timeouts.Write                       = TimeSpan.FromSeconds((double)udWriteTimeout.Value);

                connection.Platform.TCPNativeConfig.SimplifiedLogin         = cbSimplifiedLogin.Checked;
                connection.Platform.TCPNativeConfig.MaxDataRequestLen       = (int)nmMaxDataRequestLength.Value;
                connection.Platform.TCPNativeConfig.MaxSetValueRequestLen   = (int)nmMaxSetValueRequestLength.Value;
                connection.Platform.TCPNativeConfig.MaxTPGDailyEvents       = (int)nmMaxTPGDailyEvents.Value;
                connection.Platform.TCPNativeConfig.MaxTPGTotalEvents       = (int)nmMaxTPGTotalEvents.Value; 
			}

            // Looked up by the old id, because the textbox may already hold a new CID; the
            // specific part is then renamed to match.
            IClientConnectionSpecificConfiguration client_connection = m_client_config_manager.ClientConfiguration.GetClientConnectionSpecific(connection_id);
			
			if ( client_connection != null )
			{
				client_connection.ConnectionID = tbConnectionID.Text;
			}
			SetClientConnectionSpecificProperties( client_connection );
		}

		/// <summary>
		/// Loads the common model's values into the common editor control supplied by the client
		/// properties.
		/// </summary>
		private void GetClientCommonProperties( IClientCommonConfiguration client_common )
		{
			if ( client_common != null )
			{
                client_common.FillValues(m_client_config_manager.ClientConfiguration.ClientConfigurationProperties.CommonEditControl);
			}
		}

		/// <summary>
		/// Loads the connection-specific model into its editor; it is skipped when the connection
		/// has no specific part.
		/// </summary>
		private void GetClientConnectionSpecificProperties( IClientConnectionSpecificConfiguration client_connection_specific )
		{
			if ( client_connection_specific != null )
			{
                client_connection_specific.FillValues(m_client_config_manager.ClientConfiguration.ClientConfigurationProperties.ConnectionSpecificEditControl);
			}
		}

		/// <summary>
		/// Writes the common editor back into the model, first noting in m_data_changed whether the
		/// editor differs from the model.
		/// </summary>
		private void SetClientCommonProperties( IClientCommonConfiguration client_common )
		{
			if ( client_common != null )
			{
                // The change check must come before GetValues, which makes the model equal the
                // editor.
                m_data_changed = m_data_changed || client_common.ValuesChanged(m_client_config_manager.ClientConfiguration.ClientConfigurationProperties.CommonEditControl);
                client_common.GetValues(m_client_config_manager.ClientConfiguration.ClientConfigurationProperties.CommonEditControl);
			}
		}

		/// <summary>
		/// Same pattern as SetClientCommonProperties, for the selected connection's specific part.
		/// </summary>
		private void SetClientConnectionSpecificProperties( IClientConnectionSpecificConfiguration client_connection_specific )
		{
			if ( client_connection_specific != null )
			{
                m_data_changed = m_data_changed || client_connection_specific.ValuesChanged(m_client_config_manager.ClientConfiguration.ClientConfigurationProperties.ConnectionSpecificEditControl);
                client_connection_specific.GetValues(m_client_config_manager.ClientConfiguration.ClientConfigurationProperties.ConnectionSpecificEditControl);
			}
		}

		/// <summary>
		/// Returns whether the client supplies a common editor; SetupControls shows the common tab
		/// only in that case.
		/// </summary>
		private bool PlaceCommonEditControl()
		{
			return PlaceEditControl( 
				m_client_config_manager.ClientConfiguration.ClientConfigurationProperties.CommonEditControl, 
				tabpCommonSettings,
				"Client common");

		}



		private bool PlaceConnectionSpecificEditControl()
		{
			return PlaceEditControl( 
				m_client_config_manager.ClientConfiguration.ClientConfigurationProperties.ConnectionSpecificEditControl, 
				tabpClientSpecific,
				"Client specific");
		}

		
		/// <summary>
		/// Clears target_control and, if there is an editor, docks it to fill the target and
		/// returns true. The tab caption comes from the client properties' Description, so
		/// header_text does not appear in it.
		/// </summary>
		private bool PlaceEditControl( System.Windows.Forms.Control edit_control, System.Windows.Forms.Control target_control, string header_text )
		{
			if ( target_control != null )
			{
				// Cleared even when edit_control is null, so a previous client's editor never
				// stays visible.
				target_control.Controls.Clear();

				if ( edit_control != null )
				{
					target_control.SuspendLayout();
					target_control.Controls.Add( edit_control );
						
					edit_control.Dock = System.Windows.Forms.DockStyle.Fill;
					
					target_control.ResumeLayout();

					target_control.Text = m_client_config_manager.ClientConfiguration.ClientConfigurationProperties.Description;

					return true;
				}

			}
			return false;
		}

		/// <summary>
		/// Refreshes the whole UI from the manager, in this order: connection list, tab layout,
		/// common editor values, connection 0, then selection, button state, status bar and
		/// caption.
		/// </summary>
		private void ShowConfiguration()
		{
            cmbClientConnection.Items.Clear();
            // The combo is filled in the order returned by GetConnections, which
            // ShowConnectionConfig treats as ClientConfig indices.
            cmbClientConnection.Items.AddRange(m_client_config_manager.GetConnections().ToArray());

			SetupControls();

            GetClientCommonProperties(m_client_config_manager.ClientConfiguration.ClientCommon);

			// Shows the first connection's values right away, even though the selection change
			// below shows it again.
			ShowConnectionConfig( 0 );

			if ( cmbClientConnection.Items.Count > 0 )
			{
				// Moving from -1 to 0 fires the selection handler, which records this connection
				// as m_last_selected_connection.
				cmbClientConnection.SelectedIndex = 0;
			}
			else
			{
				cmbClientConnection.SelectedIndex = -1;
			}

			SetConfigEditState();
			SetStatusBarText();
			SetWindowCaption();
		}

		/// <summary>
		/// Menu path for New: it checks for unsaved changes, then lets the user pick a client type
		/// by description.
		/// </summary>
		private void NewConfiguration( bool use_given_name )
		{
			// Anything but Cancel (Yes after a successful save, No, or Ignore) lets the user go on
			// and discard the current configuration.
			if ( CheckConnectionConfigChanged( m_last_selected_connection, true, true, true ) != DialogResult.Cancel)
			{
				using (NewConfigurationDialog dlg = new NewConfigurationDialog())
				{
					dlg.cmbClientType.Items.Clear();
                    dlg.cmbClientType.Items.AddRange(m_client_config_manager.GetClients().ToArray());

					if ( dlg.cmbClientType.Items.Count > 0 )
					{
						dlg.cmbClientType.SelectedIndex = 0;
					}
					else
					{
						dlg.cmbClientType.SelectedIndex = -1;
					}

					if ( dlg.ShowDialog() == DialogResult.OK )
					{
						// Passes the displayed text with use_description true, so either the
						// description or the ID can match.
						this.NewConfiguration( dlg.cmbClientType.Text, true, use_given_name);
					}
				}
			}
		}

		/// <summary>
		/// Finds the first client whose ID, or when use_description is set its Description, equals
		/// client_type ignoring case, clears the current configuration and installs that client.
		/// </summary>
		private void NewConfiguration( string client_type, bool use_description, bool use_given_file_name)
		{
            foreach (IClientConfigurationProperties client in m_client_config_manager.GetClients())
			{
				// ToLower on both sides makes the match case-insensitive; "mini" and "MINI" match
				// the same client.
				if ( ( use_description && client.Description.ToLower() == client_type.ToLower()) || client.ID.ToLower() == client_type.ToLower() )
				{
					ClearConfig( true, true );
					m_client_config_manager.ClientConfiguration.ClientConfigurationProperties = client;
					break;
				}
			}

            // Checks the properties whether or not a client matched above.
            if (m_client_config_manager.ClientConfiguration.ClientConfigurationProperties != null)
			{
                // Hooks the common part's SaveToXML into the connection list's save event so that
                // the common settings are included when the configuration is written.
                m_client_config_manager.ClientConfiguration.ClientConfig.SaveClientCommonSpecificToXml += new ConnectionConfig.SaveToXMLDelegate(m_client_config_manager.ClientConfiguration.ClientCommon.SaveToXML);
	
				// Without a given name the new configuration starts with no file, so the first
				// Save asks for one.
				if ( !use_given_file_name )
				{
					m_config_file_name = "";
				}
				ShowConfiguration();
			}
		}

		/// <summary>
		/// Menu path for Open: it offers a save prompt first and loads only a file chosen in the
		/// dialog.
		/// </summary>
		private void OpenConfigFile()
		{
			if(m_config_file_name != "" )
			{
				// Path.GetFullPath throws on some path strings; only the empty name is excluded
				// here.
				dlgOpenConfigFile.InitialDirectory = System.IO.Path.GetFullPath( m_config_file_name );
			}
			if ( CheckConnectionConfigChanged( m_last_selected_connection, true, true, true ) != DialogResult.Cancel)
			{
				if ( dlgOpenConfigFile.ShowDialog() == DialogResult.OK )
				{
					LoadConfigFile( dlgOpenConfigFile.FileName, false);
				}
			}
		}

		/// <summary>
		/// Sets m_config_file_name first, so the caption and status bar show the file even when
		/// loading fails and the name is kept.
		/// </summary>
		private bool LoadConfigFile( string file_name, bool keepGivenName)
		{
			m_config_file_name = file_name;
            // A missing file returns false without clearing the current configuration.
            if (System.IO.File.Exists(file_name))
			{
				// The old configuration is cleared before LoadConfiguration, so it is gone even if
				// the load fails.
				ClearConfig( true, true );
                if (m_client_config_manager.LoadConfiguration(file_name))
				{
					ShowConfiguration();
					// Reset after ShowConfiguration, because writing values back during the
					// selection change can set the flag.
					m_data_changed = false;
					return true;
				}
				else
				{
					// On Open the failed name is dropped; on the command line it is kept so that
					// "i" can save to it.
					if (!keepGivenName)
					{
						m_config_file_name = "";
						SetStatusBarText();
						SetWindowCaption();
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true only after a file was written. It needs a client, valid editor values, and
		/// a file name (asked for when save_as is set or no name exists). Connection fields are not
		/// written back here; the menu handlers call StoreEditedConfiguration first.
		/// </summary>
		private bool SaveConfigFile( bool save_as )
		{
            if (m_client_config_manager.ClientConfiguration.ClientConfigurationProperties != null)
			{
                if (ValidateClientData(m_last_selected_connection, true, true))
				{
					if ( save_as || m_config_file_name == "" )
					{
						try
						{
							// Path.GetFullPath("") throws ArgumentException, which is swallowed so
							// a first save still opens the dialog.
							dlgSaveConfigFile.InitialDirectory = System.IO.Path.GetFullPath( m_config_file_name );
						} 
						catch (System.ArgumentException){}

						if (dlgSaveConfigFile.ShowDialog() == DialogResult.OK)
						{
							m_config_file_name = dlgSaveConfigFile.FileName;
						}
						else
						{
							// A cancelled dialog leaves the file name and m_data_changed
							// unchanged.
							return false;
						}
					}
                    // The common editor's values enter the model only here, just before writing.
                    SetClientCommonProperties(m_client_config_manager.ClientConfiguration.ClientCommon);

					// At most two attempts. On pass 0 it writes directly to the target; if that
					// succeeds, break ends the loop. If it throws, pass 1 writes to a temp file
					// and copies it with the elevated helper. Only a failure on pass 1 shows an
					// error and returns false.
					for(int i = 0; i < 2; i++)
					{
						try
						{
							string fileName = i == 1 ? System.IO.Path.GetTempFileName() : m_config_file_name;
							m_client_config_manager.SaveConfiguration(fileName);
							if(i == 1)
							{
								MoveFileAsAdmin(fileName, m_config_file_name);
							}
						}
						catch ( System.Exception e)
						{
							if(i == 1)
							{
								MessageBox.Show(String.Format("Error occured during saving configuration.\n{0}", 
									e.Message), "Configuration save error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								return false;
							}
							continue;
						}
						break;
					}
					SetWindowCaption( );
					SetStatusBarText( );
					m_data_changed = false;
					return true;
				}

			}
			return false;
		}
		
		/// <summary>
		/// Starts the helper with the "runas" verb, which needs UseShellExecute and brings up the
		/// elevation prompt, and waits for it to finish. Both paths are quoted so that spaces
		/// survive. Any failure, including an exception from Process.Start, reaches the catch in
		/// SaveConfigFile.
		/// </summary>
		private void MoveFileAsAdmin(string sourceFile, string destinationFile)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo();
			startInfo.UseShellExecute = true;
			startInfo.Verb = "runas";
			startInfo.FileName = "RALROVO.FileManipulator.exe";
			startInfo.Arguments = String.Format("copy \"{0}\" \"{1}\"", 
				sourceFile, destinationFile);
			startInfo.CreateNoWindow = true;
			startInfo.WindowStyle = ProcessWindowStyle.Hidden;
			using(Process process = Process.Start(startInfo))
			{
				process.WaitForExit();
				// RALROVO.FileManipulator.exe ends with 1 after a copy, 254 or 255 on failure.
				if (process.ExitCode != 1)
				{
					// The IOException is caught on the second save pass, and its message is shown
					// to the user.
					throw new System.IO.IOException(String.Format("Copying the configuration file failed with exit code {0}.", process.ExitCode));
				}
			}
		}

		/// <summary>
		/// Writes the controls into the current connection before a save, then follows a CID rename
		/// so the next write-back finds the connection under its new name.
		/// </summary>
		private void StoreEditedConfiguration( )
		{
            ConnectionConfig connection = m_client_config_manager.ClientConfiguration.ClientConfig[m_last_selected_connection];
            SetConnectionParameters(connection, m_last_selected_connection);
            if (connection != null)
            {
                m_last_selected_connection = connection.CID;
            }
		}

		/// <summary>
		/// Resets the model, connection list and placed editors. With edit_controls set, the tabs
		/// are also hidden until ShowConfiguration rebuilds them.
		/// </summary>
		private void ClearConfig( bool edit_controls, bool configuration )
		{
			// Cleared so that nothing is written back into the new configuration under an old CID.
			m_last_selected_connection = "";

            m_client_config_manager.ClientConfiguration.Clear();
			
			cmbClientConnection.Items.Clear();
			tabpCommonSettings.Controls.Clear();
			tabpClientSpecific.Controls.Clear();
			
			if (edit_controls)
			{
				ClearControls();
			}

		}

		/// <summary>
		/// Syncs the UI with the state: connection tabs are enabled and visible only when the combo
		/// has items, and Add/Remove only when IsClientSet holds.
		/// </summary>
		private void SetConfigEditState()
		{
			if ( cmbClientConnection.Items.Count > 0 )
			{
				tabClientConfiguration.Enabled = true;
			}
			else
			{
				tabClientConfiguration.Enabled = false;
			}

			if ( !IsClientSet() )
			{
				btAddClientConnection.Enabled = false;
				btRemoveClientConnection.Enabled = false;
			}
			else
			{
				btAddClientConnection.Enabled = true;
				btRemoveClientConnection.Enabled = true;
			}

			if ( cmbClientConnection.Items.Count > 0 )
			{
				tabClientConfiguration.Visible = true;
			}
			else
			{
				tabClientConfiguration.Visible = false;
			}
		}

		/// <summary>
		/// Shows the client description and file path, or blanks both when no client is chosen.
		/// </summary>
		private void SetStatusBarText( )
		{
            if (m_client_config_manager.ClientConfiguration.ClientConfigurationProperties != null)
			{
				sbpClientType.Text = m_client_config_manager.ClientConfiguration.ClientConfigurationProperties.Description;
				sbpConfigFile.Text = m_config_file_name;
			} 
			else
			{
				sbpClientType.Text = "";
				sbpConfigFile.Text = "";
			}
		}

		private void SetWindowCaption( )
		{
			this.Text = String.Format( "AlvoTix client configuration [{0}]", m_config_file_name );
		}

		
		/// <summary>
		/// Returns true when no client is set. Otherwise it fails if the requested common check
		/// fails, or if the specific check fails for a connection that has a specific part. The
		/// editors' ValidateValues does the checking.
		/// </summary>
		private bool ValidateClientData(string cid, bool common, bool specific)
		{
			if ( IsClientSet() )
			{
                IClientConnectionSpecificConfiguration client_specific = m_client_config_manager.ClientConfiguration.GetClientConnectionSpecific(cid);

                if ((common && !m_client_config_manager.ClientConfiguration.ClientCommon.ValidateValues(m_client_config_manager.ClientConfiguration.ClientConfigurationProperties.CommonEditControl, true))
					|| (specific && client_specific != null && !client_specific.ValidateValues(m_client_config_manager.ClientConfiguration.ClientConfigurationProperties.ConnectionSpecificEditControl, true)))
				{
					return false;
				}
			} 
			return true;
		}

		/// <summary>
		/// Decides whether a pending action may continue. Cancel means stop. Yes means changes were
		/// saved, or with ask_for_save false that changes exist. No means the user chose to discard
		/// without writing back. Ignore covers the remaining paths, including no changes. Callers
		/// only compare the result with Cancel.
		/// </summary>
		private DialogResult CheckConnectionConfigChanged( string cid, bool ask_for_save, bool validate_data, bool check_connection_id)
		{
			if ( IsClientSet() )
			{
				// Remains Cancel when no prompt is shown, which later steers the flow to the final
				// Ignore.
				DialogResult result = DialogResult.Cancel;
				if ( m_data_changed || DataChanged( true, true, true ) )
				{
					if ( ask_for_save )
					{
						result = MessageBox.Show( "Client configuration was changed. Do you want to save changes?",
							"AlvoTix client config", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
						
						// No and Cancel return right away, so with No the edits stay in the
						// controls and are never written into the model.
						if ( result != DialogResult.Yes )
						{
							return result;
						}
					}
				}

				// The connection ID check runs with change_combo true, so a valid rename also
				// updates the combo item.
				if ( ( validate_data && !ValidateClientData( m_last_selected_connection, true, true ) ) ||
					( check_connection_id && !CheckConnectionID( tbConnectionID.Text, true, true ) ) )
				{
					return DialogResult.Cancel;
				}

				// Copies the controls into the model. This sets m_data_changed if they differed,
				// which the check below depends on.
				SetConnectionParameters( m_client_config_manager.ClientConfiguration.ClientConfig[m_last_selected_connection], m_last_selected_connection );


                IClientConnectionSpecificConfiguration client_specific = m_client_config_manager.ClientConfiguration.GetClientConnectionSpecific(cid);
                if (m_data_changed || m_client_config_manager.ClientConfiguration.ClientCommon.ValuesChanged(m_client_config_manager.ClientConfiguration.ClientConfigurationProperties.CommonEditControl) ||
					( client_specific != null && client_specific.ValuesChanged( m_client_config_manager.ClientConfiguration.ClientConfigurationProperties.ConnectionSpecificEditControl ) ) ||
					( GeneralConnectionDataChanged( m_client_config_manager.ClientConfiguration.ClientConfig[cid] ) ) )
				{
					if ( !ask_for_save )
					{
						return DialogResult.Yes;
					}
					else
					{
						// Yes is returned only after a successful save. A cancelled or failed save
						// returns Cancel so the caller stops.
						if ( result == DialogResult.No || ( result == DialogResult.Yes && SaveConfigFile( false ) ) )
						{
							return result;
						}
						if ( result == DialogResult.Yes )
						{
							// A cancelled or failed save stops the caller, which keeps the user
							// from losing data on close or New.
							return DialogResult.Cancel;
						}

					}
				}
				else
				{
					return DialogResult.Ignore;
				}
			} 
			else
			{
				return DialogResult.Ignore;
			}
			return DialogResult.Ignore;
		}

		/// <summary>
		/// ORs the requested change sources for m_last_selected_connection. Short-circuiting skips
		/// later editor comparisons once one has found a change.
		/// </summary>
		private bool DataChanged( bool connection, bool client_common, bool client_specific )
		{
			bool client_config_changed = false;
			if ( connection )
			{
				client_config_changed = client_config_changed || GeneralConnectionDataChanged(m_client_config_manager.ClientConfiguration.ClientConfig[m_last_selected_connection]);
			}
			
			if ( client_common &&  m_client_config_manager.ClientConfiguration.ClientCommon != null)
			{
                client_config_changed = client_config_changed || m_client_config_manager.ClientConfiguration.ClientCommon.ValuesChanged(m_client_config_manager.ClientConfiguration.ClientConfigurationProperties.CommonEditControl);
			}
			
			if ( client_specific && m_client_config_manager.ClientConfiguration.GetClientConnectionSpecific(m_last_selected_connection) != null)
			{
                client_config_changed = client_config_changed || m_client_config_manager.ClientConfiguration.GetClientConnectionSpecific(m_last_selected_connection).ValuesChanged(m_client_config_manager.ClientConfiguration.ClientConfigurationProperties.ConnectionSpecificEditControl);
			} 

			return client_config_changed;
		}

        private bool ClientSpecificDataChanged(string cid)
        {
            return false;
        }

        /// <summary>
        /// Compares every fixed connection control with the model. Time values are compared as
        /// doubles in their display units, for example 1000 ms against
        /// RefreshRate.TotalMilliseconds. A null connection counts as unchanged.
        /// </summary>
        private bool GeneralConnectionDataChanged(ConnectionConfig connection)
        {
            if (connection != null)
            {
                if (tbConnectionID.Text != connection.CID ||
                    tbDataAccessHost.Text != connection.Host ||
                    nmDataAccessPort.Value != connection.Port ||
                    tbUserName.Text != connection.Credentials.User ||
                    tbPassword.Text != connection.Credentials.Password ||
                    nmMaxItemsInOneTelegram.Value != connection.Performance.MaxItemsInOneTelegram ||
                    ((double)udRefreshRate.Value) != connection.Performance.RefreshRate.TotalMilliseconds ||
                    ((double)udReadTimeout.Value) != connection.Timeouts.Read.TotalSeconds ||
                    ((double)udWriteTimeout.Value) != connection.Timeouts.Write.TotalSeconds ||
                    cbSimplifiedLogin.Checked != connection.Platform.TCPNativeConfig.SimplifiedLogin ||
                    nmMaxDataRequestLength.Value != connection.Platform.TCPNativeConfig.MaxDataRequestLen ||
                    nmMaxSetValueRequestLength.Value != connection.Platform.TCPNativeConfig.MaxSetValueRequestLen ||
                    nmMaxTPGDailyEvents.Value != connection.Platform.TCPNativeConfig.MaxTPGDailyEvents ||
                    nmMaxTPGTotalEvents.Value != connection.Platform.TCPNativeConfig.MaxTPGTotalEvents)
                {
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Adds a connection only when the configuration allows another. The dialog receives the
		/// existing names, so it can check the new one against them.
		/// </summary>
		private void AddConnection()
		{
			if ( m_client_config_manager.ClientConfiguration.CanAddConnection() )
			{
                using (NewConnectionDialog dlg = new NewConnectionDialog(m_client_config_manager.GetConnections()))
				{
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        m_client_config_manager.CreateNewConnection(dlg.tbCID.Text, dlg.tbHost.Text, (int)dlg.nmPort.Value, dlg.tbUserName.Text, dlg.tbPassword.Text);
						// Appended last, matching the order in which ClientConfig is assumed to
						// grow, since combo indices are used as ClientConfig indices.
						cmbClientConnection.Items.Add( dlg.tbCID.Text );
						// For the first connection, selecting index 0 runs the selection handler,
						// which shows the new connection and records it.
						if ( cmbClientConnection.Items.Count == 1)
						{
							cmbClientConnection.SelectedIndex = 0;
						}

						SetConfigEditState();
						cmbClientConnection.SelectedIndex = cmbClientConnection.Items.IndexOf( dlg.tbCID.Text );
						// Adding counts as a change, even though no controls were edited.
						m_data_changed = true;
					}
				}
			}
			else
			{
				MessageBox.Show( "Cannot add connection. Maximum number of allowed connections reached.", "New connection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}


		/// <summary>
		/// Applies a platform preset by name. Full and MiniPLC lock the five TCP native controls
		/// and write fixed values. Custom, or any other name, keeps the current values and unlocks
		/// the controls.
		/// </summary>
		private void FillPredefinedPlatformSettings( string platform_name)
		{
			// disable controls if platform is predefined
			if ( platform_name == "Full" || platform_name == "MiniPLC" )
			{
				cbSimplifiedLogin.Enabled = false;
                nmMaxDataRequestLength.Enabled = false;
                nmMaxSetValueRequestLength.Enabled = false;
                nmMaxTPGDailyEvents.Enabled = false;
                nmMaxTPGTotalEvents.Enabled = false;                
			}

			switch ( platform_name) 
			{
				case "Custom":
                    break;

                case "Full":
                    // Full preset: simplified login off, 1000/1000 request lengths, 1000 daily and
                    // 10000 total TPG events.
                    cbSimplifiedLogin.Checked = false;
                    nmMaxDataRequestLength.Value = 1000;
                    nmMaxSetValueRequestLength.Value = 1000;
                    nmMaxTPGDailyEvents.Value = 1000;
                    nmMaxTPGTotalEvents.Value = 10000;
                    break;
				case "MiniPLC":
                    // MiniPLC preset: simplified login on, 50/50 request lengths, 10 daily and 100
                    // total TPG events.
                    cbSimplifiedLogin.Checked = true;
                    nmMaxDataRequestLength.Value = 50;
                    nmMaxSetValueRequestLength.Value = 50;
                    nmMaxTPGDailyEvents.Value = 10;
                    nmMaxTPGTotalEvents.Value = 100;
                    break;
			}
			
			if ( platform_name != "Full" && platform_name != "MiniPLC" )
			{
                cbSimplifiedLogin.Enabled = true;

                nmMaxDataRequestLength.Enabled = true;
				nmMaxSetValueRequestLength.Enabled = true;
				nmMaxTPGDailyEvents.Enabled = true;
				nmMaxTPGTotalEvents.Enabled = true;
			}
		}


		/// <summary>
		/// Inverse of the presets: all five values must match exactly. Example: 50, 50, 10, 100
		/// with simplified login checked gives MiniPLC; the same numbers with it unchecked give
		/// Custom.
		/// </summary>
		private int GetPredefinedPlatformSettingsIndex()
		{
			if ( !cbSimplifiedLogin.Checked &&
                nmMaxDataRequestLength.Value == 1000 &&  
                nmMaxSetValueRequestLength.Value == 1000 &&
                nmMaxTPGDailyEvents.Value == 1000 &&
                nmMaxTPGTotalEvents.Value == 10000)
			{
				return PLATFORM_INDEX_FULL;
			}

            if (cbSimplifiedLogin.Checked &&
                nmMaxDataRequestLength.Value == 50 &&
                nmMaxSetValueRequestLength.Value == 50 &&
                nmMaxTPGDailyEvents.Value == 10 &&
                nmMaxTPGTotalEvents.Value == 100)
            {
                return PLATFORM_INDEX_MINIPLC;
            }

            return PLATFORM_INDEX_CUSTOM;
        }

		/// <summary>
		/// Rejects connection_id if another connection already uses it; the name of the connection
		/// being edited is allowed. Example: editing "A" and typing "B" while "B" exists fails,
		/// while typing "A" passes. On success with change_combo, the edited item's combo text is
		/// renamed.
		/// </summary>
		private bool CheckConnectionID( string connection_id, bool show_info, bool change_combo )
		{
			foreach ( string connection in m_client_config_manager.GetConnections())
			{
				if ( connection == connection_id && connection != m_last_selected_connection)
				{
					if (show_info)
					{
						MessageBox.Show( "The connection name does already exist.", "Connection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						
					}
					return false;
				}
			}
			// IndexOf returns -1 when nothing is selected yet, and then the combo is left as is.
			if ( change_combo && cmbClientConnection.Items.IndexOf( m_last_selected_connection ) > -1 )
			{
				cmbClientConnection.Items[ cmbClientConnection.Items.IndexOf( m_last_selected_connection ) ] = connection_id;
			}
			return true;
		}

		/// <summary>
		/// Switching connections writes the old one back and shows the new one. Only the specific
		/// editor is validated here; the common editor is checked on save and close.
		/// </summary>
		private void cmbClientConnection_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if ( !m_closing )
			{
				if ( ValidateClientData( m_last_selected_connection, false, true ) )
				{
                    // Must run before ShowConnectionConfig overwrites the controls with the new
                    // connection's values.
                    SetConnectionParameters(m_client_config_manager.ClientConfiguration.ClientConfig[m_last_selected_connection], m_last_selected_connection);
					ShowConnectionConfig( cmbClientConnection.SelectedIndex );
					m_last_selected_connection = cmbClientConnection.Text;
				}
				else
				{
					// Invalid specific data keeps the user on the previous connection by restoring
					// the combo text.
					cmbClientConnection.Text = m_last_selected_connection;
				}
			}
		}

		private void miExit_Click(object sender, System.EventArgs e)
		{
			// Close raises the Closing event, which runs the save prompt.
			Close( );
		}

		private void miOpen_Click(object sender, System.EventArgs e)
		{
			OpenConfigFile( );		
		}

		private void miSave_Click(object sender, System.EventArgs e)
		{
			// The controls are written into the model first; SaveConfigFile does not write
			// connection fields itself.
			StoreEditedConfiguration();
			SaveConfigFile( false );		
		}

		private void miSaveAs_Click(object sender, System.EventArgs e)
		{
			StoreEditedConfiguration();
			SaveConfigFile( true );	
		}

		private void cmbPredefinedPlatformSetting_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Uses the item text, so the preset names in FillPredefinedPlatformSettings must match
			// the combo items exactly.
			FillPredefinedPlatformSettings( cmbPredefinedPlatformSetting.Text );
		}

		private void btClose_Click(object sender, System.EventArgs e)
		{
			Close( );
		}

		private void btAddClientConnection_Click(object sender, System.EventArgs e)
		{
			// All add logic, including the connection limit, is in AddConnection.
			AddConnection( );
		}

		private void btRemoveClientConnection_Click(object sender, System.EventArgs e)
		{
			// Does nothing when no connection is selected; Remove is otherwise enabled whenever a
			// client is set.
			if ( cmbClientConnection.SelectedIndex >= 0 )
			{
                // The default button is No (Button2), so pressing Enter does not remove the
                // connection.
                if (MessageBox.Show(String.Format("Do you want to remove connection \"{0}\" ?", cmbClientConnection.Text),
                    "JalmeDor AlvoTix", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
				{
                    m_client_config_manager.RemoveConnection(cmbClientConnection.Text);
                    cmbClientConnection.Items.Remove(cmbClientConnection.Text);
                    // Changing the selection fires the selection handler, which shows the first
                    // remaining connection, or none.
                    cmbClientConnection.SelectedIndex = cmbClientConnection.Items.Count > 0 ? 0 : -1;
                    m_data_changed = true;
                    // Once the last connection is removed, the connection tabs are hidden, as
                    // after a new or empty load.
                    if (m_client_config_manager.GetConnections().Count == 0)
                    {
                        tabClientConfiguration.Visible = false;
                    }
				}
			}
		}

		private void miNew_Click(object sender, System.EventArgs e)
		{
			// false: the new configuration has no file name, so the first save asks for one.
			NewConfiguration( false );
		}

		private void ClientConfigurationForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_closing = true;

            // Cancel from the check (user cancel, invalid data, duplicate ID or failed save) keeps
            // the form open; m_closing is reset so selection handling works again.
            if (CheckConnectionConfigChanged(m_last_selected_connection, true, true, true) == DialogResult.Cancel)
			{
				e.Cancel = true;
				m_closing = false;
			}
		}

		private void tbConnectionID_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Enter (carriage return) checks the typed connection ID at once and renames the combo
			// item if it is free.
			if (e.KeyChar == 13)
			{
				CheckConnectionID( tbConnectionID.Text, true, true );
			}
		}

		private void tbConnectionID_Leave(object sender, System.EventArgs e)
		{
            // A duplicate ID puts the focus back on the textbox, so the user must fix the ID
            // before moving on.
            if (!CheckConnectionID(tbConnectionID.Text, true, true))
			{
				ActiveControl = tbConnectionID;
			}
		}

		private void miAbout_Click(object sender, System.EventArgs e)
		{
			// The dialog is shown modally and disposed when closed.
			using(AboutForm dlg = new AboutForm())	
			{
				dlg.ShowDialog();
			}
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			// Same path as File > Save: write back the controls, then save to the current file or
			// ask for one.
			miSave_Click( sender, e );
		}

		private void btExit_Click(object sender, System.EventArgs e)
		{
			// Goes through Close, so the Closing handler's save prompt applies here too.
			miExit_Click( sender, e );	
		}
	}
}
