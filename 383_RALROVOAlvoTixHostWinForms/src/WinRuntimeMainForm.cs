/*
 * Hosts a runtime device in a Windows Forms window. Main reads the RUN and FORCESTART switches,
 * uses a named mutex to warn about a second instance, and then runs this form. The refresh timer's
 * first tick calls InitializeAndAuthenticate, which reads alvotix.config, tries a serial hardware
 * key and then a .licact activation file, builds the device through CreateDevice and may start it.
 * Later ticks copy the project location, run mode, up-time and last cycle time into the window and
 * the tray tooltip, and set the Start and Stop controls. StartDevice, StopDevice and the Options
 * dialog all act on the same m_alvotix_device, and m_project_loaded_and_compiled carries the last
 * start result into Stop and Close.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.Engine;
using System.Threading;

namespace RALROVO.AlvoTix.Host.WinForms
{
	public class WinRuntimeMainForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// Filled in by InitializeAndAuthenticate before the device is built, and passed again when
        /// Options rebuilds the device.
        /// </summary>
        private RALROVO.AlvoTix.DataAccess.LicenseInfo m_license_info;

        /// <summary>
        /// Set once before the first-tick setup runs and never cleared, so a re-entrant tick
        /// arriving during that setup returns at once.
        /// </summary>
        private bool m_timer_semaphor;
        private bool m_first_run;
        /// <summary>
        /// Starts as the RUN switch, is ORed with the device's RunAfterStartup and ANDed with the
        /// project load result.
        /// </summary>
        private bool m_run;
        /// <summary>
        /// True once either the hardware or the software check passes; when false the tray tooltip
        /// ends with " DEMO".
        /// </summary>
        private bool m_authenticated;
        /// <summary>
        /// Filled by CheckSerialHWKey and then cut into five 4-character groups for the runtime
        /// check.
        /// </summary>
        private string m_hw_license_key;

        /// <summary>
        /// Result of the last StartDevice, reset to false when Options rebuilds the device; passed
        /// to Stop and Close.
        /// </summary>
        private bool m_project_loaded_and_compiled;

        /// <summary>
        /// Null until the first tick creates it, and stays null if the AlvoTixDevice constructor
        /// throws.
        /// </summary>
        AlvoTixDevice m_alvotix_device;
        private System.Windows.Forms.Button btStart;
        private System.Windows.Forms.Button btStop;
        private System.Windows.Forms.Label lbLastCycle;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label lbUptime;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Fires every 1000 ms; SynchronizingObject is the form, so Elapsed runs on the UI thread.
        /// </summary>
        private System.Timers.Timer tmRefresh;
        private System.Windows.Forms.MenuItem niFile;
        private System.Windows.Forms.MenuItem miStart;
        private System.Windows.Forms.MenuItem miStop;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem niExit;
        private System.Windows.Forms.MenuItem miOptions;
        private System.Windows.Forms.MenuItem miHelp;
        private System.Windows.Forms.MenuItem miAbout;
        private System.Windows.Forms.MainMenu mmMain;
        private System.Windows.Forms.GroupBox gbAlvoTixRunningSTatus;
        private System.Windows.Forms.TextBox tbProject;
        private System.Windows.Forms.TextBox tbStatus;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tbLicense;
        /// <summary>
        /// Visible only while the form is minimized to the tray; double-clicking it asks to
        /// restore.
        /// </summary>
        private System.Windows.Forms.NotifyIcon niMainForm;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

        /// <summary>
        /// run only requests an automatic start; InitializeAndAuthenticate later combines it with
        /// the device setting and the load result.
        /// </summary>
        public WinRuntimeMainForm( bool run )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            m_first_run = true;
            m_project_loaded_and_compiled = false;
            m_run = run;
            // The designer size is kept so RestoreFromTray can put the window back to it.
            m_Size = Size;
            m_CheckingPassword = false;
        }


        /// <summary>
        /// Loads the first *.licact file that Directory.GetFiles returns from the executable's
        /// folder; no file or any exception gives null, which the caller treats as failed software
        /// authentication.
        /// </summary>
        private RALROVO.AlvoTix.Licenses.Check.Activation GetActivation()
        {
            try
            {
                string[] files = System.IO.Directory.GetFiles( System.IO.Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location ), "*.licact" );
                if (files.Length > 0)
                {
                    using (System.IO.FileStream sw = new System.IO.FileStream( files[0], System.IO.FileMode.Open, System.IO.FileAccess.Read ))
                    {
                        return RALROVO.AlvoTix.Licenses.Check.Activation.LoadFromStream( sw );
                    }
                }
            }
            catch { }
            return null;
        }


        /// <summary>
        /// Builds a fresh device and reports through its out flag whether the project loaded.
        /// Errors go to the log and the status box instead of being thrown. If the constructor
        /// throws, project_loaded stays false, so the exception text written at 98 is overwritten
        /// at 102 by the load message.
        /// </summary>
        private bool CreateDevice( RALROVO.AlvoTix.DataAccess.LicenseInfo license_info )
        {
		 	bool project_loaded = false;
            m_alvotix_device = null;
            // EventLog is static on AlvoTixDevice and is replaced on every call, so the later log
            // calls in this form go to this logger; StartDevice and StopDevice need it set first.
            AlvoTixDevice.EventLog = new RALROVO.AlvoTix.Engine.Shared.EventLogger( "alvotix.log", 100 );
            try
            {
                m_alvotix_device = new AlvoTixDevice( license_info, true, true, 0, out project_loaded );
            }
            catch (Exception ex)
            {
                AlvoTixDevice.EventLog.WriteLineToBuffer( DeviceEventLevel.NORMAL, DeviceEventType.DEVICE_SHUTDOWN, ex.Message );
                this.tbStatus.Text = ex.ToString();
            }
            if (!project_loaded)
            {              
                this.tbStatus.Text = "Cannot load the project. Change the settings appropriately."; 
            }
            if (m_alvotix_device != null)
            {
                AlvoTixDevice.EventLog.WriteLineToBuffer( DeviceEventLevel.NORMAL, DeviceEventType.DEVICE_SHUTDOWN, "Device created" );
            }
            return project_loaded;
        }
 
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is disposed here; the device is closed in Form1_Closed
			// instead.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( WinRuntimeMainForm ) );
            this.btStart = new System.Windows.Forms.Button();
            this.btStop = new System.Windows.Forms.Button();
            this.lbLastCycle = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.lbUptime = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.tmRefresh = new System.Timers.Timer();
            this.mmMain = new System.Windows.Forms.MainMenu( this.components );
            this.niFile = new System.Windows.Forms.MenuItem();
            this.miStart = new System.Windows.Forms.MenuItem();
            this.miStop = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.niExit = new System.Windows.Forms.MenuItem();
            this.miOptions = new System.Windows.Forms.MenuItem();
            this.miHelp = new System.Windows.Forms.MenuItem();
            this.miAbout = new System.Windows.Forms.MenuItem();
            this.gbAlvoTixRunningSTatus = new System.Windows.Forms.GroupBox();
            this.tbLicense = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tbStatus = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbProject = new System.Windows.Forms.TextBox();
            this.niMainForm = new System.Windows.Forms.NotifyIcon( this.components );
            ((System.ComponentModel.ISupportInitialize)(this.tmRefresh)).BeginInit();
            this.gbAlvoTixRunningSTatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // btStart
            // 
            this.btStart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btStart.Enabled = false;
            this.btStart.Location = new System.Drawing.Point( 248, 160 );
            this.btStart.Name = "btStart";
            this.btStart.Size = new System.Drawing.Size( 75, 23 );
            this.btStart.TabIndex = 0;
            this.btStart.Text = "Start";
            this.btStart.Click += new System.EventHandler( this.btStart_Click );
            // 
            // btStop
            // 
            this.btStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btStop.Enabled = false;
            this.btStop.Location = new System.Drawing.Point( 336, 160 );
            this.btStop.Name = "btStop";
            this.btStop.Size = new System.Drawing.Size( 75, 23 );
            this.btStop.TabIndex = 1;
            this.btStop.Text = "Stop";
            this.btStop.Click += new System.EventHandler( this.btStop_Click );
            // 
            // lbLastCycle
            // 
            this.lbLastCycle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lbLastCycle.Location = new System.Drawing.Point( 96, 120 );
            this.lbLastCycle.Name = "lbLastCycle";
            this.lbLastCycle.Size = new System.Drawing.Size( 288, 16 );
            this.lbLastCycle.TabIndex = 9;
            this.lbLastCycle.Text = "---";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point( 16, 120 );
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size( 72, 16 );
            this.label4.TabIndex = 10;
            this.label4.Text = "Last cycle";
            // 
            // lbUptime
            // 
            this.lbUptime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lbUptime.Location = new System.Drawing.Point( 96, 96 );
            this.lbUptime.Name = "lbUptime";
            this.lbUptime.Size = new System.Drawing.Size( 288, 16 );
            this.lbUptime.TabIndex = 11;
            this.lbUptime.Text = "---";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point( 16, 96 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 56, 16 );
            this.label2.TabIndex = 12;
            this.label2.Text = "Up-time";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point( 16, 66 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 80, 16 );
            this.label1.TabIndex = 13;
            this.label1.Text = "Project";
            // 
            // tmRefresh
            // 
            this.tmRefresh.Enabled = true;
            this.tmRefresh.Interval = 1000;
            this.tmRefresh.SynchronizingObject = this;
            this.tmRefresh.Elapsed += new System.Timers.ElapsedEventHandler( this.tmRefresh_Elapsed );
            // 
            // mmMain
            // 
            this.mmMain.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] {
            this.niFile,
            this.miOptions,
            this.miHelp} );
            // 
            // niFile
            // 
            this.niFile.Index = 0;
            this.niFile.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] {
            this.miStart,
            this.miStop,
            this.menuItem3,
            this.niExit} );
            this.niFile.Text = "File";
            // 
            // miStart
            // 
            this.miStart.Index = 0;
            this.miStart.Text = "Start PLC program";
            this.miStart.Click += new System.EventHandler( this.miStart_Click );
            // 
            // miStop
            // 
            this.miStop.Index = 1;
            this.miStop.Text = "Stop PLC program";
            this.miStop.Click += new System.EventHandler( this.miStop_Click );
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 2;
            this.menuItem3.Text = "-";
            // 
            // niExit
            // 
            this.niExit.Index = 3;
            this.niExit.Text = "Exit";
            this.niExit.Click += new System.EventHandler( this.niExit_Click );
            // 
            // miOptions
            // 
            this.miOptions.Index = 1;
            this.miOptions.Text = "Options";
            this.miOptions.Click += new System.EventHandler( this.miOptions_Click );
            // 
            // miHelp
            // 
            this.miHelp.Index = 2;
            this.miHelp.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] {
            this.miAbout} );
            this.miHelp.Text = "Help";
            // 
            // miAbout
            // 
            this.miAbout.Index = 0;
            this.miAbout.Text = "About";
            this.miAbout.Click += new System.EventHandler( this.miAbout_Click );
            // 
            // gbAlvoTixRunningSTatus
            // 
            this.gbAlvoTixRunningSTatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gbAlvoTixRunningSTatus.Controls.Add( this.tbLicense );
            this.gbAlvoTixRunningSTatus.Controls.Add( this.label5 );
            this.gbAlvoTixRunningSTatus.Controls.Add( this.tbStatus );
            this.gbAlvoTixRunningSTatus.Controls.Add( this.label3 );
            this.gbAlvoTixRunningSTatus.Controls.Add( this.tbProject );
            this.gbAlvoTixRunningSTatus.Controls.Add( this.lbUptime );
            this.gbAlvoTixRunningSTatus.Controls.Add( this.label4 );
            this.gbAlvoTixRunningSTatus.Controls.Add( this.lbLastCycle );
            this.gbAlvoTixRunningSTatus.Controls.Add( this.label1 );
            this.gbAlvoTixRunningSTatus.Controls.Add( this.label2 );
            this.gbAlvoTixRunningSTatus.Location = new System.Drawing.Point( 8, 8 );
            this.gbAlvoTixRunningSTatus.Name = "gbAlvoTixRunningSTatus";
            this.gbAlvoTixRunningSTatus.Size = new System.Drawing.Size( 400, 144 );
            this.gbAlvoTixRunningSTatus.TabIndex = 14;
            this.gbAlvoTixRunningSTatus.TabStop = false;
            this.gbAlvoTixRunningSTatus.Text = "Running status";
            // 
            // tbLicense
            // 
            this.tbLicense.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbLicense.Location = new System.Drawing.Point( 88, 16 );
            this.tbLicense.Name = "tbLicense";
            this.tbLicense.ReadOnly = true;
            this.tbLicense.Size = new System.Drawing.Size( 296, 20 );
            this.tbLicense.TabIndex = 18;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point( 16, 18 );
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size( 80, 16 );
            this.label5.TabIndex = 17;
            this.label5.Text = "License";
            // 
            // tbStatus
            // 
            this.tbStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbStatus.Location = new System.Drawing.Point( 88, 40 );
            this.tbStatus.Name = "tbStatus";
            this.tbStatus.ReadOnly = true;
            this.tbStatus.Size = new System.Drawing.Size( 296, 20 );
            this.tbStatus.TabIndex = 16;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point( 16, 42 );
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size( 80, 16 );
            this.label3.TabIndex = 15;
            this.label3.Text = "Status";
            // 
            // tbProject
            // 
            this.tbProject.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbProject.Location = new System.Drawing.Point( 88, 64 );
            this.tbProject.Name = "tbProject";
            this.tbProject.ReadOnly = true;
            this.tbProject.Size = new System.Drawing.Size( 296, 20 );
            this.tbProject.TabIndex = 14;
            // 
            // niMainForm
            // 
            this.niMainForm.Icon = ((System.Drawing.Icon)(resources.GetObject( "niMainForm.Icon" )));
            this.niMainForm.Text = "AlvoTix Runtime";
            this.niMainForm.DoubleClick += new System.EventHandler( this.niMainForm_DoubleClick );
            // 
            // WinRuntimeMainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
            this.ClientSize = new System.Drawing.Size( 418, 187 );
            this.Controls.Add( this.gbAlvoTixRunningSTatus );
            this.Controls.Add( this.btStop );
            this.Controls.Add( this.btStart );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject( "$this.Icon" )));
            this.MaximizeBox = false;
            this.Menu = this.mmMain;
            this.Name = "WinRuntimeMainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "JalmeDor AlvoTix runtime";
            this.SizeChanged += new System.EventHandler( this.WinRuntimeMainForm_SizeChanged );
            this.Closed += new System.EventHandler( this.Form1_Closed );
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.WinRuntimeMainForm_FormClosing );
            ((System.ComponentModel.ISupportInitialize)(this.tmRefresh)).EndInit();
            this.gbAlvoTixRunningSTatus.ResumeLayout( false );
            this.gbAlvoTixRunningSTatus.PerformLayout();
            this.ResumeLayout( false );

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main( string[] args )
		{
            // runme is true only when this process created the named mutex with ownership, meaning
            // no other instance holds it.
            bool runme;
            Mutex mutex_mes = new Mutex( true, "B7A2FE4C-5EE3-4f13-926F-1349D49BEC68", out runme );
            bool run = false;
            bool run_force = false;
            // Switches are matched case-insensitively after leading slashes are stripped, so
            // "/run", "RUN" and "//Run" all set run; other arguments are ignored.
            foreach (string arg in args)
            {
                if (arg.TrimStart( '/' ).ToUpper().Equals( "RUN" ))
                {
                    run = true;
                }
                else if (arg.TrimStart( '/' ).ToUpper().Equals( "FORCESTART" ))
                {
                    run_force = true;
                }
            }

            // Without FORCESTART a second instance asks the user first; FORCESTART does not imply
            // RUN.
            if (!runme && !run_force)
            {
                if (MessageBox.Show( "Another instance of a JalmeDor AlvoTix Runtime is already running. Do you wish to run another instance?", "JalmeDor AlvoTix", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 ) == DialogResult.No)
                {
                    return;
                }
            }

            Application.Run( new WinRuntimeMainForm( run ) );

            // Using the mutex after Application.Run keeps the local in use until the form exits,
            // so it cannot be collected and free the name while the window is open.
            mutex_mes.GetType();
		}

        /// <summary>
        /// start_enable true enables Start, its menu item and Options and disables both Stop
        /// controls; false does the reverse. Without force the controls change only when btStart
        /// differs, so the one-second tick doesn't rewrite them each time.
        /// </summary>
        private void EnableControls( bool start_enable, bool force )
        {
            if (force || btStart.Enabled != start_enable)
            {
                btStart.Enabled = miStart.Enabled = miOptions.Enabled = start_enable;
                btStop.Enabled = miStop.Enabled = !start_enable;
            }
        }

        /// <summary>
        /// Runs the project in Monitor mode; buttons pass true to reload settings, the automatic
        /// start passes false. run_ok becomes true whenever Run returns without throwing, however
        /// many RunStartError entries it gives back. Those entries are only joined into the log
        /// line, e.g. errors A and B log "errors: 2: A;B;".
        /// </summary>
        public bool StartDevice( bool load_settings_from_disk )
        {
            AlvoTixDevice.EventLog.WriteLineToBuffer( DeviceEventLevel.DETAILED, DeviceEventType.DEVICE_SHUTDOWN, "Start device entered" );
            bool run_ok = false;
            try
            {
                this.Cursor = Cursors.WaitCursor;
                SetStatusText( "Starting..." );
                RunStartError[] run_start_errors = m_alvotix_device.AlvoTixDeviceConfiguration.Run( load_settings_from_disk, DeviceRunMode.Monitor );
                this.tbStatus.Text = m_alvotix_device.AlvoTixDeviceConfiguration.RunMode.ToString();
                run_ok = true;
                if (m_alvotix_device != null)
                {
                    string errors = "";
                    for (int i = 0; i < run_start_errors.Length; i++)
                    {
                        errors += run_start_errors[i] + ";";
                    }
                    AlvoTixDevice.EventLog.WriteLineToBuffer( DeviceEventLevel.NORMAL, DeviceEventType.DEVICE_SHUTDOWN, string.Format( "Device started; run: {0}; load: {1}; errors: {2}: {3}", run_ok, load_settings_from_disk, run_start_errors.Length, errors ) );
                }
            }
            catch (System.IO.IOException ex)
            {
                AlvoTixDevice.EventLog.WriteLineToBuffer( DeviceEventLevel.NORMAL, DeviceEventType.DEVICE_SHUTDOWN, ex.ToString() );
                this.tbStatus.Text = "Cannot load the project. Change the settings appropriately."; 
            }
            catch (Exception ex)
            {
                AlvoTixDevice.EventLog.WriteLineToBuffer( DeviceEventLevel.NORMAL, DeviceEventType.DEVICE_SHUTDOWN, ex.ToString() );
                tbStatus.Text = ex.Message;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
            // enable the start button only if the run was unsuccessful;
            // in the case of success, the buttons have also to be updated:
            // for instance, user presses Run, then stops, and then Run again - the button has to be disabled properly
            EnableControls( !run_ok, false );
            // Stored so StopDevice and Form1_Closed know whether the last start succeeded.
            m_project_loaded_and_compiled = run_ok;
            
            return run_ok;
        }

        /// <summary>
        /// Start controls are re-enabled only if Stop and the RunMode read both succeed; after an
        /// exception the next timer tick resets the controls from RunMode.
        /// </summary>
        public void StopDevice()
        {
            AlvoTixDevice.EventLog.WriteLineToBuffer( DeviceEventLevel.NORMAL, DeviceEventType.DEVICE_SHUTDOWN, "Stop device entered" );
            try
            {
                this.Cursor = Cursors.WaitCursor;
                SetStatusText( "Waiting for shutdown..." );
                m_alvotix_device.AlvoTixDeviceConfiguration.Stop( null, m_project_loaded_and_compiled );
                this.tbStatus.Text = m_alvotix_device.AlvoTixDeviceConfiguration.RunMode.ToString();
                EnableControls( true, false );
                if (m_alvotix_device != null)
                {
                    AlvoTixDevice.EventLog.WriteLineToBuffer( DeviceEventLevel.NORMAL, DeviceEventType.DEVICE_SHUTDOWN, "Device stopped" );
                }
            }
            catch (Exception ex)
            {
                AlvoTixDevice.EventLog.WriteLineToBuffer( DeviceEventLevel.NORMAL, DeviceEventType.DEVICE_SHUTDOWN, ex.ToString() );
                this.tbStatus.Text = ex.ToString();
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }


        private void btStart_Click( object sender, System.EventArgs e )
        {
            AlvoTixDevice.EventLog.WriteLineToBuffer( DeviceEventLevel.DETAILED, DeviceEventType.DEVICE_SHUTDOWN, "Start button pressed" );
            StartDevice( true );
        }

        private void btStop_Click( object sender, System.EventArgs e )
        {
            AlvoTixDevice.EventLog.WriteLineToBuffer( DeviceEventLevel.DETAILED, DeviceEventType.DEVICE_SHUTDOWN, "Stop button pressed" );
            StopDevice();
        }

        /// <summary>
        /// The first tick does the one-time setup. That setup pumps messages through SetStatusText,
        /// so another tick can arrive while m_first_run is still true, and the flag check makes it
        /// return. m_first_run is cleared only after the setup returns.
        /// </summary>
        private void tmRefresh_Elapsed( object sender, System.Timers.ElapsedEventArgs e )
        {
            if (m_first_run)
            {
                if (!m_timer_semaphor)
                {
                    m_timer_semaphor = true;
                    InitializeAndAuthenticate();
                    m_first_run = false;
                }
                else return;
            }

            if (m_alvotix_device != null)
            {
                ProjectProperties properties = m_alvotix_device.AlvoTixDeviceConfiguration.Properties;
                // Comparing before assigning avoids rewriting the text box every second.
                if (tbProject.Text != properties.Location)
                {
                    tbProject.Text = properties.Location;
                }
                DeviceRunMode device_state = m_alvotix_device.AlvoTixDeviceConfiguration.RunMode;
                if (device_state != DeviceRunMode.NotRunning)
                {
                    BasicDeviceStatistics sys_inf = m_alvotix_device.AlvoTixStatistics.BasicStatistics;
                    tbStatus.Text = device_state.ToString();
                    // UpTime is taken as seconds, e.g. 3723 shows as "01:02:03".
                    lbUptime.Text = TimeSpan.FromSeconds( sys_inf.UpTime ).ToString();
                    double last_cycle_duration = sys_inf.LastCycleDuration;
                    // TimeSpan.FromSeconds throws for NaN and infinity, so such values leave the
                    // previous text in place.
                    if (!double.IsInfinity( last_cycle_duration ) && !double.IsNaN( last_cycle_duration ))
                    {
                        lbLastCycle.Text = TimeSpan.FromSeconds( last_cycle_duration ).ToString();
                    }
                    EnableControls( false, false );
                }
                else
                {
                    // lbLastCycle reading "---" marks a display that was already reset, so the
                    // reset runs once after a stop rather than every tick.
                    if (lbLastCycle.Text != "---")
                    {
                        tbStatus.Text = DeviceRunMode.NotRunning.ToString();
                        lbLastCycle.Text = lbUptime.Text = "---";
                    }
                    EnableControls( true, false );
                }
            }
            try
            {
                string n = string.Format( "AlvoTix RT : {0} : {1}{2}", tbStatus.Text, lbUptime.Text, m_authenticated ? "" : " DEMO" );
                // The text is cut to at most 64 characters because tray tooltip text is
                // length-limited. Any failure setting it is swallowed so the tick still finishes.
                // Example: "AlvoTix RT : Monitor : 01:02:03 DEMO".
                niMainForm.Text = n.Substring( 0, Math.Min( n.Length, 64 ) );
            }
            catch { }
        }

        /// <summary>
        /// Runs only after FormClosing allowed the close, and passes the last start result to
        /// Close.
        /// </summary>
        private void Form1_Closed( object sender, System.EventArgs e )
        {
            if (m_alvotix_device != null)
            {
                m_alvotix_device.Close(m_project_loaded_and_compiled);
            }
        }

        /// <summary>
        /// Close still goes through FormClosing, so the password and the confirmation still apply.
        /// </summary>
        private void niExit_Click( object sender, System.EventArgs e )
        {
            Close();
        }

        private void miStart_Click( object sender, System.EventArgs e )
        {
            AlvoTixDevice.EventLog.WriteLineToBuffer( DeviceEventLevel.DETAILED, DeviceEventType.DEVICE_SHUTDOWN, "Start from menu pressed" );
            StartDevice( true );
        }

        private void miStop_Click( object sender, System.EventArgs e )
        {
            AlvoTixDevice.EventLog.WriteLineToBuffer( DeviceEventLevel.DETAILED, DeviceEventType.DEVICE_SHUTDOWN, "Stop from menu pressed" );
            StopDevice();
        }

        /// <summary>
        /// Edits alvotix.config in the executable's folder. Options is enabled only while the
        /// device is stopped. On OK the device is closed and rebuilt with the stored license info
        /// so the new settings apply. The new device is not started, so
        /// m_project_loaded_and_compiled goes back to false. CreateDevice's result is ignored here;
        /// on failure it has already set the status text.
        /// </summary>
        private void miOptions_Click( object sender, System.EventArgs e )
        {
            using (RALROVO.AlvoTix.ConfigTool.WinForms.ConfigurationEditorForm cef = new RALROVO.AlvoTix.ConfigTool.WinForms.ConfigurationEditorForm( 
                System.IO.Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location ) + System.IO.Path.DirectorySeparatorChar + "alvotix.config", System.IO.Path.DirectorySeparatorChar ))
            {
                if (cef.ShowDialog() == DialogResult.OK)
                {
                    if (m_alvotix_device != null)
                    {
                        m_alvotix_device.Close( m_project_loaded_and_compiled );
                    }
                    tbStatus.Text = "Options edited.";
                    MessageBox.Show( "The runtime will be restarted. All connections will be reset.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1 );
                    CreateDevice( m_license_info );
                    m_project_loaded_and_compiled = false;
                }
            }
        }

        private void miAbout_Click( object sender, System.EventArgs e )
        {
            using (AboutForm af = new AboutForm())
            {
                af.ShowDialog();
            }
        }

        /// <summary>
        /// DoEvents lets the new text paint before long calls such as Run and Stop, but it also
        /// handles pending input and timer ticks in between.
        /// </summary>
        private void SetStatusText( string text )
        {
            tbStatus.Text = text;
            Application.DoEvents();
        }

        private void InitializeAndAuthenticate()
        {
            RALROVO.AlvoTix.Engine.DeviceConfiguration.CheckConfig("alvotix.config");
            RALROVO.JalmeDor.SCADA.Runtime.Shared.Configuration.ConfigurationReader conf = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Configuration.ConfigurationReader("alvotix.config");

            // The first missing or malformed entry skips the rest of this block without notice.
            // For example, if PROTECT_WITH_RESTORE_AND_CLOSE_PASSWORD fails to parse, the password
            // fields keep their defaults.
            try
            {
                m_MinimizeToTray = System.Xml.XmlConvert.ToBoolean(conf["MINIMIZE_TO_TRAY"] );
                m_ProtectWithRestoreAndClosePassword = System.Xml.XmlConvert.ToBoolean( conf[ "PROTECT_WITH_RESTORE_AND_CLOSE_PASSWORD" ] );
                m_RestoreAndClosePassword = conf[ "RESTORE_AND_CLOSE_PASSWORD" ];
                if (System.Xml.XmlConvert.ToBoolean( conf[ "START_MINIMIZED" ] ))
                {
                    this.WindowState = FormWindowState.Minimized;
                    if (m_MinimizeToTray)
                    {
                        this.MinimizeToTray();
                    }
                }
            }
            catch{}

            // Starts from unauthorized values, which are replaced only when a check passes.
            m_license_info.Authorized = false;
            m_license_info.AuthorizationType =   "Not authorized";
            m_license_info.LicenseNumber =       "0000-0000-0000-0000-0000";
            m_license_info.Comment = "Unsuccessfull HW and SW authentication.";

            // A port number of 0, or a missing or unparseable one, skips the hardware key check.
            int hw_license_com_port_num = 0;
            try 
            {
                hw_license_com_port_num = System.Xml.XmlConvert.ToInt32( conf["COM_NUM_HW_KEY"] );
            } 
            catch {}

            if (hw_license_com_port_num > 0)
            {
                SetStatusText( "HW Authentication" );
                m_authenticated = RALROVO.AlvoTix.Engine.HWAuthentication.CheckSerialHWKey( out m_hw_license_key, hw_license_com_port_num );
                if (m_authenticated)
                {
                    try
                    {
                        // The key is read as five 4-character groups each followed by one
                        // separator, e.g. "AAAA-BBBB-CCCC-DDDD-EEEE" becomes
                        // "AAAABBBBCCCCDDDDEEEE"; a shorter key throws and counts as a failure.
                        m_authenticated = RALROVO.AlvoTix.Licenses.Check.Activation.CheckForAlvoTixRuntime( 
                            m_hw_license_key.Substring( 0, 4 ) +
                            m_hw_license_key.Substring( 5, 4 ) +
                            m_hw_license_key.Substring( 10, 4 ) +
                            m_hw_license_key.Substring( 15, 4 ) +
                            m_hw_license_key.Substring( 20, 4 )
                            );
                    }
                    catch { m_authenticated = false; }
                }
            }
            if (m_authenticated)
            {
                this.Text += " - HW Auth. OK";
                m_license_info.AuthorizationType =   "HW Serial key";
                m_license_info.LicenseNumber =       m_hw_license_key;
                m_license_info.Comment = "Successfull HW authorization.";
            }
            else
            {
                this.Text += " - HW Auth. BAD";
            }
            // Software activation is tried only when the hardware check failed or was skipped, so
            // the title can end with " - HW Auth. BAD - SW Auth. OK".
            if (!m_authenticated)
            {
                SetStatusText( "SW Authentication" );

                RALROVO.AlvoTix.Licenses.Check.Activation act = GetActivation();
                // Rejects a missing, UTC-expired, wrong-runtime or MAC-mismatched activation; the
                // null test comes first so act is never dereferenced while null.
                if (act == null || act.EndOfValidity < DateTime.UtcNow || !act.CheckForAlvoTixRuntime() || !act.MACFits() )
                {
                    this.Text += "; SW Auth. BAD";
                }
                else
                {
                    m_authenticated = true;
                    this.Text += " - SW Auth. OK";
                    m_license_info.AuthorizationType =   "SW license activation";
                    m_license_info.LicenseNumber =       act.LicenseNumber;
                    m_license_info.Comment = "Successfull SW authorization.\r\nExpiration date [UTC]: " + act.EndOfValidity.ToString( System.Globalization.CultureInfo.InvariantCulture );
                }
            }
            m_license_info.Authorized = m_authenticated;

            // Shows the type, OK or BAD, the comment and the executable folder, each comment and
            // the folder in brackets.
            this.tbLicense.Text =m_license_info.AuthorizationType + ( m_license_info.Authorized? " OK" : " BAD" ) + " [" + m_license_info.Comment + "][" + System.IO.Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location ) + "]" ;

            SetStatusText( "Loading project..." );

            bool project_load_ok = CreateDevice( m_license_info );
            if (project_load_ok)
            {
                SetStatusText( "Project loaded." );
            }
            if (m_alvotix_device != null)
            {
                // Either the RUN switch or the device's RunAfterStartup setting asks for a start,
                // and a failed load cancels it.
                m_run |= m_alvotix_device.RunAfterStartup;
            }
            m_run &= project_load_ok;
            if (m_run && StartDevice( false ))
            {
                // m_run is true here, so this forces Start off and Stop on whatever btStart's
                // current state is.
                EnableControls( !m_run, true );
            }
        }

        /// <summary>
        /// A Windows shutdown closes without any prompt; any other close needs the password check
        /// first and then a Yes to the confirmation.
        /// </summary>
        private void WinRuntimeMainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.WindowsShutDown)
            {
                e.Cancel = false;
            }
            else
            {
                if (!CheckRestoreAndClosePassword())
                {
                    e.Cancel = true;
                }
                else if (MessageBox.Show( "Are you sure you want to exit the AlvoTix runtime?", "JalmeDor AlvoTix", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2 ) == DialogResult.Yes)
                {
                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                }
            }
            // The timer runs only while the close is cancelled, so no tick reads the device after
            // Form1_Closed has closed it.
            this.tmRefresh.Enabled = e.Cancel;
        }

        bool m_MinimizeToTray;
        string m_RestoreAndClosePassword;
        bool m_ProtectWithRestoreAndClosePassword;
        Size m_Size;
        /// <summary>
        /// Hides the window and its taskbar button and shows the tray icon as the only way back.
        /// </summary>
        private void MinimizeToTray()
        {
            this.Hide();
            this.ShowInTaskbar = false;
            this.niMainForm.Visible = true;
        }
        /// <summary>
        /// Restores the size saved in the constructor and puts the taskbar button back.
        /// </summary>
        private void RestoreFromTray()
        {
            this.niMainForm.Visible = false;
            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.Size = m_Size;
            this.BringToFront();
            this.ShowInTaskbar = true;
        }

        bool m_CheckingPassword;
        /// <summary>
        /// Returns true without a prompt when protection is off; otherwise it returns true only for
        /// OK with an exact password match. m_CheckingPassword blocks re-entry: a second request
        /// while a check is running gets false at once, even if protection is off.
        /// </summary>
        private bool CheckRestoreAndClosePassword()
        {
            bool restore = !m_ProtectWithRestoreAndClosePassword;
            if (m_CheckingPassword)
            {
                restore = false;
            }
            else
            {
                m_CheckingPassword = true;
                if (!restore)
                {
                    using (PasswordDialog pd = new PasswordDialog())
                    {
                        pd.TopMost = true;
                        pd.BringToFront();
                        // A dialog cancelled, or OK with a different password, leaves restore
                        // false.
                        if (pd.ShowDialog( this ) == DialogResult.OK && pd.edPassword.Text == m_RestoreAndClosePassword)
                        {
                            restore = true;
                        }
                        pd.TopMost = false;
                    }
                }
                m_CheckingPassword = false;
            }
            return restore;
        }

        private void niMainForm_DoubleClick(object sender, System.EventArgs e)
        {
            bool restore = this.CheckRestoreAndClosePassword();
            if (restore)
            {
                this.RestoreFromTray();
            }
        }

        /// <summary>
        /// Minimizing goes to the tray only when MINIMIZE_TO_TRAY was read as true; otherwise it is
        /// an ordinary taskbar minimize.
        /// </summary>
        private void WinRuntimeMainForm_SizeChanged(object sender, System.EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                if (m_MinimizeToTray)
                {
                    this.MinimizeToTray();
                }
            }
        }
	}
}
