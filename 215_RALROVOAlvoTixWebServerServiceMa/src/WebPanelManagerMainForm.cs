/*
 * Runs a tray-resident window that watches the AlvoTix web panel Windows service and starts or
 * stops it. The constructor loads two embedded icons, reads the config file to build the
 * start-page address, then runs the refresh handler once. A timer then refreshes the service
 * status every 2500 ms and sets the buttons, tray menu items and tray icon to match. Start and
 * stop requests go through ControlService, which runs a helper executable elevated and waits for
 * it to finish. Minimizing hides the window, the tray menu or a double-click shows it again, and
 * closing asks for confirmation except at Windows shutdown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Xml;

namespace RALROVO.AlvoTix.WebServer.ServiceManager
{
	/// <summary>
	/// Summary description for WebPanelManagerMainForm.
	/// </summary>
	public class WebPanelManagerMainForm : System.Windows.Forms.Form
	{
		//---------------------------------------------------------------------
		#region Variables declaration
		private Icon m_run_icon;
		/// <summary>
		/// The tray shows the stop icon at startup and while the service is Stopped, and the run
		/// icon for any other status.
		/// </summary>
		private Icon m_stop_icon;
		/// <summary>
		/// Set once by the constructor from Main's argument and read again each time the start-page
		/// address is rebuilt.
		/// </summary>
		private string m_config_file;

		private System.Windows.Forms.NotifyIcon niStatus;
		private System.Windows.Forms.ContextMenu cmTray;
		private System.Windows.Forms.MenuItem miShow;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem miExit;
		private System.Windows.Forms.TextBox tbStatus;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btStartService;
		private System.Windows.Forms.Button btStopService;
		private System.Windows.Forms.LinkLabel llWebAddress;
		private System.ServiceProcess.ServiceController svcControl;
		private System.Timers.Timer tmRefresh;
		private System.Windows.Forms.Button btRefreshStartPage;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem miStop;
		private System.Windows.Forms.MenuItem miStart;
	
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		#endregion
		//---------------------------------------------------------------------

		public WebPanelManagerMainForm(string config_file)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// custom initializations
			m_run_icon = CreateIconFromStream("RALROVO.AlvoTix.WebServer.ServiceManager.Run.ico");
			m_stop_icon = CreateIconFromStream("RALROVO.AlvoTix.WebServer.ServiceManager.Stop.ico");
			niStatus.Icon = m_stop_icon;
			m_config_file = config_file;
			GetInfoFromConfigFile();
			// Called directly with null arguments, which the handler ignores, so the status is
			// filled in before the first timer tick.
			tmRefresh_Elapsed(null, null);
		}

		//---------------------------------------------------------------------
		#region Private methods
		private void GetInfoFromConfigFile()
		{
			int web_panel_port;
			bool secure;
			// These placeholders remain when an element is missing or its text fails to parse; a
			// config with only webServerPort 8080 gives "???://localhost:8080".
			string web_panel_port_str = "???";
			string protocol = "???";

			try
			{
				using (FileStream fs = new FileStream(m_config_file, FileMode.Open, FileAccess.Read))
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(fs);
					// With any other root name nothing is read, but the address below is still
					// built, as "???://localhost:???".
					if (doc.DocumentElement.LocalName == "webServerConfig")
					{
						foreach (XmlNode node in doc.DocumentElement.ChildNodes)
							if (node.LocalName == "serverStartup")
							{
								foreach (XmlNode startup_node in node.ChildNodes)
									switch (startup_node.LocalName)
									{
										case "webServerPort":
											try
											{
												// A parse failure is swallowed here so that only
												// this value keeps its placeholder and the other
												// element is still read.
												web_panel_port = XmlConvert.ToInt32(startup_node.InnerText);
												web_panel_port_str = XmlConvert.ToString(web_panel_port);
											}
											catch
											{
											}
											break;
										case "secure":
											try
											{
												secure = XmlConvert.ToBoolean(startup_node.InnerText);
												protocol = secure ? "https" : "http";
											}
											catch
											{
											}
											break;
									}
								// Leaves after the first serverStartup element, so any later ones
								// are ignored.
								break;
							}
					}
					llWebAddress.Text = String.Format("{0}://localhost:{1}", protocol, web_panel_port_str);
				}
			}
			catch
			{
				// Any exception while opening or loading the file shows "---" instead of an
				// address.
				llWebAddress.Text = "---";
			}
		}

		private Icon CreateIconFromStream(string resource_name)
		{
			// The name must match the manifest resource name; for an unknown name
			// GetManifestResourceStream returns null.
			using (System.IO.Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource_name))
			{
				return new Icon(str);
			}
		}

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
		#endregion
		//---------------------------------------------------------------------
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebPanelManagerMainForm));
			this.niStatus = new System.Windows.Forms.NotifyIcon(this.components);
			this.cmTray = new System.Windows.Forms.ContextMenu();
			this.miShow = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miStart = new System.Windows.Forms.MenuItem();
			this.miStop = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.tbStatus = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.llWebAddress = new System.Windows.Forms.LinkLabel();
			this.label2 = new System.Windows.Forms.Label();
			this.btStartService = new System.Windows.Forms.Button();
			this.btStopService = new System.Windows.Forms.Button();
			this.svcControl = new System.ServiceProcess.ServiceController();
			this.tmRefresh = new System.Timers.Timer();
			this.btRefreshStartPage = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.tmRefresh)).BeginInit();
			this.SuspendLayout();
			// 
			// niStatus
			// 
			this.niStatus.ContextMenu = this.cmTray;
			this.niStatus.Text = "Status of the AlvoTix Web Panel";
			this.niStatus.Visible = true;
			this.niStatus.DoubleClick += new System.EventHandler(this.niStatus_DoubleClick);
			// 
			// cmTray
			// 
			this.cmTray.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.miShow,
																				   this.menuItem1,
																				   this.miStart,
																				   this.miStop,
																				   this.menuItem2,
																				   this.miExit});
			// 
			// miShow
			// 
			this.miShow.DefaultItem = true;
			this.miShow.Index = 0;
			this.miShow.Text = "Show";
			this.miShow.Click += new System.EventHandler(this.miShow_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 1;
			this.menuItem1.Text = "-";
			// 
			// miStart
			// 
			this.miStart.Index = 2;
			this.miStart.Text = "Start";
			this.miStart.Click += new System.EventHandler(this.miStart_Click);
			// 
			// miStop
			// 
			this.miStop.Index = 3;
			this.miStop.Text = "Stop";
			this.miStop.Click += new System.EventHandler(this.miStop_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 4;
			this.menuItem2.Text = "-";
			// 
			// miExit
			// 
			this.miExit.Index = 5;
			this.miExit.Text = "Exit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// tbStatus
			// 
			this.tbStatus.Location = new System.Drawing.Point(96, 40);
			this.tbStatus.Name = "tbStatus";
			this.tbStatus.ReadOnly = true;
			this.tbStatus.Size = new System.Drawing.Size(280, 20);
			this.tbStatus.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Service status";
			// 
			// llWebAddress
			// 
			this.llWebAddress.Location = new System.Drawing.Point(96, 16);
			this.llWebAddress.Name = "llWebAddress";
			this.llWebAddress.Size = new System.Drawing.Size(216, 16);
			this.llWebAddress.TabIndex = 2;
			this.llWebAddress.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llWebAddress_LinkClicked);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "Start page";
			// 
			// btStartService
			// 
			this.btStartService.Location = new System.Drawing.Point(192, 72);
			this.btStartService.Name = "btStartService";
			this.btStartService.Size = new System.Drawing.Size(88, 23);
			this.btStartService.TabIndex = 4;
			this.btStartService.Text = "Start service";
			this.btStartService.Click += new System.EventHandler(this.btStartService_Click);
			// 
			// btStopService
			// 
			this.btStopService.Location = new System.Drawing.Point(288, 72);
			this.btStopService.Name = "btStopService";
			this.btStopService.Size = new System.Drawing.Size(88, 23);
			this.btStopService.TabIndex = 5;
			this.btStopService.Text = "Stop service";
			this.btStopService.Click += new System.EventHandler(this.btStopService_Click);
			// 
			// svcControl
			// 
			// Mono has no service control manager: its ServiceController stores the name, then throws
			// NotImplementedException (as it does on every status read, which shows "Unknown").
			try { this.svcControl.ServiceName = "AlvoTixWebPanel"; } catch (NotImplementedException) { }
			// 
			// tmRefresh
			// 
			this.tmRefresh.Enabled = true;
			this.tmRefresh.Interval = 2500;
			this.tmRefresh.SynchronizingObject = this;
			this.tmRefresh.Elapsed += new System.Timers.ElapsedEventHandler(this.tmRefresh_Elapsed);
			// 
			// btRefreshStartPage
			// 
			this.btRefreshStartPage.Location = new System.Drawing.Point(312, 13);
			this.btRefreshStartPage.Name = "btRefreshStartPage";
			this.btRefreshStartPage.Size = new System.Drawing.Size(64, 23);
			this.btRefreshStartPage.TabIndex = 6;
			this.btRefreshStartPage.Text = "Refresh";
			this.btRefreshStartPage.Click += new System.EventHandler(this.btRefreshStartPage_Click);
			// 
			// WebPanelManagerMainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(386, 104);
			this.Controls.Add(this.btRefreshStartPage);
			this.Controls.Add(this.btStopService);
			this.Controls.Add(this.btStartService);
			this.Controls.Add(this.llWebAddress);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.tbStatus);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "WebPanelManagerMainForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Web Panel Service Manager";
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.SizeChanged += new System.EventHandler(this.WebPanelManagerMainForm_SizeChanged);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WebPanelManagerMainForm_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.tmRefresh)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		//---------------------------------------------------------------------

		[STAThread]
		static void Main(string[] args)
		{
			bool instance_creation_allowed;
			// The named mutex is requested already owned; if another process holds it, createdNew
			// is false and this process shows a message and quits.
			Mutex instance_monitor = new Mutex(true, "40CBEB1D-FE07-40c0-A87E-7351610E8EAD", out instance_creation_allowed);
			if (!instance_creation_allowed)
			{
				MessageBox.Show("Another instance of a JalmeDor Web Panel Service Manager is already running.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			string config_file;
			// With no argument the config file name is resolved against the current working
			// directory.
			if (args.Length==0)
				config_file = "alvotix_ws.config";
			else
				config_file = args[0];
			Application.Run(new WebPanelManagerMainForm(config_file));
			// Keeps the mutex reachable until Run returns, so it is not collected and released
			// while the form is open.
			GC.KeepAlive(instance_monitor);
		}

		private void llWebAddress_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				Process.Start(llWebAddress.Text);
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.ToString(), "AlvoTix WebPanel", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void btStartService_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Acts only from Stopped; the 2000 ms sleep blocks the UI thread to give the
				// service time to start before the address is read again. Exceptions, including
				// those rethrown by ControlService, are dropped.
				if (svcControl.Status == ServiceControllerStatus.Stopped)
				{
					ControlService("start");
					System.Threading.Thread.Sleep(2000);
					GetInfoFromConfigFile();
				}
			}
			catch
			{
			}
		}

		private void btStopService_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Any status other than Stopped, including pending states, sends a stop request.
				if (svcControl.Status != ServiceControllerStatus.Stopped)
				{
					ControlService("stop");
				}
			}
			catch
			{
			}
		}

		private bool ControlService(string action)
		{
			try
			{
				ProcessStartInfo psi = new ProcessStartInfo();
				psi.UseShellExecute = true;
				psi.Verb = "runas";
				// The helper is expected in the same folder as this assembly; the "runas" verb
				// asks for elevation and needs UseShellExecute set to true.
				psi.FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "RALROVO.ServiceManipulator.exe");
				// Builds arguments such as "\"AlvoTixWebPanel\" start".
				psi.Arguments = string.Format("\"{0}\" {1}", svcControl.ServiceName, action);
				psi.CreateNoWindow = true;
				psi.WindowStyle = ProcessWindowStyle.Hidden;

				using (Process proc = Process.Start(psi))
				{
					proc.WaitForExit();
					// Blocks until the helper exits and reports true only for exit codes 1 or 2.
					return (proc.ExitCode==1 || proc.ExitCode==2);
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Problem with service commands.", "JalmeDor AlvoTix Web panel", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Rethrows after the message so that the calling click handler skips the rest of
				// its work.
				throw exc;
			}
		}

		private void tmRefresh_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				// SynchronizingObject makes this run on the UI thread; Refresh drops the cached
				// status so the read below is current.
				svcControl.Refresh();
				ServiceControllerStatus status = svcControl.Status;
				tbStatus.Text = status.ToString();

				if (status == ServiceControllerStatus.Stopped)
				{
					btStartService.Enabled = miStart.Enabled = true;
					btStopService.Enabled = miStop.Enabled = false;
					niStatus.Icon = m_stop_icon;
				}
				else
				{
					btStartService.Enabled = miStart.Enabled = false;
					btStopService.Enabled = miStop.Enabled = true;
					niStatus.Icon = m_run_icon;
				}
			}
			catch
			{
				// On failure both actions are disabled and the tray icon keeps its last state.
				tbStatus.Text = "Unknown";
				btStartService.Enabled = miStart.Enabled = false;
				btStopService.Enabled = miStop.Enabled = false;
			}
		}

		private void WebPanelManagerMainForm_SizeChanged(object sender, System.EventArgs e)
		{
			// Hiding on minimize leaves only the tray icon as a way back to the window.
			if (this.WindowState == FormWindowState.Minimized)
				this.Hide();
		}

		private void miShow_Click(object sender, System.EventArgs e)
		{
			// The designer starts with ShowInTaskbar false, so it is turned on the first time the
			// window is shown.
			this.ShowInTaskbar = true;
			this.Show();
			this.WindowState = FormWindowState.Normal;
			this.BringToFront();
		}

		private void miExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void niStatus_DoubleClick(object sender, System.EventArgs e)
		{
			miShow_Click(null, null);
		}

		private void btRefreshStartPage_Click(object sender, System.EventArgs e)
		{
			GetInfoFromConfigFile();
		}

		private void miStart_Click(object sender, System.EventArgs e)
		{
			btStartService_Click(null, null);
		}

		private void miStop_Click(object sender, System.EventArgs e)
		{
			btStopService_Click(null, null);
		}

		private void WebPanelManagerMainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// At Windows shutdown the form closes without prompting; otherwise the default button
			// is No, which cancels the close.
			if (e.CloseReason==CloseReason.WindowsShutDown)
			{
				e.Cancel = false;
				return;
			}
			e.Cancel = MessageBox.Show("Are you sure you want to exit? The Web Panel service will be running. This only closes the service manager.", "JalmeDor Web Panel", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No;
		}
	}
}
