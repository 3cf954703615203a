/*
 * Main window and entry point of the AlvoTix IDE. Main fixes the number separators and starts
 * MainForm, whose constructor shows a splash, loads per-user settings, checks a serial HW key or a
 * license activation file, then builds one IDEAutomation object from plugin folders beside the
 * executable. Menu and toolbar clicks reach uiCommandManager_CommandClick and are dispatched by
 * command key to handlers that create, open, save and compile a solution, run it locally or on a
 * connected remote device, and open editors as MDI children. Almost every handler works on the
 * project at index 0 of m_ide_automation.Solution, whose DebugMode, DebugTarget, DebugDevice and
 * RemoteDeviceSynchronizer form the shared run state. A one-second timer polls that state to
 * refresh indicators, statistics and platform-specific menu items; closing stops a local run,
 * saves unsaved work on request and stores the desktop layout.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Configuration;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;
using Janus.Windows.UI.Dock;
using Janus.Windows.UI.CommandBars;
using Janus.Windows.GridEX;

using RALROVO.AlvoTix.IDE.Projects;
using RALROVO.AlvoTix.IDE.Auxiliary;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Platforms;
using RALROVO.AlvoTix.Engine;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.Platforms.IDEExtension;
using RALROVO.AlvoTix.IDE.Automation;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.Graphs;
using System.Runtime.InteropServices;
using System.Xml;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;

namespace RALROVO.AlvoTix.IDE
{
	/// <summary>
	/// Holds the designer components, the shared IDEAutomation and the static license and settings
	/// state; Main creates the single instance passed to Application.Run.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		#region Constants section
		/// <summary>
		/// Upper bound on entries shown under Recent solutions: UpdateRecentSolutions loops to
		/// Math.Min of this and the stored list length, so a list of 12 paths shows only its first
		/// 8.
		/// </summary>
		internal const int MaxRecentSolutions = 8;
        /// <summary>
        /// Per-user settings path: the local application data folder, then JalmeDor, AlvoTix and
        /// user_settings.xml joined with the platform separator. LoadUserSettings reads it in the
        /// constructor; SaveUserSettings and SaveDesktop write it back.
        /// </summary>
        internal static readonly string SETTINGS_FILE = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar +
                "JalmeDor" + Path.DirectorySeparatorChar + "AlvoTix" + Path.DirectorySeparatorChar + "user_settings.xml";
		#endregion

		#region Operation System calls
		[DllImport("user32.dll")]
		static extern bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);
		#endregion
		
		#region Instance variables section
		internal static Font NormalFont = new Font("MS Sanf Serif",8,FontStyle.Regular);
		/// <summary>
		/// Relative help path used by the Help menu commands and the solution tree's F1 handler;
		/// function block help instead uses the file named by each FBDDescription.
		/// </summary>
		private const string HELP_FILE = @"Help\AlvoTix.chm";
		/// <summary>
		/// Splash window alive only while the constructor runs; UpdateSplashText writes progress
		/// text into it.
		/// </summary>
		private SplashForm m_splash;
		/// <summary>
		/// Command-line arguments kept for MainForm_Load: with none, the last opened solution is
		/// restored; otherwise the first argument is opened as a solution file.
		/// </summary>
		private string[] m_args;
		/// <summary>
		/// Plugin and solution holder created in CreateAutomationImplementation during
		/// construction; nearly every handler reads its Solution, PlatformsPlugins or BoxPlugins,
		/// so it must exist before MainForm_Load runs.
		/// </summary>
		private IIDEAutomation m_ide_automation;
		#endregion

		#region Child windows section
		private Janus.Windows.UI.CommandBars.UICommand Separator15;
		private Janus.Windows.UI.CommandBars.UICommand cmReportBug1;
		private Janus.Windows.UI.CommandBars.UICommand cmReportBug;
		#endregion

		#region Events section
		/// <summary>
		/// Delegate types for Control.Invoke in LocalAlvoTixEngineStopped, which pushes indicator
		/// and FBD edit-mode updates onto the form's thread.
		/// </summary>
		private delegate void UpdateFUPLAStatusDelegate(PLCProject project, bool just_running);
		private delegate void UpdateIndicatorsDelegate(PLCProject project);
		#endregion

        #region License component
        /// <summary>
        /// Process-wide license state: the constructor sets demo values, TryToAuthenticate
        /// overwrites them on success, SetSolutionCaption shows REGISTERED or DEMO from Authorized,
        /// and LocalRun hands it to each new AlvoTixDevice.
        /// </summary>
        internal static RALROVO.AlvoTix.DataAccess.LicenseInfo LicenseInformation;
        /// <summary>
        /// Set by LoadUserSettings from SETTINGS_FILE and handed to IDEAutomation; code here checks
        /// it for null before use, and the UserSettings property creates a default instance while
        /// it is still null.
        /// </summary>
        internal static RALROVO.AlvoTix.IDE.DialogsForms.UserSettings m_user_settings = null;
        #endregion

		#region Construction and destruction
		/// <summary>
		/// Start-up order matters: settings are loaded before CreateAutomationImplementation
		/// because m_user_settings is passed into IDEAutomation, and authentication runs here only,
		/// once per start. The DoEvents calls after showing and closing the splash let it paint and
		/// disappear while the constructor still blocks the message loop.
		/// </summary>
		public MainForm(string[] args)
		{
			// Initialize MainForm 
			m_splash = new SplashForm();
			m_splash.Show();
			Application.DoEvents();
			InitializeComponent();
            // Lets the variables editor react when any panel of the main panel manager is closed
            // or reopened; the handler is a static member of VariablesEditor, so it works without
            // an open editor instance.
            uiMainPanelManager.PanelClosedChanged += new Janus.Windows.UI.Dock.PanelActionEventHandler(MDIForms.VariablesEditor.PanelManger_PanelClosedChanged);

			// Demo defaults; TryToAuthenticate replaces these four fields only when a HW key or SW
			// activation check succeeds.
			LicenseInformation.Authorized = false;
			LicenseInformation.AuthorizationType = "AlvoTix IDE";
			LicenseInformation.LicenseNumber = "0000-0000-0000-0000-00000";
			LicenseInformation.Comment = "AlvoTix IDE - DEMO";

			m_args = args;

            // The statistics panel and, below, the run-target combo are moved off-screen and then
            // hosted by toolbar commands (a control popup and a control container), so they are
            // seen only inside the toolbar.
            pnStatistics.Location = new Point(-1000, -1000);
			cmStatistics.Control = pnStatistics;

			this.cmbRunTarget.Location = new Point(-1000, -1000);
			this.cmRunTarget.Control = this.cmbRunTarget;

			this.uiFUPLAPanel.Closed = true;
			// AutoFlush makes every Debug write reach its listeners immediately instead of waiting
			// for an explicit flush.
			Debug.AutoFlush = true;
			UpdateSplashText("Loading user settings");
			LoadUserSettings();
			TryToAuthenticate();
			CreateAutomationImplementation();
			m_splash.Close();
			Application.DoEvents();
		}		

		#endregion

        #region Line properties
        /// <summary>
        /// Version of the executing assembly, read from its name on each access.
        /// </summary>
        internal static System.Version AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }
        #endregion

		#region Line Properties

		/// <summary>
		/// Reports whether MDI children are shown as tabs; false while the panel manager does not
		/// exist yet.
		/// </summary>
		public bool TabbedMDI
		{
			get
			{
				if (this.uiMainPanelManager != null)
					return uiMainPanelManager.TabbedMdi;
				else
					return false;
			}
		}

		/// <summary>
		/// Lazily creates default settings when none were loaded; the constructor hands the field
		/// itself, not this property, to IDEAutomation.
		/// </summary>
		internal static RALROVO.AlvoTix.IDE.DialogsForms.UserSettings UserSettings
		{
			get
			{
				if (m_user_settings == null)
					m_user_settings = new RALROVO.AlvoTix.IDE.DialogsForms.UserSettings();

				return m_user_settings;
			}
		}

		#endregion

		#region SplashScreen

		/// <summary>
		/// Does nothing without a splash; DoEvents repaints the label because the constructor is
		/// still blocking the message loop.
		/// </summary>
		private void UpdateSplashText(string text)
		{
			if (m_splash != null)
			{
				m_splash.lbStatus.Text = text;
				Application.DoEvents();
			}
		}

		#endregion

		#region uiControls mapping to functialities

		/// <summary>
		/// Rebuilds the solution tree from the current solution, passing the MAPPING_EDITORS_PATH
		/// app setting, then reloads the function block palette for the first project; called after
		/// load, open and new-solution steps.
		/// </summary>
		internal void RefreshSolutionTreeView()
		{
			SolutionTreeMetadata.FillTreeView(this.tvSolution, m_ide_automation.Solution, ConfigurationSettings.AppSettings["MAPPING_EDITORS_PATH"]);
			PopulateFBDTree(GetCurrentProject());
		}

		/// <summary>
		/// Replaces the palette with the nodes precomputed per platform in MainForm_Load; a null
		/// project leaves the palette untouched and a null list leaves it empty. Clear detaches the
		/// previous nodes first, which matters because the same cached TreeNode objects are
		/// re-added on every call and a node can belong to only one tree.
		/// </summary>
		private void PopulateFBDTree(PLCProject project)
		{
            if (project != null)
            {
                bool found;
                var nodes = m_ide_automation.PlatformsPlugins.GetPlatform(project.PLCSettings.PlatformGUID, out found).AvailableNodesForTreeView;

                this.tvFBDBoxes.Nodes.Clear();

                if (nodes != null)
                {
                    for (int i = 0; i < nodes.Count; i++)
                        this.tvFBDBoxes.Nodes.Add(nodes[i]);
                }
            }
		}
		#endregion

		#region Disposing of resources
		/// <summary>
		/// Disposes the designer container, and with it every component registered there (command
		/// managers, panel manager, image lists, timer, tooltip), before base disposal.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Html Help

		/// <summary>
		/// Opens a help file's keyword index at the given keyword; any exception is replaced by a
		/// No help message. It returns true in every case, so HelpRequested handlers always mark
		/// the request handled.
		/// </summary>
		internal static bool ShowHelp(Control control, string help_file, string keyword)
		{
			try
			{
				Help.ShowHelp(control, help_file, HelpNavigator.KeywordIndex, keyword);
			}
			catch
			{
				MessageBox.Show("No help available.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
			}

			return true;
		}

		#endregion
		
		#region Designer generated code
		/// <summary>
		/// Designer-built layout. Each command exists once in a manager's Commands collection and
		/// again as numbered copies (for example cmCompile1 and cmCompile2) placed in menus and
		/// toolbars; the copies share the base Key, which is why click handlers switch on
		/// e.Command.Key. It also wires the tree, list, combo, timer (1000 ms interval) and form
		/// events handled below.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			Janus.Windows.EditControls.UIComboBoxItem uiComboBoxItem5 = new Janus.Windows.EditControls.UIComboBoxItem();
			Janus.Windows.EditControls.UIComboBoxItem uiComboBoxItem6 = new Janus.Windows.EditControls.UIComboBoxItem();
			Janus.Windows.UI.StatusBar.UIStatusBarPanel panel1 = new Janus.Windows.UI.StatusBar.UIStatusBarPanel();
			this.uiCommandManager = new Janus.Windows.UI.CommandBars.UICommandManager(this.components);
			this.BottomRebar1 = new Janus.Windows.UI.CommandBars.UIRebar();
			this.uiMainMenu = new Janus.Windows.UI.CommandBars.UICommandBar();
			this.cmFile1 = new Janus.Windows.UI.CommandBars.UICommand("cmFile");
			this.cmRun1 = new Janus.Windows.UI.CommandBars.UICommand("cmRun");
			this.cmLocalRun1 = new Janus.Windows.UI.CommandBars.UICommand("cmLocalRun");
			this.cmRemote1 = new Janus.Windows.UI.CommandBars.UICommand("cmRemote");
			this.cmTools1 = new Janus.Windows.UI.CommandBars.UICommand("cmTools");
			this.cmWindows1 = new Janus.Windows.UI.CommandBars.UICommand("cmWindows");
			this.cmHelpGroup1 = new Janus.Windows.UI.CommandBars.UICommand("cmHelpGroup");
			this.uiMainToolBar = new Janus.Windows.UI.CommandBars.UICommandBar();
			this.cmCompile2 = new Janus.Windows.UI.CommandBars.UICommand("cmCompile");
			this.Separator5 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
			this.cmRunPLCProgram2 = new Janus.Windows.UI.CommandBars.UICommand("cmRunPLCProgram");
			this.cmRunPLCSimulation1 = new Janus.Windows.UI.CommandBars.UICommand("cmRunPLCSimulation");
			this.cmRunCommunication1 = new Janus.Windows.UI.CommandBars.UICommand("cmRunCommunication");
			this.cmStopPLCProgram2 = new Janus.Windows.UI.CommandBars.UICommand("cmStopPLCProgram");
			this.Separator9 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
			this.cmRunTarget1 = new Janus.Windows.UI.CommandBars.UICommand("cmRunTarget");
			this.cmConnectToDevice1 = new Janus.Windows.UI.CommandBars.UICommand("cmConnectToDevice");
			this.Separator4 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
			this.cmOnlineStatus1 = new Janus.Windows.UI.CommandBars.UICommand("cmRunStatus");
			this.cmAutomatIndication1 = new Janus.Windows.UI.CommandBars.UICommand("cmAutomatIndication");
			this.cmStatistics1 = new Janus.Windows.UI.CommandBars.UICommand("cmStatistics");
			this.Separator11 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
			this.cmShowProjectPanel1 = new Janus.Windows.UI.CommandBars.UICommand("cmShowProjectPanel");
			this.cmFile = new Janus.Windows.UI.CommandBars.UICommand("cmFile");
			this.cmNew1 = new Janus.Windows.UI.CommandBars.UICommand("cmNew");
			this.cmOpen1 = new Janus.Windows.UI.CommandBars.UICommand("cmOpen");
			this.cmOpenSolution1 = new Janus.Windows.UI.CommandBars.UICommand("cmOpenSolution");
			this.Command1 = new Janus.Windows.UI.CommandBars.UICommand("cmSave");
			this.Command2 = new Janus.Windows.UI.CommandBars.UICommand("cmSaveAs");
			this.Separator10 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
			this.cmRecentSolutions1 = new Janus.Windows.UI.CommandBars.UICommand("cmRecentSolutions");
			this.Separator1 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
			this.cmExit1 = new Janus.Windows.UI.CommandBars.UICommand("cmExit");
			this.cmNew = new Janus.Windows.UI.CommandBars.UICommand("cmNew");
			this.cmNewSolution1 = new Janus.Windows.UI.CommandBars.UICommand("cmNewSolution");
			this.cmNewProject1 = new Janus.Windows.UI.CommandBars.UICommand("cmNewProject");
			this.cmNewSolution = new Janus.Windows.UI.CommandBars.UICommand("cmNewSolution");
			this.cmNewProject = new Janus.Windows.UI.CommandBars.UICommand("cmNewProject");
			this.cmOpen = new Janus.Windows.UI.CommandBars.UICommand("cmOpen");
			this.cmOpenProject1 = new Janus.Windows.UI.CommandBars.UICommand("cmOpenProject");
			this.cmOpenSolution2 = new Janus.Windows.UI.CommandBars.UICommand("cmOpenSolution");
			this.cmOpenProject = new Janus.Windows.UI.CommandBars.UICommand("cmOpenProject");
			this.cmExit = new Janus.Windows.UI.CommandBars.UICommand("cmExit");
			this.cmSave = new Janus.Windows.UI.CommandBars.UICommand("cmSave");
			this.cmSaveAs = new Janus.Windows.UI.CommandBars.UICommand("cmSaveAs");
			this.cmOpenSolution = new Janus.Windows.UI.CommandBars.UICommand("cmOpenSolution");
			this.cmLocalRun = new Janus.Windows.UI.CommandBars.UICommand("cmLocalRun");
			this.cmCompile1 = new Janus.Windows.UI.CommandBars.UICommand("cmCompile");
			this.Separator3 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
			this.cmRemote = new Janus.Windows.UI.CommandBars.UICommand("cmRemote");
			this.cmConnectToDevice2 = new Janus.Windows.UI.CommandBars.UICommand("cmConnectToDevice");
			this.Separator12 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
			this.cmRemoteConfiguration1 = new Janus.Windows.UI.CommandBars.UICommand("cmRemoteConfiguration");
			this.cmStartRemoteRefresh1 = new Janus.Windows.UI.CommandBars.UICommand("cmStartRemoteRefresh");
			this.cmStopRemoteRefresh1 = new Janus.Windows.UI.CommandBars.UICommand("cmStopRemoteRefresh");
			this.Separator14 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
			this.cmUpload1 = new Janus.Windows.UI.CommandBars.UICommand("cmUpload");
			this.cmDownload1 = new Janus.Windows.UI.CommandBars.UICommand("cmDownload");
			this.Separator13 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
			this.cmRemoteFileManager1 = new Janus.Windows.UI.CommandBars.UICommand("cmRemoteFileManager");
			this.cmRemoteConfiguration = new Janus.Windows.UI.CommandBars.UICommand("cmRemoteConfiguration");
			this.cmRemoteFileManager = new Janus.Windows.UI.CommandBars.UICommand("cmRemoteFileManager");
			this.cmWindows = new Janus.Windows.UI.CommandBars.UICommand("cmWindows");
			this.cmToggleMDITabs1 = new Janus.Windows.UI.CommandBars.UICommand("cmToggleMDITabs");
			this.cmWindowsResetDesktop1 = new Janus.Windows.UI.CommandBars.UICommand("cmWindowsResetDesktop");
			this.cmMDIWindowsArrangement1 = new Janus.Windows.UI.CommandBars.UICommand("cmMDIWindowsArrangement");
			this.Separator2 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
			this.cmMDIWindowsArrangement = new Janus.Windows.UI.CommandBars.UICommand("cmMDIWindowsArrangement");
			this.cmMDICascade1 = new Janus.Windows.UI.CommandBars.UICommand("cmMDICascade");
			this.cmMDITileVertical1 = new Janus.Windows.UI.CommandBars.UICommand("cmMDITileVertical");
			this.cmMDITileHorizontal1 = new Janus.Windows.UI.CommandBars.UICommand("cmMDITileHorizontal");
			this.cmMDICascade = new Janus.Windows.UI.CommandBars.UICommand("cmMDICascade");
			this.cmMDITileVertical = new Janus.Windows.UI.CommandBars.UICommand("cmMDITileVertical");
			this.cmMDITileHorizontal = new Janus.Windows.UI.CommandBars.UICommand("cmMDITileHorizontal");
			this.cmRunPLCProgram = new Janus.Windows.UI.CommandBars.UICommand("cmRunPLCProgram");
			this.cmRunPLCSimulation = new Janus.Windows.UI.CommandBars.UICommand("cmRunPLCSimulation");
			this.cmRunCommunication = new Janus.Windows.UI.CommandBars.UICommand("cmRunCommunication");
			this.cmStopPLCProgram = new Janus.Windows.UI.CommandBars.UICommand("cmStopPLCProgram");
			this.ilMainToolBarIcons = new System.Windows.Forms.ImageList(this.components);
			this.cmToggleMDITabs = new Janus.Windows.UI.CommandBars.UICommand("cmToggleMDITabs");
			this.cmCompile = new Janus.Windows.UI.CommandBars.UICommand("cmCompile");
			this.cmStatistics = new Janus.Windows.UI.CommandBars.UICommand("cmStatistics");
			this.cmRunStatus = new Janus.Windows.UI.CommandBars.UICommand("cmRunStatus");
			this.cmRunTarget = new Janus.Windows.UI.CommandBars.UICommand("cmRunTarget");
			this.cmConnectToDevice = new Janus.Windows.UI.CommandBars.UICommand("cmConnectToDevice");
			this.cmHelpGroup = new Janus.Windows.UI.CommandBars.UICommand("cmHelpGroup");
			this.cmHelpDynamic1 = new Janus.Windows.UI.CommandBars.UICommand("cmHelpDynamic");
			this.cmHelpContents1 = new Janus.Windows.UI.CommandBars.UICommand("cmHelpContents");
			this.cmHelpIndex1 = new Janus.Windows.UI.CommandBars.UICommand("cmHelpIndex");
			this.cmHelpSerach1 = new Janus.Windows.UI.CommandBars.UICommand("cmHelpSerach");
			this.Separator6 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
			this.cmHelpAbout1 = new Janus.Windows.UI.CommandBars.UICommand("cmHelpAbout");
			this.Separator15 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
			this.cmReportBug1 = new Janus.Windows.UI.CommandBars.UICommand("cmReportBug");
			this.cmHelpDynamic = new Janus.Windows.UI.CommandBars.UICommand("cmHelpDynamic");
			this.cmHelpContents = new Janus.Windows.UI.CommandBars.UICommand("cmHelpContents");
			this.cmHelpIndex = new Janus.Windows.UI.CommandBars.UICommand("cmHelpIndex");
			this.cmHelpSerach = new Janus.Windows.UI.CommandBars.UICommand("cmHelpSerach");
			this.cmHelpAbout = new Janus.Windows.UI.CommandBars.UICommand("cmHelpAbout");
			this.cmRecentSolutions = new Janus.Windows.UI.CommandBars.UICommand("cmRecentSolutions");
			this.cmWindowsResetDesktop = new Janus.Windows.UI.CommandBars.UICommand("cmWindowsResetDesktop");
			this.cmAutomatIndication = new Janus.Windows.UI.CommandBars.UICommand("cmAutomatIndication");
			this.cmShowProjectPanel = new Janus.Windows.UI.CommandBars.UICommand("cmShowProjectPanel");
			this.cmRun = new Janus.Windows.UI.CommandBars.UICommand("cmRun");
			this.cmRunPLCProgram1 = new Janus.Windows.UI.CommandBars.UICommand("cmRunPLCProgram");
			this.cmRunPLCSimulation2 = new Janus.Windows.UI.CommandBars.UICommand("cmRunPLCSimulation");
			this.cmRunCommunication2 = new Janus.Windows.UI.CommandBars.UICommand("cmRunCommunication");
			this.cmStopPLCProgram1 = new Janus.Windows.UI.CommandBars.UICommand("cmStopPLCProgram");
			this.cmSendValuesToAlvoTix = new Janus.Windows.UI.CommandBars.UICommand("cmSendValuesToAlvoTix");
			this.cmRetrieveValuesFromAlvoTix = new Janus.Windows.UI.CommandBars.UICommand("cmRetrieveValuesFromAlvoTix");
			this.cmStartRemoteRefresh = new Janus.Windows.UI.CommandBars.UICommand("cmStartRemoteRefresh");
			this.cmStopRemoteRefresh = new Janus.Windows.UI.CommandBars.UICommand("cmStopRemoteRefresh");
			this.cmUpload = new Janus.Windows.UI.CommandBars.UICommand("cmUpload");
			this.cmSendValuesToAlvoTix1 = new Janus.Windows.UI.CommandBars.UICommand("cmSendValuesToAlvoTix");
			this.cmUploadProject1 = new Janus.Windows.UI.CommandBars.UICommand("cmUploadProject");
			this.cmUploadConfiguration1 = new Janus.Windows.UI.CommandBars.UICommand("cmUploadConfiguration");
			this.cmDownload = new Janus.Windows.UI.CommandBars.UICommand("cmDownload");
			this.cmRetrieveValuesFromAlvoTix1 = new Janus.Windows.UI.CommandBars.UICommand("cmRetrieveValuesFromAlvoTix");
			this.cmDownloadProject1 = new Janus.Windows.UI.CommandBars.UICommand("cmDownloadProject");
			this.cmDownloadConfiguration1 = new Janus.Windows.UI.CommandBars.UICommand("cmDownloadConfiguration");
			this.cmUploadProject = new Janus.Windows.UI.CommandBars.UICommand("cmUploadProject");
			this.cmDownloadProject = new Janus.Windows.UI.CommandBars.UICommand("cmDownloadProject");
			this.cmUploadConfiguration = new Janus.Windows.UI.CommandBars.UICommand("cmUploadConfiguration");
			this.cmDownloadConfiguration = new Janus.Windows.UI.CommandBars.UICommand("cmDownloadConfiguration");
			this.cmTools = new Janus.Windows.UI.CommandBars.UICommand("cmTools");
			this.cmOptions1 = new Janus.Windows.UI.CommandBars.UICommand("cmOptions");
			this.cmOptions = new Janus.Windows.UI.CommandBars.UICommand("cmOptions");
			this.cmReportBug = new Janus.Windows.UI.CommandBars.UICommand("cmReportBug");
			this.LeftRebar1 = new Janus.Windows.UI.CommandBars.UIRebar();
			this.RightRebar1 = new Janus.Windows.UI.CommandBars.UIRebar();
			this.TopRebar1 = new Janus.Windows.UI.CommandBars.UIRebar();
			this.pnStatistics = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.lbDeviceUptime = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.lbLastCycleDuration = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.uiMainPanelManager = new Janus.Windows.UI.Dock.UIPanelManager(this.components);
			this.uiPanelGroup1 = new Janus.Windows.UI.Dock.UIPanelGroup();
			this.uiProjectPanel = new Janus.Windows.UI.Dock.UIPanel();
			this.uiProjectPanelContainer = new Janus.Windows.UI.Dock.UIPanelInnerContainer();
			this.tvSolution = new System.Windows.Forms.TreeView();
			this.ilSolutionView = new System.Windows.Forms.ImageList(this.components);
			this.uiFUPLAPanel = new Janus.Windows.UI.Dock.UIPanel();
			this.uiFUPLAPanelContainer = new Janus.Windows.UI.Dock.UIPanelInnerContainer();
			this.tvFBDBoxes = new System.Windows.Forms.TreeView();
			this.ilFBDBoxes = new System.Windows.Forms.ImageList(this.components);
			this.uiCompilerOutputPanel = new Janus.Windows.UI.Dock.UIPanel();
			this.uiCompilerOutputPanelContainer = new Janus.Windows.UI.Dock.UIPanelInnerContainer();
			this.lvCompilerOutput = new System.Windows.Forms.ListView();
			this.colErrorID = new System.Windows.Forms.ColumnHeader();
			this.colMessage = new System.Windows.Forms.ColumnHeader();
			this.colNode = new System.Windows.Forms.ColumnHeader();
			this.colSchema = new System.Windows.Forms.ColumnHeader();
			this.dgSave = new System.Windows.Forms.SaveFileDialog();
			this.dgOpen = new System.Windows.Forms.OpenFileDialog();
			this.fbDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.tmRefresh = new System.Windows.Forms.Timer(this.components);
			this.cmbRunTarget = new Janus.Windows.EditControls.UIComboBox();
			this.ttFBDBoxes = new System.Windows.Forms.ToolTip(this.components);
			this.cmdExpand1 = new Janus.Windows.UI.CommandBars.UICommand("cmdExpand");
			this.cmdExpandAll1 = new Janus.Windows.UI.CommandBars.UICommand("cmdExpandAll");
			this.Separator7 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
			this.cmdExpand = new Janus.Windows.UI.CommandBars.UICommand("cmdExpand");
			this.cmdExpandAll = new Janus.Windows.UI.CommandBars.UICommand("cmdExpandAll");
			this.uiFBDCommandManager = new Janus.Windows.UI.CommandBars.UICommandManager(this.components);
			this.FBDTreeContextMenu = new Janus.Windows.UI.CommandBars.UIContextMenu();
			this.cmdExpand3 = new Janus.Windows.UI.CommandBars.UICommand("cmdExpand");
			this.cmdExpandAll3 = new Janus.Windows.UI.CommandBars.UICommand("cmdExpandAll");
			this.cmdCollapse1 = new Janus.Windows.UI.CommandBars.UICommand("cmdCollapse");
			this.Separator8 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
			this.cmdHelp1 = new Janus.Windows.UI.CommandBars.UICommand("cmdHelp");
			this.BottomRebar2 = new Janus.Windows.UI.CommandBars.UIRebar();
			this.cmdExpand2 = new Janus.Windows.UI.CommandBars.UICommand("cmdExpand");
			this.cmdExpandAll2 = new Janus.Windows.UI.CommandBars.UICommand("cmdExpandAll");
			this.cmdCollapse = new Janus.Windows.UI.CommandBars.UICommand("cmdCollapse");
			this.cmdHelp = new Janus.Windows.UI.CommandBars.UICommand("cmdHelp");
			this.LeftRebar2 = new Janus.Windows.UI.CommandBars.UIRebar();
			this.RightRebar2 = new Janus.Windows.UI.CommandBars.UIRebar();
			this.TopRebar2 = new Janus.Windows.UI.CommandBars.UIRebar();
			this.sbStatusBar = new Janus.Windows.UI.StatusBar.UIStatusBar();
			((System.ComponentModel.ISupportInitialize)(this.uiCommandManager)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.BottomRebar1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.uiMainMenu)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.uiMainToolBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.LeftRebar1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.RightRebar1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.TopRebar1)).BeginInit();
			this.TopRebar1.SuspendLayout();
			this.pnStatistics.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.uiMainPanelManager)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.uiPanelGroup1)).BeginInit();
			this.uiPanelGroup1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.uiProjectPanel)).BeginInit();
			this.uiProjectPanel.SuspendLayout();
			this.uiProjectPanelContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.uiFUPLAPanel)).BeginInit();
			this.uiFUPLAPanel.SuspendLayout();
			this.uiFUPLAPanelContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.uiCompilerOutputPanel)).BeginInit();
			this.uiCompilerOutputPanel.SuspendLayout();
			this.uiCompilerOutputPanelContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.uiFBDCommandManager)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.FBDTreeContextMenu)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.BottomRebar2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.LeftRebar2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.RightRebar2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.TopRebar2)).BeginInit();
			this.SuspendLayout();
			// 
			// uiCommandManager
			// 
			this.uiCommandManager.AllowClose = Janus.Windows.UI.InheritableBoolean.False;
			this.uiCommandManager.BottomRebar = this.BottomRebar1;
			this.uiCommandManager.CommandBars.AddRange(new Janus.Windows.UI.CommandBars.UICommandBar[] {
            this.uiMainMenu,
            this.uiMainToolBar});
			this.uiCommandManager.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            cmFile,
            cmNew,
            cmNewSolution,
            cmNewProject,
            cmOpen,
            cmOpenProject,
            cmExit,
            cmSave,
            cmSaveAs,
            cmOpenSolution,
            cmLocalRun,
            cmRemote,
            cmRemoteConfiguration,
            cmRemoteFileManager,
            cmWindows,
            cmMDIWindowsArrangement,
            cmMDICascade,
            cmMDITileVertical,
            cmMDITileHorizontal,
            cmRunPLCProgram,
            cmRunPLCSimulation,
            cmRunCommunication,
            cmStopPLCProgram,
            cmToggleMDITabs,
            cmCompile,
            cmStatistics,
            cmRunStatus,
            cmRunTarget,
            cmConnectToDevice,
            cmHelpGroup,
            cmHelpDynamic,
            cmHelpContents,
            cmHelpIndex,
            cmHelpSerach,
            cmHelpAbout,
            cmRecentSolutions,
            cmWindowsResetDesktop,
            cmAutomatIndication,
            cmShowProjectPanel,
            cmRun,
            cmSendValuesToAlvoTix,
            cmRetrieveValuesFromAlvoTix,
            cmStartRemoteRefresh,
            cmStopRemoteRefresh,
            cmUpload,
            cmDownload,
            cmUploadProject,
            cmDownloadProject,
            cmUploadConfiguration,
            cmDownloadConfiguration,
            cmTools,
            cmOptions,
            cmReportBug});
			this.uiCommandManager.ContainerControl = this;
			this.uiCommandManager.Id = new System.Guid("d1300cd7-6076-4eae-b55a-b4e2eb2762d7");
			this.uiCommandManager.ImageList = this.ilMainToolBarIcons;
			this.uiCommandManager.LayoutStream = ((System.IO.Stream)(resources.GetObject("uiCommandManager.LayoutStream")));
			this.uiCommandManager.LeftRebar = this.LeftRebar1;
			this.uiCommandManager.RightRebar = this.RightRebar1;
			this.uiCommandManager.TopRebar = this.TopRebar1;
			this.uiCommandManager.CommandClick += new Janus.Windows.UI.CommandBars.CommandEventHandler(this.uiCommandManager_CommandClick);
			// 
			// BottomRebar1
			// 
			this.BottomRebar1.CommandManager = this.uiCommandManager;
			this.BottomRebar1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.BottomRebar1.Location = new System.Drawing.Point(0, 0);
			this.BottomRebar1.Name = "BottomRebar1";
			this.BottomRebar1.Size = new System.Drawing.Size(200, 0);
			// 
			// uiMainMenu
			// 
			this.uiMainMenu.AllowCustomize = Janus.Windows.UI.InheritableBoolean.False;
			this.uiMainMenu.CommandBarType = Janus.Windows.UI.CommandBars.CommandBarType.Menu;
			this.uiMainMenu.CommandManager = this.uiCommandManager;
			this.uiMainMenu.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            cmFile1,
            cmRun1,
            cmLocalRun1,
            cmRemote1,
            cmTools1,
            cmWindows1,
            cmHelpGroup1});
			this.uiMainMenu.Key = "MainMenu";
			this.uiMainMenu.Location = new System.Drawing.Point(0, 0);
			this.uiMainMenu.Name = "uiMainMenu";
			this.uiMainMenu.RowIndex = 0;
			this.uiMainMenu.Size = new System.Drawing.Size(680, 26);
			this.uiMainMenu.Text = "Main menu";
			// 
			// cmFile1
			// 
			this.cmFile1.Key = "cmFile";
			this.cmFile1.Name = "cmFile1";
			// 
			// cmRun1
			// 
			this.cmRun1.Key = "cmRun";
			this.cmRun1.MergeOrder = 4;
			this.cmRun1.Name = "cmRun1";
			// 
			// cmLocalRun1
			// 
			this.cmLocalRun1.Key = "cmLocalRun";
			this.cmLocalRun1.MergeOrder = 4;
			this.cmLocalRun1.Name = "cmLocalRun1";
			// 
			// cmRemote1
			// 
			this.cmRemote1.Key = "cmRemote";
			this.cmRemote1.Name = "cmRemote1";
			// 
			// cmTools1
			// 
			this.cmTools1.Key = "cmTools";
			this.cmTools1.MergeOrder = 7;
			this.cmTools1.Name = "cmTools1";
			// 
			// cmWindows1
			// 
			this.cmWindows1.Key = "cmWindows";
			this.cmWindows1.MergeOrder = 10;
			this.cmWindows1.Name = "cmWindows1";
			// 
			// cmHelpGroup1
			// 
			this.cmHelpGroup1.Key = "cmHelpGroup";
			this.cmHelpGroup1.MergeOrder = 100;
			this.cmHelpGroup1.Name = "cmHelpGroup1";
			// 
			// uiMainToolBar
			// 
			this.uiMainToolBar.CommandManager = this.uiCommandManager;
			this.uiMainToolBar.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            cmCompile2,
            Separator5,
            cmRunPLCProgram2,
            cmRunPLCSimulation1,
            cmRunCommunication1,
            cmStopPLCProgram2,
            Separator9,
            cmRunTarget1,
            cmConnectToDevice1,
            Separator4,
            cmOnlineStatus1,
            cmAutomatIndication1,
            cmStatistics1,
            Separator11,
            cmShowProjectPanel1});
			this.uiMainToolBar.Key = "MainToolBar";
			this.uiMainToolBar.Location = new System.Drawing.Point(0, 26);
			this.uiMainToolBar.Name = "uiMainToolBar";
			this.uiMainToolBar.RowIndex = 1;
			this.uiMainToolBar.Size = new System.Drawing.Size(477, 28);
			this.uiMainToolBar.Text = "Main toolbar";
			// 
			// cmCompile2
			// 
			this.cmCompile2.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
			this.cmCompile2.Key = "cmCompile";
			this.cmCompile2.Name = "cmCompile2";
			// 
			// Separator5
			// 
			this.Separator5.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
			this.Separator5.Key = "Separator";
			this.Separator5.Name = "Separator5";
			// 
			// cmRunPLCProgram2
			// 
			this.cmRunPLCProgram2.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
			this.cmRunPLCProgram2.Key = "cmRunPLCProgram";
			this.cmRunPLCProgram2.Name = "cmRunPLCProgram2";
			// 
			// cmRunPLCSimulation1
			// 
			this.cmRunPLCSimulation1.Key = "cmRunPLCSimulation";
			this.cmRunPLCSimulation1.Name = "cmRunPLCSimulation1";
			// 
			// cmRunCommunication1
			// 
			this.cmRunCommunication1.Key = "cmRunCommunication";
			this.cmRunCommunication1.Name = "cmRunCommunication1";
			// 
			// cmStopPLCProgram2
			// 
			this.cmStopPLCProgram2.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
			this.cmStopPLCProgram2.Key = "cmStopPLCProgram";
			this.cmStopPLCProgram2.Name = "cmStopPLCProgram2";
			// 
			// Separator9
			// 
			this.Separator9.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
			this.Separator9.Key = "Separator";
			this.Separator9.Name = "Separator9";
			// 
			// cmRunTarget1
			// 
			this.cmRunTarget1.Key = "cmRunTarget";
			this.cmRunTarget1.Name = "cmRunTarget1";
			// 
			// cmConnectToDevice1
			// 
			this.cmConnectToDevice1.Key = "cmConnectToDevice";
			this.cmConnectToDevice1.Name = "cmConnectToDevice1";
			// 
			// Separator4
			// 
			this.Separator4.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
			this.Separator4.Key = "Separator";
			this.Separator4.Name = "Separator4";
			// 
			// cmOnlineStatus1
			// 
			this.cmOnlineStatus1.Key = "cmRunStatus";
			this.cmOnlineStatus1.Name = "cmOnlineStatus1";
			// 
			// cmAutomatIndication1
			// 
			this.cmAutomatIndication1.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
			this.cmAutomatIndication1.Key = "cmAutomatIndication";
			this.cmAutomatIndication1.Name = "cmAutomatIndication1";
			// 
			// cmStatistics1
			// 
			this.cmStatistics1.Key = "cmStatistics";
			this.cmStatistics1.Name = "cmStatistics1";
			// 
			// Separator11
			// 
			this.Separator11.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
			this.Separator11.Key = "Separator";
			this.Separator11.Name = "Separator11";
			// 
			// cmShowProjectPanel1
			// 
			this.cmShowProjectPanel1.Key = "cmShowProjectPanel";
			this.cmShowProjectPanel1.Name = "cmShowProjectPanel1";
			// 
			// cmFile
			// 
			this.cmFile.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            cmNew1,
            cmOpen1,
            cmOpenSolution1,
            Command1,
            Command2,
            Separator10,
            cmRecentSolutions1,
            Separator1,
            cmExit1});
			this.cmFile.Key = "cmFile";
			this.cmFile.Name = "cmFile";
			this.cmFile.Text = "File";
			// 
			// cmNew1
			// 
			this.cmNew1.Key = "cmNew";
			this.cmNew1.Name = "cmNew1";
			// 
			// cmOpen1
			// 
			this.cmOpen1.Key = "cmOpen";
			this.cmOpen1.Name = "cmOpen1";
			// 
			// cmOpenSolution1
			// 
			this.cmOpenSolution1.Key = "cmOpenSolution";
			this.cmOpenSolution1.Name = "cmOpenSolution1";
			// 
			// Command1
			// 
			this.Command1.Key = "cmSave";
			this.Command1.Name = "Command1";
			// 
			// Command2
			// 
			this.Command2.Key = "cmSaveAs";
			this.Command2.Name = "Command2";
			// 
			// Separator10
			// 
			this.Separator10.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
			this.Separator10.Key = "Separator";
			this.Separator10.Name = "Separator10";
			// 
			// cmRecentSolutions1
			// 
			this.cmRecentSolutions1.Key = "cmRecentSolutions";
			this.cmRecentSolutions1.Name = "cmRecentSolutions1";
			// 
			// Separator1
			// 
			this.Separator1.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
			this.Separator1.Key = "Separator";
			this.Separator1.MergeOrder = 99;
			this.Separator1.Name = "Separator1";
			// 
			// cmExit1
			// 
			this.cmExit1.Key = "cmExit";
			this.cmExit1.MergeOrder = 100;
			this.cmExit1.Name = "cmExit1";
			// 
			// cmNew
			// 
			this.cmNew.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            cmNewSolution1,
            cmNewProject1});
			this.cmNew.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
			this.cmNew.ImageIndex = 7;
			this.cmNew.Key = "cmNew";
			this.cmNew.Name = "cmNew";
			this.cmNew.Text = "New";
			// 
			// cmNewSolution1
			// 
			this.cmNewSolution1.Key = "cmNewSolution";
			this.cmNewSolution1.Name = "cmNewSolution1";
			// 
			// cmNewProject1
			// 
			this.cmNewProject1.Key = "cmNewProject";
			this.cmNewProject1.Name = "cmNewProject1";
			// 
			// cmNewSolution
			// 
			this.cmNewSolution.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
			this.cmNewSolution.ImageIndex = 7;
			this.cmNewSolution.Key = "cmNewSolution";
			this.cmNewSolution.Name = "cmNewSolution";
			this.cmNewSolution.Text = "Solution";
			// 
			// cmNewProject
			// 
			this.cmNewProject.Key = "cmNewProject";
			this.cmNewProject.Name = "cmNewProject";
			this.cmNewProject.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftN;
			this.cmNewProject.Text = "Project";
			this.cmNewProject.Visible = Janus.Windows.UI.InheritableBoolean.False;
			// 
			// cmOpen
			// 
			this.cmOpen.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            cmOpenProject1,
            cmOpenSolution2});
			this.cmOpen.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
			this.cmOpen.ImageIndex = 8;
			this.cmOpen.Key = "cmOpen";
			this.cmOpen.Name = "cmOpen";
			this.cmOpen.Text = "Open";
			// 
			// cmOpenProject1
			// 
			this.cmOpenProject1.Key = "cmOpenProject";
			this.cmOpenProject1.Name = "cmOpenProject1";
			// 
			// cmOpenSolution2
			// 
			this.cmOpenSolution2.Key = "cmOpenSolution";
			this.cmOpenSolution2.Name = "cmOpenSolution2";
			this.cmOpenSolution2.Text = "Solution";
			// 
			// cmOpenProject
			// 
			this.cmOpenProject.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
			this.cmOpenProject.ImageIndex = 8;
			this.cmOpenProject.Key = "cmOpenProject";
			this.cmOpenProject.Name = "cmOpenProject";
			this.cmOpenProject.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftO;
			this.cmOpenProject.Text = "Project";
			this.cmOpenProject.Visible = Janus.Windows.UI.InheritableBoolean.False;
			// 
			// cmExit
			// 
			this.cmExit.Key = "cmExit";
			this.cmExit.Name = "cmExit";
			this.cmExit.Shortcut = System.Windows.Forms.Shortcut.AltF4;
			this.cmExit.Text = "Exit";
			// 
			// cmSave
			// 
			this.cmSave.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
			this.cmSave.ImageIndex = 9;
			this.cmSave.Key = "cmSave";
			this.cmSave.Name = "cmSave";
			this.cmSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.cmSave.Text = "Save";
			// 
			// cmSaveAs
			// 
			this.cmSaveAs.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
			this.cmSaveAs.ImageIndex = 4;
			this.cmSaveAs.Key = "cmSaveAs";
			this.cmSaveAs.Name = "cmSaveAs";
			this.cmSaveAs.Text = "Save As (Copy solution)";
			this.cmSaveAs.Visible = Janus.Windows.UI.InheritableBoolean.True;
			// 
			// cmOpenSolution
			// 
			this.cmOpenSolution.ImageIndex = 3;
			this.cmOpenSolution.Key = "cmOpenSolution";
			this.cmOpenSolution.Name = "cmOpenSolution";
			this.cmOpenSolution.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.cmOpenSolution.Text = "Open solution";
			// 
			// cmLocalRun
			// 
			this.cmLocalRun.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            cmCompile1,
            Separator3});
			this.cmLocalRun.Key = "cmLocalRun";
			this.cmLocalRun.MergeOrder = 4;
			this.cmLocalRun.Name = "cmLocalRun";
			this.cmLocalRun.Text = "Local";
			// 
			// cmCompile1
			// 
			this.cmCompile1.Key = "cmCompile";
			this.cmCompile1.Name = "cmCompile1";
			// 
			// Separator3
			// 
			this.Separator3.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
			this.Separator3.Key = "Separator";
			this.Separator3.Name = "Separator3";
			// 
			// cmRemote
			// 
			this.cmRemote.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            cmConnectToDevice2,
            Separator12,
            cmRemoteConfiguration1,
            cmStartRemoteRefresh1,
            cmStopRemoteRefresh1,
            Separator14,
            cmUpload1,
            cmDownload1,
            Separator13,
            cmRemoteFileManager1});
			this.cmRemote.Key = "cmRemote";
			this.cmRemote.MergeOrder = 6;
			this.cmRemote.Name = "cmRemote";
			this.cmRemote.Text = "Remote";
			// 
			// cmConnectToDevice2
			// 
			this.cmConnectToDevice2.Key = "cmConnectToDevice";
			this.cmConnectToDevice2.Name = "cmConnectToDevice2";
			// 
			// Separator12
			// 
			this.Separator12.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
			this.Separator12.Key = "Separator";
			this.Separator12.Name = "Separator12";
			// 
			// cmRemoteConfiguration1
			// 
			this.cmRemoteConfiguration1.Key = "cmRemoteConfiguration";
			this.cmRemoteConfiguration1.Name = "cmRemoteConfiguration1";
			// 
			// cmStartRemoteRefresh1
			// 
			this.cmStartRemoteRefresh1.Key = "cmStartRemoteRefresh";
			this.cmStartRemoteRefresh1.Name = "cmStartRemoteRefresh1";
			// 
			// cmStopRemoteRefresh1
			// 
			this.cmStopRemoteRefresh1.Key = "cmStopRemoteRefresh";
			this.cmStopRemoteRefresh1.Name = "cmStopRemoteRefresh1";
			// 
			// Separator14
			// 
			this.Separator14.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
			this.Separator14.Key = "Separator";
			this.Separator14.MergeOrder = 5;
			this.Separator14.Name = "Separator14";
			// 
			// cmUpload1
			// 
			this.cmUpload1.Key = "cmUpload";
			this.cmUpload1.MergeOrder = 5;
			this.cmUpload1.Name = "cmUpload1";
			// 
			// cmDownload1
			// 
			this.cmDownload1.Key = "cmDownload";
			this.cmDownload1.MergeOrder = 5;
			this.cmDownload1.Name = "cmDownload1";
			// 
			// Separator13
			// 
			this.Separator13.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
			this.Separator13.Key = "Separator";
			this.Separator13.MergeOrder = 5;
			this.Separator13.Name = "Separator13";
			// 
			// cmRemoteFileManager1
			// 
			this.cmRemoteFileManager1.Key = "cmRemoteFileManager";
			this.cmRemoteFileManager1.MergeOrder = 5;
			this.cmRemoteFileManager1.Name = "cmRemoteFileManager1";
			// 
			// cmRemoteConfiguration
			// 
			this.cmRemoteConfiguration.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
			this.cmRemoteConfiguration.ImageIndex = 15;
			this.cmRemoteConfiguration.Key = "cmRemoteConfiguration";
			this.cmRemoteConfiguration.Name = "cmRemoteConfiguration";
			this.cmRemoteConfiguration.Text = "Configuration";
			// 
			// cmRemoteFileManager
			// 
			this.cmRemoteFileManager.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
			this.cmRemoteFileManager.ImageIndex = 16;
			this.cmRemoteFileManager.Key = "cmRemoteFileManager";
			this.cmRemoteFileManager.Name = "cmRemoteFileManager";
			this.cmRemoteFileManager.Text = "Remote file manager";
			// 
			// cmWindows
			// 
			this.cmWindows.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            cmToggleMDITabs1,
            cmWindowsResetDesktop1,
            cmMDIWindowsArrangement1,
            Separator2});
			this.cmWindows.CommandType = Janus.Windows.UI.CommandBars.CommandType.ContainerMenu;
			this.cmWindows.Key = "cmWindows";
			this.cmWindows.MergeOrder = 10;
			this.cmWindows.Name = "cmWindows";
			this.cmWindows.Text = "Windows";
			// 
			// cmToggleMDITabs1
			// 
			this.cmToggleMDITabs1.Key = "cmToggleMDITabs";
			this.cmToggleMDITabs1.Name = "cmToggleMDITabs1";
			// 
			// cmWindowsResetDesktop1
			// 
			this.cmWindowsResetDesktop1.Key = "cmWindowsResetDesktop";
			this.cmWindowsResetDesktop1.Name = "cmWindowsResetDesktop1";
			// 
			// cmMDIWindowsArrangement1
			// 
			this.cmMDIWindowsArrangement1.Key = "cmMDIWindowsArrangement";
			this.cmMDIWindowsArrangement1.Name = "cmMDIWindowsArrangement1";
			// 
			// Separator2
			// 
			this.Separator2.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
			this.Separator2.Key = "Separator";
			this.Separator2.Name = "Separator2";
			// 
			// cmMDIWindowsArrangement
			// 
			this.cmMDIWindowsArrangement.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            cmMDICascade1,
            cmMDITileVertical1,
            cmMDITileHorizontal1});
			this.cmMDIWindowsArrangement.Key = "cmMDIWindowsArrangement";
			this.cmMDIWindowsArrangement.Name = "cmMDIWindowsArrangement";
			this.cmMDIWindowsArrangement.Text = "Arrange windows";
			this.cmMDIWindowsArrangement.Visible = Janus.Windows.UI.InheritableBoolean.False;
			// 
			// cmMDICascade1
			// 
			this.cmMDICascade1.Key = "cmMDICascade";
			this.cmMDICascade1.Name = "cmMDICascade1";
			// 
			// cmMDITileVertical1
			// 
			this.cmMDITileVertical1.Key = "cmMDITileVertical";
			this.cmMDITileVertical1.Name = "cmMDITileVertical1";
			// 
			// cmMDITileHorizontal1
			// 
			this.cmMDITileHorizontal1.Key = "cmMDITileHorizontal";
			this.cmMDITileHorizontal1.Name = "cmMDITileHorizontal1";
			// 
			// cmMDICascade
			// 
			this.cmMDICascade.Key = "cmMDICascade";
			this.cmMDICascade.Name = "cmMDICascade";
			this.cmMDICascade.Text = "Cascade";
			// 
			// cmMDITileVertical
			// 
			this.cmMDITileVertical.Key = "cmMDITileVertical";
			this.cmMDITileVertical.Name = "cmMDITileVertical";
			this.cmMDITileVertical.Text = "Vertical tile";
			// 
			// cmMDITileHorizontal
			// 
			this.cmMDITileHorizontal.Key = "cmMDITileHorizontal";
			this.cmMDITileHorizontal.Name = "cmMDITileHorizontal";
			this.cmMDITileHorizontal.Text = "Horizontal tile";
			// 
			// cmRunPLCProgram
			// 
			this.cmRunPLCProgram.ImageIndex = 21;
			this.cmRunPLCProgram.Key = "cmRunPLCProgram";
			this.cmRunPLCProgram.Name = "cmRunPLCProgram";
			this.cmRunPLCProgram.Shortcut = System.Windows.Forms.Shortcut.F5;
			this.cmRunPLCProgram.Text = "Run";
			this.cmRunPLCProgram.ToolTipText = "Run PLC program";
			// 
			// cmRunPLCSimulation
			// 
			this.cmRunPLCSimulation.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
			this.cmRunPLCSimulation.ImageIndex = 22;
			this.cmRunPLCSimulation.Key = "cmRunPLCSimulation";
			this.cmRunPLCSimulation.Name = "cmRunPLCSimulation";
			this.cmRunPLCSimulation.Text = "Run evaluation only";
			this.cmRunPLCSimulation.ToolTipText = "Run evaluation only";
			// 
			// cmRunCommunication
			// 
			this.cmRunCommunication.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
			this.cmRunCommunication.ImageIndex = 23;
			this.cmRunCommunication.Key = "cmRunCommunication";
			this.cmRunCommunication.Name = "cmRunCommunication";
			this.cmRunCommunication.Text = "Run communication only";
			this.cmRunCommunication.ToolTipText = "Run communication only";
			// 
			// cmStopPLCProgram
			// 
			this.cmStopPLCProgram.ImageIndex = 26;
			this.cmStopPLCProgram.Key = "cmStopPLCProgram";
			this.cmStopPLCProgram.Name = "cmStopPLCProgram";
			this.cmStopPLCProgram.Shortcut = System.Windows.Forms.Shortcut.ShiftF5;
			this.cmStopPLCProgram.Text = "Stop";
			this.cmStopPLCProgram.ToolTipText = "Stop";
			// 
			// ilMainToolBarIcons
			// 
			this.ilMainToolBarIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilMainToolBarIcons.ImageStream")));
			this.ilMainToolBarIcons.TransparentColor = System.Drawing.Color.Magenta;
			this.ilMainToolBarIcons.Images.SetKeyName(0, "");
			this.ilMainToolBarIcons.Images.SetKeyName(1, "");
			this.ilMainToolBarIcons.Images.SetKeyName(2, "");
			this.ilMainToolBarIcons.Images.SetKeyName(3, "");
			this.ilMainToolBarIcons.Images.SetKeyName(4, "");
			this.ilMainToolBarIcons.Images.SetKeyName(5, "");
			this.ilMainToolBarIcons.Images.SetKeyName(6, "");
			this.ilMainToolBarIcons.Images.SetKeyName(7, "");
			this.ilMainToolBarIcons.Images.SetKeyName(8, "");
			this.ilMainToolBarIcons.Images.SetKeyName(9, "");
			this.ilMainToolBarIcons.Images.SetKeyName(10, "");
			this.ilMainToolBarIcons.Images.SetKeyName(11, "");
			this.ilMainToolBarIcons.Images.SetKeyName(12, "");
			this.ilMainToolBarIcons.Images.SetKeyName(13, "");
			this.ilMainToolBarIcons.Images.SetKeyName(14, "");
			this.ilMainToolBarIcons.Images.SetKeyName(15, "");
			this.ilMainToolBarIcons.Images.SetKeyName(16, "");
			this.ilMainToolBarIcons.Images.SetKeyName(17, "");
			this.ilMainToolBarIcons.Images.SetKeyName(18, "");
			this.ilMainToolBarIcons.Images.SetKeyName(19, "");
			this.ilMainToolBarIcons.Images.SetKeyName(20, "");
			this.ilMainToolBarIcons.Images.SetKeyName(21, "");
			this.ilMainToolBarIcons.Images.SetKeyName(22, "");
			this.ilMainToolBarIcons.Images.SetKeyName(23, "");
			this.ilMainToolBarIcons.Images.SetKeyName(24, "");
			this.ilMainToolBarIcons.Images.SetKeyName(25, "");
			this.ilMainToolBarIcons.Images.SetKeyName(26, "");
			this.ilMainToolBarIcons.Images.SetKeyName(27, "");
			// 
			// cmToggleMDITabs
			// 
			this.cmToggleMDITabs.Checked = Janus.Windows.UI.InheritableBoolean.True;
			this.cmToggleMDITabs.Key = "cmToggleMDITabs";
			this.cmToggleMDITabs.Name = "cmToggleMDITabs";
			this.cmToggleMDITabs.Text = "MDI tabs";
			// 
			// cmCompile
			// 
			this.cmCompile.ImageIndex = 0;
			this.cmCompile.Key = "cmCompile";
			this.cmCompile.Name = "cmCompile";
			this.cmCompile.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftB;
			this.cmCompile.Text = "Compile";
			this.cmCompile.ToolTipText = "Compile";
			// 
			// cmStatistics
			// 
			this.cmStatistics.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
			this.cmStatistics.CommandType = Janus.Windows.UI.CommandBars.CommandType.ControlPopup;
			this.cmStatistics.ControlWidth = 230;
			this.cmStatistics.ImageIndex = 27;
			this.cmStatistics.Key = "cmStatistics";
			this.cmStatistics.Name = "cmStatistics";
			this.cmStatistics.Text = "Statistics";
			this.cmStatistics.ToolTipText = "Statistics";
			// 
			// cmRunStatus
			// 
			this.cmRunStatus.CommandType = Janus.Windows.UI.CommandBars.CommandType.GroupHeader;
			this.cmRunStatus.Key = "cmRunStatus";
			this.cmRunStatus.Name = "cmRunStatus";
			this.cmRunStatus.Text = "Stopped";
			this.cmRunStatus.ToolTipText = "Run status";
			// 
			// cmRunTarget
			// 
			this.cmRunTarget.CommandType = Janus.Windows.UI.CommandBars.CommandType.ControlContainer;
			this.cmRunTarget.ControlWidth = 120;
			this.cmRunTarget.IsEditableControl = Janus.Windows.UI.InheritableBoolean.False;
			this.cmRunTarget.Key = "cmRunTarget";
			this.cmRunTarget.Name = "cmRunTarget";
			this.cmRunTarget.Text = "Target";
			this.cmRunTarget.ToolTipText = "Target";
			// 
			// cmConnectToDevice
			// 
			this.cmConnectToDevice.Enabled = Janus.Windows.UI.InheritableBoolean.False;
			this.cmConnectToDevice.ImageIndex = 5;
			this.cmConnectToDevice.Key = "cmConnectToDevice";
			this.cmConnectToDevice.Name = "cmConnectToDevice";
			this.cmConnectToDevice.Text = "Connect";
			this.cmConnectToDevice.ToolTipText = "Connect to device";
			// 
			// cmHelpGroup
			// 
			this.cmHelpGroup.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            cmHelpDynamic1,
            cmHelpContents1,
            cmHelpIndex1,
            cmHelpSerach1,
            Separator6,
            cmHelpAbout1,
            Separator15,
            cmReportBug1});
			this.cmHelpGroup.Key = "cmHelpGroup";
			this.cmHelpGroup.MergeOrder = 100;
			this.cmHelpGroup.Name = "cmHelpGroup";
			this.cmHelpGroup.Text = "Help";
			// 
			// cmHelpDynamic1
			// 
			this.cmHelpDynamic1.Key = "cmHelpDynamic";
			this.cmHelpDynamic1.Name = "cmHelpDynamic1";
			// 
			// cmHelpContents1
			// 
			this.cmHelpContents1.Key = "cmHelpContents";
			this.cmHelpContents1.Name = "cmHelpContents1";
			// 
			// cmHelpIndex1
			// 
			this.cmHelpIndex1.Key = "cmHelpIndex";
			this.cmHelpIndex1.Name = "cmHelpIndex1";
			// 
			// cmHelpSerach1
			// 
			this.cmHelpSerach1.Key = "cmHelpSerach";
			this.cmHelpSerach1.Name = "cmHelpSerach1";
			// 
			// Separator6
			// 
			this.Separator6.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
			this.Separator6.Key = "Separator";
			this.Separator6.Name = "Separator6";
			// 
			// cmHelpAbout1
			// 
			this.cmHelpAbout1.Key = "cmHelpAbout";
			this.cmHelpAbout1.Name = "cmHelpAbout1";
			// 
			// Separator15
			// 
			this.Separator15.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
			this.Separator15.Key = "Separator";
			this.Separator15.Name = "Separator15";
			// 
			// cmReportBug1
			// 
			this.cmReportBug1.Key = "cmReportBug";
			this.cmReportBug1.Name = "cmReportBug1";
			// 
			// cmHelpDynamic
			// 
			this.cmHelpDynamic.ImageIndex = 20;
			this.cmHelpDynamic.Key = "cmHelpDynamic";
			this.cmHelpDynamic.Name = "cmHelpDynamic";
			this.cmHelpDynamic.Shortcut = System.Windows.Forms.Shortcut.F1;
			this.cmHelpDynamic.Text = "Dynamic help";
			this.cmHelpDynamic.Visible = Janus.Windows.UI.InheritableBoolean.False;
			// 
			// cmHelpContents
			// 
			this.cmHelpContents.ImageIndex = 19;
			this.cmHelpContents.Key = "cmHelpContents";
			this.cmHelpContents.Name = "cmHelpContents";
			this.cmHelpContents.Shortcut = System.Windows.Forms.Shortcut.CtrlF1;
			this.cmHelpContents.Text = "Contents";
			// 
			// cmHelpIndex
			// 
			this.cmHelpIndex.ImageIndex = 18;
			this.cmHelpIndex.Key = "cmHelpIndex";
			this.cmHelpIndex.Name = "cmHelpIndex";
			this.cmHelpIndex.Shortcut = System.Windows.Forms.Shortcut.CtrlF2;
			this.cmHelpIndex.Text = "Index";
			// 
			// cmHelpSerach
			// 
			this.cmHelpSerach.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
			this.cmHelpSerach.ImageIndex = 17;
			this.cmHelpSerach.Key = "cmHelpSerach";
			this.cmHelpSerach.Name = "cmHelpSerach";
			this.cmHelpSerach.Shortcut = System.Windows.Forms.Shortcut.CtrlF3;
			this.cmHelpSerach.Text = "Search";
			// 
			// cmHelpAbout
			// 
			this.cmHelpAbout.Key = "cmHelpAbout";
			this.cmHelpAbout.Name = "cmHelpAbout";
			this.cmHelpAbout.Text = "About";
			// 
			// cmRecentSolutions
			// 
			this.cmRecentSolutions.Key = "cmRecentSolutions";
			this.cmRecentSolutions.Name = "cmRecentSolutions";
			this.cmRecentSolutions.Text = "Recent solutions";
			// 
			// cmWindowsResetDesktop
			// 
			this.cmWindowsResetDesktop.Key = "cmWindowsResetDesktop";
			this.cmWindowsResetDesktop.Name = "cmWindowsResetDesktop";
			this.cmWindowsResetDesktop.Shortcut = System.Windows.Forms.Shortcut.CtrlR;
			this.cmWindowsResetDesktop.Text = "Reset desktop";
			// 
			// cmAutomatIndication
			// 
			this.cmAutomatIndication.CommandType = Janus.Windows.UI.CommandBars.CommandType.GroupHeader;
			this.cmAutomatIndication.ImageIndex = 25;
			this.cmAutomatIndication.Key = "cmAutomatIndication";
			this.cmAutomatIndication.Name = "cmAutomatIndication";
			this.cmAutomatIndication.Text = "Automat";
			this.cmAutomatIndication.ToolTipText = "Manual mode indication";
			// 
			// cmShowProjectPanel
			// 
			this.cmShowProjectPanel.Checked = Janus.Windows.UI.InheritableBoolean.False;
			this.cmShowProjectPanel.Key = "cmShowProjectPanel";
			this.cmShowProjectPanel.Name = "cmShowProjectPanel";
			this.cmShowProjectPanel.Text = "Show project panel";
			this.cmShowProjectPanel.ToolTipText = "Show project panel";
			// 
			// cmRun
			// 
			this.cmRun.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            cmRunPLCProgram1,
            cmRunPLCSimulation2,
            cmRunCommunication2,
            cmStopPLCProgram1});
			this.cmRun.Key = "cmRun";
			this.cmRun.Name = "cmRun";
			this.cmRun.Text = "Run";
			// 
			// cmRunPLCProgram1
			// 
			this.cmRunPLCProgram1.Key = "cmRunPLCProgram";
			this.cmRunPLCProgram1.Name = "cmRunPLCProgram1";
			// 
			// cmRunPLCSimulation2
			// 
			this.cmRunPLCSimulation2.Key = "cmRunPLCSimulation";
			this.cmRunPLCSimulation2.Name = "cmRunPLCSimulation2";
			// 
			// cmRunCommunication2
			// 
			this.cmRunCommunication2.Key = "cmRunCommunication";
			this.cmRunCommunication2.Name = "cmRunCommunication2";
			// 
			// cmStopPLCProgram1
			// 
			this.cmStopPLCProgram1.Key = "cmStopPLCProgram";
			this.cmStopPLCProgram1.Name = "cmStopPLCProgram1";
			// 
			// cmSendValuesToAlvoTix
			// 
			this.cmSendValuesToAlvoTix.Key = "cmSendValuesToAlvoTix";
			this.cmSendValuesToAlvoTix.Name = "cmSendValuesToAlvoTix";
			this.cmSendValuesToAlvoTix.Text = "Send data to AlvoTix";
			// 
			// cmRetrieveValuesFromAlvoTix
			// 
			this.cmRetrieveValuesFromAlvoTix.Key = "cmRetrieveValuesFromAlvoTix";
			this.cmRetrieveValuesFromAlvoTix.Name = "cmRetrieveValuesFromAlvoTix";
			this.cmRetrieveValuesFromAlvoTix.Text = "Retrieve values from AlvoTix";
			// 
			// cmStartRemoteRefresh
			// 
			this.cmStartRemoteRefresh.Key = "cmStartRemoteRefresh";
			this.cmStartRemoteRefresh.Name = "cmStartRemoteRefresh";
			this.cmStartRemoteRefresh.Text = "Start remote refresh";
			// 
			// cmStopRemoteRefresh
			// 
			this.cmStopRemoteRefresh.Key = "cmStopRemoteRefresh";
			this.cmStopRemoteRefresh.Name = "cmStopRemoteRefresh";
			this.cmStopRemoteRefresh.Text = "Stop remote refresh";
			// 
			// cmUpload
			// 
			this.cmUpload.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            cmSendValuesToAlvoTix1,
            cmUploadProject1,
            cmUploadConfiguration1});
			this.cmUpload.Key = "cmUpload";
			this.cmUpload.Name = "cmUpload";
			this.cmUpload.Text = "Upload (data to AlvoTix)";
			// 
			// cmSendValuesToAlvoTix1
			// 
			this.cmSendValuesToAlvoTix1.Key = "cmSendValuesToAlvoTix";
			this.cmSendValuesToAlvoTix1.Name = "cmSendValuesToAlvoTix1";
			// 
			// cmUploadProject1
			// 
			this.cmUploadProject1.Key = "cmUploadProject";
			this.cmUploadProject1.Name = "cmUploadProject1";
			// 
			// cmUploadConfiguration1
			// 
			this.cmUploadConfiguration1.Key = "cmUploadConfiguration";
			this.cmUploadConfiguration1.Name = "cmUploadConfiguration1";
			// 
			// cmDownload
			// 
			this.cmDownload.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            cmRetrieveValuesFromAlvoTix1,
            cmDownloadProject1,
            cmDownloadConfiguration1});
			this.cmDownload.Key = "cmDownload";
			this.cmDownload.Name = "cmDownload";
			this.cmDownload.Text = "Download (data from AlvoTix)";
			// 
			// cmRetrieveValuesFromAlvoTix1
			// 
			this.cmRetrieveValuesFromAlvoTix1.Key = "cmRetrieveValuesFromAlvoTix";
			this.cmRetrieveValuesFromAlvoTix1.Name = "cmRetrieveValuesFromAlvoTix1";
			// 
			// cmDownloadProject1
			// 
			this.cmDownloadProject1.Key = "cmDownloadProject";
			this.cmDownloadProject1.Name = "cmDownloadProject1";
			// 
			// cmDownloadConfiguration1
			// 
			this.cmDownloadConfiguration1.Key = "cmDownloadConfiguration";
			this.cmDownloadConfiguration1.Name = "cmDownloadConfiguration1";
			// 
			// cmUploadProject
			// 
			this.cmUploadProject.Key = "cmUploadProject";
			this.cmUploadProject.Name = "cmUploadProject";
			this.cmUploadProject.Text = "Upload project to AlvoTix (PC -> AlvoTix)";
			// 
			// cmDownloadProject
			// 
			this.cmDownloadProject.Key = "cmDownloadProject";
			this.cmDownloadProject.Name = "cmDownloadProject";
			this.cmDownloadProject.Text = "Download project from AlvoTix (PC <- AlvoTix)";
			// 
			// cmUploadConfiguration
			// 
			this.cmUploadConfiguration.Key = "cmUploadConfiguration";
			this.cmUploadConfiguration.Name = "cmUploadConfiguration";
			this.cmUploadConfiguration.Text = "Upload configuration to AlvoTix (PC -> AlvoTix)";
			// 
			// cmDownloadConfiguration
			// 
			this.cmDownloadConfiguration.Key = "cmDownloadConfiguration";
			this.cmDownloadConfiguration.Name = "cmDownloadConfiguration";
			this.cmDownloadConfiguration.Text = "Download configuration (PC <- AlvoTix)";
			// 
			// cmTools
			// 
			this.cmTools.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            cmOptions1});
			this.cmTools.Key = "cmTools";
			this.cmTools.Name = "cmTools";
			this.cmTools.Text = "Tools";
			// 
			// cmOptions1
			// 
			this.cmOptions1.Key = "cmOptions";
			this.cmOptions1.Name = "cmOptions1";
			// 
			// cmOptions
			// 
			this.cmOptions.Key = "cmOptions";
			this.cmOptions.Name = "cmOptions";
			this.cmOptions.Text = "Options";
			// 
			// cmReportBug
			// 
			this.cmReportBug.Key = "cmReportBug";
			this.cmReportBug.Name = "cmReportBug";
			this.cmReportBug.Text = "Report bug ...";
			// 
			// LeftRebar1
			// 
			this.LeftRebar1.CommandManager = this.uiCommandManager;
			this.LeftRebar1.Dock = System.Windows.Forms.DockStyle.Left;
			this.LeftRebar1.Location = new System.Drawing.Point(0, 0);
			this.LeftRebar1.Name = "LeftRebar1";
			this.LeftRebar1.Size = new System.Drawing.Size(0, 0);
			// 
			// RightRebar1
			// 
			this.RightRebar1.CommandManager = this.uiCommandManager;
			this.RightRebar1.Dock = System.Windows.Forms.DockStyle.Right;
			this.RightRebar1.Location = new System.Drawing.Point(0, 0);
			this.RightRebar1.Name = "RightRebar1";
			this.RightRebar1.Size = new System.Drawing.Size(0, 0);
			// 
			// TopRebar1
			// 
			this.TopRebar1.CommandBars.AddRange(new Janus.Windows.UI.CommandBars.UICommandBar[] {
            this.uiMainMenu,
            this.uiMainToolBar});
			this.TopRebar1.CommandManager = this.uiCommandManager;
			this.TopRebar1.Controls.Add(this.uiMainMenu);
			this.TopRebar1.Controls.Add(this.uiMainToolBar);
			this.TopRebar1.Dock = System.Windows.Forms.DockStyle.Top;
			this.TopRebar1.Location = new System.Drawing.Point(0, 0);
			this.TopRebar1.Name = "TopRebar1";
			this.TopRebar1.Size = new System.Drawing.Size(680, 54);
			// 
			// pnStatistics
			// 
			this.pnStatistics.Controls.Add(this.label2);
			this.pnStatistics.Controls.Add(this.lbDeviceUptime);
			this.pnStatistics.Controls.Add(this.label5);
			this.pnStatistics.Controls.Add(this.lbLastCycleDuration);
			this.pnStatistics.Controls.Add(this.label1);
			this.pnStatistics.Location = new System.Drawing.Point(304, 160);
			this.pnStatistics.Name = "pnStatistics";
			this.pnStatistics.Size = new System.Drawing.Size(264, 48);
			this.pnStatistics.TabIndex = 7;
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(240, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(20, 13);
			this.label2.TabIndex = 6;
			this.label2.Text = "ms";
			// 
			// lbDeviceUptime
			// 
			this.lbDeviceUptime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lbDeviceUptime.Location = new System.Drawing.Point(120, 24);
			this.lbDeviceUptime.Name = "lbDeviceUptime";
			this.lbDeviceUptime.Size = new System.Drawing.Size(120, 16);
			this.lbDeviceUptime.TabIndex = 5;
			this.lbDeviceUptime.Text = "---";
			this.lbDeviceUptime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(8, 24);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(75, 13);
			this.label5.TabIndex = 4;
			this.label5.Text = "Device uptime";
			// 
			// lbLastCycleDuration
			// 
			this.lbLastCycleDuration.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lbLastCycleDuration.Location = new System.Drawing.Point(120, 8);
			this.lbLastCycleDuration.Name = "lbLastCycleDuration";
			this.lbLastCycleDuration.Size = new System.Drawing.Size(120, 16);
			this.lbLastCycleDuration.TabIndex = 1;
			this.lbLastCycleDuration.Text = "---";
			this.lbLastCycleDuration.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Last cycle duration";
			// 
			// uiMainPanelManager
			// 
			this.uiMainPanelManager.BackColorGradientAutoHideStrip = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(245)))), ((int)(((byte)(243)))));
			this.uiMainPanelManager.ContainerControl = this;
			this.uiMainPanelManager.TabbedMdi = true;
			// 
			// uiPanelGroup1
			// 
			this.uiPanelGroup1.Id = new System.Guid("179c264d-b6fe-4792-9557-2206c52c8e15");
			this.uiProjectPanel.Id = new System.Guid("f74fe82e-966c-482b-b48f-0e946aaac337");
			this.uiPanelGroup1.Panels.Add(this.uiProjectPanel);
			this.uiFUPLAPanel.Id = new System.Guid("a12af18f-2bc2-447c-be81-05d65549d03e");
			this.uiPanelGroup1.Panels.Add(this.uiFUPLAPanel);
			this.uiMainPanelManager.Panels.Add(this.uiPanelGroup1);
			this.uiCompilerOutputPanel.Id = new System.Guid("7425b9ab-5a2d-4038-bdde-d9640e7a0d67");
			this.uiMainPanelManager.Panels.Add(this.uiCompilerOutputPanel);
			this.uiMainPanelManager.BeginPanelInfo();
			this.uiMainPanelManager.AddDockPanelInfo(new System.Guid("179c264d-b6fe-4792-9557-2206c52c8e15"), Janus.Windows.UI.Dock.PanelGroupStyle.TabGroup, Janus.Windows.UI.Dock.PanelDockStyle.Left, false, new System.Drawing.Size(204, 490), true);
			this.uiMainPanelManager.AddDockPanelInfo(new System.Guid("f74fe82e-966c-482b-b48f-0e946aaac337"), new System.Guid("179c264d-b6fe-4792-9557-2206c52c8e15"), 140, true);
			this.uiMainPanelManager.AddDockPanelInfo(new System.Guid("a12af18f-2bc2-447c-be81-05d65549d03e"), new System.Guid("179c264d-b6fe-4792-9557-2206c52c8e15"), 369, true);
			this.uiMainPanelManager.AddDockPanelInfo(new System.Guid("7425b9ab-5a2d-4038-bdde-d9640e7a0d67"), Janus.Windows.UI.Dock.PanelDockStyle.Bottom, new System.Drawing.Size(470, 168), true);
			this.uiMainPanelManager.AddFloatingPanelInfo(new System.Guid("a12af18f-2bc2-447c-be81-05d65549d03e"), new System.Drawing.Point(449, 242), new System.Drawing.Size(188, 188), false);
			this.uiMainPanelManager.AddFloatingPanelInfo(new System.Guid("f74fe82e-966c-482b-b48f-0e946aaac337"), new System.Drawing.Point(-1, -1), new System.Drawing.Size(-1, -1), false);
			this.uiMainPanelManager.AddFloatingPanelInfo(new System.Guid("7425b9ab-5a2d-4038-bdde-d9640e7a0d67"), new System.Drawing.Point(-1, -1), new System.Drawing.Size(-1, -1), false);
			this.uiMainPanelManager.EndPanelInfo();
			// 
			// uiPanelGroup1
			// 
			this.uiPanelGroup1.Location = new System.Drawing.Point(3, 57);
			this.uiPanelGroup1.Name = "uiPanelGroup1";
			this.uiPanelGroup1.Size = new System.Drawing.Size(204, 490);
			this.uiPanelGroup1.TabIndex = 11;
			// 
			// uiProjectPanel
			// 
			this.uiProjectPanel.InnerContainer = this.uiProjectPanelContainer;
			this.uiProjectPanel.Location = new System.Drawing.Point(0, 0);
			this.uiProjectPanel.Name = "uiProjectPanel";
			this.uiProjectPanel.Size = new System.Drawing.Size(200, 134);
			this.uiProjectPanel.TabIndex = 4;
			this.uiProjectPanel.Text = "Solution";
			// 
			// uiProjectPanelContainer
			// 
			this.uiProjectPanelContainer.Controls.Add(this.tvSolution);
			this.uiProjectPanelContainer.Location = new System.Drawing.Point(1, 23);
			this.uiProjectPanelContainer.Name = "uiProjectPanelContainer";
			this.uiProjectPanelContainer.Size = new System.Drawing.Size(198, 110);
			this.uiProjectPanelContainer.TabIndex = 0;
			// 
			// tvSolution
			// 
			this.tvSolution.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvSolution.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Bold))), System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.tvSolution.FullRowSelect = true;
			this.tvSolution.ImageIndex = 0;
			this.tvSolution.ImageList = this.ilSolutionView;
			this.tvSolution.Location = new System.Drawing.Point(0, 0);
			this.tvSolution.Name = "tvSolution";
			this.tvSolution.SelectedImageIndex = 0;
			this.tvSolution.Size = new System.Drawing.Size(198, 110);
			this.tvSolution.TabIndex = 1;
			this.tvSolution.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvSolution_AfterLabelEdit);
			this.tvSolution.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tvSolution_MouseUp);
			this.tvSolution.DoubleClick += new System.EventHandler(this.tvProject_DoubleClick);
			this.tvSolution.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.tvSolution_HelpRequested);
			// 
			// ilSolutionView
			// 
			this.ilSolutionView.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilSolutionView.ImageStream")));
			this.ilSolutionView.TransparentColor = System.Drawing.Color.Magenta;
			this.ilSolutionView.Images.SetKeyName(0, "ide_solution.bmp");
			this.ilSolutionView.Images.SetKeyName(1, "ide_project.bmp");
			this.ilSolutionView.Images.SetKeyName(2, "ide_hwconfig.bmp");
			this.ilSolutionView.Images.SetKeyName(3, "ide_fupla.bmp");
			this.ilSolutionView.Images.SetKeyName(4, "ide_variables.bmp");
			this.ilSolutionView.Images.SetKeyName(5, "ide_alarms.bmp");
			// 
			// uiFUPLAPanel
			// 
			this.uiFUPLAPanel.FloatingLocation = new System.Drawing.Point(449, 242);
			this.uiFUPLAPanel.FloatingSize = new System.Drawing.Size(188, 188);
			this.uiFUPLAPanel.InnerContainer = this.uiFUPLAPanelContainer;
			this.uiFUPLAPanel.Location = new System.Drawing.Point(0, 138);
			this.uiFUPLAPanel.Name = "uiFUPLAPanel";
			this.uiFUPLAPanel.Size = new System.Drawing.Size(200, 352);
			this.uiFUPLAPanel.TabIndex = 4;
			this.uiFUPLAPanel.Text = "Function blocks";
			// 
			// uiFUPLAPanelContainer
			// 
			this.uiFUPLAPanelContainer.Controls.Add(this.tvFBDBoxes);
			this.uiFUPLAPanelContainer.Location = new System.Drawing.Point(1, 23);
			this.uiFUPLAPanelContainer.Name = "uiFUPLAPanelContainer";
			this.uiFUPLAPanelContainer.Size = new System.Drawing.Size(198, 328);
			this.uiFUPLAPanelContainer.TabIndex = 0;
			// 
			// tvFBDBoxes
			// 
			this.uiFBDCommandManager.SetContextMenu(this.tvFBDBoxes, this.FBDTreeContextMenu);
			this.tvFBDBoxes.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvFBDBoxes.ImageIndex = 0;
			this.tvFBDBoxes.ImageList = this.ilFBDBoxes;
			this.tvFBDBoxes.Location = new System.Drawing.Point(0, 0);
			this.tvFBDBoxes.Name = "tvFBDBoxes";
			this.tvFBDBoxes.SelectedImageIndex = 0;
			this.tvFBDBoxes.ShowNodeToolTips = true;
			this.tvFBDBoxes.Size = new System.Drawing.Size(198, 328);
			this.tvFBDBoxes.TabIndex = 2;
			this.tvFBDBoxes.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.tvFBDBoxes_HelpRequested);
			// 
			// ilFBDBoxes
			// 
			this.ilFBDBoxes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilFBDBoxes.ImageStream")));
			this.ilFBDBoxes.TransparentColor = System.Drawing.Color.Transparent;
			this.ilFBDBoxes.Images.SetKeyName(0, "");
			// 
			// uiCompilerOutputPanel
			// 
			this.uiCompilerOutputPanel.InnerContainer = this.uiCompilerOutputPanelContainer;
			this.uiCompilerOutputPanel.Location = new System.Drawing.Point(207, 379);
			this.uiCompilerOutputPanel.Name = "uiCompilerOutputPanel";
			this.uiCompilerOutputPanel.Size = new System.Drawing.Size(470, 168);
			this.uiCompilerOutputPanel.TabIndex = 4;
			this.uiCompilerOutputPanel.Text = "Compiler output panel";
			// 
			// uiCompilerOutputPanelContainer
			// 
			this.uiCompilerOutputPanelContainer.Controls.Add(this.lvCompilerOutput);
			this.uiCompilerOutputPanelContainer.Location = new System.Drawing.Point(1, 27);
			this.uiCompilerOutputPanelContainer.Name = "uiCompilerOutputPanelContainer";
			this.uiCompilerOutputPanelContainer.Size = new System.Drawing.Size(468, 140);
			this.uiCompilerOutputPanelContainer.TabIndex = 0;
			// 
			// lvCompilerOutput
			// 
			this.lvCompilerOutput.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colErrorID,
            this.colMessage,
            this.colNode,
            this.colSchema});
			this.lvCompilerOutput.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvCompilerOutput.FullRowSelect = true;
			this.lvCompilerOutput.GridLines = true;
			this.lvCompilerOutput.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvCompilerOutput.HideSelection = false;
			this.lvCompilerOutput.Location = new System.Drawing.Point(0, 0);
			this.lvCompilerOutput.Name = "lvCompilerOutput";
			this.lvCompilerOutput.Size = new System.Drawing.Size(468, 140);
			this.lvCompilerOutput.TabIndex = 7;
			this.lvCompilerOutput.UseCompatibleStateImageBehavior = false;
			this.lvCompilerOutput.View = System.Windows.Forms.View.Details;
			this.lvCompilerOutput.DoubleClick += new System.EventHandler(this.lvCompilerOutput_DoubleClick);
			// 
			// colErrorID
			// 
			this.colErrorID.Text = "Error";
			this.colErrorID.Width = 50;
			// 
			// colMessage
			// 
			this.colMessage.Text = "Message";
			this.colMessage.Width = 350;
			// 
			// colNode
			// 
			this.colNode.Text = "Node";
			this.colNode.Width = 100;
			// 
			// colSchema
			// 
			this.colSchema.Text = "Schema";
			this.colSchema.Width = 90;
			// 
			// dgSave
			// 
			this.dgSave.DefaultExt = "splcsln";
			this.dgSave.RestoreDirectory = true;
			// 
			// dgOpen
			// 
			this.dgOpen.DefaultExt = "splcsln";
			this.dgOpen.RestoreDirectory = true;
			// 
			// tmRefresh
			// 
			this.tmRefresh.Enabled = true;
			this.tmRefresh.Interval = 1000;
			this.tmRefresh.Tick += new System.EventHandler(this.tmRefresh_Tick);
			// 
			// cmbRunTarget
			// 
			this.cmbRunTarget.ComboStyle = Janus.Windows.EditControls.ComboStyle.DropDownList;
			uiComboBoxItem5.FormatStyle.Alpha = 0;
			uiComboBoxItem5.IsSeparator = false;
			uiComboBoxItem5.Text = "Local mode";
			uiComboBoxItem6.FormatStyle.Alpha = 0;
			uiComboBoxItem6.IsSeparator = false;
			uiComboBoxItem6.Text = "Remote connection";
			this.cmbRunTarget.Items.AddRange(new Janus.Windows.EditControls.UIComboBoxItem[] {
            uiComboBoxItem5,
            uiComboBoxItem6});
			this.cmbRunTarget.Location = new System.Drawing.Point(256, 112);
			this.cmbRunTarget.Name = "cmbRunTarget";
			this.cmbRunTarget.Size = new System.Drawing.Size(176, 20);
			this.cmbRunTarget.TabIndex = 9;
			this.cmbRunTarget.TabStop = false;
			this.cmbRunTarget.VisualStyle = Janus.Windows.UI.VisualStyle.Office2007;
			this.cmbRunTarget.SelectedIndexChanged += new System.EventHandler(this.cmbRunTarget_SelectedIndexChanged);
			// 
			// cmdExpand1
			// 
			this.cmdExpand1.Key = "cmdExpand";
			this.cmdExpand1.Name = "cmdExpand1";
			// 
			// cmdExpandAll1
			// 
			this.cmdExpandAll1.Key = "cmdExpandAll";
			this.cmdExpandAll1.Name = "cmdExpandAll1";
			// 
			// Separator7
			// 
			this.Separator7.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
			this.Separator7.Key = "Separator";
			this.Separator7.Name = "Separator7";
			// 
			// cmdExpand
			// 
			this.cmdExpand.Key = "cmdExpand";
			this.cmdExpand.Name = "cmdExpand";
			this.cmdExpand.Text = "Expand";
			// 
			// cmdExpandAll
			// 
			this.cmdExpandAll.Key = "cmdExpandAll";
			this.cmdExpandAll.Name = "cmdExpandAll";
			this.cmdExpandAll.Text = "Expand all";
			// 
			// uiFBDCommandManager
			// 
			this.uiFBDCommandManager.AllowMerge = false;
			this.uiFBDCommandManager.BottomRebar = this.BottomRebar2;
			this.uiFBDCommandManager.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmdExpand2,
            this.cmdExpandAll2,
            this.cmdCollapse,
            this.cmdHelp});
			this.uiFBDCommandManager.ContainerControl = this;
			this.uiFBDCommandManager.ContextMenus.AddRange(new Janus.Windows.UI.CommandBars.UIContextMenu[] {
            this.FBDTreeContextMenu});
			this.uiFBDCommandManager.Id = new System.Guid("a9900789-b876-465e-b7a4-ec13f3276c66");
			this.uiFBDCommandManager.LeftRebar = this.LeftRebar2;
			this.uiFBDCommandManager.RightRebar = this.RightRebar2;
			this.uiFBDCommandManager.TopRebar = this.TopRebar2;
			this.uiFBDCommandManager.CommandClick += new Janus.Windows.UI.CommandBars.CommandEventHandler(this.uiFBDCommandManager_CommandClick);
			// 
			// FBDTreeContextMenu
			// 
			this.FBDTreeContextMenu.CommandManager = this.uiFBDCommandManager;
			this.FBDTreeContextMenu.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmdExpand3,
            this.cmdExpandAll3,
            this.cmdCollapse1,
            this.Separator8,
            this.cmdHelp1});
			this.FBDTreeContextMenu.Key = "cmFBDTreeContextMenu";
			// 
			// cmdExpand3
			// 
			this.cmdExpand3.Key = "cmdExpand";
			this.cmdExpand3.Name = "cmdExpand3";
			// 
			// cmdExpandAll3
			// 
			this.cmdExpandAll3.Key = "cmdExpandAll";
			this.cmdExpandAll3.Name = "cmdExpandAll3";
			// 
			// cmdCollapse1
			// 
			this.cmdCollapse1.Key = "cmdCollapse";
			this.cmdCollapse1.Name = "cmdCollapse1";
			// 
			// Separator8
			// 
			this.Separator8.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
			this.Separator8.Key = "Separator";
			this.Separator8.Name = "Separator8";
			// 
			// cmdHelp1
			// 
			this.cmdHelp1.Key = "cmdHelp";
			this.cmdHelp1.Name = "cmdHelp1";
			// 
			// BottomRebar2
			// 
			this.BottomRebar2.CommandManager = this.uiFBDCommandManager;
			this.BottomRebar2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.BottomRebar2.Location = new System.Drawing.Point(0, 0);
			this.BottomRebar2.Name = "BottomRebar2";
			this.BottomRebar2.Size = new System.Drawing.Size(0, 0);
			// 
			// cmdExpand2
			// 
			this.cmdExpand2.Key = "cmdExpand";
			this.cmdExpand2.Name = "cmdExpand2";
			this.cmdExpand2.Text = "Expand";
			// 
			// cmdExpandAll2
			// 
			this.cmdExpandAll2.Key = "cmdExpandAll";
			this.cmdExpandAll2.Name = "cmdExpandAll2";
			this.cmdExpandAll2.Text = "Expand all";
			// 
			// cmdCollapse
			// 
			this.cmdCollapse.Key = "cmdCollapse";
			this.cmdCollapse.Name = "cmdCollapse";
			this.cmdCollapse.Text = "Collapse";
			// 
			// cmdHelp
			// 
			this.cmdHelp.Key = "cmdHelp";
			this.cmdHelp.Name = "cmdHelp";
			this.cmdHelp.Text = "Help";
			// 
			// LeftRebar2
			// 
			this.LeftRebar2.CommandManager = this.uiFBDCommandManager;
			this.LeftRebar2.Dock = System.Windows.Forms.DockStyle.Left;
			this.LeftRebar2.Location = new System.Drawing.Point(0, 0);
			this.LeftRebar2.Name = "LeftRebar2";
			this.LeftRebar2.Size = new System.Drawing.Size(0, 0);
			// 
			// RightRebar2
			// 
			this.RightRebar2.CommandManager = this.uiFBDCommandManager;
			this.RightRebar2.Dock = System.Windows.Forms.DockStyle.Right;
			this.RightRebar2.Location = new System.Drawing.Point(0, 0);
			this.RightRebar2.Name = "RightRebar2";
			this.RightRebar2.Size = new System.Drawing.Size(0, 0);
			// 
			// TopRebar2
			// 
			this.TopRebar2.CommandManager = this.uiFBDCommandManager;
			this.TopRebar2.Dock = System.Windows.Forms.DockStyle.Top;
			this.TopRebar2.Location = new System.Drawing.Point(0, 0);
			this.TopRebar2.Name = "TopRebar2";
			this.TopRebar2.Size = new System.Drawing.Size(680, 0);
			// 
			// sbStatusBar
			// 
			this.sbStatusBar.Location = new System.Drawing.Point(0, 550);
			this.sbStatusBar.Name = "sbStatusBar";
			panel1.BorderColor = System.Drawing.Color.Empty;
			panel1.Key = "";
			panel1.ProgressBarValue = 0;
			this.sbStatusBar.Panels.AddRange(new Janus.Windows.UI.StatusBar.UIStatusBarPanel[] {
            panel1});
			this.sbStatusBar.PanelsBorderColor = System.Drawing.SystemColors.ControlDark;
			this.sbStatusBar.Size = new System.Drawing.Size(680, 23);
			this.sbStatusBar.TabIndex = 13;
			this.sbStatusBar.Visible = false;
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(680, 573);
			this.Controls.Add(this.cmbRunTarget);
			this.Controls.Add(this.pnStatistics);
			this.Controls.Add(this.uiCompilerOutputPanel);
			this.Controls.Add(this.uiPanelGroup1);
			this.Controls.Add(this.TopRebar1);
			this.Controls.Add(this.TopRebar2);
			this.Controls.Add(this.sbStatusBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.IsMdiContainer = true;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "JalmeDor AlvoTix";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Closed += new System.EventHandler(this.MainForm_Closed);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			((System.ComponentModel.ISupportInitialize)(this.uiCommandManager)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.BottomRebar1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.uiMainMenu)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.uiMainToolBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.LeftRebar1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.RightRebar1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.TopRebar1)).EndInit();
			this.TopRebar1.ResumeLayout(false);
			this.pnStatistics.ResumeLayout(false);
			this.pnStatistics.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.uiMainPanelManager)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.uiPanelGroup1)).EndInit();
			this.uiPanelGroup1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.uiProjectPanel)).EndInit();
			this.uiProjectPanel.ResumeLayout(false);
			this.uiProjectPanelContainer.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.uiFUPLAPanel)).EndInit();
			this.uiFUPLAPanel.ResumeLayout(false);
			this.uiFUPLAPanelContainer.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.uiCompilerOutputPanel)).EndInit();
			this.uiCompilerOutputPanel.ResumeLayout(false);
			this.uiCompilerOutputPanelContainer.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.uiFBDCommandManager)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.FBDTreeContextMenu)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.BottomRebar2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.LeftRebar2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.RightRebar2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.TopRebar2)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region FBD Creation

		/// <summary>
		/// Loads each plugin family from a fixed subfolder of the executable's folder, with one
		/// splash step per family: FBoxLibrary for blocks and block editors, Drivers, Channels,
		/// Editors for driver and channel editors, HWEditors for channel and device tools, and
		/// Platforms. All managers plus m_user_settings go into a new IDEAutomation, and a default
		/// solution with one project is created so GetCurrentProject returns a project from the
		/// start.
		/// </summary>
		private void CreateAutomationImplementation()
		{
			UpdateSplashText("Loading function blocks");

			string app_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			BoxPluginsManipulation box_plugins = new BoxPluginsManipulation(Path.Combine(app_path, "FBoxLibrary"));
			
			UpdateSplashText("Loading function block editors");
			BoxEditorManipulation box_editors = new BoxEditorManipulation(Path.Combine(app_path, "FBoxLibrary"));
						
			UpdateSplashText("Loading communication drivers");
			RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriversManager drivers =
				new RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriversManager(Path.Combine(app_path, "Drivers"));

			UpdateSplashText("Loading communication driver editors");			
			RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriverEditorsManager driver_editors =
				new RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriverEditorsManager(Path.Combine(app_path, "Editors"));
			
			UpdateSplashText("Loading communication channels");
			RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.ChannelsManager channels =
				new RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.ChannelsManager(Path.Combine(app_path, "Channels"));

			UpdateSplashText("Loading communication channel editors");
			RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.ChannelEditorsManager channel_editors =
                new RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.ChannelEditorsManager(Path.Combine(app_path, "Editors"));

			UpdateSplashText("Loading channel tools");
			RALROVO.AlvoTix.IDE.HWAccess.ChannelToolsManipulation channel_tools = 
				new RALROVO.AlvoTix.IDE.HWAccess.ChannelToolsManipulation(Path.Combine(app_path, "HWEditors"));
			UpdateSplashText("Loading device tools");
			RALROVO.AlvoTix.IDE.HWAccess.DeviceToolsManipulation device_tools = 
				new RALROVO.AlvoTix.IDE.HWAccess.DeviceToolsManipulation(Path.Combine(app_path, "HWEditors"));

			UpdateSplashText("Loading platforms");
			// Platforms receive CompileCurrentProject as their compile callback, so a platform
			// plugin can trigger the same compile path as the menu command.
			PlatformManipulation platforms = new PlatformManipulation(Path.Combine(app_path, "Platforms"),
				new CompileProjectDelegate(CompileCurrentProject));
			
			m_ide_automation = new IDEAutomation(this, box_plugins, box_editors, drivers,
				channels, null, driver_editors, channel_editors, channel_tools, device_tools, platforms, m_user_settings);

			InitializeSolutionAndProject();
		}

		/// <summary>
		/// Turns a relative path into root, separator and path, trimming separators at the joint so
		/// none are doubled; endWithSeparatorChar adds a trailing one. Example on Windows: root
		/// C:\Work\ and path sub\ give C:\Work\sub, or C:\Work\sub\ with the flag. A rooted path is
		/// returned unchanged.
		/// </summary>
		private string GetAbsolutePath(string path, string root, bool endWithSeparatorChar)
		{
			if (!Path.IsPathRooted(path))
				if (endWithSeparatorChar)
					return String.Format("{0}{1}{2}{3}", 
						root.TrimEnd(Path.DirectorySeparatorChar), 
						Path.DirectorySeparatorChar, 
						path.Trim(Path.DirectorySeparatorChar), 
						Path.DirectorySeparatorChar);
				else
					return String.Format("{0}{1}{2}", 
						root.TrimEnd(Path.DirectorySeparatorChar), 
						Path.DirectorySeparatorChar, 
						path.Trim(Path.DirectorySeparatorChar));
			
			return path;
		}

		/// <summary>
		/// Builds the unsaved default: solution NewSolution and project NewProject, both with empty
		/// paths, the project settings getting a fresh GUID and Guid.Empty. The empty FilePath is
		/// what later makes Save fall through to SaveAs.
		/// </summary>
		private void InitializeSolutionAndProject()
		{
			PLCProjectSolution sln = new PLCProjectSolution("NewSolution", "", m_ide_automation);

			m_ide_automation.Solution = sln;
			sln.OnSolutionRenamed += new SolutionRenamedDelegate(solution_OnSolutionRenamed);

			PLCProject prj;
			sln.AddProject(prj = new PLCProject("NewProject", "",
				new AlvoTixSettings(m_ide_automation.HWDrivers, m_ide_automation.HWChannels, m_ide_automation.BoxPlugins, Guid.NewGuid(), Guid.Empty), 
				m_ide_automation));

			// Project renames update the caption and reload the palette through
			// project_OnProjectRenamed.
			prj.OnProjectRenamed += new ProjectRenamedDelegate(project_OnProjectRenamed);			
		}

		#endregion

        #region Authentication
		/// <summary>
		/// Tries the serial HW key only when COM_NUM_HW_KEY parses to a port above 0 (a missing or
		/// non-numeric setting counts as 0), then a SW activation file if still unauthorized. Each
		/// failed attempt leaves its message on the splash for 3 seconds. Success fills
		/// LicenseInformation with type, number and comment.
		/// </summary>
		private void TryToAuthenticate()
		{
			bool ok = false;
			string return_lic_num = "0000-0000-0000-0000-0000";

            int _com_port = 0;
            try
            {
                _com_port = XmlConvert.ToInt32(ConfigurationSettings.AppSettings["COM_NUM_HW_KEY"]);
            }
            catch { }
            if (_com_port > 0)
            {
                UpdateSplashText("HW Authentication");
                ok = RALROVO.AlvoTix.Engine.HWAuthentication.CheckSerialHWKey(out return_lic_num, _com_port);
                if (ok)
                {
                    try
                    {
                        // The activation check takes the key without separators: characters 0-3,
                        // 5-8, 10-13, 15-18 and 20-23, so a key shaped AAAA-BBBB-CCCC-DDDD-EEEE
                        // becomes AAAABBBBCCCCDDDDEEEE. A shorter returned number makes Substring
                        // throw, which the catch turns into failure.
                        ok = RALROVO.AlvoTix.Licenses.Check.Activation.CheckForAlvoTixIDE(
                            return_lic_num.Substring(0, 4) + return_lic_num.Substring(5, 4) + return_lic_num.Substring(10, 4) + return_lic_num.Substring(15, 4) + return_lic_num.Substring(20, 4)
                            );
                    }
                    catch { ok = false; }
                }
                if (ok)
                {
                    MainForm.LicenseInformation.Authorized = ok;
                    MainForm.LicenseInformation.AuthorizationType = "HW Serial key";
                    MainForm.LicenseInformation.LicenseNumber = return_lic_num;
                    MainForm.LicenseInformation.Comment = "Successfull HW authorization.";
                }
                else
                {
                    UpdateSplashText("HW Authentication - unsuccessfull");
                    System.Threading.Thread.Sleep(3000);
                }
            }

            // The SW path runs when the HW key was not tried or failed, since Authorized is still
            // false from the constructor's defaults.
            if (!LicenseInformation.Authorized)
            {
                UpdateSplashText("SW Authentication");
                var activation = GetActivation();
                // Rejected when no file was loaded, the validity end lies before the current UTC
                // time, the product check fails or the MAC check fails; the null test comes first,
                // so the other checks never run on a missing activation.
                if (activation == null || activation.EndOfValidity < DateTime.UtcNow || !activation.CheckForAlvoTixIDE() || !activation.MACFits())
                {
                    UpdateSplashText("SW Authentication - unsuccessfull");
                    System.Threading.Thread.Sleep(3000);
                }
                else
                {
                    MainForm.LicenseInformation.Authorized = true;
                    UpdateSplashText("SW Authentication - successfull");

                    MainForm.LicenseInformation.AuthorizationType = "SW license activation";
                    MainForm.LicenseInformation.LicenseNumber = activation.LicenseNumber;
                    // The expiry is formatted with the invariant culture so the comment text does
                    // not depend on the user's regional settings.
                    MainForm.LicenseInformation.Comment = "Successfull SW authorization.\r\nExpiration date [UTC]: " + activation.EndOfValidity.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Reads the first *.licact file returned for the executable's folder; an empty match
        /// yields null, and any exception while listing, opening or parsing also yields null.
        /// </summary>
        private RALROVO.AlvoTix.Licenses.Check.Activation GetActivation()
        {
            try
            {
                var files = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "*.licact");
                if (files.Length > 0)
                    using (FileStream fs = new FileStream(files[0], FileMode.Open, FileAccess.Read))
                        return RALROVO.AlvoTix.Licenses.Check.Activation.LoadFromStream(fs);
            }
            catch { }
            return null;
        }
        #endregion

		#region solution event handling

		private void solution_OnSolutionRenamed(PLCProjectSolution solution)
		{	
			SetSolutionCaption(solution, true);
		}

		/// <summary>
		/// A project rename refreshes the caption and reloads the palette for that project's
		/// platform.
		/// </summary>
		private void project_OnProjectRenamed(PLCProject project)
		{
			SetSolutionCaption(m_ide_automation.Solution, true);

			PopulateFBDTree(project);
		}

		#endregion

		#region opening of an existing solution

		/// <summary>
		/// Restores the solution saved as last opened. If LoadFromXML throws, the assignment never
		/// happens and the default solution from CreateAutomationImplementation stays; the
		/// exception is swallowed and layout is always resumed. Rename handlers are attached to
		/// projects only when the loaded solution has any.
		/// </summary>
		private void TryToLoadSolution()
		{
			try
			{
				
				this.SuspendLayout();
				m_ide_automation.Solution = PLCProjectSolution.LoadFromXML(m_ide_automation, m_user_settings.RecentSettings.LastOpenedSolution.Path, this.uiMainPanelManager);
				m_ide_automation.Solution.OnSolutionRenamed += new SolutionRenamedDelegate(solution_OnSolutionRenamed);

				if (m_ide_automation.Solution.Count > 0)
				{
					SetSolutionCaption(m_ide_automation.Solution, true);
					// attache event handlers
					for (int i = 0; i < m_ide_automation.Solution.Count; i++)
						m_ide_automation.Solution[i].OnProjectRenamed += new ProjectRenamedDelegate(project_OnProjectRenamed);

				}
				
			}
			catch
			{
				// just in case the user settings are not valid
			}
			finally
			{
				this.ResumeLayout(true);
			}
			
		}

		#endregion

		#region Entry point

        /// <summary>
        /// Clones both thread cultures and copies the invariant decimal and group separators into
        /// them, so numbers format and parse with a dot and comma grouping whatever the regional
        /// setting, while other culture data stays. Clone gives writable copies whose number
        /// formats may be changed.
        /// </summary>
        [STAThread]
		static void Main(string[] args) 
		{
            System.Globalization.CultureInfo c1 = System.Threading.Thread.CurrentThread.CurrentUICulture.Clone() as System.Globalization.CultureInfo;
            System.Globalization.CultureInfo c2 = System.Threading.Thread.CurrentThread.CurrentCulture.Clone() as System.Globalization.CultureInfo;

            c1.NumberFormat.NumberDecimalSeparator = System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;
            c2.NumberFormat.NumberDecimalSeparator = System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;
            c1.NumberFormat.NumberGroupSeparator = System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NumberGroupSeparator;
            c2.NumberFormat.NumberGroupSeparator = System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NumberGroupSeparator;

            System.Threading.Thread.CurrentThread.CurrentUICulture = c1;
            System.Threading.Thread.CurrentThread.CurrentCulture = c2;

            // Unhandled exceptions on the UI thread go to Application_ThreadException, which shows
            // a message box for them.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
			
			Application.Run(new MainForm(args));
		}

		private void Exit()
		{
			Close();
		}

		private void NewProject()
		{
			MessageBox.Show("Not implemented");
		}

		/// <summary>
		/// Switches back to Local mode, index 0. The handler is called directly because setting
		/// SelectedIndex to the value it already has may raise no change event, yet the project's
		/// DebugTarget and the Connect command must still be reset.
		/// </summary>
		private void ResetRemoteTargets()
		{
			cmbRunTarget.SelectedIndex = 0;
			cmbRunTarget_SelectedIndexChanged(null, null);
		}

		/// <summary>
		/// Refused while the first project is running. After the dialog, MDI children are closed, a
		/// solution is created at folder plus separator plus name (C:\Work\ and Line1 give
		/// C:\Work\Line1) with one project, the chosen platform is applied, and the recent list,
		/// tree, run target and caption are updated.
		/// </summary>
		private void NewSolution()
		{
			if (InRunMode())
			{
				MessageBox.Show("You can't create a new solution while a PLC program is running. Stop it first or disconnect from a remote device.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
				return;
			}

			if (m_ide_automation != null)
			{
				using (DialogsForms.NewSolutionForm frm = new DialogsForms.NewSolutionForm(m_ide_automation))
				{
					if (frm.ShowDialog() == DialogResult.OK)
					{
                        try
                        {
                            Cursor = Cursors.WaitCursor;
                            foreach (Form child in MdiChildren)
                                child.Close();
                            string path = frm.tbSolutionPath.Text.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + frm.tbSolutionName.Text;
                            m_ide_automation.Solution = new PLCProjectSolution(frm.tbSolutionName.Text, path, m_ide_automation);
                            m_ide_automation.Solution.OnSolutionRenamed += new SolutionRenamedDelegate(solution_OnSolutionRenamed);

                            PLCProject prj;
                            m_ide_automation.Solution.AddProject(prj = new PLCProject(frm.tbProjectName.Text, "",
                                new AlvoTixSettings(m_ide_automation.HWDrivers, m_ide_automation.HWChannels, m_ide_automation.BoxPlugins, Guid.NewGuid(), Guid.Empty),
                                m_ide_automation));
                            prj.OnProjectRenamed += new ProjectRenamedDelegate(project_OnProjectRenamed);

                            // If no PlatformInfo is selected, the project keeps the platform GUID
                            // set by its AlvoTixSettings constructor.
                            var platform_info = frm.cmbPlatform.SelectedItem as PlatformInfo;
                            if (platform_info != null)
                                prj.PLCSettings.PlatformGUID = platform_info.PlatformExtension.Platform.GUID;
                            // This call also resets remote targets; LastCreatedSolutionPath stores
                            // the parent folder typed in the dialog, not the solution folder.
                            UpdateRecentSolutions(m_ide_automation.Solution.ComposeSolutionPath(), true);
                            m_ide_automation.UserSettings.RecentSettings.LastCreatedSolutionPath = frm.tbSolutionPath.Text;
                        }
                        finally
                        {
                            Cursor = Cursors.Arrow;
                        }
						// Save writes the new solution at once; FilePath is already non-empty, so
						// it goes straight to SaveToXML without the SaveAs prompt.
						Save();
						RefreshSolutionTreeView();
						ResetRemoteTargets();
						SetSolutionCaption(m_ide_automation.Solution, true);
					}
				}
			}
		}

		/// <summary>
		/// A non-null force_file_name opens that file directly (recent menu or command line); null
		/// shows the open dialog, and cancelling it skips loading but still refreshes the tree.
		/// Unsaved data is offered for saving first and Cancel aborts, as does a running program. A
		/// failed load falls back to a fresh default solution; only success enters the recent list.
		/// </summary>
		private void OpenSolution(string force_file_name)
		{
			try
			{
				if (SaveAndAskOnUnsavedData()) 
					return;

				if (InRunMode())
				{
					MessageBox.Show("You can't open a solution while a PLC program is running. Stop it first or disconnect from a remote device.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}

				string filename = force_file_name;
				if (filename == null)
				{
					this.dgOpen.Filter = "AlvoTix solution (*.splcsln)|*.splcsln";
					if (this.dgOpen.ShowDialog() == DialogResult.OK)
						filename = this.dgOpen.FileName;
				}

				if (filename != null)
				{
					PLCProjectSolution sln = null;
					try
					{
						Cursor = Cursors.WaitCursor;
						foreach (Form child in MdiChildren)
							child.Close();
						// Panels tagged History, VariableOccurences, PortMonitor or ReportPanel
						// are removed before the next solution and its layout are loaded.
						RemoveNonSystemPanels();

						sln = PLCProjectSolution.LoadFromXML(m_ide_automation, filename, this.uiMainPanelManager);

						if (sln != null)
						{
							m_ide_automation.Solution = sln;
							m_ide_automation.Solution.OnSolutionRenamed += new SolutionRenamedDelegate(solution_OnSolutionRenamed);

							if (m_ide_automation.Solution.Count > 0)
								SetSolutionCaption(m_ide_automation.Solution, true);
						}
						// The solution panel is reopened even when loading returned null.
						this.uiProjectPanel.Closed = false;
					}
					finally
					{
						Cursor = Cursors.Arrow;
					}

					if (sln == null)
					{
						MessageBox.Show("Bad file format or file not found. No data are loaded.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

						InitializeSolutionAndProject();
					}
					else
					{
						UpdateRecentSolutions(filename, true);
					}
				}
			}
			catch (IOException)
			{
				// Only IOException is turned into this message; other exceptions from loading
				// propagate, and the tree refresh below is then skipped.
				MessageBox.Show("Bad file format or file not found. No data are loaded.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
			}

			RefreshSolutionTreeView();
		}

		/// <summary>
		/// Adds the name to the recent list (second argument false), stores the current solution's
		/// composed path as the one to reopen at start-up, writes the settings file at once and
		/// rebuilds the menu; does nothing at all without loaded settings.
		/// </summary>
		private void UpdateRecentSolutions(string solution_name, bool reset_remote_targets)
		{
			if (m_user_settings != null)
			{
				m_user_settings.RecentSettings.LastOpenedSolutions.AddString(solution_name, false);
				m_user_settings.RecentSettings.LastOpenedSolution.Path = m_ide_automation.Solution.ComposeSolutionPath();
				SaveUserSettings();

				UpdateRecentSolutions();

				if (reset_remote_targets)
					ResetRemoteTargets();
			}
		}

		/// <summary>
		/// Both remote dialogs need a live connection, checked through the project's synchronizer;
		/// without it only the Not connected message appears.
		/// </summary>
		private void RemoteConfiguration(PLCProject project)
		{
			if (project == null || project.RemoteDeviceSynchronizer == null)
			{
				ShowNotConnectedMessage();
				return;
			}

			using (DialogsForms.RemoteConfigurationForm dlg = new DialogsForms.RemoteConfigurationForm(m_ide_automation, project))
			{
				dlg.ShowDialog();
			}
		}

		private void RemoteFileManager(PLCProject project)
		{
			if (project == null || project.RemoteDeviceSynchronizer == null)
			{
				ShowNotConnectedMessage();
				return;
			}

			using (DialogsForms.FileManagerForm dlg = new DialogsForms.FileManagerForm(project))
			{
				dlg.ShowDialog();
			}
		}

		/// <summary>
		/// Copies the solution into a chosen folder: FilePath becomes folder plus separator plus
		/// solution name (D:\Backup and Plant give D:\Backup\Plant), and SaveToXML runs with its
		/// first flag true, unlike Save. A never-saved solution skips the explanation prompt;
		/// cancelling the folder dialog changes nothing. Remote targets are not reset.
		/// </summary>
		private void SaveAs()
		{
			if (m_ide_automation.Solution == null)
				return;

			if (m_ide_automation.Solution.FilePath != null && m_ide_automation.Solution.FilePath != "")
			{
				if (MessageBox.Show("Save As (Copy solution) command allows you to make a copy of the solution.\r\nYou will be prompted to choose a directory where the solution will be copied.\r\n\r\nIf you just want to rename the solution or a project, choose the properties (right mouse click) and rename it.\r\n\r\nDo you want to continue with the Save As command?", "JalmeDor AlvoTix", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
					return;
			} 

			if (fbDialog.ShowDialog() == DialogResult.OK)
			{
				m_ide_automation.Solution.FilePath = fbDialog.SelectedPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + m_ide_automation.Solution.Name;
				m_ide_automation.Solution.SaveToXML(true, true, this.MdiChildren, this.uiMainPanelManager);
				UpdateRecentSolutions(m_ide_automation.Solution.ComposeSolutionPath(), false);
				if (m_ide_automation.Solution.Count > 0)
					SetSolutionCaption(m_ide_automation.Solution, true);
			}
		}
		
		/// <summary>
		/// An empty FilePath means the solution was never saved, so the user picks a folder through
		/// SaveAs; otherwise it is written in place. Only IOException is reported, and the arrow
		/// cursor is restored on every path, including SaveAs.
		/// </summary>
		private void Save()
		{
			if (m_ide_automation.Solution == null)
				return;

			try
			{
				if (m_ide_automation.Solution.FilePath == "")
					SaveAs();
				else
				{
					this.Cursor = Cursors.WaitCursor;
					m_ide_automation.Solution.SaveToXML(false, true, this.MdiChildren, this.uiMainPanelManager);
				}
			}
			catch (IOException exc)
			{
				MessageBox.Show("Can't save the solution: " + exc.Message);
			}
			finally
			{
				this.Cursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// Flips the check mark, then applies it: tabbed mode hides the Arrange windows submenu,
		/// non-tabbed mode shows it and cascades the open windows.
		/// </summary>
		private void ToggleMDITabs()
		{
			if (this.cmToggleMDITabs.Checked == Janus.Windows.UI.InheritableBoolean.True)
				this.cmToggleMDITabs.Checked = Janus.Windows.UI.InheritableBoolean.False;
			else
				this.cmToggleMDITabs.Checked = Janus.Windows.UI.InheritableBoolean.True;

			if (this.cmToggleMDITabs.Checked == Janus.Windows.UI.InheritableBoolean.True)
			{
				this.uiMainPanelManager.TabbedMdi = true;
				this.cmMDIWindowsArrangement.Visible = Janus.Windows.UI.InheritableBoolean.False;
			}
			else
			{
				this.uiMainPanelManager.TabbedMdi = false;
				this.cmMDIWindowsArrangement.Visible = Janus.Windows.UI.InheritableBoolean.True;
				LayoutMdi(MdiLayout.Cascade);
			}
		}

		/// <summary>
		/// All project-level commands act on the project at index 0; null is returned when
		/// automation or solution is missing, and callers treat it as no project.
		/// </summary>
		private PLCProject GetCurrentProject()
		{
			if (m_ide_automation == null || m_ide_automation.Solution == null)
				return null;
			return m_ide_automation.Solution[0];
		}

		/// <summary>
		/// Assigns only when the text differs, so the once-per-second refresh does not rewrite an
		/// unchanged toolbar label.
		/// </summary>
		private void UpdateStatus(string run_status)
		{
			if (this.cmRunStatus.Text != run_status)
				this.cmRunStatus.Text = run_status;
		}

		/// <summary>
		/// Same change-only rule for the run-target command's Enabled state.
		/// </summary>
		private void UpdateTarget(Janus.Windows.UI.InheritableBoolean run_target_visible)
		{
			if (this.cmRunTarget.Enabled != run_target_visible)
				this.cmRunTarget.Enabled = run_target_visible;
		}

		/// <summary>
		/// Run, run-communication, run-evaluation and compile are enabled or disabled together;
		/// Stop is left as it is.
		/// </summary>
		private void SetRunnableControls(Janus.Windows.UI.InheritableBoolean enable)
		{
			this.cmRunPLCProgram.Enabled = enable;
			this.cmRunCommunication.Enabled = enable;
			this.cmRunPLCSimulation.Enabled = enable;
			this.cmCompile.Enabled = enable;
		}

		/// <summary>
		/// Builds the run-status label from the device run-mode flags; a value with none of the
		/// four tested flags shows Stopped.
		/// </summary>
		private void UpdateRunningStatus(DataAccess.DeviceRunMode run_mode)
		{
			string run_status = "";

			if ((run_mode & DataAccess.DeviceRunMode.ShutDown) != 0)
				run_status += "ShutDown ";

			if ((run_mode & DataAccess.DeviceRunMode.FullRun) != 0)
				run_status += "FullRun ";

			if ((run_mode & DataAccess.DeviceRunMode.CommunicationRun) != 0)
				run_status = "CommRun ";

			if ((run_mode & DataAccess.DeviceRunMode.EvaluationRun) != 0)
				run_status = "EvalRun ";

			if (run_status == "")
				run_status = "Stopped";
			UpdateStatus(run_status);
		}

		private bool InRunMode()
		{
			PLCProject project = this.GetCurrentProject();

			if (project != null && project.InRunMode())
				return true;

			return false;
		}

		/// <summary>
		/// In remote mode the target selector is locked while connected. Stopped: run controls on,
		/// selector unlocked unless a remote connection exists. Running: run controls and selector
		/// locked, status read from the remote device or, locally, from the local device
		/// configuration, so a local Run needs DebugDevice set. A remote run without connection
		/// leaves the status label unchanged.
		/// </summary>
		private void UpdateIndicators(PLCProject project)
		{
			bool in_remote_mode = (project.DebugTarget == DebugTarget.Remote);
			bool connected = (project.RemoteDeviceSynchronizer != null);

			if (in_remote_mode)
			{
				// disable run target and stop button if there is a remote connection
				if (connected)
					UpdateTarget(Janus.Windows.UI.InheritableBoolean.False);
				else
					UpdateTarget(Janus.Windows.UI.InheritableBoolean.True);
			}

			switch (project.DebugMode)
			{
				case DebugMode.Stop:
					SetRunnableControls(Janus.Windows.UI.InheritableBoolean.True);
					UpdateStatus("Stopped");
					if (!in_remote_mode || !connected)
						this.UpdateTarget(Janus.Windows.UI.InheritableBoolean.True);
					break;
				case DebugMode.Run:
					SetRunnableControls(Janus.Windows.UI.InheritableBoolean.False);
					if (in_remote_mode)
					{
						if (connected)
							UpdateRunningStatus(project.RemoteDeviceSynchronizer.RunMode);
					}
					else
						UpdateRunningStatus(project.DebugDevice.AlvoTixDeviceConfiguration.RunMode);
					UpdateTarget(Janus.Windows.UI.InheritableBoolean.False);
					break;

			}		
		}

		/// <summary>
		/// Passes true to SetEditMode on the FUPLA editors when the project runs or a remote
		/// connection exists, false otherwise; with just_running true a stopped project is skipped.
		/// Every call in this file passes false.
		/// </summary>
		private void UpdateFUPLAStatus(PLCProject project, bool just_running)
		{
			if (!just_running || just_running && project.DebugMode != DebugMode.Stop)
				project.FUPLA.SetEditMode(project.DebugMode != DebugMode.Stop || project.RemoteDeviceSynchronizer != null, MdiChildren);
		}

		/// <summary>
		/// Shows nothing for a null or empty array; otherwise each error goes on its own line after
		/// the prefix, which defaults to a fixed heading with a blank line.
		/// </summary>
		public static void ShowRunStartErrors(RALROVO.AlvoTix.DataAccess.RunStartError[] errors, string error_prefix_text)
		{
			if (errors != null && errors.Length > 0)
			{
				if (error_prefix_text == null)
					error_prefix_text = "Following errors occurred on the program start:" + "\r\n" + "\r\n";

				for (int i = 0; i < errors.Length; i++)
					error_prefix_text += errors[i].Error + "\r\n";

				MessageBox.Show(error_prefix_text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Wraps Compile(project): any exception counts as failure, and showWarning adds an error
		/// box when compilation reports errors or the user declines the save prompt.
		/// </summary>
		private bool Compile(PLCProject project, bool showWarning)
		{
			try
			{
				if (!Compile(project))
				{
					if (showWarning)
						MessageBox.Show("Errors during compilation. Correct the errors.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
					return false;
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

        /// <summary>
        /// Compilation is needed only when the mode includes FullRun or EvaluationRun;
        /// CommunicationRun alone starts without compiling. DebugMode becomes Run as soon as Run
        /// returns, and start errors are shown afterwards without changing that.
        /// </summary>
        private void LocalRun(PLCProject project, RALROVO.AlvoTix.DataAccess.DeviceRunMode run_mode)
		{
            if ((run_mode & (RALROVO.AlvoTix.DataAccess.DeviceRunMode.FullRun | RALROVO.AlvoTix.DataAccess.DeviceRunMode.EvaluationRun)) != 0 && !Compile(project, true))
                return;

			// A new device hosted as a Win32 process is created for every local run.
			// LocalAlvoTixEngineStopped clears it again.
			project.DebugDevice = new AlvoTixDevice(LicenseInformation, project.PLCSettings, true, true, HostType.Win32Process);
            DataAccess.RunStartError[] errors = project.DebugDevice.AlvoTixDeviceConfiguration.Run(false, run_mode);
			project.DebugMode = DebugMode.Run;

			ShowRunStartErrors(errors, null);
		}

        internal static void ShowNotConnectedMessage()
        {
            MessageBox.Show("Not connected", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Starts a stopped project on its chosen target: local runs go through LocalRun, remote
        /// runs compile and then ask the connected device; a start while running only shows Already
        /// running. Indicators and edit mode are refreshed on every path, including failures.
        /// </summary>
        private void RunPLCProgram(DataAccess.DeviceRunMode run_mode)
		{
			PLCProject project = GetCurrentProject();
			if (project == null)
				return;

			if (project.DebugMode == DebugMode.Stop)
			{
				if (project.DebugTarget == DebugTarget.Local)
				{
					LocalRun(project, run_mode);
				}
				else
				{
					if (project.RemoteDeviceSynchronizer != null)
					{
                        if (Compile(project, true))
                        {
                            project.RemoteDeviceSynchronizer.RunRemoteProgram(run_mode);
                            project.DebugMode = DebugMode.Run;
                        }
					}
					else
					{
						ShowNotConnectedMessage();
					}
				}
			}
			else
				MessageBox.Show("Already running", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);

			UpdateIndicators(project);
			UpdateFUPLAStatus(project, false);
		}

		/// <summary>
		/// Sets the Old quality flag on each variable's runtime attributes with a bitwise OR,
		/// keeping other flags, and assigns the attributes back to the engine variable; called
		/// right after a successful remote login. Entries that are not VariableItem are skipped.
		/// </summary>
		private void SetAllLastKnownForAllValues(PLCProject project)
		{
			if (project == null) return;

			foreach (DictionaryEntry entry in project.PLCSettings.Evaluation.Variables)
			{
				VariableItem item = entry.Value as VariableItem;
				if (item == null)
					continue;

				ValueAttributes attrs = item.EngineVariable.ValueAttrs;

				attrs.RuntimeAttributes.Quality |= JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality.Old;
				
				item.EngineVariable.ValueAttrs = attrs;
			}
		}


		/// <summary>
		/// Toggles the remote connection when the target is Remote; a local target only gets a
		/// prompt to choose the remote one. Connecting prefills the dialog from the project's
		/// stored host, port and credentials, stores the edited values back, then creates the
		/// synchronizer, connects and logs in. Synchronization and the configuration dialog start
		/// only after indicators are refreshed and only on success.
		/// </summary>
		private void ConnectDisconnectDevice(PLCProject project)
		{
			bool connected_ok = false;

			if (project == null)
				return;

			if (project.DebugTarget == DebugTarget.Remote)
			{
				try
				{
					if (project.RemoteDeviceSynchronizer == null)
					{
						using (VariablesAccess.RemoteDeviceAccess rda = new RALROVO.AlvoTix.IDE.VariablesAccess.RemoteDeviceAccess(m_ide_automation))
						{
							rda.cmbHost.Text = project.DeviceConnectIP;
							rda.nmPort.Value = project.DeviceConnectPort;
							rda.tbUserName.Text = project.DeviceConnectUserName;
							rda.tbPassword.Text = project.DeviceConnectPassword;

							if (rda.ShowDialog() == DialogResult.OK)
							{
								try
								{
									Cursor = Cursors.WaitCursor;
									project.DeviceConnectIP = rda.cmbHost.Text;
									project.DeviceConnectPort = (int)rda.nmPort.Value;
									project.DeviceConnectUserName = rda.tbUserName.Text;
									project.DeviceConnectPassword = rda.tbPassword.Text;

									DataAccess.LoginAlgorithm login_algorithm = GetLoginAlgorithm(project.PLCSettings);

									bool found;
									IPlatform platform = m_ide_automation.PlatformsPlugins.GetPlatform(project.PLCSettings.PlatformGUID, out found).Platform;
									// An unknown platform GUID is passed to the synchronizer as a
									// null platform.
									if (!found)
										platform = null;

									project.RemoteDeviceSynchronizer = new VariablesAccess.RemoteDeviceSynchronizer(project, platform, login_algorithm, rda.cmbHost.Text, (int)rda.nmPort.Value);
									project.RemoteDeviceSynchronizer.ConnectDevice();

									// When the upper-cased host text contains this fixed marker,
									// only the Execution variable selection is communicated.
									if (rda.cmbHost.Text.ToUpper().Contains("REMOTE-PROXY.EXAMPLE"))
										project.RemoteDeviceSynchronizer.VariablesToCommunicate = RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableSelection.Execution;

									RALROVO.AlvoTix.DataAccess.Server.LoginResult login_result = project.RemoteDeviceSynchronizer.Login(project.DeviceConnectUserName, project.DeviceConnectPassword);
									// A failed login is raised as SocketClientException so the
									// catch below tears down the half-made connection like any
									// socket failure.
									if (!login_result.Success)
										throw new DataAccess.Client.SocketClientException("Invalid credentials");

									connected_ok = true;
									SetAllLastKnownForAllValues(project);
									this.cmConnectToDevice.Text = "Disconnect";
								}
								finally
								{
									Cursor = Cursors.Arrow;
								}
							}
						}
					}
					else
					{
						try
						{
							Cursor = Cursors.WaitCursor;
							project.RemoteDeviceSynchronizer.DisconnectDevice();
							// Disconnecting resets DebugMode to Stop locally and drops the
							// synchronizer so the rest of the UI sees no connection.
							project.DebugMode = DebugMode.Stop;
							project.RemoteDeviceSynchronizer = null;
							this.cmConnectToDevice.Text = "Connect";
						}
						finally
						{
							Cursor = Cursors.Arrow;
						}
					}
				}
				catch (DataAccess.Client.SocketClientException)
				{
					// disconnect first if it is bad

					if (project.RemoteDeviceSynchronizer != null)
					{
						project.RemoteDeviceSynchronizer.DisconnectDevice();
						project.RemoteDeviceSynchronizer = null;
					}

					MessageBox.Show("Can't connect to the device.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				}
			}
			else
				MessageBox.Show("Choose the remote target");

			UpdateIndicators(project);
			UpdateFUPLAStatus(project, false);

			if (connected_ok)
			{
				project.RemoteDeviceSynchronizer.StartSynchronization();
				RemoteConfiguration(project);
			}
		}

		/// <summary>
		/// Uses the full login algorithm unless the project's platform is found and declares that
		/// only the simplified login is available.
		/// </summary>
		private DataAccess.LoginAlgorithm GetLoginAlgorithm(AlvoTixSettings alvotix_settings)
		{
			DataAccess.LoginAlgorithm login_algorithm = DataAccess.LoginAlgorithm.Complicated;
			bool found;
			IIDEPlatformExtension platform_extension = m_ide_automation.PlatformsPlugins.GetPlatform(alvotix_settings.PlatformGUID, out found);
			if (found && platform_extension.Platform.Capabilities.OnlySimplifiedLoginAvailable)
				login_algorithm = DataAccess.LoginAlgorithm.Simplified;
			return login_algorithm;
		}

		/// <summary>
		/// Callback passed to DebugDevice.Close. It closes the local socket listener, sets Stop and
		/// clears DebugDevice, which ends the wait loop in StopPLCProgram; UI updates go through
		/// Invoke so they run on the form's thread whatever thread raises the callback. It acts on
		/// the current project, not on the configuration argument.
		/// </summary>
		private void LocalAlvoTixEngineStopped(DataAccess.IAlvoTixDeviceConfiguration configuration)
		{
			PLCProject project = GetCurrentProject();
			if (project == null)
				return;

			project.DebugDevice.CloseSocketListener();

			project.DebugMode = DebugMode.Stop;
			project.DebugDevice = null;

			this.Invoke(new UpdateIndicatorsDelegate(this.UpdateIndicators), new object[] {project});
			this.Invoke(new UpdateFUPLAStatusDelegate(this.UpdateFUPLAStatus), new object[] {project, false});
		}

		/// <summary>
		/// Stops whatever the first project runs; need_disconnect reports a live remote connection.
		/// The result is false when the remote program was left running, either because
		/// allow_remote_stop was false (form closing) or the user answered No; a missing project
		/// returns true.
		/// </summary>
		private bool StopPLCProgram(out bool need_disconnect, bool allow_remote_stop, bool wait_for_stop)
		{
			need_disconnect = false;
			PLCProject project = GetCurrentProject();
			
			if (project == null)
				return true;			

			if (project.DebugDevice != null)
			{
				// Close is asynchronous. LocalAlvoTixEngineStopped later clears DebugDevice and
				// resets DebugMode, so the state is only final after that callback has run.
				project.DebugDevice.Close(new DataAccess.AlvoTixEngineStoppedDelegate(LocalAlvoTixEngineStopped));
				if (wait_for_stop)
				{
					try
					{
						this.Enabled = false;
						this.UseWaitCursor = true;
						using (DialogsForms.ProgressDialog dlgStopping = new RALROVO.AlvoTix.IDE.DialogsForms.ProgressDialog("Stopping the device..."))
						{
							try
							{
								dlgStopping.Show();
								// Polls every 100 ms for at most 2000 rounds, about 200 seconds;
								// the bar cycles 0 to 99 (round 150 shows 50). DoEvents keeps the
								// dialog painting and lets the callback's Invoke be processed
								// while this loop holds the UI thread.
								for (int i = 0; i < 2000; i++)
								{
									dlgStopping.pbProgress.Value = i % 100;
									System.Threading.Thread.Sleep(100);		// wait for the AlvoTix to stop
									Application.DoEvents();
									if (project.DebugDevice == null)
									{
										System.Threading.Thread.Sleep(100);		// wait for the AlvoTix socket listener to stop
										break;
									}
								}
							}
							finally
							{
								dlgStopping.CloseAllowed = true;
							}
						}
					}
					finally
					{
						this.Enabled = true;
						this.UseWaitCursor = false;
						// Re-enables the form and brings it back to the front after the progress
						// dialog closes.
						this.Activate();
					}
				}				
			}

			if (project.RemoteDeviceSynchronizer != null)
			{
				need_disconnect = true;

				if (allow_remote_stop)
				{
					if (MessageBox.Show("The IDE is connected to a remote device." + "\r" + "\r" + "This command will stop the program of the remote device." + "\r" + "If you only wish to disconnect from the device use \"Disconnect\" command. That would leave the device running." + 
                        "\r" + "\r" + "Do you wish to stop the program on the remote device?", "JalmeDor AlvoTix", MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
					{
						project.RemoteDeviceSynchronizer.StopRemoteProgram();
					}
					else
						return false;
				}
				else 
					return false;
				// Stop is recorded only after the remote stop request has been sent.
				project.DebugMode = DebugMode.Stop;
			}

			UpdateIndicators(project);			
			UpdateFUPLAStatus(project, false);

			return true;
		}

		/// <summary>
		/// Replaces the output list with one row per compiler message: ID, text, a node column
		/// (node name, or the destination variable for a variable binding node) and the schema;
		/// each row's Tag keeps the message for double-click navigation. A summary row with the
		/// local time follows. Without results the list is left as it was and all counts are 0.
		/// </summary>
		private void GenerateCompilerOutput(Evaluation engine,
			out int errors, out int warnings, out int hints)
		{
			errors = warnings = hints = 0;
			if (engine.CompilerResults != null)
			{
				lvCompilerOutput.Items.Clear();
				foreach (CompilerMessage msg in engine.CompilerResults)
				{
					ListViewItem lvi = new ListViewItem(msg.ID);
					lvCompilerOutput.Items.Add(lvi);
					lvi.SubItems.Add(msg.Message);

					VariableBindingNode node = msg.Node as VariableBindingNode;
					if (msg.Node != null)
						if (node == null)
							lvi.SubItems.Add(msg.Node.NodeName);
						else
						{
							try
							{
								// A binding whose dst output or variable cannot be read is
								// ignored, and that row gets no node text.
								lvi.SubItems.Add(string.Format("Var \"{0}\" connection", node.Outputs["dst"].AttachedVariable.Name));
							}
							catch { }
						}

                    lvi.SubItems.Add(msg.Schema);

					lvi.Tag = msg;
				}

				engine.CompilerResults.GetStatistics(out errors, out warnings, out hints);

                AddMessage(lvCompilerOutput, String.Format("{0} - {1} error(s), {2} warning(s), {3} hint(s)", DateTime.Now.ToString(), errors, warnings, hints));
			}
		}

        /// <summary>
        /// Summary row with empty ID and node columns and no Tag, so double-clicking it does
        /// nothing.
        /// </summary>
        private static void AddMessage(ListView lvCompilerOutput, string message)
        {
            var lvi = new ListViewItem("");
            lvi.SubItems.Add(message);
            lvi.SubItems.Add("");
            lvCompilerOutput.Items.Add(lvi);
        }

        /// <summary>
        /// Compile callback given to the platform plugins; it compiles the current project with the
        /// same save prompt as the menu command.
        /// </summary>
        private bool CompileCurrentProject()
        {
            return Compile(GetCurrentProject());
        }

		/// <summary>
		/// An edited project must be saved first and refusing returns false; Save then runs even
		/// for an unedited project. Expression initialisation fills CompilerResults; the platform
		/// generator runs only when that produced no Error and the platform is real (a GUID of
		/// Guid.Empty counts as none). The result is true exactly when the final statistics report
		/// zero errors; a null project or engine returns false.
		/// </summary>
		private bool Compile(PLCProject project)
		{
            if (project != null)
            {
                if (project.DataEdited)
                {
                    if (MessageBox.Show("Project must be saved before compilation. Do you want to save it?", "Save confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                        return false;
                }
                Save();

                bool found;

                Evaluation engine = project.Evaluation;
                IIDEPlatformExtension platform_extension = m_ide_automation.PlatformsPlugins.GetPlatform(project.PLCSettings.PlatformGUID, out found);
                if (platform_extension != null && platform_extension.Platform.GUID == Guid.Empty)
                    platform_extension = null;

                // The output panel is opened on every compile attempt with a project, before any
                // result exists.
                uiCompilerOutputPanel.Closed = false;
                if (engine != null)
                {
                    engine.InitializeExpressions(InitializationReason.Compilation, null);

                    bool no_compiler_problems = true;
                    foreach (CompilerMessage msg in engine.CompilerResults)
                        if (msg.MessageType == CompilerMessageType.Error)
                        {
                            no_compiler_problems = false;
                            break;
                        }
                    if (no_compiler_problems && platform_extension != null)
                    {
                        engine.CompilerResults.AddMessage(new CompilerMessage(CompilerMessageType.Info, "", string.Format("Platform specific compilation: {0}", platform_extension.Platform.Name), null));
                        CompileOnPlatform(project, platform_extension);
                    }

                    int errors, warnings, hints;
                    GenerateCompilerOutput(engine, out errors, out warnings, out hints);

                    return errors == 0;
                }
            }
			return false;
		}

		/// <summary>
		/// Collects project data for the platform code generator, with one
		/// DeviceToolAndConnectedVariables per hardware editor device box in the same order, and
		/// passes project.Evaluation.GenerateCode as a callback. An unsuccessful result or any
		/// exception adds an Error message to the project's results, which Compile then counts.
		/// </summary>
		private void CompileOnPlatform(PLCProject project, IIDEPlatformExtension platform_extension)
		{
			try
			{
                // parameters is a struct filled field by field without new; C# requires every
                // field to be assigned before it is passed, so a field added to the type must also
                // be set here.
                CodeGeneratorCreationParameters parameters;

                var device_boxes = new RALROVO.EvaluationEngine.FBD.Platforms.DeviceToolAndConnectedVariables[project.VisualHWEditor.DeviceBoxes.Count];
				for (int i = 0; i < device_boxes.Length; i++)
					device_boxes[i] =
						new RALROVO.EvaluationEngine.FBD.Platforms.DeviceToolAndConnectedVariables(project.VisualHWEditor.DeviceBoxes[i].DeviceTool, project.VisualHWEditor.DeviceBoxes[i].ConnectedVariables);

                parameters.HWChannels = project.PLCSettings.Channels;
                parameters.DeviceBoxes = device_boxes;
                parameters.VariableStorage = project.Evaluation.Variables;
                parameters.TimeTransforms = project.PLCSettings.Evaluation.TimeTransformations;
                parameters.ProjectGUID = project.PLCSettings.ProjectGUID;
                parameters.ProjectSaveTime = project.PLCSettings.ProjectSaveTime;
                parameters.ProjectName = project.Name;
                parameters.CompilerOutputResults = project.Evaluation.CompilerResults;
                parameters.EditedBy = project.PLCSettings.EditedBy;
                parameters.EditedTime = project.PLCSettings.EditedTime;
                parameters.NoSaveRequest = project.PLCSettings.Evaluation.NoSaveRequest;

                var results = platform_extension.GenerateCode(parameters, project.IDEPlatformExtensionParameters, new CodeGeneratorUserDelegate(project.Evaluation.GenerateCode));
				if (!results.CodeSuccessfullyCompiled)
					parameters.CompilerOutputResults.AddMessage(new CompilerMessage(CompilerMessageType.Error, "", "Platform specific compilation failed.", null));
			}
			catch (Exception exc)
			{
				project.Evaluation.CompilerResults.AddMessage(new CompilerMessage(CompilerMessageType.Error, "", "Platform specific compilation failed.", null));
				MessageBox.Show("An exception during platform compilation: " + exc.ToString());
			}
		}

		private void ShowAboutDialog()
		{
			using (AboutForm dlg = new AboutForm(m_ide_automation))
			{
				dlg.ShowDialog();
			}
		}

		private void CascadeWindows()
		{
			LayoutMdi(MdiLayout.Cascade);
		}

		private void TileWindowsVertically()
		{
			LayoutMdi(MdiLayout.TileVertical);
		}

		private void TileWindowsHorizontally()
		{
			LayoutMdi(MdiLayout.TileHorizontal);
		}

		/// <summary>
		/// Reloads the command layout named cmDefaultLayout when it exists, ignoring any failure,
		/// then rebuilds the recent-solution entries.
		/// </summary>
		private void ResetDesktopSettings()
		{
			try
			{
				Janus.Windows.UI.CommandBars.UICommandBarsLayout layout = uiCommandManager.Layouts["cmDefaultLayout"];
				if (layout != null)
					uiCommandManager.LoadLayout(layout);
			}
			catch { }
			UpdateRecentSolutions();
		}

		/// <summary>
		/// Project transfers delegate to static helpers of RemoteConfigurationForm; download passes
		/// this form as an extra argument.
		/// </summary>
		private void RemoteOperationOnProject(PLCProject project, bool download)
		{
			if (download)
				DialogsForms.RemoteConfigurationForm.DownloadProject(this, m_ide_automation, project);
			else
				DialogsForms.RemoteConfigurationForm.UploadProject(m_ide_automation, project);
		}

		private void RemoteOperationOnConfiguration(PLCProject project, bool download)
		{
			if (download)
				DialogsForms.RemoteConfigurationForm.DownloadConfiguration(this, m_ide_automation, project);
			else
				RALROVO.AlvoTix.IDE.DialogsForms.RemoteConfigurationForm.DoUploadConfiguration(this, project);
		}

		private void SetRemoteRefresh(PLCProject project, bool start)
		{
			DialogsForms.RemoteConfigurationForm.SetRemoteRefresh(project, start);
		}

		private void RemoteOperationOnValues(PLCProject project, bool send)
		{
			DialogsForms.RemoteConfigurationForm.SendOrReceiveValues(project, send);
		}

        /// <summary>
        /// Dispatches by Key, so a menu item and its toolbar copy land in the same case; unknown
        /// keys fall to default and do nothing.
        /// </summary>
        private void uiCommandManager_CommandClick(object sender, CommandEventArgs e)
        {
            switch (e.Command.Key)
            {
                case "cmStatistics":
                    cmStatistics1.Expand();
                    break;

                case "cmExit":
                    Exit();
                    break;

                case "cmNewProject":
                    NewProject();
                    break;

                case "cmNewSolution":
                    NewSolution();
                    break;

                case "cmOpenSolution":
                    OpenSolution(null);
                    break;

                case "cmSaveAs":
                    SaveAs();
                    break;

                case "cmSave":
                    Save();
                    break;

                case "cmRunPLCProgram":
                    RunPLCProgram(DataAccess.DeviceRunMode.FullRun);
                    break;

                case "cmRunPLCSimulation":
                    RunPLCProgram(DataAccess.DeviceRunMode.EvaluationRun);
                    break;

                case "cmRunCommunication":
                    RunPLCProgram(DataAccess.DeviceRunMode.CommunicationRun);
                    break;

                case "cmConnectToDevice":
                    ConnectDisconnectDevice(GetCurrentProject());
                    break;

                // The menu Stop may stop a remote program after confirmation and does not wait for
                // a local device; the disconnect flag is not used.
                case "cmStopPLCProgram":
                    {
                        bool disconnect;
                        StopPLCProgram(out disconnect, true, false);
                        break;
                    }

                case "cmToggleMDITabs":
                    ToggleMDITabs();
                    break;

                case "cmWindowsResetDesktop":
                    ResetDesktopSettings();
                    break;

                case "cmMDICascade":
                    CascadeWindows();
                    break;

                case "cmMDITileVertical":
                    TileWindowsVertically();
                    break;

                case "cmMDITileHorizontal":
                    TileWindowsHorizontally();
                    break;

                // Calls the bare Compile, so an exception is not caught here and reaches
                // Application_ThreadException.
                case "cmCompile":
                    Compile(GetCurrentProject());
                    break;

                case "cmHelpAbout":
                    ShowAboutDialog();
                    break;

                case "cmRemoteConfiguration":
                    RemoteConfiguration(GetCurrentProject());
                    break;

                case "cmRemoteFileManager":
                    RemoteFileManager(GetCurrentProject());
                    break;
                // Dynamic help has no action; its command is hidden in the designer.
                case "cmHelpDynamic":
                    break;
                case "cmHelpContents":
                    System.Windows.Forms.Help.ShowHelp(this, HELP_FILE, System.Windows.Forms.HelpNavigator.TableOfContents, "");
                    break;
                case "cmHelpIndex":
                    System.Windows.Forms.Help.ShowHelp(this, HELP_FILE, System.Windows.Forms.HelpNavigator.KeywordIndex, "");
                    break;
                case "cmHelpSerach":
                    System.Windows.Forms.Help.ShowHelp(this, HELP_FILE, System.Windows.Forms.HelpNavigator.Find, "");
                    break;
                case "cmShowProjectPanel":
                    uiProjectPanel.Closed = false;
                    break;

                case "cmDownloadProject":
                    RemoteOperationOnProject(GetCurrentProject(), true);
                    break;

                case "cmUploadProject":
                    RemoteOperationOnProject(GetCurrentProject(), false);
                    break;

                case "cmDownloadConfiguration":
                    RemoteOperationOnConfiguration(GetCurrentProject(), true);
                    break;

                case "cmUploadConfiguration":
                    RemoteOperationOnConfiguration(GetCurrentProject(), false);
                    break;

                case "cmStartRemoteRefresh":
                    SetRemoteRefresh(GetCurrentProject(), true);
                    break;

                case "cmStopRemoteRefresh":
                    SetRemoteRefresh(GetCurrentProject(), false);
                    break;

                case "cmSendValuesToAlvoTix":
                    RemoteOperationOnValues(GetCurrentProject(), true);
                    break;

                case "cmRetrieveValuesFromAlvoTix":
                    RemoteOperationOnValues(GetCurrentProject(), false);
                    break;

                case "cmOptions":
                    EditOptions();
                    break;

                case "cmReportBug":
                    ReportBug();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The caption uses the current automation solution's name, path and first project: project
        /// Line1, solution Plant, path C:\Work\Plant and an authorized license give JalmeDor
        /// AlvoTix - Line1 [Plant] C:\Work\Plant - REGISTERED. The panel title is always updated;
        /// with set_main_form_caption false only the product name is shown.
        /// </summary>
        internal void SetSolutionCaption(PLCProjectSolution solution, bool set_main_form_caption)
		{
			string solution_name = "", project_name = "", path = "";
			if (m_ide_automation != null && m_ide_automation.Solution != null)
			{
				solution_name = m_ide_automation.Solution.Name;
				path = m_ide_automation.Solution.FilePath;
				if(m_ide_automation.Solution.Count > 0) project_name = m_ide_automation.Solution[0].Name;
			}
			this.uiProjectPanel.Text = project_name + " [" + solution_name + "]";

			if (set_main_form_caption)
			{
				this.Text = "JalmeDor AlvoTix - " + this.uiProjectPanel.Text + " " + path;
				this.Text += LicenseInformation.Authorized ? " - REGISTERED" : " - DEMO";
			}
			else
				this.Text = "JalmeDor AlvoTix";
		}

		/// <summary>
		/// Rebuilds the Recent solutions submenu from scratch, adding at most MaxRecentSolutions
		/// entries and skipping null or empty names.
		/// </summary>
		private void UpdateRecentSolutions()
		{
			this.cmRecentSolutions.Commands.Clear();
			if (m_user_settings != null && m_user_settings.RecentSettings.LastOpenedSolutions != null)
			{
				for (int i = 0; i < Math.Min(MainForm.MaxRecentSolutions, m_user_settings.RecentSettings.LastOpenedSolutions.Count); i++)
				{
					string recent_solution_name = m_user_settings.RecentSettings.LastOpenedSolutions[i];
					if (recent_solution_name != null && recent_solution_name != "")
					{
						Janus.Windows.UI.CommandBars.UICommand cmd = new Janus.Windows.UI.CommandBars.UICommand(recent_solution_name, recent_solution_name);
						cmd.Visible = Janus.Windows.UI.InheritableBoolean.True;
						// Each entry uses the path as both key and text; recentCommand_Click opens
						// the Text value.
						cmd.Click += new CommandEventHandler(recentCommand_Click);

						// An exception from adding one command is ignored so the remaining entries
						// are still added.
						try	{ this.cmRecentSolutions.Commands.Add(cmd); }
						catch	{}
					}
				}
			}
		}

		private void recentCommand_Click(object sender, CommandEventArgs e)
		{
			OpenSolution(e.Command.Text);
		}

		private void LoadUserSettings()
		{
			// Replaces m_user_settings with whatever LoadFromXML returns for the per-user file.
			m_user_settings = RALROVO.AlvoTix.IDE.DialogsForms.UserSettings.LoadFromXML(SETTINGS_FILE);
		}
	
		private void SaveUserSettings()
		{
			if (m_user_settings != null)
				m_user_settings.SaveToXML(SETTINGS_FILE);
		}

		/// <summary>
		/// Solution and project nodes open their property UI; FUPLA nodes open a schema editor; HW
		/// and variables nodes open their single editor. A newly created form takes the main icon,
		/// becomes an MDI child and is shown.
		/// </summary>
		private void OpenEditor(SolutionTreeMetadata tree_metadata)
		{
			Form form = null;
			switch(tree_metadata.NodeType)
			{
				case NodeType.Solution:
					PLCProjectSolution sln = tree_metadata.NodeAction as PLCProjectSolution;
                    if (sln != null)
                    {
                        sln.SetTreeViewNode(tree_metadata.TreeViewNode);
                        sln.MenuProperties();
                    }
					break;
				case NodeType.Project:
					PLCProject prj = tree_metadata.NodeAction as PLCProject;
                    if (prj != null)
                    {
                        prj.SetTreeViewNode(tree_metadata.TreeViewNode);
                        prj.MenuProperties();
                    }
					break;
				case NodeType.FUPLA:
					FUPLA.FUPLASchema schema = null;
					// A FUPLA node is either a schema node or the editor root; an empty root gets
					// its first schema created on demand, while a non-empty root opens nothing.
					if (tree_metadata.NodeData is RALROVO.AlvoTix.IDE.FUPLA.SchemaNode)
						schema = (tree_metadata.NodeData as FUPLA.SchemaNode).Schema;
					else if (tree_metadata.NodeData is RALROVO.AlvoTix.IDE.FUPLA.FUPLAEditor &&
						(tree_metadata.NodeData as RALROVO.AlvoTix.IDE.FUPLA.FUPLAEditor).RootNode.Count == 0)
					{
						RALROVO.AlvoTix.IDE.FUPLA.SchemaNode node = (tree_metadata.NodeData as RALROVO.AlvoTix.IDE.FUPLA.FUPLAEditor).AddSchemaNode();
						if (node != null) 
							schema = node.Schema;
					}

					if (schema != null)
					{
						// An open editor showing the same schema GUID is activated instead of
						// opening a second one.
						foreach (Form child in MdiChildren)
							if (child is RALROVO.AlvoTix.IDE.MDIForms.FUPLAEditorForm &&
								(child as RALROVO.AlvoTix.IDE.MDIForms.FUPLAEditorForm).Schema.GUID == schema.GUID)
							{
								this.ActivateMdiChild(child);
								child.Activate();
								return;
							}

						form = new RALROVO.AlvoTix.IDE.MDIForms.FUPLAEditorForm(m_ide_automation, tree_metadata.Project, schema, this.tvFBDBoxes, this.uiFUPLAPanel);
					}
					break;
				case NodeType.HW:
					// Any open hardware editor is brought to the front, whichever project it
					// belongs to.
					foreach (Form child in MdiChildren)
						if (child is RALROVO.AlvoTix.IDE.MDIForms.HWEditor)
						{
							this.ActivateMdiChild(child);
							child.Activate();
							return;
						}					
					form = new RALROVO.AlvoTix.IDE.MDIForms.HWEditor(m_ide_automation, tree_metadata.Project);
					break;
				case NodeType.Variables:
					foreach (Form child in MdiChildren)
						if (child is RALROVO.AlvoTix.IDE.MDIForms.VariablesEditor)
						{
							this.ActivateMdiChild(child);
							child.Activate();
							return;
						}
												
					form = new RALROVO.AlvoTix.IDE.MDIForms.VariablesEditor(m_ide_automation, tree_metadata.Project);
					break;
			}
			if (form != null)
			{
				form.Icon = this.Icon;
				form.MdiParent = this;
				form.Show();
			}
		}

		private void tvProject_DoubleClick(object sender, System.EventArgs e)
		{
			// The selected node is stored in its metadata before OpenEditor so solution and
			// project actions receive the node they belong to.
			if (this.tvSolution.SelectedNode != null)
			{
				SolutionTreeMetadata metadata = this.tvSolution.SelectedNode.Tag as SolutionTreeMetadata;
				metadata.TreeViewNode = this.tvSolution.SelectedNode;
				OpenEditor(metadata);
			}
		}

		/// <summary>
		/// A null Label means the edit ended without a new name, so nothing is renamed. Rename
		/// decides whether the tree keeps the new text; a successful solution rename also refreshes
		/// the caption. LabelEdit is switched off after every edit, so it must be enabled again
		/// before the next one.
		/// </summary>
		private void tvSolution_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			SolutionTreeMetadata metadata = e.Node.Tag as SolutionTreeMetadata;
			if (metadata != null && metadata.NodeAction != null && e.Label != null)
			{
				e.CancelEdit = !metadata.NodeAction.Rename(e.Label);
				if (!e.CancelEdit && metadata.NodeType == NodeType.Solution)
					SetSolutionCaption(m_ide_automation.Solution, true);
			}
			this.tvSolution.LabelEdit = false;
		}
		
		private void MainForm_Closed(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// Rows with a Tag carry a CompilerMessage; messages tied to a node open the first
		/// project's FUPLA schema containing that node's GUID.
		/// </summary>
		private void lvCompilerOutput_DoubleClick(object sender, System.EventArgs e)
		{
			if (lvCompilerOutput.SelectedItems.Count > 0 && lvCompilerOutput.SelectedItems[0].Tag != null)
			{
				CompilerMessage msg = (CompilerMessage) lvCompilerOutput.SelectedItems[0].Tag;

				if (msg.Node != null)
				{
					PLCProject project = this.GetCurrentProject();
					if (project != null && project.FUPLA != null)
						project.FUPLA.ShowSchemaWithGuid(msg.Node.GUID, this.MdiChildren, m_ide_automation, this.tvFBDBoxes, this.uiFUPLAPanel, this, true, false, true, false, true);
				}
			}
		}

		/// <summary>
		/// Uptime seconds become a TimeSpan string, so 3725 shows 01:02:05. The cycle duration is
		/// multiplied by 1000 with three decimals next to the ms label, so 0.0125 shows 12.500;
		/// infinity or NaN shows ---.
		/// </summary>
		private void UpdateDeviceStats(DataAccess.BasicDeviceStatistics stats)
		{
			lbDeviceUptime.Text = TimeSpan.FromSeconds(stats.UpTime).ToString();
			double d = stats.LastCycleDuration;
			if (!Double.IsInfinity(d) && !Double.IsNaN(d))
				lbLastCycleDuration.Text = (1000 * d).ToString("F3");
			else
				lbLastCycleDuration.Text = "---";
		}

		/// <summary>
		/// Manual mode means at least one variable of origin FileInMMCard holds an integer value
		/// above 0; the indicator is then shown with text Manual, otherwise hidden with text
		/// Automat. Without force_update it is touched only when its visibility must change.
		/// </summary>
		private void CheckAutomats(PLCProject project, bool force_update)
		{			
			bool manual = false;
			if (project != null)
				foreach (DictionaryEntry de in project.PLCSettings.Evaluation.Variables)
				{
					VariableItem vi = de.Value as VariableItem;
					if (vi != null && vi.VariableOrigin == VariableOrigin.FileInMMCard && vi.EngineVariable.GetInt64Value() > 0)
					{
						manual = true;
						break;
					}
				}

			if (manual)
			{
				if (force_update || cmAutomatIndication.Visible != Janus.Windows.UI.InheritableBoolean.True)
				{
					this.cmAutomatIndication.Text = "Manual";
					this.cmAutomatIndication.Visible = Janus.Windows.UI.InheritableBoolean.True;
				}
			}
			else if(force_update || cmAutomatIndication.Visible != Janus.Windows.UI.InheritableBoolean.False)
			{
				this.cmAutomatIndication.Text = "Automat";
				this.cmAutomatIndication.Visible = Janus.Windows.UI.InheritableBoolean.False;
			}
		}

		private void ShowDisconnectedMessage(PLCProject project)
		{
			MessageBox.Show("Remote AlvoTix disconnected", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Runs every 1000 ms: updates platform menus and the manual indicator, syncs DebugMode
		/// from a connected device, refreshes indicators and statistics.
		/// </summary>
		private void tmRefresh_Tick(object sender, System.EventArgs e)
		{
			PLCProject project = GetCurrentProject();

			if(project != null)
			{
				EnableDisableMenusAccordingToThePlatform(project);

				CheckAutomats(project, false);

				// For a connected project the remote run mode drives DebugMode; a lost connection,
				// or a socket error while reading it, disconnects through ConnectDisconnectDevice
				// and then reports the disconnection.
				if (project.RemoteDeviceSynchronizer != null)
				{
					if (!project.RemoteDeviceSynchronizer.ConnectionLost)
					{
						try
						{
							if (project.RemoteDeviceSynchronizer.RunMode != DataAccess.DeviceRunMode.Stopped)
								project.DebugMode = DebugMode.Run;
							else
								project.DebugMode = DebugMode.Stop;
						}
						catch (DataAccess.Client.SocketClientException)
						{
							ConnectDisconnectDevice(project);
							ShowDisconnectedMessage(project);
						}
					}
					else
					{
						ConnectDisconnectDevice(project);
						ShowDisconnectedMessage(project);
					}
				}

				UpdateIndicators(project);

				// Statistics prefer the local device, then the remote synchronizer; with neither,
				// both labels show ---. A socket error while reading remote statistics disconnects
				// without a message.
				if (project.DebugDevice != null)
				{
					UpdateDeviceStats(project.DebugDevice.AlvoTixStatistics.BasicStatistics);
				}
				else
				{
					if (project.RemoteDeviceSynchronizer != null)
					{
						try
						{
							UpdateDeviceStats(project.RemoteDeviceSynchronizer.BasicStatistics);
						}
						catch (DataAccess.Client.SocketClientException)
						{
							ConnectDisconnectDevice(project);
						}
					}
					else
					{
						lbLastCycleDuration.Text = "---";
						lbDeviceUptime.Text = "---";
					}
				}
			}
			else
			{
				lbLastCycleDuration.Text = "---";
				lbDeviceUptime.Text = "---";				
			}
		}

		/// <summary>
		/// Enables the five remote transfer commands from the platform's declared features; without
		/// a platform extension all five are enabled.
		/// </summary>
		private void EnableDisableMenusAccordingToThePlatform(PLCProject project)
		{
			bool found;
			IIDEPlatformExtension platform_extension = m_ide_automation.PlatformsPlugins.GetPlatform(project.PLCSettings.PlatformGUID, out found);
			if (platform_extension != null)
			{
				EnablePlatformSpecificCommand(cmRemoteFileManager, platform_extension.SupportsRemoteFeature(RemoteConnectionFeatures.FileSystem));
				EnablePlatformSpecificCommand(cmUploadConfiguration, platform_extension.SupportsRemoteFeature(RemoteConnectionFeatures.PLCSettings));
				EnablePlatformSpecificCommand(cmDownloadConfiguration, platform_extension.SupportsRemoteFeature(RemoteConnectionFeatures.PLCSettingsDownload));
				EnablePlatformSpecificCommand(cmUploadProject, platform_extension.SupportsRemoteFeature(RemoteConnectionFeatures.ProjectFiles));
				EnablePlatformSpecificCommand(cmDownloadProject, platform_extension.SupportsRemoteFeature(RemoteConnectionFeatures.ProjectFilesDownload));
			}
			else
			{
				EnablePlatformSpecificCommand(cmRemoteFileManager, true);
				EnablePlatformSpecificCommand(cmUploadConfiguration, true);
				EnablePlatformSpecificCommand(cmDownloadConfiguration, true);
				EnablePlatformSpecificCommand(cmUploadProject, true);
				EnablePlatformSpecificCommand(cmDownloadProject, true);
			}
		}

		/// <summary>
		/// Converts the flag and assigns only on change, like UpdateStatus, to keep the timer tick
		/// from rewriting unchanged commands.
		/// </summary>
		private void EnablePlatformSpecificCommand(Janus.Windows.UI.CommandBars.UICommand cmCommand, bool enable)
		{
			Janus.Windows.UI.InheritableBoolean enabled = enable ? Janus.Windows.UI.InheritableBoolean.True : Janus.Windows.UI.InheritableBoolean.False;
			if (cmCommand.Enabled != enabled)
				cmCommand.Enabled = enabled;
		}

		private void tvSolution_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Right-click on a node hands the click position and node to that node's action
			// object, which shows its own menu.
			if (e.Button == MouseButtons.Right)
			{
				TreeNode node = this.tvSolution.GetNodeAt(e.X, e.Y);
				if (node != null)
				{
					SolutionTreeMetadata meta_data = node.Tag as SolutionTreeMetadata;
					if (meta_data != null && meta_data.NodeAction != null)
						meta_data.NodeAction.RightClick(e.X, e.Y, node);
				}
			}
		}

		/// <summary>
		/// Index 1 is the Remote connection item and index 0 Local mode, as listed in the designer;
		/// the Connect command is usable only in remote mode.
		/// </summary>
		private void cmbRunTarget_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			PLCProject current_project = GetCurrentProject();
			if (current_project == null)
				return;

			if(this.cmbRunTarget.SelectedIndex == 1)
			{
				current_project.DebugTarget = DebugTarget.Remote;
				this.cmConnectToDevice.Enabled = Janus.Windows.UI.InheritableBoolean.True;
			}
			else
			{
				current_project.DebugTarget = DebugTarget.Local;
				this.cmConnectToDevice.Enabled = Janus.Windows.UI.InheritableBoolean.False;
			}
		}

        /// <summary>
        /// Builds the palette for one platform from every block in every loaded box library; the
        /// returned list holds the top-level group nodes.
        /// </summary>
        private List<TreeNode> FillAvailableBlocksForPlatform(Guid platform_guid)
		{
			bool found;
            IPlatform platform = m_ide_automation.PlatformsPlugins.GetPlatform(platform_guid, out found).Platform;

			List<TreeNode> nodes = new List <TreeNode>();

			for (int index = 0; index < m_ide_automation.BoxPlugins.Count; index++)
			{
				BoxLibrary box_library = m_ide_automation.BoxPlugins[index];
				foreach (FBDDescription desc in box_library.LibraryAccessor)
					AddFBDBoxInfo(nodes, desc, platform);
			}
			return nodes;
		}

        /// <summary>
        /// Each block is instantiated with Guid.Empty to test it: obsolete blocks, and blocks whose
        /// type name the platform does not support, are skipped; a null platform accepts all. The
        /// group node is found by text or created; the leaf gets the description as Tag, its text
        /// as tooltip and an image.
        /// </summary>
        private void AddFBDBoxInfo(List<TreeNode> nodes, FBDDescription p_description, IPlatform platform)
		{
			if (nodes == null || p_description == null)
				return;

			FunctionNode fn = p_description.CreateInstance(Guid.Empty);
			if (fn == null || fn.IsObsoleteNode())
				return;

			if (platform != null && !platform.Capabilities.SupportsFunctionNode(fn.GetType().Name))
				return;

			TreeNode found_parent = null;
			foreach (TreeNode node in nodes)
				if (node != null && node.Text == p_description.Group)
				{
					found_parent = node;
					break;
				}

			if (found_parent == null)
			{
				TreeNode new_node = new TreeNode(p_description.Group);
				nodes.Add(new_node);

				// Top-level groups are re-sorted after each insertion with string.CompareTo, a
				// culture-sensitive comparison, so the list stays alphabetical.
				nodes.Sort(delegate(TreeNode x, TreeNode y)
				{
					return x.Text.CompareTo(y.Text);
				});				
								
				System.Drawing.Image image = GetGroupImage(p_description, GetFBDNodeString(new_node));
				
				if (image != null)
				{
					// Images are only appended, so each new group or leaf grows ilFBDBoxes by one
					// and points at the last index; with 5 images a new node gets index 5.
					this.ilFBDBoxes.Images.Add(image);
					new_node.ImageIndex = this.ilFBDBoxes.Images.Count - 1;
					new_node.SelectedImageIndex = this.ilFBDBoxes.Images.Count - 1;
				}

				found_parent = new_node;
			}
			
			if(found_parent != null)
			{
				TreeNode description_node = ParseNodeDecriptionToTreeNode(found_parent, p_description);
				if (description_node != null)
				{
					description_node.Tag = p_description;
					description_node.ToolTipText = p_description.Description;
					System.Drawing.Image node_image = GetNodeImage(p_description);
					if (node_image != null)
					{
						this.ilFBDBoxes.Images.Add(node_image);
						description_node.ImageIndex = this.ilFBDBoxes.Images.Count - 1;
						description_node.SelectedImageIndex = this.ilFBDBoxes.Images.Count - 1;
					}
				}
			}
		}

		/// <summary>
		/// Finds the block editor registered for the block's runtime type and asks it for a small
		/// image; no editor gives null.
		/// </summary>
		private System.Drawing.Image GetNodeImage(FBDDescription description)
		{
			FunctionNode fn = description.CreateInstance(Guid.Empty);
			IFBDEditor editor = m_ide_automation.BoxEditorPlugins.GetEditor(fn.GetType());

			if (editor != null)
				return editor.GetSmallImage(fn) as System.Drawing.Image;
			return null;
		}

		/// <summary>
		/// Splits the description name on backslashes and walks or creates one child per part under
		/// the group, returning the deepest node. Example: group Basic and name Timers\TON reuse or
		/// add Timers, then TON, and return TON. Each newly created level asks the editor for a
		/// group image keyed by its full path.
		/// </summary>
		private TreeNode ParseNodeDecriptionToTreeNode(TreeNode p_parent_node, FBDDescription p_description)
		{
			if (p_parent_node != null && p_parent_node.Nodes != null)
			{
				TreeNode ret_val = p_parent_node;
				string[] p_names = p_description.Name.Split('\\');
				if (p_names.Length > 0)
				{
					for (int i = 0; i < p_names.Length; i++)
					{
						if (ret_val.Nodes != null)
						{
							// is there a node with specified name
							bool found = false;
							foreach (TreeNode node in ret_val.Nodes)
							{
								if (node.Text == p_names[i])
								{
									ret_val = node;
									found = true;
									break;
								}
							}
							if (found)
								continue;
						}

						// else - add a new node
						ret_val = ret_val.Nodes.Add(p_names[i].Trim());

						System.Drawing.Image image = GetGroupImage(p_description, GetFBDNodeString(ret_val));

						if (image != null)
						{
							this.ilFBDBoxes.Images.Add(image);
							ret_val.ImageIndex = this.ilFBDBoxes.Images.Count - 1;
							ret_val.SelectedImageIndex = this.ilFBDBoxes.Images.Count - 1;
						}
						else
							ret_val.ImageIndex = -1;
					}
					return ret_val;
				}
			}
			return null;
		}

		private int GetNodeImageIndex()
		{
			return -1;
		}

		/// <summary>
		/// Full node path with a trailing backslash, built recursively from the root: TON under
		/// Timers under Basic gives Basic\Timers\TON\.
		/// </summary>
		private string GetFBDNodeString(TreeNode node)
		{
			return (node.Parent != null ? GetFBDNodeString(node.Parent) : "") + node.Text + "\\";
		}

		/// <summary>
		/// Same editor lookup as GetNodeImage, but asks for the image of a group path.
		/// </summary>
		private System.Drawing.Image GetGroupImage(FBDDescription description, string text)
		{
			FunctionNode fn = description.CreateInstance(Guid.Empty);
            IFBDEditor editor = m_ide_automation.BoxEditorPlugins.GetEditor(fn.GetType());

			if (editor != null)
				return editor.GetGroupImage(text) as System.Drawing.Image;

			return null;
		}
     
		private void tvSolution_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
		{
			hlpevent.Handled = ShowHelp(this, HELP_FILE, "Solution");
		}

		private void tvFBDBoxes_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
		{
			// Help opens only for block nodes, which carry an FBDDescription in Tag; group nodes
			// have none.
			if (this.tvFBDBoxes.SelectedNode != null)
			{
				FBDDescription description = this.tvFBDBoxes.SelectedNode.Tag as FBDDescription;
				if (description != null)
					hlpevent.Handled = ShowHelp(this, description.HelpFile, description.HelpKeyword);
			}
		}

		/// <summary>
		/// Context menu commands act on the selected palette node; Help needs a block node carrying
		/// an FBDDescription.
		/// </summary>
		private void uiFBDCommandManager_CommandClick(object sender, CommandEventArgs e)
		{
			TreeNode selected_node = this.tvFBDBoxes.SelectedNode;
			switch (e.Command.Key)
			{
				case "cmdExpand":
					if(selected_node != null) selected_node.Expand();
					break;
				case "cmdExpandAll":
					if(selected_node != null) selected_node.ExpandAll();
					break;
				case "cmdCollapse":
					if(selected_node != null) selected_node.Collapse();
					break;
				case "cmdHelp":
					if (selected_node != null && selected_node.Tag is FBDDescription)
					{
						FBDDescription description = selected_node.Tag as FBDDescription;
						if (description != null)
							ShowHelp(this, description.HelpFile, description.HelpKeyword);
					}
					break;
			}
		}

		
		/// <summary>
		/// Returns true only when the user chooses Cancel, which callers treat as abort. Yes saves,
		/// through SaveAs when the solution has no file path; No continues without saving. Nothing
		/// is asked when no project has edited data.
		/// </summary>
		private bool SaveAndAskOnUnsavedData()
		{
			if (this.m_ide_automation.Solution != null)
			{
				bool unsaved_project = false;
				foreach (PLCProject prj in this.m_ide_automation.Solution)
					unsaved_project = unsaved_project || prj.DataEdited;
				if (unsaved_project)
				{
					DialogResult result = MessageBox.Show(string.Format("There are unsaved projects or project properties\r\nDo you want to save them?", 1), "Confirmation", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
					switch (result)
					{
						case DialogResult.Yes:
							if (this.m_ide_automation.Solution.FilePath == "")
								this.SaveAs();
							else
								this.Save();
							break;
						case DialogResult.No:
							break;
						case DialogResult.Cancel:
							return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Walks panel groups recursively and collects plain panels whose Tag string, or Text when
		/// Tag is not a string, is one of the four listed names. Types are compared exactly, so
		/// derived panel classes are not visited.
		/// </summary>
		private void GetNonSystemPanels(UIPanelCollection panels, ArrayList non_system_panels)
		{
			foreach (object panel_base in panels)
			{
				if (panel_base.GetType() == typeof(Janus.Windows.UI.Dock.UIPanelGroup))
					GetNonSystemPanels((panel_base as Janus.Windows.UI.Dock.UIPanelGroup).Panels, non_system_panels);
				else if (panel_base.GetType() == typeof(Janus.Windows.UI.Dock.UIPanel))
				{
					Janus.Windows.UI.Dock.UIPanel panel = panel_base as Janus.Windows.UI.Dock.UIPanel;
					string tag = panel.Text;

                    if (panel.Tag is string)
                        tag = panel.Tag as string;

					switch (tag)
					{
                        case "History":
                            non_system_panels.Add(panel);
                            break;
                        case "VariableOccurences":
						    non_system_panels.Add(panel);
						    break;
                        case "PortMonitor":
						    non_system_panels.Add(panel);
						    break;
					    case "ReportPanel":
						    non_system_panels.Add(panel);
						    break;
					}
				}
			}
		}

		/// <summary>
		/// Panels are collected first and removed afterwards, since removing while enumerating
		/// would change the collection being walked. Grouped panels leave their group; others are
		/// closed and removed from the manager, and groups left redundant are dropped.
		/// </summary>
		private void RemoveNonSystemPanels()
		{
			ArrayList non_system_panels = new ArrayList();
			GetNonSystemPanels(uiMainPanelManager.Panels, non_system_panels);
			foreach (UIPanel panel in non_system_panels)
				if (panel.ParentGroup != null)
					panel.ParentGroup.Panels.Remove(panel);
				else
				{
					panel.Closed = true;
					uiMainPanelManager.Panels.Remove(panel);
				}
			uiMainPanelManager.RemoveRedundantGroups();
		}

		/// <summary>
		/// Captures the panel layout after removing non-system panels and the menu layout after
		/// unmerging, storing an empty string when either step fails; then writes the settings file
		/// and saves the solution with both flags false.
		/// </summary>
		private void SaveDesktop()
		{
			if (m_user_settings != null)
			{
				m_user_settings.DesktopSettings = new DialogsForms.Desktop();

				try
				{
					RemoveNonSystemPanels();
					m_user_settings.DesktopSettings.PanelsLayout = this.uiMainPanelManager.GetLayout().GetXmlString();
				}
				catch { m_user_settings.DesktopSettings.PanelsLayout = ""; }

				try
				{
					uiCommandManager.UnmergeCommandManager();
					m_user_settings.DesktopSettings.MenuLayout = this.uiCommandManager.GetLayout().GetXmlString();
				}
				catch { m_user_settings.DesktopSettings.MenuLayout = ""; }

				m_user_settings.SaveToXML(SETTINGS_FILE);
				if (m_ide_automation.Solution != null) 
					m_ide_automation.Solution.SaveToXML(false, false, this.MdiChildren, this.uiMainPanelManager);				
			}
		}

		/// <summary>
		/// Closing stops a local run and waits for it, but never stops a remote program; a live
		/// remote connection cancels the close with a prompt to disconnect. Otherwise Cancel on the
		/// unsaved-data prompt keeps the form open, and any other answer saves the desktop.
		/// </summary>
		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!e.Cancel)
			{
                bool disconnect;
                StopPLCProgram(out disconnect, false, true);
                e.Cancel = disconnect;
				if (disconnect)
					MessageBox.Show("The IDE is connected to a remote device." + "\r" + "\r" + "Disconnect the device first (use \"Disconnect\" command).", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
				else
				{
					if (SaveAndAskOnUnsavedData())
					{
						e.Cancel = true;
					}
					else
					{
						SaveDesktop();
					}
				}
			}
		}

        /// <summary>
        /// Socket client exceptions show Client disconnected; any other unhandled exception shows
        /// its message and stack trace.
        /// </summary>
        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            if (!(e.Exception is RALROVO.AlvoTix.DataAccess.Client.SocketClientException))
            {
                MessageBox.Show("There was an error in the application." + "\r\n"
                    + e.Exception.Message + "\r\n" + e.Exception.ToString(), "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            else MessageBox.Show("Client disconnected", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }

		/// <summary>
		/// Restores menu and panel layouts from the settings; a menu layout failure is ignored, a
		/// panel layout failure resets the desktop. Then the last solution or the first
		/// command-line argument is opened and the toolbar state is reset.
		/// </summary>
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			if (m_user_settings != null && m_user_settings.DesktopSettings != null)
			{
				try
				{
                    if (m_user_settings.DesktopSettings.MenuLayout != null)
					    this.uiCommandManager.LoadLayout(Janus.Windows.UI.CommandBars.UICommandBarsLayout.FromXMLString(m_user_settings.DesktopSettings.MenuLayout));
				}
				catch(System.Exception )
				{}
				try
				{
                    if (m_user_settings.DesktopSettings.PanelsLayout != null)
                    {
                        var panel_layout = Janus.Windows.UI.Dock.UIPanelLayout.FromXMLString(m_user_settings.DesktopSettings.PanelsLayout);
                        uiMainPanelManager.LoadLayout(panel_layout);
                        uiMainPanelManager.LoadLayout(panel_layout);
                    }
				}
				catch(System.Exception )
				{ ResetDesktopSettings(); }
			}

			// Palette nodes are built for every platform before RefreshSolutionTreeView, because
			// PopulateFBDTree only copies these precomputed lists.
			foreach (RALROVO.AlvoTix.Platforms.IDEExtension.IIDEPlatformExtension p in m_ide_automation.PlatformsPlugins)
                p.AvailableNodesForTreeView = this.FillAvailableBlocksForPlatform(p.Platform.GUID);

			if(this.m_args.Length == 0)
				this.TryToLoadSolution();
			RefreshSolutionTreeView();

			this.uiMainPanelManager.TabbedMdi = true;
			this.uiMainMenu.AllowClose = Janus.Windows.UI.InheritableBoolean.False;
			this.uiCompilerOutputPanel.Closed = true;
			this.cmAutomatIndication.Visible = Janus.Windows.UI.InheritableBoolean.False;
			this.cmConnectToDevice.Text = "Connect";
			this.cmRunTarget.ControlWidth = 130;
			this.ResetRemoteTargets();
			this.UpdateRecentSolutions();
			if (this.m_args.Length > 0)
				OpenSolution(this.m_args[0]);
		}

		/// <summary>
		/// Shows a message only when the inner exception reports a function unsupported by the
		/// connected runtime; every other exception is left silent.
		/// </summary>
		internal static void ShowExceptionMessageBox(Exception exc)
		{
			if (exc != null && exc.InnerException != null &&
				exc.InnerException is DataAccess.Client.UnsupportedOnConnectedPlatformException)
			{
				MessageBox.Show("Connected runtime doesn't support this function.", 
					"JalmeDor AlvoTix", 
					MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
			}
		}

		/// <summary>
		/// Edits the executable's .config file in place: the first appSettings add element whose
		/// key matches gets the new value. A missing file or key changes nothing. XmlResolver null
		/// keeps loading from resolving external resources.
		/// </summary>
		private void ChangeAndSaveAppSetting(string key, string value)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			string appPath = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + ".config";
            appPath = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName + ".config";
			if (System.IO.File.Exists(appPath))
			{
				xmlDoc.Load(appPath);
				foreach (XmlNode xmlnode in xmlDoc.DocumentElement)
					if (xmlnode.LocalName == "appSettings")
						foreach (XmlNode xmlkey in xmlnode.ChildNodes)
							if (xmlkey.LocalName == "add" && xmlkey.Attributes["key"] != null && xmlkey.Attributes["key"].Value == key)
							{
								xmlkey.Attributes["value"].Value = value; break;
							}

				xmlDoc.Save(appPath);
			} 
		}
        /// <summary>
        /// The stored COM_NUM_HW_KEY must parse as an integer here; 0 means no HW key. A confirmed
        /// dialog writes the port both to the config file and to the in-memory settings, while
        /// authentication reads it only during construction.
        /// </summary>
        private void EditOptions()
        {
            using (var dlg = new RALROVO.AlvoTix.IDE.DialogsForms.IDEOptionsDialog())
            {
                dlg.HWKeyPort = XmlConvert.ToInt32(ConfigurationSettings.AppSettings["COM_NUM_HW_KEY"]);
                dlg.DontUseHWKey = (dlg.HWKeyPort == 0);

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    ChangeAndSaveAppSetting("COM_NUM_HW_KEY", dlg.HWKeyPort.ToString());
                    ConfigurationSettings.AppSettings["COM_NUM_HW_KEY"] = dlg.HWKeyPort.ToString();
                }
            }
        }
        /// <summary>
        /// Stops the refresh timer so no tick runs while the form is being torn down.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            tmRefresh.Enabled = false;
        }

        /// <summary>
        /// Opens a localized support page for a Czech UI culture and the default page otherwise;
        /// any failure to start the browser is ignored.
        /// </summary>
        private void ReportBug()
        {
            try
            {
                switch (System.Globalization.CultureInfo.CurrentUICulture.Name.Substring(0, 2))
                {
                    case "cs":
                        System.Diagnostics.Process.Start(@"http://support.vendor.example/cs/technical-support");
                        break;
                    default:
                        System.Diagnostics.Process.Start(@"http://support.vendor.example/en/technical-support");
                        break;
                }
            }
            catch { }
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Container owning the designer components; Dispose releases everything added to it.
        /// </summary>
        private System.ComponentModel.IContainer components;
		private Janus.Windows.UI.CommandBars.UICommandManager uiCommandManager;
		private Janus.Windows.UI.CommandBars.UICommandBar uiMainMenu;
		private Janus.Windows.UI.CommandBars.UIRebar TopRebar1;
		private Janus.Windows.UI.CommandBars.UICommand cmFile;
		private Janus.Windows.UI.CommandBars.UICommand cmFile1;
		private Janus.Windows.UI.CommandBars.UICommand cmNew;
		private Janus.Windows.UI.CommandBars.UICommand cmNewProject;
		private Janus.Windows.UI.CommandBars.UICommand cmNewProject1;
		private Janus.Windows.UI.CommandBars.UICommand cmOpen;
		private Janus.Windows.UI.CommandBars.UICommand cmOpenProject;
		private Janus.Windows.UI.CommandBars.UICommand cmOpenProject1;
		private Janus.Windows.UI.CommandBars.UICommand cmExit;
		internal Janus.Windows.UI.Dock.UIPanelManager uiMainPanelManager;

        private Janus.Windows.UI.CommandBars.UIRebar BottomRebar1;
		private Janus.Windows.UI.CommandBars.UIRebar LeftRebar1;
		private Janus.Windows.UI.CommandBars.UIRebar RightRebar1;
		private Janus.Windows.UI.Dock.UIPanel uiProjectPanel;
		private Janus.Windows.UI.Dock.UIPanelInnerContainer uiProjectPanelContainer;
		private Janus.Windows.UI.CommandBars.UICommand cmSave;
		private Janus.Windows.UI.CommandBars.UICommand cmSaveAs;
		private System.Windows.Forms.TreeView tvSolution;
		private Janus.Windows.UI.CommandBars.UICommand cmNew1;
		private Janus.Windows.UI.CommandBars.UICommand cmOpen1;
		private Janus.Windows.UI.CommandBars.UICommand Command1;
		private Janus.Windows.UI.CommandBars.UICommand Command2;
		private Janus.Windows.UI.CommandBars.UICommand Separator1;
		private Janus.Windows.UI.CommandBars.UICommand cmExit1;
		private Janus.Windows.UI.CommandBars.UICommand cmNewSolution;
		private Janus.Windows.UI.CommandBars.UICommand cmNewSolution1;
		private System.Windows.Forms.SaveFileDialog dgSave;
		private System.Windows.Forms.OpenFileDialog dgOpen;
		private System.Windows.Forms.FolderBrowserDialog fbDialog;
		private Janus.Windows.UI.CommandBars.UICommand cmOpenSolution;
		private Janus.Windows.UI.CommandBars.UICommand cmOpenSolution1;
		private Janus.Windows.UI.CommandBars.UICommand cmWindows;
		private Janus.Windows.UI.CommandBars.UICommand cmRunPLCProgram;
		private Janus.Windows.UI.CommandBars.UICommand cmStopPLCProgram;
		private Janus.Windows.UI.CommandBars.UICommand cmWindows1;
		private Janus.Windows.UI.CommandBars.UICommand Separator2;
		private Janus.Windows.UI.CommandBars.UICommand cmToggleMDITabs;
		private Janus.Windows.UI.CommandBars.UICommand cmToggleMDITabs1;
		private Janus.Windows.UI.CommandBars.UICommand cmCompile;
		private Janus.Windows.UI.CommandBars.UICommand cmCompile1;
		private Janus.Windows.UI.CommandBars.UICommand Separator3;
		private Janus.Windows.UI.Dock.UIPanel uiCompilerOutputPanel;
		private Janus.Windows.UI.Dock.UIPanelInnerContainer uiCompilerOutputPanelContainer;
		private System.Windows.Forms.ListView lvCompilerOutput;
		private System.Windows.Forms.ColumnHeader colErrorID;
		private System.Windows.Forms.ColumnHeader colMessage;
		private System.Windows.Forms.ColumnHeader colNode;
		private System.Windows.Forms.ColumnHeader colSchema;
		private Janus.Windows.UI.CommandBars.UICommand cmRunPLCProgram2;
		private Janus.Windows.UI.CommandBars.UICommand cmStopPLCProgram2;
		private Janus.Windows.UI.CommandBars.UICommand cmCompile2;
		private Janus.Windows.UI.CommandBars.UICommandBar uiMainToolBar;
		private Janus.Windows.UI.CommandBars.UICommand cmStatistics;
		private Janus.Windows.UI.CommandBars.UICommand cmStatistics1;
		private System.Windows.Forms.Panel pnStatistics;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lbLastCycleDuration;
		private System.Windows.Forms.Label lbDeviceUptime;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Timer tmRefresh;
		private Janus.Windows.UI.CommandBars.UICommand Separator4;
		private Janus.Windows.UI.CommandBars.UICommand Separator5;
		private Janus.Windows.UI.CommandBars.UICommand cmOnlineStatus1;
		private Janus.Windows.UI.CommandBars.UICommand cmRunTarget;
		private Janus.Windows.UI.CommandBars.UICommand cmRunTarget1;
		private Janus.Windows.UI.CommandBars.UICommand cmConnectToDevice;
		private Janus.Windows.UI.CommandBars.UICommand cmConnectToDevice1;
		private Janus.Windows.UI.CommandBars.UICommand cmRunStatus;
		private Janus.Windows.EditControls.UIComboBox cmbRunTarget;
		/// <summary>
		/// Internal: passed to each FUPLA editor form and to ShowSchemaWithGuid together with the
		/// palette tree below.
		/// </summary>
		internal Janus.Windows.UI.Dock.UIPanel uiFUPLAPanel;
		private Janus.Windows.UI.Dock.UIPanelInnerContainer uiFUPLAPanelContainer;
		internal System.Windows.Forms.TreeView tvFBDBoxes;
		private Janus.Windows.UI.Dock.UIPanelGroup uiPanelGroup1;
		private System.Windows.Forms.ImageList ilMainToolBarIcons;
		private Janus.Windows.UI.CommandBars.UICommand cmRunPLCSimulation;
		private Janus.Windows.UI.CommandBars.UICommand cmRunCommunication;
		private Janus.Windows.UI.CommandBars.UICommand cmRunPLCSimulation1;
		private Janus.Windows.UI.CommandBars.UICommand cmRunCommunication1;
		private System.Windows.Forms.ToolTip ttFBDBoxes;
		private Janus.Windows.UI.CommandBars.UICommand cmHelpGroup;
		private Janus.Windows.UI.CommandBars.UICommand cmHelpGroup1;
		private Janus.Windows.UI.CommandBars.UICommand cmHelpContents;
		private Janus.Windows.UI.CommandBars.UICommand cmHelpIndex;
		private Janus.Windows.UI.CommandBars.UICommand cmHelpSerach;
		private Janus.Windows.UI.CommandBars.UICommand cmHelpAbout;
		private Janus.Windows.UI.CommandBars.UICommand cmHelpContents1;
		private Janus.Windows.UI.CommandBars.UICommand cmHelpIndex1;
		private Janus.Windows.UI.CommandBars.UICommand cmHelpSerach1;
		private Janus.Windows.UI.CommandBars.UICommand Separator6;
		private Janus.Windows.UI.CommandBars.UICommand cmHelpAbout1;
		private Janus.Windows.UI.CommandBars.UICommand cmHelpDynamic;
		private Janus.Windows.UI.CommandBars.UICommand cmHelpDynamic1;
		private System.Windows.Forms.ImageList ilFBDBoxes;
		private Janus.Windows.UI.CommandBars.UICommand cmdExpand;
		private Janus.Windows.UI.CommandBars.UICommand cmdExpand1;
		private Janus.Windows.UI.CommandBars.UICommand cmdExpandAll;
		private Janus.Windows.UI.CommandBars.UICommand cmdExpandAll1;
		private Janus.Windows.UI.CommandBars.UICommand Separator7;
		private Janus.Windows.UI.CommandBars.UICommandManager uiFBDCommandManager;
		private Janus.Windows.UI.CommandBars.UICommand cmdExpand2;
		private Janus.Windows.UI.CommandBars.UICommand cmdExpandAll2;
		private Janus.Windows.UI.CommandBars.UICommand cmdCollapse;
		private Janus.Windows.UI.CommandBars.UICommand cmdHelp;
		private Janus.Windows.UI.CommandBars.UIContextMenu FBDTreeContextMenu;

		private Janus.Windows.UI.CommandBars.UICommand cmdExpand3;
		private Janus.Windows.UI.CommandBars.UICommand cmdExpandAll3;
		private Janus.Windows.UI.CommandBars.UICommand cmdCollapse1;
		private Janus.Windows.UI.CommandBars.UICommand Separator8;
		private Janus.Windows.UI.CommandBars.UICommand cmdHelp1;
		private Janus.Windows.UI.CommandBars.UIRebar TopRebar2;
		private Janus.Windows.UI.CommandBars.UIRebar BottomRebar2;
		private Janus.Windows.UI.CommandBars.UIRebar LeftRebar2;
		private Janus.Windows.UI.CommandBars.UIRebar RightRebar2;
		private Janus.Windows.UI.CommandBars.UICommand Separator9;
		private Janus.Windows.UI.CommandBars.UICommand cmRecentSolutions;
		private Janus.Windows.UI.CommandBars.UICommand cmRecentSolutions1;
		private Janus.Windows.UI.CommandBars.UICommand Separator10;
		private Janus.Windows.UI.CommandBars.UICommand cmLocalRun1;
		private Janus.Windows.UI.CommandBars.UICommand cmLocalRun;
		private Janus.Windows.UI.CommandBars.UICommand cmRemote;
		private Janus.Windows.UI.CommandBars.UICommand cmRemoteFileManager;
		private Janus.Windows.UI.CommandBars.UICommand cmRemote1;
		private Janus.Windows.UI.CommandBars.UICommand cmRemoteFileManager1;
		private Janus.Windows.UI.CommandBars.UICommand cmRemoteConfiguration;
		private Janus.Windows.UI.CommandBars.UICommand cmRemoteConfiguration1;
		private System.Windows.Forms.Label label2;
		private Janus.Windows.UI.CommandBars.UICommand cmOpenSolution2;
		private Janus.Windows.UI.CommandBars.UICommand cmMDIWindowsArrangement;
		private Janus.Windows.UI.CommandBars.UICommand cmMDIWindowsArrangement1;
		private Janus.Windows.UI.CommandBars.UICommand cmMDICascade;
		private Janus.Windows.UI.CommandBars.UICommand cmMDITileVertical;
		private Janus.Windows.UI.CommandBars.UICommand cmMDITileHorizontal;
		private Janus.Windows.UI.CommandBars.UICommand cmMDICascade1;
		private Janus.Windows.UI.CommandBars.UICommand cmMDITileVertical1;
		private Janus.Windows.UI.CommandBars.UICommand cmMDITileHorizontal1;
		private Janus.Windows.UI.CommandBars.UICommand cmWindowsResetDesktop;
		private Janus.Windows.UI.CommandBars.UICommand cmWindowsResetDesktop1;
		private Janus.Windows.UI.CommandBars.UICommand cmAutomatIndication;
		private Janus.Windows.UI.CommandBars.UICommand cmAutomatIndication1;
		private Janus.Windows.UI.CommandBars.UICommand Separator11;
		private Janus.Windows.UI.CommandBars.UICommand cmShowProjectPanel;
		private Janus.Windows.UI.CommandBars.UICommand cmShowProjectPanel1;
		private Janus.Windows.UI.StatusBar.UIStatusBar sbStatusBar;
		private Janus.Windows.UI.CommandBars.UICommand cmRun;
		private Janus.Windows.UI.CommandBars.UICommand cmRunPLCProgram1;
		private Janus.Windows.UI.CommandBars.UICommand cmRunPLCSimulation2;
		private Janus.Windows.UI.CommandBars.UICommand cmRunCommunication2;
		private Janus.Windows.UI.CommandBars.UICommand cmStopPLCProgram1;
		private Janus.Windows.UI.CommandBars.UICommand cmConnectToDevice2;
		private Janus.Windows.UI.CommandBars.UICommand cmRun1;

		private Janus.Windows.UI.CommandBars.UICommand cmSendValuesToAlvoTix;
		private Janus.Windows.UI.CommandBars.UICommand cmRetrieveValuesFromAlvoTix;
		private Janus.Windows.UI.CommandBars.UICommand cmStartRemoteRefresh;
		private Janus.Windows.UI.CommandBars.UICommand cmStopRemoteRefresh;
		private Janus.Windows.UI.CommandBars.UICommand Separator12;
		private Janus.Windows.UI.CommandBars.UICommand Separator13;
		private Janus.Windows.UI.CommandBars.UICommand cmStartRemoteRefresh1;
		private Janus.Windows.UI.CommandBars.UICommand cmStopRemoteRefresh1;
		private Janus.Windows.UI.CommandBars.UICommand cmUpload;
		private Janus.Windows.UI.CommandBars.UICommand cmDownload;
		private Janus.Windows.UI.CommandBars.UICommand cmSendValuesToAlvoTix1;
		private Janus.Windows.UI.CommandBars.UICommand cmRetrieveValuesFromAlvoTix1;
		private Janus.Windows.UI.CommandBars.UICommand cmUploadProject;
		private Janus.Windows.UI.CommandBars.UICommand cmDownloadProject;
		private Janus.Windows.UI.CommandBars.UICommand cmUploadConfiguration;
		private Janus.Windows.UI.CommandBars.UICommand cmDownloadConfiguration;
		private Janus.Windows.UI.CommandBars.UICommand cmUploadProject1;
		private Janus.Windows.UI.CommandBars.UICommand cmUploadConfiguration1;
		private Janus.Windows.UI.CommandBars.UICommand cmDownloadProject1;
		private Janus.Windows.UI.CommandBars.UICommand cmDownloadConfiguration1;
		private Janus.Windows.UI.CommandBars.UICommand cmUpload1;
		private Janus.Windows.UI.CommandBars.UICommand cmDownload1;
		private Janus.Windows.UI.CommandBars.UICommand Separator14;
		private Janus.Windows.UI.CommandBars.UICommand cmTools1;
		private Janus.Windows.UI.CommandBars.UICommand cmTools;
		private Janus.Windows.UI.CommandBars.UICommand cmOptions1;
		private Janus.Windows.UI.CommandBars.UICommand cmOptions;
		private System.Windows.Forms.ImageList ilSolutionView;
		#endregion
	}
}
