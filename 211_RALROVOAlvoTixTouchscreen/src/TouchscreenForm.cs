/*
 * Runs a full-screen touchscreen front end for the AlvoTix runtime. Main turns the command line
 * into a screen rectangle, a configuration file name and flags, and uses a named mutex to detect a
 * second instance. The constructor loads localization and configuration and sizes the form. The
 * Load event then either closes the form or calls Start, which waits out the configured start
 * delay, loads the visual definitions, builds one content page and one button per panel, starts
 * communication and hooks the alarm events. A one-second timer retries communication, rotates
 * pages in auto-switch mode, refreshes visuals and alarms, counts down the automatic logout and
 * updates the status labels.
 */
#region

using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using RALROVO.CodeSnippets.Versions.Parsers;
using RALROVO.AlvoTix.AlarmsRepository.Runtime;
using RALROVO.AlvoTix.Client.Configurator;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;

#endregion

namespace RALROVO.AlvoTix.Touchscreen
{
    public class TouchscreenForm : Form
    {
        /// <summary>
        /// Signature used to marshal alarm callbacks through Invoke onto the form's UI thread.
        /// </summary>
        private delegate void AlarmsCheckDelegate(AlarmItem alarm_item);

        /// <summary>
        /// Number of one-second timer ticks between communication retries while no connection has
        /// succeeded yet; because the check uses a post-increment, a retry happens on every
        /// sixteenth tick.
        /// </summary>
        private const int TIMER_RECONNECT_COUNT = 15;
        /// <summary>
        /// Automatic logout delay in timer ticks; with the 1000 ms timer interval, 900 ticks is
        /// about fifteen minutes.
        /// </summary>
        private const int DEFAULT_LOGOUT_TIMEOUT = 900;
        /// <summary>
        /// Index into imageList for the login button's logged-out look; it matches the designer's
        /// initial btLogin.ImageIndex of 3, and LOGOUT_IMAGE_INDEX is shown while logged in.
        /// </summary>
        private const int LOGIN_IMAGE_INDEX = 3;
        private const int LOGOUT_IMAGE_INDEX = 2;
        /// <summary>
        /// A configuration argument with this extension is read as a combined file holding
        /// connections, window properties and visual definitions, rather than as a plain
        /// configuration file.
        /// </summary>
        private const string TOUCH_FILE_EXTENSION = ".touch";

        /// <summary>
        /// Static handle to the running form, so dialogs can reach its localization dictionary and
        /// TopMost setting through this field.
        /// </summary>
        internal static Form TouchscreenMainForm;
        internal LocalizationDictionary mLocalizationDictionary;
        private Button btClose;
        public Panel pnContent;
        private System.Windows.Forms.Timer tmUpdate;
        private Panel pnPanelButtons;
        private Button btLogin;
        private Label lbState;
        private Label lbLocked;
        private Label lbComError;
        private Panel pnHeader;
        private Button btAlarms;
        private ImageList imageList;
        private Button btSetTime;
        private Label lbVersion;
        private Label lbGSM;
        private Label lbLogoutTimeout;

        private IContainer components;

        /// <summary>
        /// Client rectangle captured at construction; Start reapplies its width and height to the
        /// form.
        /// </summary>
        public Rectangle TouchSize
        {
            get { return m_size; }
            set { m_size = value; }
        }

        /// <summary>
        /// Forwards to the process-wide TouchscreenConfiguration.CurrentConfiguration, so setting
        /// it replaces the configuration that every other member reads.
        /// </summary>
        public static TouchscreenConfiguration Configuration
        {
            get { return TouchscreenConfiguration.CurrentConfiguration; }
            set { TouchscreenConfiguration.CurrentConfiguration = value; }
        }

        /// <summary>
        /// The close button's visibility also serves as the logged-in flag in btLogin_Click and
        /// FillButtons, so setting this changes the login state too.
        /// </summary>
        public bool ShowCloseButton
        {
           get { return btClose.Visible; }
           set { btClose.Visible = value; }
        }

        public bool ShowLoginButton
        {
            get { return btLogin.Visible; }
            set { btLogin.Visible = value; }
        }

        private VisualsManipulation m_visuals;
        /// <summary>
        /// True once StartCommunication has reported success; while false, the timer keeps
        /// retrying.
        /// </summary>
        private bool m_once_connected;
        /// <summary>
        /// Ticks counted since the last communication retry; compared against
        /// TIMER_RECONNECT_COUNT.
        /// </summary>
        private int m_tries;
        /// <summary>
        /// Set by LoadConfig when no configuration file was found; the Load handler then closes the
        /// form before Start runs.
        /// </summary>
        private bool m_no_config_file;
        
        /// <summary>
        /// Ticks since the last login; it reaches m_logout_timeout and triggers Logout, then
        /// restarts at zero.
        /// </summary>
        private int m_logout_counter;
        private int m_logout_timeout;

        private AlarmDialog m_alarm_dialog;

        /// <summary>
        /// Captured from the designer color so DoAlarmsCheck can restore it when no alarm count
        /// matches.
        /// </summary>
        private System.Drawing.Color m_alarm_button_default_color;

        private Rectangle m_size;
        
        /// <summary>
        /// True only when another instance holds the mutex and this one is not windowed.
        /// </summary>
        bool m_AlreadyRunning;
        bool m_AutoSwitchPanels;
        int m_AutoSwitchInterval = 60;
        /// <summary>
        /// MinValue makes the first timer tick in auto-switch mode switch pages at once.
        /// </summary>
        DateTime m_LastAutoSwitchTime = DateTime.MinValue;
        /// <summary>
        /// Index into m_visuals.Panels of the page shown by auto-switching; it starts at 0, so the
        /// first automatic switch moves to index 1.
        /// </summary>
        int m_CurrentPanel;

        public TouchscreenForm(string touch_config_file, Rectangle working_area, bool windowed, bool ignore_config_file_existence, bool show_close_button, bool alreadyRunning, bool autoSwitchPanels, int autoSwitchInterval)
        {
            InitializeComponent();

            // Localization is loaded first because TranslateInfoStrings and the Gadget message
            // below both read mLocalizationDictionary.
            LoadLocalizationDictionary();
            TranslateInfoStrings();

            TouchscreenMainForm = this;
            // Translates the static message shown when a value is changed without login, with its
            // current text passed as the default.
            Gadget.CANNOT_CHANGE_VALUE_STRING = 
                mLocalizationDictionary.GetTranslatedText("YouHaveToLoginToBeAbleToSetValues", Gadget.CANNOT_CHANGE_VALUE_STRING);

            // For a .touch file, the default configuration beside the executable is loaded first
            // (LoadConfig gets an empty name), and the touch file then overlays connections and
            // window properties, so its values take precedence.
            if (Path.GetExtension(touch_config_file) == TOUCH_FILE_EXTENSION)
            {
                LoadConfig(ignore_config_file_existence, "");
                TouchscreenConfiguration.CurrentConfiguration.LoadConnectionsFromTouchFile(touch_config_file, true);
                TouchscreenConfiguration.CurrentConfiguration.LoadTouchscreenWindowProperties(touch_config_file, true);
                TouchscreenConfiguration.CurrentConfiguration.VisualDefinitionFile = touch_config_file;

                if (TouchscreenConfiguration.CurrentConfiguration.RunInWindow)
                {
                    // When the touch file asks for a window, its stored size is enlarged by 96 in
                    // height and 16 in width before it becomes the working area.
                    TouchscreenConfiguration.CurrentConfiguration.WindowHeight += 96;
                    TouchscreenConfiguration.CurrentConfiguration.WindowWidth += 16;
                }
            }
            else
            {
                LoadConfig(ignore_config_file_existence, touch_config_file);
            }

            // An explicit windowed argument wins; otherwise the configuration decides, and only
            // then is the configured window rectangle used in place of the passed working area.
            if (!windowed)
            {
                windowed = TouchscreenConfiguration.CurrentConfiguration.RunInWindow;
                if (windowed)
                {
                    working_area = new Rectangle(TouchscreenConfiguration.CurrentConfiguration.WindowLeft, TouchscreenConfiguration.CurrentConfiguration.WindowTop,
                                             TouchscreenConfiguration.CurrentConfiguration.WindowWidth, TouchscreenConfiguration.CurrentConfiguration.WindowHeight);
                }
            }

            // A second instance is refused only in full-screen mode; windowed instances may run
            // alongside another.
            m_AlreadyRunning = alreadyRunning && !windowed;
            

            // Switches the borderless, top-most, maximized designer defaults to a normal resizable
            // dialog-style window.
            if (windowed)
            {
                FormBorderStyle = FormBorderStyle.FixedDialog;
                WindowState = FormWindowState.Normal;
                ControlBox = true;
                TopMost = false;
                MinimizeBox = true;
                MaximizeBox = true;
            }

            Location = new Point(working_area.Left, working_area.Top);
            // Converts the working area to a size, for example Rectangle.FromLTRB(0, 0, 800, 600)
            // gives an 800 by 600 form at 0,0.
            Size = new Size(working_area.Right - working_area.Left, working_area.Bottom - working_area.Top);

            if (show_close_button)
            {
                btClose.Visible = true;
            }

            m_size = new Rectangle(0, 0, Size.Width, Size.Height);
            
            m_once_connected = false;
            m_tries = 0;
            m_logout_counter = 0;
            m_logout_timeout = DEFAULT_LOGOUT_TIMEOUT;

            m_alarm_button_default_color = btAlarms.BackColor;

            m_visuals = new VisualsManipulation();

            m_AutoSwitchPanels = autoSwitchPanels;
            m_AutoSwitchInterval = autoSwitchInterval;
            // Auto-switch mode hides every interactive header button, so the display can only be
            // watched and not operated from the header.
            if (m_AutoSwitchPanels)
            {
                btAlarms.Visible = false;
                btClose.Visible = false;
                btLogin.Visible = false;
                btSetTime.Visible = false;
            }

            lbVersion.Text = AlvoTixVersionParser.GetVersionText(Assembly.GetExecutingAssembly().GetName().Version);
            // The version and GSM labels are right-aligned against the client area after the
            // version text has set the auto-sized label width.
            lbVersion.Location = new Point(ClientRectangle.Right - lbVersion.Size.Width, lbVersion.Location.Y);
            lbGSM.Location = new Point(ClientRectangle.Right - lbGSM.Size.Width, lbGSM.Location.Y);
        }

        /// <summary>
        /// Picks the dictionary by the first two letters of the UI culture name, for example
        /// "de-DE" gives "de.lng". Any failure, including a culture name shorter than two
        /// characters such as the invariant culture's empty name, falls back to an empty
        /// dictionary.
        /// </summary>
        private void LoadLocalizationDictionary()
        {
            try
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                string dictionary_filename = c.Name.Substring(0, 2) + ".lng";
                mLocalizationDictionary = LocalizationDictionary.LoadDictionary(dictionary_filename);
            }
            catch
            {
                mLocalizationDictionary = new LocalizationDictionary();
            }
        }

        /// <summary>
        /// Fills the shared static status strings of VisualsManipulation, each key paired with its
        /// English default text. These run before any VisualsManipulation instance exists, so every
        /// later status display uses the translated text.
        /// </summary>
        private void TranslateInfoStrings()
        {
            VisualsManipulation.IS_NOT_CONNECTED = mLocalizationDictionary.GetTranslatedText("NotConnected", "Not connected");
            VisualsManipulation.IS_STARTING = mLocalizationDictionary.GetTranslatedText("Starting", "Starting...");
            VisualsManipulation.IS_WAITING = mLocalizationDictionary.GetTranslatedText("Waiting", "Waiting...");
            VisualsManipulation.IS_CONNECTING = mLocalizationDictionary.GetTranslatedText("Connecting", "Connecting...");

            VisualsManipulation.IS_COMMUNICATION_RUN_ONLY = mLocalizationDictionary.GetTranslatedText("CommunicationRunOnly", "Communication run only");
            VisualsManipulation.IS_EVALUATION_RUN_ONLY = mLocalizationDictionary.GetTranslatedText("EvaluationRunOnly", "Evaluation run only");
            VisualsManipulation.IS_FULL_RUN = mLocalizationDictionary.GetTranslatedText("FullRun", "Full run");
            VisualsManipulation.IS_STOPPED = mLocalizationDictionary.GetTranslatedText("Stopped", "Stopped");
            VisualsManipulation.IS_SHUTING_DOWN = mLocalizationDictionary.GetTranslatedText("ShuttingDown", "Shutting down");

            VisualsManipulation.IS_LOCKED = mLocalizationDictionary.GetTranslatedText("Locked", "locked");
            // The locked label is not set in the designer, so it gets its text only here.
            lbLocked.Text = VisualsManipulation.IS_LOCKED;
        }

        /// <summary>
        /// Disposes the designer container, which owns the image list and the update timer.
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

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer layout for a 640 by 480 client area; the constructor later moves and resizes
        /// the form, and the anchors stretch the content and button panels with it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TouchscreenForm));
            this.pnContent = new System.Windows.Forms.Panel();
            this.lbLocked = new System.Windows.Forms.Label();
            this.btClose = new System.Windows.Forms.Button();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.tmUpdate = new System.Windows.Forms.Timer(this.components);
            this.pnPanelButtons = new System.Windows.Forms.Panel();
            this.btLogin = new System.Windows.Forms.Button();
            this.lbState = new System.Windows.Forms.Label();
            this.lbComError = new System.Windows.Forms.Label();
            this.pnHeader = new System.Windows.Forms.Panel();
            this.btAlarms = new System.Windows.Forms.Button();
            this.btSetTime = new System.Windows.Forms.Button();
            this.lbVersion = new System.Windows.Forms.Label();
            this.lbGSM = new System.Windows.Forms.Label();
            this.lbLogoutTimeout = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // pnContent
            // 
            this.pnContent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnContent.Location = new System.Drawing.Point(8, 40);
            this.pnContent.Name = "pnContent";
            this.pnContent.Size = new System.Drawing.Size(624, 384);
            this.pnContent.TabIndex = 0;
            // 
            // lbLocked
            // 
            this.lbLocked.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbLocked.Location = new System.Drawing.Point(488, 24);
            this.lbLocked.Name = "lbLocked";
            this.lbLocked.Size = new System.Drawing.Size(56, 16);
            this.lbLocked.TabIndex = 0;
            // 
            // btClose
            // 
            this.btClose.ImageIndex = 1;
            this.btClose.ImageList = this.imageList;
            this.btClose.Location = new System.Drawing.Point(64, 8);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(52, 27);
            this.btClose.TabIndex = 1;
            this.btClose.Visible = false;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.White;
            this.imageList.Images.SetKeyName(0, "");
            this.imageList.Images.SetKeyName(1, "");
            this.imageList.Images.SetKeyName(2, "");
            this.imageList.Images.SetKeyName(3, "");
            this.imageList.Images.SetKeyName(4, "");
            // 
            // tmUpdate
            // 
            this.tmUpdate.Interval = 1000;
            this.tmUpdate.Tick += new System.EventHandler(this.tmUpdate_Tick);
            // 
            // pnPanelButtons
            // 
            this.pnPanelButtons.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnPanelButtons.Location = new System.Drawing.Point(8, 432);
            this.pnPanelButtons.Name = "pnPanelButtons";
            this.pnPanelButtons.Size = new System.Drawing.Size(624, 40);
            this.pnPanelButtons.TabIndex = 3;
            // 
            // btLogin
            // 
            this.btLogin.ImageIndex = 3;
            this.btLogin.ImageList = this.imageList;
            this.btLogin.Location = new System.Drawing.Point(8, 8);
            this.btLogin.Name = "btLogin";
            this.btLogin.Size = new System.Drawing.Size(52, 27);
            this.btLogin.TabIndex = 4;
            this.btLogin.Click += new System.EventHandler(this.btLogin_Click);
            // 
            // lbState
            // 
            this.lbState.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbState.Location = new System.Drawing.Point(488, 8);
            this.lbState.Name = "lbState";
            this.lbState.Size = new System.Drawing.Size(136, 16);
            this.lbState.TabIndex = 5;
            // 
            // lbComError
            // 
            this.lbComError.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbComError.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lbComError.ForeColor = System.Drawing.Color.Red;
            this.lbComError.Location = new System.Drawing.Point(532, 24);
            this.lbComError.Name = "lbComError";
            this.lbComError.Size = new System.Drawing.Size(96, 16);
            this.lbComError.TabIndex = 6;
            this.lbComError.Text = "COMM ERROR";
            this.lbComError.Click += new System.EventHandler(this.lbComError_Click);
            // 
            // pnHeader
            // 
            this.pnHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnHeader.Location = new System.Drawing.Point(216, 8);
            this.pnHeader.Name = "pnHeader";
            this.pnHeader.Size = new System.Drawing.Size(272, 24);
            this.pnHeader.TabIndex = 8;
            // 
            // btAlarms
            // 
            this.btAlarms.ImageIndex = 0;
            this.btAlarms.ImageList = this.imageList;
            this.btAlarms.Location = new System.Drawing.Point(120, 8);
            this.btAlarms.Name = "btAlarms";
            this.btAlarms.Size = new System.Drawing.Size(52, 27);
            this.btAlarms.TabIndex = 9;
            this.btAlarms.Click += new System.EventHandler(this.btAlarms_Click);
            // 
            // btSetTime
            // 
            this.btSetTime.ImageIndex = 4;
            this.btSetTime.ImageList = this.imageList;
            this.btSetTime.Location = new System.Drawing.Point(176, 8);
            this.btSetTime.Name = "btSetTime";
            this.btSetTime.Size = new System.Drawing.Size(36, 27);
            this.btSetTime.TabIndex = 10;
            this.btSetTime.Visible = false;
            this.btSetTime.Click += new System.EventHandler(this.btSetTime_Click);
            // 
            // lbVersion
            // 
            this.lbVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbVersion.AutoSize = true;
            this.lbVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lbVersion.Location = new System.Drawing.Point(596, 0);
            this.lbVersion.Name = "lbVersion";
            this.lbVersion.Size = new System.Drawing.Size(36, 12);
            this.lbVersion.TabIndex = 11;
            this.lbVersion.Text = "version";
            // 
            // lbGSM
            // 
            this.lbGSM.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbGSM.AutoSize = true;
            this.lbGSM.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lbGSM.Location = new System.Drawing.Point(605, 12);
            this.lbGSM.Name = "lbGSM";
            this.lbGSM.Size = new System.Drawing.Size(27, 12);
            this.lbGSM.TabIndex = 12;
            this.lbGSM.Text = "GSM";
            // 
            // lbLogoutTimeout
            // 
            this.lbLogoutTimeout.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbLogoutTimeout.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lbLogoutTimeout.Location = new System.Drawing.Point(622, 25);
            this.lbLogoutTimeout.Name = "lbLogoutTimeout";
            this.lbLogoutTimeout.Size = new System.Drawing.Size(19, 12);
            this.lbLogoutTimeout.TabIndex = 13;
            this.lbLogoutTimeout.Text = "t";
            this.lbLogoutTimeout.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // TouchscreenForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(640, 480);
            this.ControlBox = false;
            this.Controls.Add(this.lbLogoutTimeout);
            this.Controls.Add(this.lbGSM);
            this.Controls.Add(this.lbVersion);
            this.Controls.Add(this.btSetTime);
            this.Controls.Add(this.btAlarms);
            this.Controls.Add(this.pnHeader);
            this.Controls.Add(this.lbComError);
            this.Controls.Add(this.lbState);
            this.Controls.Add(this.btLogin);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.pnContent);
            this.Controls.Add(this.lbLocked);
            this.Controls.Add(this.pnPanelButtons);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TouchscreenForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "JalmeDor Touchscreen";
            this.TopMost = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.TouchscreenForm_Load);
            this.Closing += new CancelEventHandler(TouchscreenForm_Closing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// The STA thread model is required for Windows Forms dialogs and the clipboard.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool created_new;
            // The mutex is created owned and kept referenced until Application.Run returns;
            // created_new is false when another process already holds the same name, and that is
            // passed on as alreadyRunning.
            Mutex m = new Mutex(true, "AEAADCBF-81C4-4308-85E5-474D706F5900", out created_new);

            // Defaults: primary screen working area, no configuration file, full screen, no
            // auto-switching, 60 seconds per page.
            Rectangle r = Screen.PrimaryScreen.WorkingArea;
            string file_name = "";
            bool windowed = false;
            bool autoSwitchPanels = false;
            int autoSwitchinterval = 60;

            // Arguments are applied in order, so later forms override earlier ones: the positional
            // form "file width height windowed", then the parser's positional group, then named
            // keys.
            if (args.Length > 0)
            {
                file_name = args[0];
                // Positional form, for example "panel.touch 800 600 true" gives a 0,0,800,600
                // rectangle in a window. A parse error is swallowed and leaves any values already
                // assigned.
                if (args.Length == 4)
                {
                    try
                    {
                        r = Rectangle.FromLTRB(0, 0, int.Parse(args[1]), int.Parse(args[2]));
                        file_name = args[0];
                        windowed = bool.Parse(args[3]);
                    }
                    catch
                    {

                    }
                }

                CommandLineParser cmdParser = new CommandLineParser();
                cmdParser.ParseParameters(args);

                // Repeats the positional form through the parser when its empty key holds exactly
                // four values.
                if (cmdParser.HasKey("") && cmdParser[""].Values.Count == 4)
                {
                    r = Rectangle.FromLTRB(0, 0, int.Parse(cmdParser[""].Values[1] as string), int.Parse(cmdParser[""].Values[2] as string));

                    file_name = cmdParser[""].Values[0] as string;
                    windowed = bool.Parse(cmdParser[""].Values[3] as string);
                }

                if (cmdParser.HasKey("config"))
                {
                    CommandLineParser.CommandLineParameter param = cmdParser["config"];
                    file_name = param.GetAllValues();
                }

                if (cmdParser.HasKey("windowed"))
                {
                    windowed = true;
                }

                // Width and height are set independently of position, for example -left 100 -width
                // 800 gives X 100, Width 800 and Right 900.
                if (cmdParser.HasKey("width"))
                {
                    CommandLineParser.CommandLineParameter param = cmdParser["width"];
                    r.Width = int.Parse(param.GetAllValues());
                }

                if (cmdParser.HasKey("height"))
                {
                    CommandLineParser.CommandLineParameter param = cmdParser["height"];
                    r.Height = int.Parse(param.GetAllValues());
                }

                if (cmdParser.HasKey("left"))
                {
                    CommandLineParser.CommandLineParameter param = cmdParser["left"];
                    r.X = int.Parse(param.GetAllValues());
                }

                if (cmdParser.HasKey("top"))
                {
                    CommandLineParser.CommandLineParameter param = cmdParser["top"];
                    r.Y = int.Parse(param.GetAllValues());
                }

                // The interval is read only together with the autoSwitchPanels flag; a missing or
                // unparsable interval keeps the 60-second default.
                if (cmdParser.HasKey("autoSwitchPanels"))
                {
                    autoSwitchPanels = true;

                    try
                    {
                        autoSwitchinterval = int.Parse(cmdParser["autoSwitchInterval"].GetAllValues());
                    }
                    catch { }
                }
            }

            // Arguments six and five are fixed: the configuration file's existence is always
            // checked and the close button starts hidden.
            Application.Run(new TouchscreenForm(file_name, r, windowed, false, false, !created_new, autoSwitchPanels, autoSwitchinterval));
            m.GetType();                        // Simple dummy Mutex use to avoid compiler warning m was not used
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// If the given file does not exist, including an empty name, alvotix_touchscreen.config in
        /// the executable's folder is tried instead. If that is also missing and existence is not
        /// ignored, a warning is shown and m_no_config_file makes the Load handler close the form.
        /// Load errors are swallowed, which leaves the current configuration as it was.
        /// </summary>
        private void LoadConfig(bool ignore_config_file_existence, string configFileName)
        {
            if (!File.Exists(configFileName))
            {
                configFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName)
                                 + Path.DirectorySeparatorChar
                                 + "alvotix_touchscreen.config";
            }

            if (!File.Exists(configFileName) && !ignore_config_file_existence)
            {
                MessageBox.Show(string.Format("Configuration file \"{0}\" not found. Use touchscreen config to create one.",
                                configFileName),
                    "Config file not found",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                m_no_config_file = true;
            }
            else
            {
                try
                {
                    TouchscreenConfiguration.CurrentConfiguration.Load(configFileName);
                }
                catch{}
            }
        }

        /// <summary>
        /// Runs from the Load handler on the UI thread and performs the whole startup sequence; the
        /// update timer is enabled only after the visuals are loaded, since every tick uses them.
        /// </summary>
        private void Start()
        {
            // A windowed form keeps its captured client size so borders are added outside it;
            // otherwise the captured size is applied to the whole form.
            if (WindowState == FormWindowState.Normal)
            {
                ClientSize = new Size(m_size.Width, m_size.Height);
            }
            else
            {
                Size = new Size(m_size.Width, m_size.Height);
            }
            
            lbState.Text = VisualsManipulation.IS_WAITING;
            Invalidate(true);

            int timeout = 0;
            try
            {
                timeout = TouchscreenConfiguration.CurrentConfiguration.TimeoutAfterStart;
            }
            catch{}
            // Waits the configured number of seconds in one-second steps, pumping messages with
            // DoEvents so the form stays responsive. A close during the wait sets m_closing, and
            // startup then stops here.
            for (int i = 0; i < timeout; i++)
            {
                Thread.Sleep(1000);

                Application.DoEvents();
                if(m_closing)
                {
                    return;
                }
            }

            try
            {
                // A configuration read error restores the default logout delay; a value of zero or
                // less disables automatic logout in the timer.
                m_logout_timeout = TouchscreenConfiguration.CurrentConfiguration.LogoutTimeout;
            }
            catch
            {
                m_logout_timeout = DEFAULT_LOGOUT_TIMEOUT;
            }

            lbState.Text = VisualsManipulation.IS_CONNECTING;

            m_visuals.TouchscreenWindowed = (WindowState == FormWindowState.Normal);
            m_visuals.TouchWindowSize = Size;

            string visual_definition_file = "";
            try
            {
                visual_definition_file = TouchscreenConfiguration.CurrentConfiguration.VisualDefinitionFile;
                // A definition file missing at its configured path is looked up by file name in
                // the executable's folder instead.
                if (!File.Exists(visual_definition_file))
                {
                    visual_definition_file = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName)
                                     + Path.DirectorySeparatorChar
                                     + Path.GetFileName(visual_definition_file);

                }
            }
            catch{}

            if (File.Exists(visual_definition_file))
            {
                // A definition path without a folder gets a base path derived from the
                // executable's location; otherwise its own folder, with a trailing separator,
                // becomes the base for relative image files.
                if(Path.GetDirectoryName(visual_definition_file) == "")
                {
                    m_visuals.DefinitionFilePath = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName))
                                     + Path.DirectorySeparatorChar;
                }
                else
                {
                    m_visuals.DefinitionFilePath = Path.GetDirectoryName(visual_definition_file) + Path.DirectorySeparatorChar;
                }
                m_visuals.LoadVisuals(visual_definition_file);

                // Pages and buttons are built before communication starts; FillButtons(false)
                // starts in the logged-out state with hidden panels left out.
                FillPanels();
                FillButtons(false);

                m_once_connected = m_visuals.StartCommunication();
                tmUpdate.Enabled = true;
            }
            else
            {
                MessageBox.Show(string.Format("Visual definition file not found. Please create one.\n[{0}]", TouchscreenConfiguration.CurrentConfiguration.VisualDefinitionFile));
            }

            // Runs even when no definition file was found; SetUnLocked only acts when m_visuals
            // exists, which it always does after the constructor.
            SetUnLocked(TouchscreenConfiguration.CurrentConfiguration.StartUnlocked);

            // The alarm dialog is created only when there are alarms to check, and the
            // raised-alarm handler that shows it is only hooked in that case, so DoAlarmRaiseCheck
            // never sees a null dialog.
            if (m_visuals.Alarms != null && m_visuals.Alarms.AlarmsToCheck.Count > 0)
            {
                m_alarm_dialog = new AlarmDialog(m_visuals.SetAlarmAckResValue, m_visuals.AlarmsManip);
                m_alarm_dialog.Owner = this;
                m_alarm_dialog.TopMost = TopMost;
                m_alarm_dialog.TranslateForm(mLocalizationDictionary);

                // Every alarm state change recolors the alarms button; raised alarms can
                // additionally open the dialog below.
                m_visuals.Alarms.OnAlarmRaised += AlarmsCheck;
                m_visuals.Alarms.OnAlarmReRaised += AlarmsCheck;
                m_visuals.Alarms.OnAlarmAcknowledged += AlarmsCheck;
                m_visuals.Alarms.OnAlarmCanceled += AlarmsCheck;
                m_visuals.Alarms.OnAlarmReset += AlarmsCheck;

                if (TouchscreenConfiguration.CurrentConfiguration.ShowAlarmDialog)
                {
                    m_visuals.Alarms.OnAlarmRaised += AlarmRaisedCheck;
                }
            }
            else
            {
                // With no alarms to check, the alarms button stays disabled for the whole run.
                btAlarms.Enabled = false;
            }

            GC.Collect();
        }

        /// <summary>
        /// Sets operate permission and the lock indicator together: unlocked allows operating,
        /// hides the locked label and shows the time button; locked does the reverse.
        /// </summary>
        public void SetUnLocked(bool start_unlocked)
        {
            if (m_visuals != null)
            {
                if (start_unlocked)
                {
                    m_visuals.AllowOperate = true;
                    lbLocked.Visible = false;
                    btSetTime.Visible = true;
                }
                else
                {
                    m_visuals.AllowOperate = false;
                    lbLocked.Visible = true;
                    btSetTime.Visible = false;
                }
            }
        }

        /// <summary>
        /// Runs every 1000 ms as set in the designer, and only after Start has loaded the visuals.
        /// </summary>
        private void tmUpdate_Tick(object sender, EventArgs e)
        {
            if (!m_once_connected)
            {
                // Tracing the post-increment: m_tries runs 0 to 15 without a retry, and on the
                // tick where it was 15 the attempt runs and it resets to 0, so a retry comes every
                // sixteenth qualifying tick.
                if (!m_visuals.Connections.Connected || m_visuals.Connections.LoggedIn)
                {
                    if (m_tries++ >= TIMER_RECONNECT_COUNT)
                    {
                        // The connecting text is only shown during the attempt; the previous state
                        // text is put back afterwards.
                        string old_state = lbState.Text;
                        lbState.Text = VisualsManipulation.IS_CONNECTING;

                        m_once_connected = m_visuals.StartCommunication();
                        m_tries = 0;

                        lbState.Text = old_state;
                    }
                }
            }

            if (m_AutoSwitchPanels)
            {
                // After more than the interval has passed, the index advances, wraps to 0 past the
                // end, and skips hidden panels. With three panels where index 2 is hidden, from
                // index 1 it steps to 2, skips it to 3, and wraps to 0; index 0 is taken without a
                // hidden check.
                if (DateTime.UtcNow.Subtract(m_LastAutoSwitchTime).TotalSeconds > m_AutoSwitchInterval)
                {
                    m_CurrentPanel++;
                    if (m_CurrentPanel >= m_visuals.GetPanelCount(true, true))
                    {
                        m_CurrentPanel = 0;
                    }
                    while (m_CurrentPanel < m_visuals.GetPanelCount(true, true) &&
                        (m_visuals.Panels[m_CurrentPanel] as VisualsManipulation.TouchPanel).Hidden)
                    {
                        m_CurrentPanel++;
                    }
                    if (m_CurrentPanel >= m_visuals.GetPanelCount(true, true))
                    {
                        m_CurrentPanel = 0;
                    }
                    SwitchToPanel((m_visuals.Panels[m_CurrentPanel] as VisualsManipulation.TouchPanel).PanelGuid);
                    m_LastAutoSwitchTime = DateTime.UtcNow;
                }
            }

            // With at least one live connection, both values and alarm reactions are refreshed;
            // otherwise visuals are refreshed in their disconnected form.
            if (m_visuals.Connections.SomeConnected)
            {
                m_visuals.Refresh();
                if (m_visuals.Alarms != null && m_visuals.Alarms.AlarmsToCheck.Count > 0)
                {
                    m_visuals.Alarms.RefreshAlarmReactions();
                }
            }
            else
            {
                m_visuals.Refresh(true);
            }

            // The countdown runs on every tick whether or not anyone is logged in; Login resets
            // it. With a timeout of 900, the label goes from 899 down to 0, then Logout runs and
            // the count starts over.
            if (m_logout_timeout > 0)
            {
                m_logout_counter++;
                if (m_logout_counter >= m_logout_timeout)
                {
                    Logout();
                    m_logout_counter = 0;
                }

                lbLogoutTimeout.Text = (m_logout_timeout - m_logout_counter).ToString();
            }

            ShowDeviceState();

            if (m_visuals != null)
            {
                m_visuals.GetCurrentUTCTime();
            }
        }

        /// <summary>
        /// Admin login shows the close button, which also marks the logged-in state for
        /// btLogin_Click and FillButtons, and restarts the logout countdown.
        /// </summary>
        private void Login()
        {
            btClose.Visible = true;
            btLogin.ImageIndex = LOGOUT_IMAGE_INDEX;
            m_logout_counter = 0;
        }

        /// <summary>
        /// Logout hides the close and time buttons but leaves m_visuals.AllowOperate as it is;
        /// locking happens only through SetUnLocked or a wrong password.
        /// </summary>
        private void Logout()
        {
            btClose.Visible = false;
            btSetTime.Visible = false;
            btLogin.ImageIndex = LOGIN_IMAGE_INDEX;
        }

        private void ShowDeviceState()
        {
            if (m_visuals != null)
            {
                
                if (m_visuals.Alarms != null)
                {
                    // GSM states not listed here leave the label as it was.
                    switch (m_visuals.Alarms.GSMStatus)
                    {
                        case AlarmsController.GSMState.PowerSaving:
                            lbGSM.Visible = true;
                            lbGSM.ForeColor = System.Drawing.Color.Green;
                            lbGSM.Font = new Font(lbGSM.Font, FontStyle.Regular);
                            break;
                        case AlarmsController.GSMState.OutOfService:
                            lbGSM.Visible = true;
                            lbGSM.ForeColor = System.Drawing.Color.Red;
                            lbGSM.Font = new Font(lbGSM.Font, FontStyle.Strikeout);
                            break;
                        case AlarmsController.GSMState.Initializing:
                            lbGSM.Visible = false;
                            break;
                    }
                }

                // Run mode and communication error are shown only while connected; in every other
                // case the state label ends as not connected.
                if (m_visuals.Connections != null && m_visuals.Connections.Connected)
                {
                    switch (m_visuals.Connections.RunMode)
                    {
                        case DeviceRunMode.CommunicationOnly:
                            lbState.Text = VisualsManipulation.IS_COMMUNICATION_RUN_ONLY;
                            break;
                        case DeviceRunMode.EvaluationOnly:
                            lbState.Text = VisualsManipulation.IS_EVALUATION_RUN_ONLY;
                            break;
                        case DeviceRunMode.Full:
                            lbState.Text = VisualsManipulation.IS_FULL_RUN;
                            break;
                        case DeviceRunMode.ShuttingDown:
                            lbState.Text = VisualsManipulation.IS_SHUTING_DOWN;
                            break;
                        case DeviceRunMode.Stopped:
                            lbState.Text = VisualsManipulation.IS_STOPPED;
                            break;
                    }

                    if (m_visuals.IsCommunicationError)
                    {
                        lbComError.Visible = true;
                    }
                    else
                    {
                        lbComError.Visible = false;
                    }

                    if (!m_visuals.Connections.Connected)
                    {
                        lbState.Text = VisualsManipulation.IS_NOT_CONNECTED;
                    }

                    return;
                }
            }

            lbState.Text = VisualsManipulation.IS_NOT_CONNECTED;
        }

        /// <summary>
        /// Panel buttons carry their panel Guid in Tag, set by FillButtons.
        /// </summary>
        private void btPanel_Click(object sender, EventArgs e)
        {
            if (sender is Button)
            {
                SwitchToPanel((Guid)((Button)sender).Tag);
            }
        }

        /// <summary>
        /// Shows and enables the content page whose Tag equals the Guid and hides and disables
        /// every other child of pnContent. Each child must be a Panel with a Guid Tag, as
        /// FillPanels creates them. Guid.Empty is ignored.
        /// </summary>
        internal void SwitchToPanel(Guid panel_guid)
        {
            if (panel_guid != Guid.Empty)
            {
                pnContent.SuspendLayout();
                foreach (Control ctrl in pnContent.Controls)
                {
                    if (ctrl is Panel && (Guid)((Panel)ctrl).Tag == panel_guid)
                    {
                        ctrl.Visible = true;
                        ctrl.Enabled = true;

                        ctrl.BringToFront();
                        m_visuals.SetPanelVisible(panel_guid, true);
                        ctrl.Invalidate(true);
                    }
                    else
                    {
                        ctrl.Enabled = false;
                        ctrl.Visible = false;
                    }
                }
                pnContent.ResumeLayout();

                // In auto-switch mode the current page's button is marked with a 2-pixel border
                // and selected; the flat style set in FillButtons makes FlatAppearance take
                // effect.
                if (m_AutoSwitchPanels)
                {
                    foreach (Control ctrl in pnPanelButtons.Controls)
                    {
                        if (ctrl is Button)
                        {
                            Button button = ctrl as Button;

                            if ((Guid)ctrl.Tag == panel_guid)
                            {
                                button.FlatAppearance.BorderSize = 2;
                                button.Select();
                            }
                            else
                            {
                                button.FlatAppearance.BorderSize = 1;
                            }
                        }
                    }
                }
            }
        }
 

        /// <summary>
        /// Builds one docked page in pnContent per panel except the special header panel, whose
        /// gadgets go into pnHeader instead. Content stays hidden and layout suspended while
        /// populating, and the first non-hidden panel is shown at the end; if every panel is
        /// hidden, no page is switched to.
        /// </summary>
        private void FillPanels()
        {
            pnContent.SuspendLayout();
            pnContent.Visible = false;

            foreach (VisualsManipulation.TouchPanel p in m_visuals.Panels)
            {
                if (p != null && p.Name != "#HeaderPanel#")
                {
                    Panel panel = new Panel();

                    pnContent.Controls.Add(panel);

                    // Docking fills pnContent, and the explicit size gives the page its client
                    // size before PopulatePanel and the background bitmap use it.
                    panel.Dock = DockStyle.Fill;
                    panel.Tag = p.Name;
                    panel.BackColor = p.BackgroundColor;
                    panel.Size = new Size(pnContent.ClientSize.Width, pnContent.ClientSize.Height);
                    // This Guid replaces the name set a few lines above, and SwitchToPanel casts
                    // Tag to Guid.
                    panel.Tag = p.PanelGuid;
                    

                    // Gadgets are laid out from the definition, and switch-panel buttons inside a
                    // page route to SwitchToPanel.
                    m_visuals.PopulatePanel(panel, p.PanelGuid, button_gadget_OnSwitchPanelButtonPressed);

                    string complete_image_name = "";
                    if (Gadget.CanReachFile(p.BackgroundImageFile, m_visuals.DefinitionFilePath, out complete_image_name))
                    {
                        // Stretching draws the image scaled into a bitmap the size of the page's
                        // client area.
                        if (p.StretchBackgroundImage)
                        {
                            using (Image img = Image.FromFile(complete_image_name))
                            {
                                Size s = panel.ClientSize;
                                Bitmap bm = new Bitmap(s.Width, panel.ClientSize.Height);
                                Graphics g = Graphics.FromImage(bm);
                                g.DrawImage(img, panel.ClientRectangle);
                                panel.BackgroundImage = bm;
                            }
                        }
                        else
                        {
                            // Unstretched, the image is drawn at its own pixel bounds on a bitmap
                            // filled with the panel color, and that bitmap replaces the image
                            // assigned just before.
                            panel.BackgroundImage = Image.FromFile(complete_image_name);
                            using (Image img = Image.FromFile(complete_image_name))
                            {
                                Bitmap bm = new Bitmap(panel.Width, panel.Height);
                                Graphics g = Graphics.FromImage(bm);
                                GraphicsUnit gu = GraphicsUnit.Pixel;

                                g.FillRectangle(new SolidBrush(p.BackgroundColor), panel.ClientRectangle);
                                g.DrawImage(img, img.GetBounds(ref gu));
                                panel.BackgroundImage = bm;
                            }
                        }
                    }
                }
                if (p != null && p.Name == "#HeaderPanel#")
                {
                    pnHeader.BackColor = p.BackgroundColor;
                }
            }

            if (m_visuals.HeaderPanel != null)
            {
                m_visuals.PopulatePanel(pnHeader, m_visuals.HeaderPanel.PanelGuid, button_gadget_OnSwitchPanelButtonPressed);
                pnHeader.BackColor = m_visuals.HeaderPanel.BackgroundColor;
            }

            pnContent.ResumeLayout();
            pnContent.Visible = true;

            foreach (VisualsManipulation.TouchPanel p in m_visuals.Panels)
            {
                if (!p.Hidden)
                {
                    SwitchToPanel(p.PanelGuid);
                    break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the page buttons from scratch, with hidden panels included only when
        /// show_hidden is true, which btLogin_Click passes while logged in.
        /// </summary>
        private void FillButtons(bool show_hidden)
        {
            pnPanelButtons.Controls.Clear();

            foreach (VisualsManipulation.TouchPanel p in m_visuals.Panels)
            {
                if (p.Name != "#HeaderPanel#")
                {
                    if (show_hidden || !p.Hidden)
                    {
                        Button button_panel = new Button();
                        button_panel.Text = p.Name;
                        pnPanelButtons.Controls.Add(button_panel);

                        button_panel.Dock = DockStyle.Right;
                        button_panel.FlatStyle = FlatStyle.Flat;
                        // Each button gets an equal share of the strip, for example 624 pixels and
                        // four counted panels give 156 each.
                        button_panel.Width = pnPanelButtons.Width / m_visuals.GetPanelCount(show_hidden, false);
                        button_panel.Tag = p.PanelGuid;
                        button_panel.Click += btPanel_Click;
                    }
                }
            }
        }

        /// <summary>
        /// Both failure cases are decided in the constructor; closing here, before Start, means no
        /// visuals are loaded and no timer runs.
        /// </summary>
        private void TouchscreenForm_Load(object sender, EventArgs e)
        {
            if (m_no_config_file || m_AlreadyRunning)
            {
                if (m_AlreadyRunning)
                {
                    MessageBox.Show("Another instance of JalmeDor AlvoTix Touchscreen is already running.",
                                    "JalmeDor AlvoTix",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning,
                                    MessageBoxDefaultButton.Button1);
                }
                Close();
                return;
            }

            Start();
        }

        private void btLogin_Click(object sender, EventArgs e)
        {
            // The close button's visibility is the logged-in flag: when hidden, a password is
            // asked for, and when shown, the click logs out.
            if (!btClose.Visible)
            {
                string admin_password = "1234";
                string operator_password = "1234";

                // If reading either password from the configuration throws, the defaults above
                // stay in effect.
                try
                {
                    admin_password = TouchscreenConfiguration.CurrentConfiguration.LoginPassword;
                    operator_password = TouchscreenConfiguration.CurrentConfiguration.OperatePassword;
                }
                catch{}

                using (LoginForm loginForm = new LoginForm())
                {
                    loginForm.Owner = this;
                    loginForm.TopMost = TopMost;
                    loginForm.Text = ((TouchscreenForm)TouchscreenMainForm).mLocalizationDictionary.GetTranslatedText("Login", "Login");
                    loginForm.loginKeyb.ValueButtonsVisible = false;

                    if (loginForm.ShowDialog() == DialogResult.OK)
                    {
                        // The two checks are independent, so a password equal to both settings
                        // grants login and operate permission together.
                        if (loginForm.Password == admin_password)
                        {
                            Login();
                        }
                        if (loginForm.Password == operator_password)
                        {
                            m_visuals.AllowOperate = true;
                            btSetTime.Visible = true;
                            lbLocked.Visible = false;
                        }
                        // A wrong password logs out and, unless the configuration starts unlocked,
                        // also withdraws operate permission.
                        if (loginForm.Password != admin_password &&
                            loginForm.Password != operator_password)
                        {
                            Logout();
                            if (!TouchscreenConfiguration.CurrentConfiguration.StartUnlocked)
                            {
                                m_visuals.AllowOperate = false;
                                btSetTime.Visible = false;
                                lbLocked.Visible = true;
                            }
                        }
                    }
                }
            }
            else
            {
                Logout();
            }

            // Rebuilds the page buttons so that hidden panels appear only while logged in.
            FillButtons(btClose.Visible);
        }

        /// <summary>
        /// The overview permits alarm actions when operating is allowed or the configuration allows
        /// alarm control without login. Any exception while showing it is swallowed.
        /// </summary>
        private void btAlarms_Click(object sender, EventArgs e)
        {
            try
            {
                using (AlarmOverviewForm alarm_form = new AlarmOverviewForm(m_visuals.Alarms,
                                                                     m_visuals.AlarmsManip,
                                                                     m_visuals.SetAlarmAckResValue,
                    m_visuals.AllowOperate || TouchscreenConfiguration.CurrentConfiguration.AlarmControlWithoutLogin))
                {
                    // In a window, the overview is centered over the form with a fixed border, and
                    // its size is set on load as the inline comment explains; in full screen it is
                    // maximized.
                    if (m_visuals != null && m_visuals.TouchscreenWindowed)
                    {
                        alarm_form.WindowState = FormWindowState.Normal;
                        alarm_form.StartPosition = FormStartPosition.CenterParent;
                        // set on load: the form's autoscaling, which runs just before, would enlarge it past the touch window
                        alarm_form.Load += delegate { alarm_form.Size = m_visuals.TouchWindowSize; };
                        alarm_form.FormBorderStyle = FormBorderStyle.FixedDialog;
                    }
                    else
                    {
                        alarm_form.WindowState = FormWindowState.Maximized;
                    }
                    alarm_form.Owner = (TouchscreenForm)TouchscreenMainForm;
                    alarm_form.TopMost = ((TouchscreenForm)TouchscreenMainForm).TopMost;
                    alarm_form.TranslateForm(mLocalizationDictionary);
                    alarm_form.ShowDialog();
                }
            } catch { }
        }

        /// <summary>
        /// Alarm events are handled through Invoke, which runs the check on the form's UI thread
        /// and makes the caller wait until it completes.
        /// </summary>
        private void AlarmsCheck(AlarmItem item)
        {
            AlarmsCheckDelegate dlg = DoAlarmsCheck;
            Invoke(dlg, new object[] { item });
        }

        private void AlarmRaisedCheck(AlarmItem item)
        {
            AlarmsCheckDelegate dlg = DoAlarmRaiseCheck;
            Invoke(dlg, new object[] { item });
        }

        /// <summary>
        /// Picks the alarms button color by the first count that is above zero, in the order red,
        /// pink, light blue; when none is, the designer color is restored.
        /// </summary>
        protected void DoAlarmsCheck(AlarmItem alarm_item)
        {
            if (m_visuals.Alarms.GetAlarmsCount(true, false, false, false, false, true) > 0)
            {
                btAlarms.BackColor = System.Drawing.Color.Red;
            }
            else if (m_visuals.Alarms.GetAlarmsCount(true, true, false, true, false, true) > 0)
            {
                btAlarms.BackColor = System.Drawing.Color.Pink;
            }
            else if (m_visuals.Alarms.GetAlarmsCount(true, false, true, true, true, false) > 0)
            {
                btAlarms.BackColor = System.Drawing.Color.LightBlue;
            }
            else
            {
                btAlarms.BackColor = m_alarm_button_default_color;
            }
        }

        /// <summary>
        /// Each raised alarm updates the dialog's item and permission; the dialog is opened only if
        /// not already visible, so later alarms just update the open dialog. Because this runs
        /// inside Invoke, the code that raised the alarm waits until the dialog closes.
        /// </summary>
        protected void DoAlarmRaiseCheck(AlarmItem alarm_item)
        {
            m_alarm_dialog.SetAlarmItem(alarm_item);
            m_alarm_dialog.SetAllowOperate(m_visuals.AllowOperate || TouchscreenConfiguration.CurrentConfiguration.AlarmControlWithoutLogin);
            if (!m_alarm_dialog.Visible)
            {
                m_alarm_dialog.ShowDialog();
            }
        }

        internal void button_gadget_OnSwitchPanelButtonPressed(ButtonGadget sender, Guid target_panel_guid)
        {
            SwitchToPanel(target_panel_guid);
        }

        /// <summary>
        /// Edits the project time starting from its current value and writes it back only when the
        /// dialog returns OK.
        /// </summary>
        private void btSetTime_Click(object sender, EventArgs e)
        {
            using (TimeSettingForm time_setting = new TimeSettingForm())
            {
                time_setting.Owner = this;
                time_setting.TopMost = TopMost;

                time_setting.TranslateForm(mLocalizationDictionary);
                time_setting.DateTimeValue = m_visuals.ProjectTime;
                if (time_setting.ShowDialog() == DialogResult.OK)
                {
                    m_visuals.SetProjectTime(time_setting.DateTimeValue);
                }
            }
        }

        /// <summary>
        /// Set while closing; Start's startup wait loop checks it between its one-second sleeps.
        /// </summary>
        private bool m_closing;
        
        /// <summary>
        /// Stops communication before the form goes away, since the update timer and alarm
        /// callbacks all use m_visuals.
        /// </summary>
        void TouchscreenForm_Closing(object sender, CancelEventArgs e)
        {
            if(m_visuals != null)
            {
                m_visuals.StopCommunication();
            }
            m_closing = true;
        }

        #region missing connections checking
        private void ShowConnectionsStatus()
        {
            string message = "Connection status:";

            for (int i = 0; i < TouchscreenConfiguration.CurrentConfiguration.ClientsConfig.Count; i++)
            {
                ConnectionConfig cfg = TouchscreenConfiguration.CurrentConfiguration.ClientsConfig[i];    
                RuntimeConnection connection = m_visuals.Connections.GetConnection(cfg.CID);
                if(connection != null)
                {
                    message += string.Format("\n\"{0}\" [{1}:{2}]: {3}", cfg.CID, cfg.Host, cfg.Port, connection.Connected);
                }
            }

            MessageBox.Show(message);
        }

        #endregion

        /// <summary>
        /// The red communication-error label works as a button that shows per-connection status.
        /// </summary>
        private void lbComError_Click(object sender, EventArgs e)
        {
            ShowConnectionsStatus();
        }
    }
}
