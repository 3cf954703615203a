/*
 * Runs as a tray-resident Windows Forms window that watches and controls a background Windows
 * service and the runtime it hosts. A one-second timer polls the service controller status. Once
 * the service runs, the timer opens a DeviceConnector whose statistics, run mode and project
 * location fill the text boxes and pick the tray icon. The connector field is the shared state:
 * the runtime buttons, the license button and the close handler use it only when non-null. The
 * tick or the service-stop handler drops it when the link fails or the service is stopped. Service
 * start and stop go through an elevated helper process, then poll once a second until the wanted
 * status appears or the wait runs out.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Client;
using System.Resources;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using RALROVO.CodeSnippets.Versions.Parsers;
using RALROVO.AlvoTix.Engine;
using RALROVO.AlvoTix.ConfigTool.WinForms;

namespace RALROVO.AlvoTix.ServiceManager
{
	public class ServiceManagerForm : Form
	{
		#region Construction and destruction

		/// <summary>
		/// The form starts minimized and hidden from the taskbar, so only the tray icon, showing
		/// the stop icon, is visible until the tray menu or a double-click shows the window.
		/// </summary>
		public ServiceManagerForm()
		{
			InitializeComponent();

			timerTickLock = false;
			// The resource names must match resources embedded in this assembly; a missing one
			// leaves the stream null and construction fails.
			m_run_icon = CreateIconFromStream("RALROVO.AlvoTix.ServiceManager.Run.ico");
			m_stop_icon = CreateIconFromStream("RALROVO.AlvoTix.ServiceManager.Stop.ico");
			niStatus.Icon = m_stop_icon;
			m_size = Size;
			m_connector = null;
			// The group box caption gets the version of the running assembly appended to its
			// designer text.
			gbRuntime.Text += " - version: " + AlvoTixVersionParser.GetVersionText(Assembly.GetExecutingAssembly().GetName().Version);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private Icon CreateIconFromStream(string resource_name)
		{
			using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource_name))
			{
				return new Icon(s);
			}
		}
		#endregion

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceManagerForm));
			this.niStatus = new System.Windows.Forms.NotifyIcon(this.components);
			this.cmTray = new System.Windows.Forms.ContextMenu();
			this.miShowApplication = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.gbRuntime = new System.Windows.Forms.GroupBox();
			this.btConfigure = new System.Windows.Forms.Button();
			this.btLicense = new System.Windows.Forms.Button();
			this.btRuntimeStop = new System.Windows.Forms.Button();
			this.btRuntimeStart = new System.Windows.Forms.Button();
			this.tbRuntimeStatus = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.gbService = new System.Windows.Forms.GroupBox();
			this.tbServiceStatus = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.btServiceStop = new System.Windows.Forms.Button();
			this.btServiceStart = new System.Windows.Forms.Button();
			this.gbStatus = new System.Windows.Forms.GroupBox();
			this.tbBasicStatus = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.tbLastCycle = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.tbUptime = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.tbProjectFile = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.tmRefresh = new System.Windows.Forms.Timer(this.components);
			this.svcControl = new System.ServiceProcess.ServiceController();
			this.gbRuntime.SuspendLayout();
			this.gbService.SuspendLayout();
			this.gbStatus.SuspendLayout();
			this.SuspendLayout();
			// 
			// niStatus
			// 
			this.niStatus.ContextMenu = this.cmTray;
			this.niStatus.Text = "Status of the AlvoTix";
			this.niStatus.Visible = true;
			this.niStatus.DoubleClick += new System.EventHandler(this.niStatus_DoubleClick);
			// 
			// cmTray
			// 
			this.cmTray.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.miShowApplication,
				this.menuItem1,
				this.miExit});
			// 
			// miShowApplication
			// 
			this.miShowApplication.DefaultItem = true;
			this.miShowApplication.Index = 0;
			this.miShowApplication.Text = "Show";
			this.miShowApplication.Click += new System.EventHandler(this.miShowApplication_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 1;
			this.menuItem1.Text = "-";
			// 
			// miExit
			// 
			this.miExit.Index = 2;
			this.miExit.Text = "Exit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// gbRuntime
			// 
			this.gbRuntime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.gbRuntime.Controls.Add(this.btConfigure);
			this.gbRuntime.Controls.Add(this.btLicense);
			this.gbRuntime.Controls.Add(this.btRuntimeStop);
			this.gbRuntime.Controls.Add(this.btRuntimeStart);
			this.gbRuntime.Controls.Add(this.tbRuntimeStatus);
			this.gbRuntime.Controls.Add(this.label4);
			this.gbRuntime.Location = new System.Drawing.Point(8, 137);
			this.gbRuntime.Name = "gbRuntime";
			this.gbRuntime.Size = new System.Drawing.Size(352, 88);
			this.gbRuntime.TabIndex = 1;
			this.gbRuntime.TabStop = false;
			this.gbRuntime.Text = "AlvoTix Runtime";
			// 
			// btConfigure
			// 
			this.btConfigure.Location = new System.Drawing.Point(184, 56);
			this.btConfigure.Name = "btConfigure";
			this.btConfigure.Size = new System.Drawing.Size(75, 23);
			this.btConfigure.TabIndex = 3;
			this.btConfigure.Text = "Configure";
			this.btConfigure.Click += new System.EventHandler(this.btConfigure_Click);
			// 
			// btLicense
			// 
			this.btLicense.Location = new System.Drawing.Point(264, 56);
			this.btLicense.Name = "btLicense";
			this.btLicense.Size = new System.Drawing.Size(75, 23);
			this.btLicense.TabIndex = 4;
			this.btLicense.Text = "License";
			this.btLicense.Click += new System.EventHandler(this.btLicense_Click);
			// 
			// btRuntimeStop
			// 
			this.btRuntimeStop.Location = new System.Drawing.Point(104, 56);
			this.btRuntimeStop.Name = "btRuntimeStop";
			this.btRuntimeStop.Size = new System.Drawing.Size(75, 23);
			this.btRuntimeStop.TabIndex = 2;
			this.btRuntimeStop.Text = "Stop";
			this.btRuntimeStop.Click += new System.EventHandler(this.btRuntimeStop_Click);
			// 
			// btRuntimeStart
			// 
			this.btRuntimeStart.Location = new System.Drawing.Point(24, 56);
			this.btRuntimeStart.Name = "btRuntimeStart";
			this.btRuntimeStart.Size = new System.Drawing.Size(75, 23);
			this.btRuntimeStart.TabIndex = 1;
			this.btRuntimeStart.Text = "Start";
			this.btRuntimeStart.Click += new System.EventHandler(this.btRuntimeStart_Click);
			// 
			// tbRuntimeStatus
			// 
			this.tbRuntimeStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.tbRuntimeStatus.Location = new System.Drawing.Point(56, 24);
			this.tbRuntimeStatus.Name = "tbRuntimeStatus";
			this.tbRuntimeStatus.ReadOnly = true;
			this.tbRuntimeStatus.Size = new System.Drawing.Size(288, 20);
			this.tbRuntimeStatus.TabIndex = 0;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 26);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(40, 16);
			this.label4.TabIndex = 6;
			this.label4.Text = "Status";
			// 
			// gbService
			// 
			this.gbService.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.gbService.Controls.Add(this.tbServiceStatus);
			this.gbService.Controls.Add(this.label5);
			this.gbService.Controls.Add(this.btServiceStop);
			this.gbService.Controls.Add(this.btServiceStart);
			this.gbService.Location = new System.Drawing.Point(368, 136);
			this.gbService.Name = "gbService";
			this.gbService.Size = new System.Drawing.Size(184, 88);
			this.gbService.TabIndex = 2;
			this.gbService.TabStop = false;
			this.gbService.Text = "AlvoTix Service";
			// 
			// tbServiceStatus
			// 
			this.tbServiceStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.tbServiceStatus.Location = new System.Drawing.Point(48, 24);
			this.tbServiceStatus.Name = "tbServiceStatus";
			this.tbServiceStatus.ReadOnly = true;
			this.tbServiceStatus.Size = new System.Drawing.Size(128, 20);
			this.tbServiceStatus.TabIndex = 0;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 26);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(40, 16);
			this.label5.TabIndex = 8;
			this.label5.Text = "Status";
			// 
			// btServiceStop
			// 
			this.btServiceStop.Location = new System.Drawing.Point(96, 56);
			this.btServiceStop.Name = "btServiceStop";
			this.btServiceStop.Size = new System.Drawing.Size(75, 23);
			this.btServiceStop.TabIndex = 2;
			this.btServiceStop.Text = "Stop";
			this.btServiceStop.Click += new System.EventHandler(this.btServiceStop_Click);
			// 
			// btServiceStart
			// 
			this.btServiceStart.Location = new System.Drawing.Point(16, 56);
			this.btServiceStart.Name = "btServiceStart";
			this.btServiceStart.Size = new System.Drawing.Size(75, 23);
			this.btServiceStart.TabIndex = 1;
			this.btServiceStart.Text = "Start";
			this.btServiceStart.Click += new System.EventHandler(this.btServiceStart_Click);
			// 
			// gbStatus
			// 
			this.gbStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.gbStatus.Controls.Add(this.tbBasicStatus);
			this.gbStatus.Controls.Add(this.label6);
			this.gbStatus.Controls.Add(this.tbLastCycle);
			this.gbStatus.Controls.Add(this.label3);
			this.gbStatus.Controls.Add(this.tbUptime);
			this.gbStatus.Controls.Add(this.label2);
			this.gbStatus.Controls.Add(this.tbProjectFile);
			this.gbStatus.Controls.Add(this.label1);
			this.gbStatus.Location = new System.Drawing.Point(8, 8);
			this.gbStatus.Name = "gbStatus";
			this.gbStatus.Size = new System.Drawing.Size(544, 121);
			this.gbStatus.TabIndex = 0;
			this.gbStatus.TabStop = false;
			this.gbStatus.Text = "AlvoTix Status";
			// 
			// tbBasicStatus
			// 
			this.tbBasicStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.tbBasicStatus.Location = new System.Drawing.Point(72, 96);
			this.tbBasicStatus.Name = "tbBasicStatus";
			this.tbBasicStatus.ReadOnly = true;
			this.tbBasicStatus.Size = new System.Drawing.Size(464, 20);
			this.tbBasicStatus.TabIndex = 5;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 98);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(72, 16);
			this.label6.TabIndex = 6;
			this.label6.Text = "Status";
			// 
			// tbLastCycle
			// 
			this.tbLastCycle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.tbLastCycle.Location = new System.Drawing.Point(72, 72);
			this.tbLastCycle.Name = "tbLastCycle";
			this.tbLastCycle.ReadOnly = true;
			this.tbLastCycle.Size = new System.Drawing.Size(464, 20);
			this.tbLastCycle.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 74);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(72, 16);
			this.label3.TabIndex = 4;
			this.label3.Text = "Last cycle";
			// 
			// tbUptime
			// 
			this.tbUptime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.tbUptime.Location = new System.Drawing.Point(72, 48);
			this.tbUptime.Name = "tbUptime";
			this.tbUptime.ReadOnly = true;
			this.tbUptime.Size = new System.Drawing.Size(464, 20);
			this.tbUptime.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 50);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(72, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Uptime";
			// 
			// tbProjectFile
			// 
			this.tbProjectFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.tbProjectFile.Location = new System.Drawing.Point(72, 24);
			this.tbProjectFile.Name = "tbProjectFile";
			this.tbProjectFile.ReadOnly = true;
			this.tbProjectFile.Size = new System.Drawing.Size(464, 20);
			this.tbProjectFile.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 26);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Project file";
			// 
			// tmRefresh
			// 
			this.tmRefresh.Enabled = true;
			this.tmRefresh.Interval = 1000;
			this.tmRefresh.Tick += new System.EventHandler(this.tmRefresh_Tick);
			// 
			// svcControl
			// 
			// Mono has no service control manager: its ServiceController stores the name, then throws
			// NotImplementedException (as it does on every status read, which the refresh shows).
			try { this.svcControl.ServiceName = "AlvoTix Service"; } catch (NotImplementedException) { }
			// 
			// ServiceManagerForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(562, 232);
			this.Controls.Add(this.gbStatus);
			this.Controls.Add(this.gbService);
			this.Controls.Add(this.gbRuntime);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "ServiceManagerForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "JalmeDor AlvoTix Service Manager";
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.SizeChanged += new System.EventHandler(this.ServiceManagerForm_SizeChanged);
			this.Closed += new System.EventHandler(this.ServiceManagerForm_Closed);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ServiceManagerForm_FormClosing);
			this.gbRuntime.ResumeLayout(false);
			this.gbRuntime.PerformLayout();
			this.gbService.ResumeLayout(false);
			this.gbService.PerformLayout();
			this.gbStatus.ResumeLayout(false);
			this.gbStatus.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		#region GUI Services

		#region GUI provider services

		/// <summary>
		/// The main() of this application. Only one application instance is allowed.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			// The named mutex is created already owned; createdNew is false when another process
			// holds that name, and then only a message appears and no window opens.
			bool createdNew;
			Mutex mutex = new Mutex(true, "A29D455F-E88C-4443-A24C-CB328B9D0154", out createdNew);

			if (!createdNew)
			{
				MessageBox.Show("Another instance of a JalmeDor Runtime Service Manager is already running.",
					"JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				Application.Run(new ServiceManagerForm());
			}
			// Referencing the mutex after Application.Run keeps it reachable for the whole run, so
			// garbage collection cannot finalize it and free the name while this instance is open.
			mutex.GetType();
		}

		#region Button services

		/// <summary>
		/// The tray menu, the tray double-click and the tick and service handlers (with null
		/// arguments) all call this to bring the window back; ShowInTaskbar stays true afterwards.
		/// </summary>
		private void miShowApplication_Click(object sender, EventArgs e)
		{
			// SystemTray icon is displayed in TaskBar
			ShowInTaskbar = true;

			// Application.GUI visualization
			Show();
			WindowState = FormWindowState.Normal;
			// Restores the size recorded in the constructor, since the form was minimized before
			// it was ever shown.
			Size = m_size;
			BringToFront();
		}

		private void niStatus_DoubleClick(object sender, EventArgs e)
		{
			miShowApplication_Click(sender, e);
		}

		/// <summary>
		/// Minimizing hides the window, leaving the tray icon as the way back.
		/// </summary>
		private void ServiceManagerForm_SizeChanged(object sender, EventArgs e)
		{
			if (WindowState == FormWindowState.Minimized)
				Hide();
		}

		private void miExit_Click(object sender, EventArgs e)
		{
			Close();
		}

		#endregion

		#region Runtime-Status refreshing timer service

		/// <summary>
		/// Converts a duration in seconds to text; 3725.5 gives 01:02:05.5000000. NaN and
		/// infinities show dashes because TimeSpan.FromSeconds throws on them.
		/// </summary>
		private string GetTimeSpan(double tim)
		{
			if (Double.IsInfinity(tim) || Double.IsNaN(tim))
				return "---";
			return TimeSpan.FromSeconds(tim).ToString();
		}


		private void tmRefresh_Tick(object sender, EventArgs e)
		{
			// A tick that starts while another is still inside this handler returns at once; the
			// finally clears the flag even when a step throws, so a failure never stops later
			// refreshes.
			if (timerTickLock)
                return;
			try
			{
				timerTickLock = true;
				// refreshing runtime status
				bool active = false;
				// ServiceController caches Status, so without Refresh the text box would keep
				// showing the first status read; a failing refresh is shown like a failing read.
				try
				{
					svcControl.Refresh();
					ServiceControllerStatus svcStatus = svcControl.Status;
					tbServiceStatus.Text = svcStatus.ToString();

					SetServiceButtonsAccessibility();
					// The connector is created only once the service reports Running, and is
					// reused on every tick until a lost link sets it back to null.
					if (m_connector == null)
					{
						if (svcStatus == ServiceControllerStatus.Running)
							m_connector = new DeviceConnector();
					}

					if (m_connector != null)
					{
						try
						{
							// While connected, each tick rereads the statistics and run mode and
							// enables the license button; only RunMode gives the run icon.
							if (m_connector.IsConnected)
							{
								btLicense.Enabled = true;
								BasicDeviceStatistics stat = m_connector.DeviceAccess.AlvoTixStatistics.BasicStatistics;
								tbUptime.Text = GetTimeSpan(stat.UpTime);
								tbLastCycle.Text = GetTimeSpan(stat.LastCycleDuration);
								tbBasicStatus.Text = stat.Status.ToString();
								DeviceRunMode rm = SetRuntimeButtonsAccessibility();
								niStatus.Icon = rm == DeviceRunMode.RunMode ? m_run_icon : m_stop_icon;
								active = true;
							}
							else
							{
								// handling suspended service, e.g. after restoring from hibernate mode
								btRuntimeStart.Enabled = btRuntimeStop.Enabled = btLicense.Enabled = false;
								// After a successful reconnect the session logs in again with the
								// stored credentials; the runtime buttons stay disabled until the
								// next tick finds the link up.
								m_connector.Reconnect();
								if (m_connector.IsConnected)
								{
									m_connector.DeviceAccess.AlvoTixDeviceConfiguration.Login(LoginAlgorithm.Plain, m_connector.User, m_connector.Password);
									tbProjectFile.Text = m_connector.DeviceAccess.AlvoTixDeviceConfiguration.Properties.Location;
								}
								else
								{
									// handling lost connection
									m_connector.Close();
									m_connector = null;
									// The window is shown so the user sees that the link to the
									// service was lost.
									miShowApplication_Click(null, null);
								}
							}
						}
						catch (SocketClientException)
						{
							// connection with the service lost
							m_connector.Close();
							m_connector = null;
							miShowApplication_Click(null, null);
						}
					}
					else
					{
						tbUptime.Text = "";
						tbLastCycle.Text = "";
						tbProjectFile.Text = "";
						tbBasicStatus.Text = "";
						tbRuntimeStatus.Text = "Service stopped";
						btRuntimeStart.Enabled = btRuntimeStop.Enabled = btLicense.Enabled = false;
					}
				}
				catch (Exception ex)
				{
					// Any failure of the status read or the steps after it replaces the service
					// status text with the exception message.
					tbServiceStatus.Text = ex.Message;
				}

				// Any path that did not reach the connected branch resets the tray icon to the
				// stop icon.
				if (!active)
					niStatus.Icon = m_stop_icon;
			}
			finally
			{
				timerTickLock = false;
			}
		}

		#endregion

		/// <summary>
		/// On Close the controller object should be closed.
		/// </summary>
		private void ServiceManagerForm_Closed(object sender, EventArgs e)
		{
			// Only the connector is closed here; the service and its runtime keep running after
			// the window goes.
			if (m_connector != null)
				m_connector.Close();
		}

		private void btRuntimeStop_Click(object sender, EventArgs e)
		{
			if (m_connector != null)
			{
				m_connector.DeviceAccess.AlvoTixDeviceConfiguration.Stop(null, true);
				SetRuntimeButtonsAccessibility();
			}
		}

		private void btRuntimeStart_Click(object sender, EventArgs e)
		{
			if (m_connector != null)
			{
				// Errors returned by the run request are joined one per line; a null or empty
				// array leaves err empty and no box appears.
				RunStartError[] errors = m_connector.DeviceAccess.AlvoTixDeviceConfiguration.Run(true, DeviceRunMode.RunMode);
				string err = "";
				for (int i = 0; errors != null && i < errors.Length; i++)
				{
					err += errors[i] + "\r\n";
				}
				if (err != "")
					MessageBox.Show("Following errors occurred on program run:\r\n" + err, "JalmeDor AlvoTix",
						MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
				// The project location and buttons are refreshed at once rather than on the next
				// tick.
				tbProjectFile.Text = m_connector.DeviceAccess.AlvoTixDeviceConfiguration.Properties.Location;
				SetRuntimeButtonsAccessibility();
			}
		}

		private void btServiceStop_Click(object sender, EventArgs e)
		{
			// The runtime is stopped and the connector closed before the service stops, and the
			// null connector keeps the tick from using it meanwhile.
			if (m_connector != null)
			{
				m_connector.DeviceAccess.AlvoTixDeviceConfiguration.Stop(null, true);
				m_connector.Close();
				m_connector = null;
			}

			try
			{
				tbServiceStatus.Text = "Stop pending...";
				Cursor = Cursors.WaitCursor;
				// DoEvents lets the pending text and the wait cursor paint before the UI thread
				// blocks in the helper and the polling loop.
				Application.DoEvents();

				ControlService("stop");

				// waiting for the service TILL it stops
				int i = 120;
				// The loop polls once a second; with i starting at 120 the body runs at most 121
				// times, so the wait ends after about two minutes even if Stopped never appears.
				do
				{
					Thread.Sleep(1000);
					svcControl.Refresh();
					if (svcControl.Status == ServiceControllerStatus.Stopped)
						break;
				} while (i-- > 0);

				SetServiceButtonsAccessibility();
			}
			catch (Exception ex)
			{
				tbServiceStatus.Text = ex.Message;
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Runs the helper executable beside this assembly with the runas verb, which needs
		/// UseShellExecute and raises an elevation prompt. Its arguments are the quoted service
		/// name followed by the action word. The call blocks until the helper exits and returns
		/// true only for exit code 1 or 2.
		/// </summary>
		private bool ControlService(string action)
		{
			// workaround for the admin access problems. We prompt UAC window this way:
			try
			{
				var psi = new System.Diagnostics.ProcessStartInfo();
				psi.UseShellExecute = true;
				psi.Verb = "runas";
				psi.FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "RALROVO.ServiceManipulator.exe");
				psi.Arguments = String.Format("\"{0}\" {1}", svcControl.ServiceName, action);
				psi.CreateNoWindow = true;
				psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
				using (var p = System.Diagnostics.Process.Start(psi))
				{
					p.WaitForExit();
					return p.ExitCode == 1 || p.ExitCode == 2;
				}
			}
			catch (Exception ex)
			{
				// A declined prompt or a missing helper makes Process.Start throw; the box appears
				// here and the exception still reaches the caller's catch.
				MessageBox.Show("Problem with service commands.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				throw ex;
			}
		}

		private void btServiceStart_Click(object sender, EventArgs e)
		{
			try
			{
				tbServiceStatus.Text = "Start pending...";
				Cursor = Cursors.WaitCursor;
				Application.DoEvents();

				ControlService("start");

				// waiting for the service TILL it starts
				int i = 120;
				do
				{
					Thread.Sleep(1000);
					svcControl.Refresh();
					if (svcControl.Status == ServiceControllerStatus.Running)
						break;
				} while (i-- > 0);
				// A service still not Running after the wait gets an error box, and the window is
				// shown.
				if (svcControl.Status != ServiceControllerStatus.Running)
				{
					MessageBox.Show("Cannot start the service.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Stop);
					miShowApplication_Click(null, null);
				}

				SetServiceButtonsAccessibility();
			}
			catch
			{
				// This catch also receives failures from ControlService, so the user then sees
				// that method's box first and this one after.
				MessageBox.Show("Cannot start the service. Check whether the service is installed on this computer.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		private void btLicense_Click(object sender, EventArgs e)
		{
			if (m_connector != null)
			{
				LicenseInfo info = m_connector.DeviceAccess.AlvoTixDeviceConfiguration.LicensingInfo;
				// The last field shows the directory of the running assembly as the license file
				// path.
				MessageBox.Show(String.Format("{0}\r\nLicense: {1}\r\nAuthentication: {2}\r\nComment: {3}\r\nLicense file path: {4}",
					info.Authorized ? "REGISTERED" : "DEMO",
					info.LicenseNumber, info.AuthorizationType,
					info.Comment, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
			}
		}

		#endregion

		#endregion

		#region Accessibility of the service control buttons

		/// <summary>
		/// Any status other than Running, pending states included, enables Start and disables Stop;
		/// a failing status read disables both.
		/// </summary>
		private void SetServiceButtonsAccessibility()
		{
			try
			{
				svcControl.Refresh();
				if (svcControl.Status == ServiceControllerStatus.Running)
				{
					btServiceStart.Enabled = false;
					btServiceStop.Enabled = true;
				}
				else
				{
					btServiceStart.Enabled = true;
					btServiceStop.Enabled = false;
				}
			}
			catch (Exception)
			{
				btServiceStart.Enabled = false;
				btServiceStop.Enabled = false;
			}
		}

		/// <summary>
		/// Needs a non-null connector. Any mode other than StopMode counts as running for the
		/// buttons; the mode is returned so the tick can choose the tray icon.
		/// </summary>
		private DeviceRunMode SetRuntimeButtonsAccessibility()
		{
			DeviceRunMode rm = m_connector.DeviceAccess.AlvoTixDeviceConfiguration.RunMode;
			tbRuntimeStatus.Text = rm.ToString();
			if (rm == DeviceRunMode.StopMode)
			{
				btRuntimeStart.Enabled = true;
				btRuntimeStop.Enabled = false;
			}
			else
			{
				btRuntimeStart.Enabled = false;
				btRuntimeStop.Enabled = true;
			}
			return rm;
		}

		#endregion

		#region Window layout

		/// <summary>
		/// Window size captured in the constructor and applied each time the window is shown.
		/// </summary>
		private Size m_size;
		/// <summary>
		/// Null while the service is not running or after the link was lost; every runtime action
		/// checks it first.
		/// </summary>
		private DeviceConnector m_connector;
		private System.Drawing.Icon m_run_icon;
		private System.Drawing.Icon m_stop_icon;
		private bool timerTickLock;

		private System.Windows.Forms.NotifyIcon niStatus;
		private System.Windows.Forms.ContextMenu cmTray;
		private System.Windows.Forms.MenuItem miShowApplication;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem miExit;
		private System.Windows.Forms.GroupBox gbRuntime;
		private System.Windows.Forms.GroupBox gbService;
		private System.Windows.Forms.GroupBox gbStatus;
		private System.Windows.Forms.Button btRuntimeStart;
		private System.Windows.Forms.Button btRuntimeStop;
		private System.Windows.Forms.Button btServiceStop;
		private System.Windows.Forms.Button btServiceStart;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbProjectFile;
		private System.Windows.Forms.TextBox tbUptime;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Timer tmRefresh;
		private System.Windows.Forms.TextBox tbLastCycle;
		private System.Windows.Forms.Label label4;
		private System.ServiceProcess.ServiceController svcControl;
		private System.Windows.Forms.TextBox tbRuntimeStatus;
		private System.Windows.Forms.TextBox tbServiceStatus;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button btLicense;
		private System.Windows.Forms.TextBox tbBasicStatus;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Button btConfigure;
		private System.ComponentModel.IContainer components;

		#endregion

		private void btConfigure_Click(object sender, EventArgs e)
		{
			// The configuration file beside this assembly is checked first, then edited in a modal
			// dialog that is disposed when it closes.
			DeviceConfiguration.CheckConfig(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar
				+ "alvotix.config");
			using (ConfigurationEditorForm sas = new ConfigurationEditorForm(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
				+ Path.DirectorySeparatorChar + "alvotix.config", Path.DirectorySeparatorChar))
			{
				sas.ShowDialog();
			}
		}

		private void ServiceManagerForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// A Windows shutdown closes without asking; otherwise the user must confirm, with No
			// as the default button.
			if (e.CloseReason == CloseReason.WindowsShutDown ||
				MessageBox.Show("Do you want to exit the JalmeDor AlvoTix Win Service Runtime Manager? The Runtime itself will not be stopped.", "JalmeDor AlvoTix", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
				e.Cancel = false;
			else
				e.Cancel = true;
			// Stops the timer when the close goes ahead and keeps it running when the close is
			// cancelled, so no tick touches the form while it closes.
			this.tmRefresh.Enabled = e.Cancel;
		}
	}
}
