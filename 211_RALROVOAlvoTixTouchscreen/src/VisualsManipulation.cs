/*
 * Loads a touchscreen definition XML into TouchPanel records and Gadget objects, collects the
 * variable ids that gadgets and alarm definitions refer to, and builds Windows Forms controls for
 * one panel at a time. The constructor creates the ConnectionsManager first and hands it to the
 * alarms controller. LoadVisuals fills m_panels, m_gadgets and m_interesting_variables and starts
 * alarm handling. StartCommunication registers the collected ids, so it must run after
 * LoadVisuals. PopulatePanel builds controls for a panel guid. Each Refresh then reads the project
 * time, updates every gadget with its panel's visibility and passes current values to the alarm
 * items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Collections;
using System.Reflection;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;

using RALROVO.AlvoTix;
using RALROVO.AlvoTix.AlarmsRepository.Runtime;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;

using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.Touchscreen
{
    /// <summary>
    /// Owns the connections manager, the alarms controller, the alarm history and the variables
    /// manipulation for the whole touchscreen. Panels and gadgets live in flat lists that are tied
    /// together by panel guid. One instance serves every panel: PopulatePanel selects gadgets by
    /// guid instead of keeping separate lists per panel.
    /// </summary>
    public class VisualsManipulation
    {
        /// <summary>
        /// Exposed as a fixed public name. The time lookups inside this class build their ids from
        /// each connection's CID and VariablesStorage.RTC_GUID instead.
        /// </summary>
        public const string PROJECT_TIME_VARIABLE = "SW.System.RTC";

        #region static variables

        /// <summary>
        /// These status strings are public static fields, not constants or readonly, so any code
        /// can assign a new text at run time. Every reader then sees the last assigned value.
        /// </summary>
        public static string IS_NOT_CONNECTED = "Not connected";
        public static string IS_STARTING = "Starting...";
        public static string IS_WAITING = "Waiting...";
        public static string IS_CONNECTING = "Connecting...";
        public static string IS_COMMUNICATION_RUN_ONLY = "Communication run only";
        public static string IS_EVALUATION_RUN_ONLY = "Evaluation run only";
        public static string IS_FULL_RUN = "Full run";
        public static string IS_STOPPED = "Stopped";
        public static string IS_SHUTING_DOWN = "Shutting down";

        public static string IS_LOCKED = "locked";

        /// <summary>
        /// Static, so one value is shared by every VisualsManipulation instance and by the rest of
        /// the assembly. The start values are 96 and 1.0.
        /// </summary>
        internal static float DeviceDPI = 96.0f;
        internal static float FontSizeRatio = 1.0f;

        #endregion

        #region class TouchPanel 

        /// <summary>
        /// Settings for one panel read from a Panel element. Gadgets refer to a panel only through
        /// PanelGuid. IsVisible is the flag that Refresh checks, through IsPanelVisible, to tell
        /// each gadget whether its panel is on screen.
        /// </summary>
        public class TouchPanel
        {
            private Guid m_guid;
            private string m_name;
            private bool m_hidden;
            private Color m_background_color;
            private bool m_is_visible;
            private string m_background_image_file;
            private bool m_stretch_background_image;
            private bool m_show_switch_button;


            public Guid PanelGuid
            {
                get { return m_guid; }
                set { m_guid = value; }
            }
            public string Name
            {
                get { return m_name; }
                set { m_name = value; }
            }
            public bool Hidden
            {
                get { return m_hidden; }
                set { m_hidden = value; }
            }
            public Color BackgroundColor
            {
                get { return m_background_color; }
                set { m_background_color = value; }
            }
            public bool IsVisible
            {
                get { return m_is_visible; }
                set { m_is_visible = value; }
            }
            public string BackgroundImageFile
            {
                get { return m_background_image_file; }
                set { m_background_image_file = value; }
            }
            public bool StretchBackgroundImage
            {
                get { return m_stretch_background_image; }
                set { m_stretch_background_image = value; ; }
            }
            public bool ShowSwitchButton
            {
                get { return m_show_switch_button; }
                set { m_show_switch_button = value; }
            }

            /// <summary>
            /// An empty guid is replaced by a fresh one, so every panel gets a non-empty id.
            /// IsVisible always starts false, so no panel counts as shown until SetPanelVisible
            /// marks it.
            /// </summary>
            public TouchPanel(Guid guid, string name, bool hidden, Color back_color, string background_image_file, bool stretch_background_image, bool show_switch_button)
            {
                if (guid != Guid.Empty)
                {
                    m_guid = guid;
                }
                else
                {
                    m_guid = Guid.NewGuid();
                }
                m_name = name;
                m_hidden = hidden;
                m_background_color = back_color;
                m_is_visible = false;
                m_background_image_file = background_image_file;
                m_stretch_background_image = stretch_background_image;
                m_show_switch_button = show_switch_button;
            }
        }

        #endregion

        #region Private fields

        // alarms related
        private AlarmsController m_alarms_controller;
        /// <summary>
        /// Created in the constructor with the alarms controller and this instance. InitAlarms
        /// subscribes it to the controller's raise, re-raise, acknowledge, cancel and reset events.
        /// </summary>
        private AlarmsHistoryManipulation m_alarms;

        /// <summary>
        /// Holds gadgets of every panel, including the header panel, in the order they were read.
        /// PopulatePanel and Refresh both walk the whole list and select entries by PanelGuid.
        /// </summary>
        private ArrayList m_gadgets;

        /// <summary>
        /// Variable id strings from gadgets, alarms, messaging texts, time variables and the
        /// communication-fail variable. AddRange and Add do not check for duplicates, so one id can
        /// appear several times. StartCommunication passes each entry to the ConnectionsManager in
        /// turn.
        /// </summary>
        private ArrayList m_interesting_variables;
        private Hashtable m_id_to_guid_mapping;

        private Hashtable m_guid_image_mapping;
        private ArrayList m_panels;
        private bool m_allow_operate;

        /// <summary>
        /// Passed to every gadget's LoadFromXML and to Gadget.CanReachFile when image gadgets are
        /// built. Set it before LoadVisuals so gadgets receive the value.
        /// </summary>
        private string m_definition_file_path;
        /// <summary>
        /// Stays null until LoadVisuals reads it from the configuration. IsCommunicationError and
        /// StartCommunication both use it.
        /// </summary>
        private string m_comm_fail_variable;

        /// <summary>
        /// Kept apart from m_panels, so panel counts and SetPanelVisible never see it. Its gadgets
        /// are still in m_gadgets, carrying the header panel's guid.
        /// </summary>
        private TouchPanel m_header_panel;

        /// <summary>
        /// Local time until Refresh finds a value in one of the time variables. After that it holds
        /// that variable's DateTime.
        /// </summary>
        private DateTime m_project_time;
        private DateTime m_current_utc_time;
        private List<string> m_ProjectTimeVariables;

        private bool m_touchscreen_windowed;
        private Size m_touch_window_size;

        private VariablesManipulation m_variables_manipulation;

        private ConnectionsManager m_connections;

        #endregion

        #region Public fields

        public AlarmsController Alarms
        {
            get
            {
                return m_alarms_controller;
            }
        }
        
        public AlarmsHistoryManipulation AlarmsManip
        {
            get
            {
                return m_alarms;
            }
        }

        public ConnectionsManager Connections
        {
            get
            {
                return m_connections;
            }
        }

        public VariablesManipulation VariablesManipulation
        {
            get { return m_variables_manipulation; }
        }
        /// <summary>
        /// Returns the list object held by this instance. Entries a caller adds or removes change
        /// what GetPanelCount, SetPanelVisible and IsPanelVisible see.
        /// </summary>
        public ArrayList Panels
        {
            get { return m_panels; }
        }
        public bool AllowOperate
        {
            get { return m_allow_operate; }
            set { m_allow_operate = value; }
        }
        public string DefinitionFilePath
        {
            get { return m_definition_file_path; }
            set { m_definition_file_path = value; }
        }
        /// <summary>
        /// Null until LoadPanel reads a panel named "#HeaderPanel#". If several such panels are
        /// read, the last one is kept.
        /// </summary>
        public TouchPanel HeaderPanel
        {
            get {return m_header_panel;}
        }
        public DateTime ProjectTime
        {
            get { return m_project_time; }
        }
        public DateTime CurrentUTCTime
        {
            get { return m_current_utc_time; }
            set { m_current_utc_time = value; }
        }
        /// <summary>
        /// PopulatePanel reads this and TouchWindowSize when it builds each TPG setter. Set both
        /// before populating panels, because already built setters keep the values they were given.
        /// </summary>
        public bool TouchscreenWindowed
        {
            get {return m_touchscreen_windowed;}
            set { m_touchscreen_windowed = value; }
        }
        public Size TouchWindowSize
        {
            get {return m_touch_window_size;}
            set { m_touch_window_size = value; }
        }
        /// <summary>
        /// True only when a sample exists for the configured variable and Convert.ToBoolean of its
        /// value is true. A missing sample yields false. A value that Convert.ToBoolean cannot
        /// handle throws from this getter.
        /// </summary>
        public bool IsCommunicationError
        {
            get
            {
                VariableImage image = GetValueImage(m_comm_fail_variable);
                return (image != null) && Convert.ToBoolean(image.Value);
            }
        }
        #endregion

        #region ctor

        /// <summary>
        /// The order is fixed by dependencies. The ConnectionsManager comes first because the
        /// alarms controller takes it. The history object needs both the controller and this
        /// instance. Alarm history settings are read inside a try, so a failure leaves count 0 and
        /// an empty file name.
        /// </summary>
        public VisualsManipulation()
        {
            m_connections = new ConnectionsManager(TouchscreenConfiguration.CurrentConfiguration.ClientsConfig);
            
            m_alarms_controller = new AlarmsController(m_connections);
            int history_count = 0;
            string history_file = "";
            try
            {
                history_count = TouchscreenConfiguration.CurrentConfiguration.AlarmHistoryCount;
                history_file = TouchscreenConfiguration.CurrentConfiguration.AlarmHistoryFile;
            }
            catch
            {
            }

            m_alarms = new AlarmsHistoryManipulation(m_alarms_controller, this, history_count, history_file);
            m_gadgets = new ArrayList();

            m_interesting_variables = new ArrayList();
            m_id_to_guid_mapping = new Hashtable();

            m_guid_image_mapping = new Hashtable();
            m_panels = new ArrayList();
            m_allow_operate = false;
            m_header_panel = null;

            m_variables_manipulation = new VariablesManipulation();

            #region correct default wav file path
            // If the configured wav folder is missing as given, the path is retried relative to
            // the folder of the executing module. For example, a configured "/Sounds" with the
            // module in "/app" becomes "/app/" + "Sounds" = "/app/Sounds". The configuration is
            // only overwritten when that folder exists, and the controller gets whichever path
            // results.
            if (!Directory.Exists(TouchscreenConfiguration.CurrentConfiguration.DefaultWavFilesPath))
            {
                string exec_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                string modified_execpath = exec_path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string stripped_wav_path = TouchscreenConfiguration.CurrentConfiguration.DefaultWavFilesPath.TrimStart(Path.DirectorySeparatorChar);
                if (Directory.Exists(modified_execpath + stripped_wav_path))
                {
                    TouchscreenConfiguration.CurrentConfiguration.DefaultWavFilesPath = modified_execpath + stripped_wav_path.TrimStart(Path.DirectorySeparatorChar);
                }
            }
            m_alarms_controller.DefaultWavFilesPath = TouchscreenConfiguration.CurrentConfiguration.DefaultWavFilesPath;
            #endregion

            // The sound switch is copied once here. Later changes to the configuration do not
            // reach the controller through this class.
            m_alarms_controller.SoundEnabled = TouchscreenConfiguration.CurrentConfiguration.PlayAlarmSounds;

            // Both times start from the local clock, so ProjectTime and CurrentUTCTime return
            // values before the first Refresh.
            m_project_time = DateTime.Now;
            m_current_utc_time = DateTime.Now.ToUniversalTime();
            m_ProjectTimeVariables = new List<string>();
        }

        #endregion

        #region XML loading

        /// <summary>
        /// Reads the children of an Objects element. Each recognised element name becomes a Gadget
        /// whose LoadFromXML consumes that element; unknown names are skipped. The variable ids
        /// returned by LoadFromXML are added to m_interesting_variables. Returns when the reader
        /// reaches the closing Objects tag, leaving the reader there for LoadPanel's loop.
        /// </summary>
        private void LoadObjects(XmlReader reader, Guid panel_guid)
        {
            if (!reader.IsEmptyElement)
            {
                while (Auxiliary.ReadAndMoveToContent(reader))
                {
                    Gadget new_gadget = null;
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        // Label, Image and Button gadgets ignore the array that LoadFromXML
                        // returns, so they add no ids to the communication list. The other
                        // recognised types add theirs when the array is not empty.
                        switch (reader.LocalName)
                        {
                            case "Label":
                                // visualization purpose only, no variable
                                new_gadget = new LabelGadget();
                                new_gadget.LoadFromXML(reader, m_definition_file_path);
                                break;
                            case "Indicator":
                                // visualization purpose only
                                new_gadget = new IndicatorGadget(this);
                                string[] referenced_variables = new_gadget.LoadFromXML(reader, m_definition_file_path);
                                if (referenced_variables.Length > 0)
                                {
                                    m_interesting_variables.AddRange(referenced_variables);
                                }
                                break;
                            case "DigitalIndicator":
                                // visualization purpose only
                                new_gadget = new DigitalIndicatorGadget(this);
                                string[] referenced_variables2 = new_gadget.LoadFromXML(reader, m_definition_file_path);
                                if (referenced_variables2.Length > 0)
                                {
                                    m_interesting_variables.AddRange(referenced_variables2);
                                }
                                break;
                            case "AnalogPlusMinusINIT":
                                // set input, sets it to initial value (or holds it down)
                                new_gadget = new AnalogSetPlusMinusInitGadget(this);
                                string[] referenced_variables3 = new_gadget.LoadFromXML(reader, m_definition_file_path);
                                if (referenced_variables3.Length > 0)
                                {
                                    m_interesting_variables.AddRange(referenced_variables3);
                                }
                                break;
                            case "DigitalSetter":
                                // set input, has more than 2 states
                                new_gadget = new DigitalSetterGadget(this);
                                string[] referenced_variables4 = new_gadget.LoadFromXML(reader, m_definition_file_path);
                                if (referenced_variables4.Length > 0)
                                {
                                    m_interesting_variables.AddRange(referenced_variables4);
                                }
                                break;
                            case "TPG":
                                // set input, show 10 key numeric keypad for signed integer value
                                new_gadget = new TPGSetterGadget(this);
                                string[] referenced_variables5 = new_gadget.LoadFromXML(reader, m_definition_file_path);
                                if (referenced_variables5.Length > 0)
                                {
                                    m_interesting_variables.AddRange(referenced_variables5);
                                }
                                break;
                            case "Image":
                                new_gadget = new ImageGadget();
                                new_gadget.LoadFromXML(reader, m_definition_file_path);
                                break;
                            case "Graph":
                                new_gadget = new GraphGadget(this); 
                                string[] referenced_variables6 = new_gadget.LoadFromXML(reader, m_definition_file_path);
                                if (referenced_variables6.Length > 0)
                                {
                                    m_interesting_variables.AddRange(referenced_variables6);
                                }
                                break;
                            case "Button":
                                new_gadget = new ButtonGadget(this);
                                new_gadget.LoadFromXML(reader, m_definition_file_path);
                                break;
                            case "AlarmIndicator":
                                new_gadget = new AlarmIndicatorGadget(this); 
                                string[] referenced_variables7 = new_gadget.LoadFromXML(reader, m_definition_file_path);
                                if (referenced_variables7.Length > 0)
                                {
                                    m_interesting_variables.AddRange(referenced_variables7);
                                }
                                break;
                            default:
                                break;
                        }
                        if (new_gadget != null)
                        {
                            // Compares against a newly constructed default ObjectVisualAttributes.
                            // The replacement therefore happens only when the loaded attributes
                            // equal those defaults.
                            if (new_gadget.VisualAttributes.Equals(new ObjectVisualAttributes()))
                            {
                                // previous gadget was just base gadget, nothing more was loaded
                                new_gadget.VisualAttributes = new ObjectVisualAttributes(true);
                            }

                            // Every gadget is tagged with its owning panel here. PopulatePanel and
                            // Refresh select by this guid, so it must match the guid the
                            // TouchPanel later receives.
                            new_gadget.PanelGuid = panel_guid;

                            m_gadgets.Add(new_gadget);
                        }

                    }

                    // Checked for every node, end elements included, so the closing Objects tag
                    // ends the method.
                    if (reader.LocalName == "Objects" && reader.NodeType == XmlNodeType.EndElement)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Reads one Panel element. Attributes first, then the BackgroundColor, BackgroundImage and
        /// Objects children. Creates a TouchPanel in m_panels, or stores it as the header panel.
        /// Missing or unparsable attributes keep their defaults: not hidden, switch button shown,
        /// stretch on, empty name.
        /// </summary>
        public void LoadPanel(XmlReader reader)
        {
            string panel_name = "";
            bool hidden = false;
            Color back_color = Color.Empty;
            string panel_back_image = "";
            bool panel_stretch_background_img = true;
            Guid panel_guid = Guid.Empty;

            #region load panel name and hidden status from attributes
            bool switch_panel_button_visible = true;
            // The three optional attributes are read inside the outer try after Name. If reading
            // Name throws, Hidden, Guid and ShowSwitchButton are not read at all and keep their
            // defaults.
            try
            {
                panel_name = Auxiliary.StringFromXMLAttribute(reader, "Name");
                try
                {
                    hidden = Boolean.Parse(Auxiliary.StringFromXMLAttribute(reader, "Hidden"));
                }
                catch
                {
                }
                try
                {
                    panel_guid = XmlConvert.ToGuid(Auxiliary.StringFromXMLAttribute(reader, "Guid"));
                }
                catch
                {
                }
                try
                {
                    switch_panel_button_visible = Boolean.Parse(Auxiliary.StringFromXMLAttribute(reader, "ShowSwitchButton"));
                }
                catch
                {
                }
            }
            catch
            {
            }
            // The guid is settled before the children are read because LoadObjects stamps it onto
            // each gadget. Generating it later would leave the gadgets pointing at a different
            // guid than the TouchPanel.
            if (panel_guid == Guid.Empty)
            {
                panel_guid = Guid.NewGuid();
            }
            #endregion

            if (!reader.IsEmptyElement)
            {
                while (Auxiliary.ReadAndMoveToContent(reader))
                {
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.LocalName)
                        {
                            case "Objects":
                                LoadObjects(reader, panel_guid);
                                break;
                            case "BackgroundColor":
                                back_color = ObjectVisualAttributes.ColorFromXMLAttr(reader);
                                break;
                            case "BackgroundImage":
                                try
                                {
                                    // Stretch is read before ReadString because ReadString moves
                                    // the reader past the element and its attributes. An absent or
                                    // invalid value leaves stretching on.
                                    panel_stretch_background_img = XmlConvert.ToBoolean(Auxiliary.StringFromXMLAttribute(reader, "Stretch"));
                                }
                                catch (Exception)
                                {
                                    /* do nothing, use default: true */
                                }
                                panel_back_image = reader.ReadString();
                                break;
                            default:
                                break;
                        }
                    }

                    if (reader.LocalName == "Panel" && reader.NodeType == XmlNodeType.EndElement)
                    {
                        break;
                    }
                }
            }

            // The name "#HeaderPanel#" sends the panel to m_header_panel with ShowSwitchButton
            // forced to false. Any other name is appended to m_panels in file order.
            if (panel_name != "#HeaderPanel#")
            {
                TouchPanel new_panel = new TouchPanel(panel_guid, panel_name, hidden, back_color, panel_back_image, panel_stretch_background_img, switch_panel_button_visible);
                m_panels.Add(new_panel);
            }
            else
            {
                m_header_panel = new TouchPanel(panel_guid, panel_name, hidden, back_color, panel_back_image, panel_stretch_background_img, false);
            }
        }

        /// <summary>
        /// Opens the file read-only and walks the top-level elements, handing alvoTixVariables to
        /// VariablesManipulation and each Panel inside TouchScreenObjects to LoadPanel. Any parse
        /// exception ends the walk silently, so whatever was read before it stays loaded. The
        /// communication-fail variable, the alarm definitions and InitAlarms are processed
        /// afterwards in every case.
        /// </summary>
        public void LoadVisuals(string file_name)
        {
            
            using (FileStream file_stream = new FileStream(file_name, FileMode.Open, FileAccess.Read))
            {
           
                XmlReader reader = null;
                try
                {
                    reader = new XmlTextReader(file_stream);
                    // Positions the reader on the root element, so the loop starts with its first
                    // content node.
                    reader.MoveToContent(); // config
                    while (!reader.EOF)
                    {
                        // Only non-empty element start tags are dispatched. Every other node type
                        // falls through to the advance at the bottom of the loop.
                        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                        {
                            if (reader.NodeType != XmlNodeType.EndElement)
                            {
                                switch (reader.LocalName)
                                {
                                    case "alvoTixVariables":
                                        // Loads connection and variable definitions.
                                        // CheckConnectionId later asks VariablesManipulation
                                        // whether a connection exists, so this must come before
                                        // the alarm section below.
                                        m_variables_manipulation.LoadVariablesFromXML(reader, m_connections);
                                        break;
                                    
                                    case "TouchScreenObjects":
                                        // Inner loop over the children of TouchScreenObjects. It
                                        // stops at the matching end tag, so the outer loop then
                                        // advances past it.
                                        while (Auxiliary.ReadAndMoveToContent(reader))
                                        {
                                            #region read and process TScreen section
                                            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                                            {
                                                if (reader.NodeType != XmlNodeType.EndElement)
                                                {
                                                    switch (reader.LocalName)
                                                    {
                                                        case "Panel":
                                                            LoadPanel(reader);
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }
                                            if (reader.LocalName == "TouchScreenObjects" && reader.NodeType == XmlNodeType.EndElement)
                                            {
                                                break;
                                            }
                                            #endregion
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        // Advances once per outer pass. Its return value is ignored; the loop ends
                        // when the reader reports EOF.
                        Auxiliary.ReadAndMoveToContent(reader);
                    }
                }
                catch (Exception)
                {
                }
            }

            // check variables
            #region  communication error 
            try
            {
                m_comm_fail_variable = TouchscreenConfiguration.CurrentConfiguration.CommErrorVariable;
            }
            catch
            {
            }
            #endregion

            // alarms
            string alarms_definition_file;
            #region alarm definitions
            try
            {
                alarms_definition_file = TouchscreenConfiguration.CurrentConfiguration.AlarmDefinitionFile;

                // Resolves the configured alarm file against its full path. On success
                // alarms_definition_file is replaced by the path CanReachFile returns, and only
                // then are the definitions loaded and their variables collected.
                if (Gadget.CanReachFile(alarms_definition_file, Path.GetFullPath(alarms_definition_file), out alarms_definition_file, false))
                {
                    m_alarms_controller.LoadConfiguration(alarms_definition_file, false);

                    #region add alarm variables to manipulation cache
                    if (m_alarms_controller.AlarmsToCheck.Count > 0)
                    {
                        // Each alarm's variable id is checked against the known connections and
                        // repaired if needed. The variable is then registered with
                        // VariablesManipulation under a "connectionId/name" key with its GUID, and
                        // its id is added for communication. A failure inside one entry is caught,
                        // so only that alarm is skipped.
                        foreach (DictionaryEntry entry in m_alarms_controller.AlarmsToCheck)
                        {
                            try
                            {
                                IVariable stored_variable = (entry.Value as AlarmItem).Variable;
                                string alarms_variable_id = (entry.Value as AlarmItem).VariableId;
                                // With repair set, an id whose connection is unknown is rewritten
                                // to use the first connection. The rewritten id is stored back on
                                // the alarm item so Refresh reads values from it.
                                CheckConnectionId(ref alarms_variable_id, true);
                                (entry.Value as AlarmItem).VariableId = alarms_variable_id;

                                m_variables_manipulation.AddVariable(string.Format("{0}/{1}", m_alarms_controller.AlarmReactionConfiguration.GetVariableConnectionId(stored_variable.GUID), stored_variable.Name), stored_variable.GUID);
                                
                                m_interesting_variables.Add(m_variables_manipulation.GetVariableSVC(m_alarms_controller.AlarmReactionConfiguration.GetVariableConnectionId(stored_variable.GUID), stored_variable.Name));
                            }
                            catch
                            {
                            }
                        }
                    }
                    #endregion

                    #region add alarm messaging user controlled text variables
                    // Variables referenced by the messaging user texts go through the same
                    // connection check and are added to the communication list, so their values
                    // are available at run time.
                    if (m_alarms_controller.AlarmReactionConfiguration.MessagingUserTexts != null)
                    {
                        foreach (string varid in m_alarms_controller.AlarmReactionConfiguration.MessagingUserTexts.GetAllVariables(true))
                        {
                            string msgvarid = varid;
                            CheckConnectionId(ref msgvarid, true);
                            m_interesting_variables.Add(msgvarid);
                        }
                    }
                    #endregion

                }
            }
            catch (Exception)
            {
            }
            #endregion

            #region init alarms
            // Runs even if the definition or alarm file failed to load, so history loading, event
            // wiring and the messaging thread start in every case.
            InitAlarms();
            #endregion
        }

        #endregion

        #region Connections

        private bool CheckConnectionId(ref string id, bool repair)
        {
            Guid g;
            string cid = "";
            try
            {
                ConnectionsManager.ParseSVC(id, out cid, out g);
                if (!m_variables_manipulation.ConnectionExists(cid))
                {
                    if (repair)
                    {
                        id = string.Format("svc://{0}/{1}", m_variables_manipulation.GetFirstConnection(), g);
                    }
                    return false;
                }
            }
            catch
            {
                // do nothing, likely id is guid
            }
            return true;
        }

        #endregion

        #region switch panel handling
        /// <summary>
        /// Counts the header panel unless the caller uses the three-argument form.
        /// </summary>
        public int GetPanelCount(bool include_hidden, bool include_not_show_button)
        {
            return GetPanelCount(include_hidden, include_not_show_button, true);
        }
        /// <summary>
        /// A panel is counted when all three tests pass. Hidden panels count only with
        /// include_hidden. When include_not_show_button is true, only panels with ShowSwitchButton
        /// count; when false, that test passes for all. Example: A (shown, button), B (hidden,
        /// button), C (shown, no button): (false, true) gives 1, (true, false) gives 3.
        /// </summary>
        public int GetPanelCount(bool include_hidden, bool include_not_show_button, bool includeHeaderPanel)
        {
            int ret_val = 0;
            if (m_panels != null)
            {
                foreach (TouchPanel panel in m_panels)
                {
                    if (!(panel.Hidden && !include_hidden))
                    {
                        if (panel.ShowSwitchButton || !include_not_show_button)
                        {
                            if (panel.Name != "#HeaderPanel#" || includeHeaderPanel)
                            {
                                ret_val++;
                            }
                        }
                    }
                }
            }
            return ret_val;
        }

        /// <summary>
        /// Every panel whose guid matches is set visible. Others are hidden only when exclusively
        /// is true, so false adds a visible panel without hiding any. The header panel is not in
        /// m_panels, so this never marks it.
        /// </summary>
        internal void SetPanelVisible(Guid panel_guid, bool exclusively)
        {
            if (m_panels != null)
            {
                foreach (TouchPanel panel in m_panels)
                {
                    if (panel.PanelGuid == panel_guid)
                    {
                        panel.IsVisible = true;
                    }
                    else
                    {
                        if (exclusively)
                        {
                            panel.IsVisible = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// False for an unknown guid and for the header panel's guid, since only m_panels is
        /// searched. Refresh passes this result to each gadget.
        /// </summary>
        private bool IsPanelVisible(Guid panel_guid)
        {
            if (m_panels != null)
            {
                foreach (TouchPanel panel in m_panels)
                {
                    if (panel.PanelGuid == panel_guid && panel.IsVisible)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region gadget panels population

        /// <summary>
        /// Scans gadgets of all panels, not only one. With no gadgets it returns Int32.MaxValue,
        /// and GetMaxLayer returns Int32.MinValue, so PopulatePanel's layer loop runs zero times.
        /// </summary>
        public int GetMinLayer()
        {
            int min_layer = Int32.MaxValue;
            foreach (Gadget gadget in m_gadgets)
            {
                min_layer = (min_layer > gadget.VisualAttributes.Layer) ? gadget.VisualAttributes.Layer : min_layer;
            }
            return min_layer;
        }
        public int GetMaxLayer()
        {
            int max_layer = Int32.MinValue;
            foreach (Gadget gadget in m_gadgets)
            {
                max_layer = (max_layer < gadget.VisualAttributes.Layer) ? gadget.VisualAttributes.Layer : max_layer;
            }
            return max_layer;
        }
        #endregion

        #region members manipulation

        public bool StartCommunication()
        {
            // project time variable and communication fail are always needed
            for (int i = 0; i < TouchscreenConfiguration.CurrentConfiguration.ClientsConfig.Count; ++i)
            {
                ConnectionConfig conf = TouchscreenConfiguration.CurrentConfiguration.ClientsConfig[i];
                m_ProjectTimeVariables.Add(String.Format("svc://{0}/{1}", conf.CID, VariablesStorage.RTC_GUID));
            }


            m_interesting_variables.AddRange(m_ProjectTimeVariables);

            if (m_comm_fail_variable != "")
            {
                m_interesting_variables.Add(m_comm_fail_variable);
            }

            foreach (string var in m_interesting_variables)
            {
                if (var != null && var.StartsWith("svc://"))
                {
                    m_connections.RegisterVariable(new ValueProperties(var, TimeSpan.FromSeconds(60)));
                }
                else if (var != "")
                {
                    // legacy variable SVC
                    m_connections.AddGuidRequest(var);
                }
            }
            m_connections.StartRefresh();
            return true;
        }
        /// <summary>
        /// Stops the connection refresh and then the alarm messaging thread that InitAlarms
        /// started.
        /// </summary>
        public void StopCommunication()
        {
            m_connections.StopRefresh();
            if (m_alarms_controller != null)
            {
                m_alarms_controller.StopMessagingThread();
            }
        }

        /// <summary>
        /// Builds controls for the gadgets whose PanelGuid equals panel_guid, walking layers from
        /// the global minimum to the global maximum. Most types are added with BringToFront, so a
        /// later layer ends up in front of an earlier one. Each gadget gets its control in
        /// WindowsControl, which links it to the screen. An exception inside one gadget skips only
        /// that gadget. Layout is suspended throughout and resumed in the finally block.
        /// </summary>
        public void PopulatePanel(Panel panel, Guid panel_guid, OnSwitchPanelButtonPressedDelegate switch_panel_delegate)
        {
            panel.SuspendLayout();
            int min_layer = GetMinLayer();
            int max_layer = GetMaxLayer();
            try
            {
                // Removes earlier controls before rebuilding. Each gadget's WindowsControl is
                // replaced below by the new control.
                panel.Controls.Clear();
                // Every layer step scans the whole gadget list, so 11 layers (0 to 10) over 40
                // gadgets means 440 layer checks per call.
                for (int i = min_layer; i <= max_layer; ++i)
                {
                    foreach (Gadget gadget in m_gadgets)
                    {
                        if (gadget.PanelGuid == panel_guid)
                        {
                            if (gadget.VisualAttributes.Layer == i)
                            {
                                try
                                {
                                    #region Label

                                    LabelGadget labelG = gadget as LabelGadget;
                                    if (labelG != null)
                                    {
                                        MyLabel new_label = new MyLabel();

                                        // Location is set here and again by AddControlToParent,
                                        // which also sets the parent and z-order.
                                        new_label.Location = new Point((int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y);
                                        new_label.Size = new Size((int)gadget.GadgetLocation.W, (int)gadget.GadgetLocation.H);
                                        new_label.Text = labelG.Text;
                                        new_label.Font = new Font(labelG.VisualAttributes.FontFace, labelG.VisualAttributes.FontSize, labelG.VisualAttributes.FontStyle, labelG.VisualAttributes.FontUnit);
                                        new_label.BorderStyle = labelG.VisualAttributes.Border;
                                        new_label.TextAlign = labelG.VisualAttributes.TextAlignment;
                                        new_label.ForeColor = labelG.VisualAttributes.TextColor;
                                        new_label.BackColor = labelG.VisualAttributes.BackgroundColor;

                                        AddControlToParent(panel, new_label, (int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y, true);

                                        gadget.WindowsControl = new_label;
                                    }

                                    #endregion

                                    #region Indicator

                                    IndicatorGadget indicatorG = gadget as IndicatorGadget;
                                    if (indicatorG != null)
                                    {
                                        // A plain Label with empty text. The gadget reaches it
                                        // through WindowsControl after this method.
                                        Label new_indicator = new Label();

                                        new_indicator.Location = new Point((int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y);
                                        new_indicator.Size = new Size((int)gadget.GadgetLocation.W, (int)gadget.GadgetLocation.H);
                                        new_indicator.Text = "";
                                        new_indicator.Font = new Font(indicatorG.VisualAttributes.FontFace, indicatorG.VisualAttributes.FontSize, indicatorG.VisualAttributes.FontStyle, indicatorG.VisualAttributes.FontUnit);
                                        new_indicator.BorderStyle = indicatorG.VisualAttributes.Border;
                                        new_indicator.ForeColor = indicatorG.VisualAttributes.TextColor;
                                        new_indicator.BackColor = indicatorG.VisualAttributes.BackgroundColor;
                                        new_indicator.TextAlign = indicatorG.VisualAttributes.TextAlignment;

                                        AddControlToParent(panel, new_indicator, (int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y, true);
                                        gadget.WindowsControl = new_indicator;
                                    }

                                    #endregion

                                    #region Digital Indicator

                                    DigitalIndicatorGadget digitalIndicatorG = gadget as DigitalIndicatorGadget;
                                    if (digitalIndicatorG != null)
                                    {
                                        // Built from three controls: a label that starts hidden, a
                                        // picture box behind it for the background, and a MyPanel
                                        // that draws the real border. Both inner controls fill the
                                        // panel. The MyPanel, not the label, becomes
                                        // WindowsControl.
                                        MyLabel new_label = new MyLabel();

                                        new_label.Location = new Point((int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y);
                                        new_label.Size = new Size((int)gadget.GadgetLocation.W, (int)gadget.GadgetLocation.H);
                                        new_label.Text = "";
                                        new_label.Font = new Font(digitalIndicatorG.VisualAttributes.FontFace, digitalIndicatorG.VisualAttributes.FontSize, digitalIndicatorG.VisualAttributes.FontStyle, digitalIndicatorG.VisualAttributes.FontUnit);
                                        new_label.TextAlign = digitalIndicatorG.VisualAttributes.TextAlignment;
                                        new_label.BackColor = gadget.VisualAttributes.BackgroundColor; // for boundary

                                        new_label.Dock = System.Windows.Forms.DockStyle.Fill;
                                        new_label.Visible = false;

                                        // transparent picture box for image for boundary otherwise text in label is hardly readable
                                        MyPictureBox pb = new MyPictureBox();

                                        pb.Location = new Point((int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y);
                                        pb.Size = new Size((int)gadget.GadgetLocation.W, (int)gadget.GadgetLocation.H);
                                        pb.BackColor = gadget.VisualAttributes.BackgroundColor;

                                        pb.Dock = System.Windows.Forms.DockStyle.Fill;


                                        MyPanel panelWithRealBorder = new MyPanel();
                                        panelWithRealBorder.Size = new Size((int)gadget.GadgetLocation.W, (int)gadget.GadgetLocation.H);
                                        panelWithRealBorder.Location = new Point((int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y);
                                        bool transparency = ObjectVisualAttributes.AnyTransparency;
                                        panelWithRealBorder.BorderStyle = digitalIndicatorG.VisualAttributes.Border;


                                        AddControlToParent(panelWithRealBorder, new_label, 0, 0, false);
                                        AddControlToParent(panelWithRealBorder, pb, 0, 0, false);

                                        // Keeps the picture box behind the label, since both share
                                        // the same bounds inside the border panel.
                                        pb.SendToBack();

                                        // Added without BringToFront, unlike most other gadget
                                        // types.
                                        AddControlToParent(panel, panelWithRealBorder, (int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y, false);
                                        gadget.WindowsControl = panelWithRealBorder;
                                    }

                                    #endregion

                                    #region Analog Setter

                                    AnalogSetPlusMinusInitGadget analogSetterG = gadget as AnalogSetPlusMinusInitGadget;
                                    if (analogSetterG != null)
                                    {
                                        // The control is created from the gadget and stored back
                                        // on it as AnalogInit, so gadget and control can reach
                                        // each other.
                                        AnalogSetUpDownInit analog_init = new AnalogSetUpDownInit(analogSetterG);
                                        analogSetterG.AnalogInit = analog_init;
                                        analog_init.Location = new Point((int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y);
                                        analog_init.Size = new Size((int)gadget.GadgetLocation.W, (int)gadget.GadgetLocation.H);
                                        analog_init.TextFont = new Font(analogSetterG.VisualAttributes.FontFace, analogSetterG.VisualAttributes.FontSize, analogSetterG.VisualAttributes.FontStyle, analogSetterG.VisualAttributes.FontUnit);
                                        analog_init.TextAlignment = analogSetterG.VisualAttributes.TextAlignment;
                                        analog_init.ForeColor = analogSetterG.VisualAttributes.TextColor;
                                        analog_init.BackColor = analogSetterG.VisualAttributes.BackgroundColor;

                                        analog_init.btPlus.Text = analogSetterG.PlusButtonText;
                                        analog_init.btMinus.Text = analogSetterG.MinusButtonText;

                                        analog_init.btInit.Text = analogSetterG.InitButtonText;

                                        // An image covers the whole button through a docked
                                        // picture box. Its Click is wired to the button's own
                                        // handler so a tap on the image still acts. Border 0 gives
                                        // no picture-box border; any other border value gives
                                        // FixedSingle. The minus and init buttons below follow the
                                        // same pattern.
                                        if (analogSetterG.PlusButtonHasImage)
                                        {
                                            MyPictureBox pb = new MyPictureBox();
                                            pb.Image = analogSetterG.PlusButtonStateImage;
                                            if (analogSetterG.PlusButtonStretchImage)
                                            {
                                                pb.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                                            }
                                            else
                                            {
                                                pb.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
                                            }
                                            if ((int)analogSetterG.VisualAttributes.Border == 0)
                                            {
                                                pb.BorderStyle = BorderStyle.None;
                                            }
                                            else
                                            {
                                                pb.BorderStyle = BorderStyle.FixedSingle;
                                            }
                                            analog_init.btPlus.Controls.Add(pb);
                                            pb.Dock = DockStyle.Fill;
                                            pb.Click += new EventHandler(analog_init.btPlus_Click);
                                        }

                                        if (analogSetterG.MinusButtonHasImage)
                                        {
                                            MyPictureBox pb = new MyPictureBox();
                                            pb.Image = analogSetterG.MinusButtonStateImage;
                                            if (analogSetterG.MinusButtonStretchImage)
                                            {
                                                pb.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                                            }
                                            else
                                            {
                                                pb.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
                                            }
                                            if ((int)analogSetterG.VisualAttributes.Border == 0)
                                            {
                                                pb.BorderStyle = BorderStyle.None;
                                            }
                                            else
                                            {
                                                pb.BorderStyle = BorderStyle.FixedSingle;
                                            }
                                            analog_init.btMinus.Controls.Add(pb);
                                            pb.Dock = DockStyle.Fill;
                                            pb.Click += new EventHandler(analog_init.btMinus_Click);
                                        }

                                        if (analogSetterG.InitButtonHasImage)
                                        {
                                            MyPictureBox pb = new MyPictureBox();
                                            pb.Image = analogSetterG.InitButtonStateImage;
                                            if (analogSetterG.InitButtonStretchImage)
                                            {
                                                pb.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                                            }
                                            else
                                            {
                                                pb.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
                                            }
                                            if ((int)analogSetterG.VisualAttributes.Border == 0)
                                            {
                                                pb.BorderStyle = BorderStyle.None;
                                            }
                                            else
                                            {
                                                pb.BorderStyle = BorderStyle.FixedSingle;
                                            }
                                            analog_init.btInit.Controls.Add(pb);
                                            pb.Dock = DockStyle.Fill;
                                            pb.Click += new EventHandler(analog_init.btInit_Click);
                                        }

                                        AddControlToParent(panel, analog_init, (int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y, true);
                                        gadget.WindowsControl = analog_init;

                                        // Handlers run in subscription order: the gadget reacts to
                                        // the press first, then aspmi_OnButtonPressed forces a
                                        // repaint of all gadgets.
                                        analog_init.OnButtonPressed += new OnButtonPressedDelegate(analogSetterG.OnButtonPressed);
                                        analog_init.OnButtonPressed += new OnButtonPressedDelegate(aspmi_OnButtonPressed);
                                    }

                                    #endregion

                                    #region Digital Setter

                                    DigitalSetterGadget digitalSetterG = gadget as DigitalSetterGadget;
                                    if (digitalSetterG != null)
                                    {
                                        DigitalSetter digial_setter = new DigitalSetter();
                                        digial_setter.Location = new Point((int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y);
                                        digial_setter.Size = new Size((int)gadget.GadgetLocation.W, (int)gadget.GadgetLocation.H);

                                        // A static flag shared by all visual attributes. When set,
                                        // every digital setter gets a transparent background,
                                        // whatever this gadget's own colours are.
                                        if (ObjectVisualAttributes.AnyTransparency)
                                        {
                                            digial_setter.BackColor = Color.Transparent;
                                        }

                                        digial_setter.SetStates(digitalSetterG.States, digitalSetterG.Layout);
                                        digial_setter.HighlightedForeColor = digitalSetterG.HighlightedForeColor;
                                        digial_setter.HighlightedBackColor = digitalSetterG.HighlightedBackColor;

                                        AddControlToParent(panel, digial_setter, (int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y, true);
                                        gadget.WindowsControl = digial_setter;

                                        digial_setter.OnDigitalButtonPressed += new OnDigitalButtonPressedDelegate(digitalSetterG.OnButtonPressed);
                                        digial_setter.OnDigitalButtonPressed += new OnDigitalButtonPressedDelegate(d_setter_OnDigitalButtonPressed);
                                    }
                                    #endregion

                                    #region TPG

                                    TPGSetterGadget tpgSetterG = gadget as TPGSetterGadget;
                                    if (tpgSetterG != null)
                                    {
                                        // Receives the windowed flag and window size current at
                                        // this moment, so both have to be set before panels are
                                        // populated.
                                        TPGSetter tpg_setter = new TPGSetter(m_touchscreen_windowed, m_touch_window_size);
                                        tpg_setter.Location = new Point((int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y);
                                        tpg_setter.Size = new Size((int)gadget.GadgetLocation.W, (int)gadget.GadgetLocation.H);
                                        tpg_setter.btShowTPG.Text = tpgSetterG.Text;
                                        tpg_setter.BackColor = gadget.VisualAttributes.BackgroundColor;
                                        tpg_setter.btShowTPG.Font = new Font(tpgSetterG.VisualAttributes.FontFace, tpgSetterG.VisualAttributes.FontSize, tpgSetterG.VisualAttributes.FontStyle, tpgSetterG.VisualAttributes.FontUnit);
                                        tpg_setter.btShowTPG.TextAlign = tpgSetterG.VisualAttributes.TextAlignment;
                                        tpg_setter.btShowTPG.ForeColor = tpgSetterG.VisualAttributes.TextColor;
                                        tpg_setter.btShowTPG.BackColor = tpgSetterG.VisualAttributes.BackgroundColor;

                                        if (tpgSetterG.HasImage)
                                        {
                                            MyPictureBox pb = new MyPictureBox();
                                            pb.Image = tpgSetterG.StateImage;
                                            if (tpgSetterG.StretchImage)
                                            {
                                                pb.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                                            }
                                            else
                                            {
                                                pb.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
                                            }
                                            if ((int)tpgSetterG.VisualAttributes.Border == 0)
                                            {
                                                pb.BorderStyle = BorderStyle.None;
                                            }
                                            else
                                            {
                                                pb.BorderStyle = BorderStyle.FixedSingle;
                                            }
                                            tpg_setter.btShowTPG.Controls.Add(pb);
                                            pb.Click += new EventHandler(tpg_setter.btShowTPG_Click);
                                            pb.Dock = DockStyle.Fill;
                                        }

                                        AddControlToParent(panel, tpg_setter, (int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y, true);
                                        tpg_setter.TPGGadget = tpgSetterG;
                                        gadget.WindowsControl = tpg_setter;

                                        // Only the gadget listens here. Unlike the analog and
                                        // digital setters, no ForceRefresh follows a TPG entry.
                                        tpg_setter.OnTPGSet += new OnTPGSetDelegate(tpgSetterG.OnTPGSet);
                                    }

                                    #endregion

                                    #region Image

                                    ImageGadget imageG = gadget as ImageGadget;
                                    if (imageG != null)
                                    {
                                        // user picks image according to state
                                        MyPictureBox new_pb = new MyPictureBox();
                                        new_pb.Location = new Point((int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y);
                                        new_pb.Size = new Size((int)gadget.GadgetLocation.W, (int)gadget.GadgetLocation.H);

                                        string actual_file = "";
                                        // The image is loaded and the border applied only when the
                                        // file can be reached from the definition path. Otherwise
                                        // the picture box shows just its background colour.
                                        if (Gadget.CanReachFile(imageG.ImageFile, m_definition_file_path, out actual_file))
                                        {
                                            new_pb.Image = Image.FromFile(actual_file);
                                            new_pb.BorderStyle = imageG.VisualAttributes.Border;
                                        }

                                        if (imageG.StretchImage)
                                        {
                                            new_pb.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                                        }

                                        new_pb.BackColor = imageG.VisualAttributes.BackgroundColor;

                                        // Added without BringToFront, so the image takes the rear
                                        // of its parent's stacking order.
                                        AddControlToParent(panel, new_pb, (int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y, false);
                                        gadget.WindowsControl = new_pb;
                                    }

                                    #endregion

                                    #region Graph

                                    GraphGadget graphG = gadget as GraphGadget;
                                    if (graphG != null)
                                    {
                                        // The GraphComponent is created and attached to the gadget
                                        // for every kind, even when only a button is shown. Graph
                                        // lines are initialised and an optional file buffer is
                                        // loaded before the kind is chosen. The Graph kind places
                                        // the component; the Button kind places a Button that
                                        // calls the gadget's handler; any other kind adds no
                                        // control.
                                        GraphComponent graph_button = new GraphComponent();
                                        graphG.GraphComp = graph_button;
                                        graph_button.GraphImplementation.BackgroundColor = graphG.GraphBackgroundColor;
                                        graph_button.GraphImplementation.LegendBackgroundColor = gadget.VisualAttributes.BackgroundColor;
                                        graph_button.BackColor = gadget.VisualAttributes.BackgroundColor;
                                       
                                        graphG.InitGraphLines();
                                        if (graphG.SaveBufferToFile)
                                        {
                                            graphG.LoadValuesFromBuffer(graphG.BufferFileName);
                                        }

                                        switch (graphG.Kind)
                                        {
                                            case (GraphGadget.GraphGadgetKind.Graph):
                                                graph_button.Location = new Point((int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y);
                                                graph_button.Size = new Size((int)gadget.GadgetLocation.W, (int)gadget.GadgetLocation.H);

                                                AddControlToParent(panel, graph_button, (int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y, true);
                                                gadget.WindowsControl = graph_button;
                                                break;
                                            case GraphGadget.GraphGadgetKind.Button:
                                                // display button
                                                Button graphButton = new Button();
                                                graphButton.Location = new Point((int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y);
                                                graphButton.Size = new Size((int)gadget.GadgetLocation.W, (int)gadget.GadgetLocation.H);
                                                graphButton.ForeColor = graphG.VisualAttributes.TextColor;
                                                graphButton.BackColor = graphG.VisualAttributes.BackgroundColor;
                                                graphButton.Text = graphG.ButtonText;
                                                graphButton.Click += new EventHandler(graphG.graph_button_Click);
                                                AddControlToParent(panel, graphButton, (int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y, true);
                                                gadget.WindowsControl = graphButton;
                                                break;
                                            default:
                                                break;
                                        }
                                    }

                                    #endregion

                                     #region Button

                                    ButtonGadget buttonG = gadget as ButtonGadget;
                                    if (buttonG != null)
                                    {
                                        // general button
                                        Button button = new Button();
                                        button.Location = new Point((int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y);
                                        button.Size = new Size((int)gadget.GadgetLocation.W, (int)gadget.GadgetLocation.H);
                                        button.ForeColor = buttonG.VisualAttributes.TextColor;
                                        button.BackColor = buttonG.VisualAttributes.BackgroundColor;
                                        button.Text = buttonG.Text;
                                        // A border value of 0 makes the button flat with no
                                        // border. Hover and pressed colours equal the normal
                                        // background, so touching it changes nothing visually.
                                        if ((int)gadget.VisualAttributes.Border == 0)
                                        {
                                            button.FlatStyle = FlatStyle.Flat;
                                            button.FlatAppearance.BorderSize = 0;
                                            button.FlatAppearance.MouseOverBackColor = button.BackColor;
                                            button.FlatAppearance.MouseDownBackColor = button.BackColor;
                                        }
                                        button.Font = new Font(buttonG.VisualAttributes.FontFace, buttonG.VisualAttributes.FontSize, buttonG.VisualAttributes.FontStyle, buttonG.VisualAttributes.FontUnit);
                                        button.TextAlign = buttonG.VisualAttributes.TextAlignment;

                                        if (buttonG.HasImage)
                                        {
                                            // When stretching, a docked picture box covers the
                                            // button and shares its click handler. Otherwise the
                                            // image goes on the button itself and the text is
                                            // cleared, so only the image shows.
                                            if (buttonG.StretchImage)
                                            {
                                                MyPictureBox pb = new MyPictureBox();
                                                pb.Image = buttonG.StateImage;
                                                pb.SizeMode = PictureBoxSizeMode.StretchImage;
                                                pb.Click += new EventHandler(buttonG.button_Click);

                                                button.Controls.Add(pb);
                                                pb.Dock = DockStyle.Fill;
                                            }
                                            else
                                            {
                                                button.Image = buttonG.StateImage;
                                                button.Text = "";
                                            }
                                        }
                                        
                                        button.Click += new EventHandler(buttonG.button_Click);
                                        // The caller's delegate is attached to the gadget, so a
                                        // button configured to switch panels reaches the form that
                                        // owns the panels.
                                        buttonG.OnSwitchPanelButtonPressed += new OnSwitchPanelButtonPressedDelegate(switch_panel_delegate);

                                        AddControlToParent(panel, button, (int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y, true);
                                        gadget.WindowsControl = button;
                                    }

                                    #endregion

                                    #region Alarm Indicator

                                    AlarmIndicatorGadget alarmIndicatorG = gadget as AlarmIndicatorGadget;
                                    if (alarmIndicatorG != null)
                                    {
                                        // Same layered build as the digital indicator, except that
                                        // the label stays visible and the border panel gets the
                                        // background colour too.
                                        MyLabel new_label = new MyLabel();

                                        new_label.Location = new Point((int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y);
                                        new_label.Size = new Size((int)gadget.GadgetLocation.W, (int)gadget.GadgetLocation.H);
                                        new_label.Text = "";
                                        new_label.Font = new Font(alarmIndicatorG.VisualAttributes.FontFace, alarmIndicatorG.VisualAttributes.FontSize, alarmIndicatorG.VisualAttributes.FontStyle, alarmIndicatorG.VisualAttributes.FontUnit);
                                        new_label.TextAlign = alarmIndicatorG.VisualAttributes.TextAlignment;

                                        new_label.Dock = System.Windows.Forms.DockStyle.Fill;
                                        
                                        // transparent picture box for image for boundary otherwise text in label is hardly readable
                                        MyPictureBox pb = new MyPictureBox();

                                        pb.Location = new Point((int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y);
                                        pb.Size = new Size((int)gadget.GadgetLocation.W, (int)gadget.GadgetLocation.H);
                                        pb.BackColor = gadget.VisualAttributes.BackgroundColor;

                                        pb.Dock = System.Windows.Forms.DockStyle.Fill;

                                        MyPanel panelWithRealBorder = new MyPanel();
                                        panelWithRealBorder.Size = new Size((int)gadget.GadgetLocation.W, (int)gadget.GadgetLocation.H);
                                        panelWithRealBorder.Location = new Point((int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y);
                                        panelWithRealBorder.BackColor = gadget.VisualAttributes.BackgroundColor;
                                        panelWithRealBorder.BorderStyle = alarmIndicatorG.VisualAttributes.Border;


                                        AddControlToParent(panelWithRealBorder, new_label, 0, 0, false);
                                        AddControlToParent(panelWithRealBorder, pb, 0, 0, false);
                                        
                                        // Both inner controls forward taps to the gadget, because
                                        // the label and the picture box cover the whole area and
                                        // would otherwise catch the click.
                                        new_label.Click += new EventHandler(alarmIndicatorG.Click);
                                        pb.Click += new EventHandler(alarmIndicatorG.Click);
                                        pb.SendToBack();

                                        AddControlToParent(panel, panelWithRealBorder, (int)gadget.GadgetLocation.X, (int)gadget.GadgetLocation.Y, false);
                                        gadget.WindowsControl = panelWithRealBorder;
                                    }
                                    #endregion
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // When all gadgets share one layer, every image gadget that has a control, on any
                // panel, is sent behind the other controls in its own parent. This runs in
                // finally, so it happens even if building threw.
                if (min_layer == max_layer)
                {
                    // if only one layer, Send Image to Back
                    foreach (Gadget gadget in m_gadgets)
                    {
                        if (gadget is ImageGadget && (gadget as ImageGadget).WindowsControl != null)
                        {
                            (gadget as ImageGadget).WindowsControl.SendToBack();
                        }
                    }
                }
                panel.ResumeLayout();
            }
            panel.Refresh();
        }

        /// <summary>
        /// Does nothing when either control is null. Controls.Add already makes parent the owner;
        /// the location is set again in parent coordinates. In Windows Forms a newly added control
        /// goes behind earlier siblings unless BringToFront lifts it to the top.
        /// </summary>
        private void AddControlToParent(Control parent, Control control, int x, int y, bool bringToFront)
        {
            if (parent != null && control != null)
            {
                parent.Controls.Add(control);
                control.Parent = parent;
                control.Location = new Point(x, y);
                if (bringToFront)
                {
                    control.BringToFront();
                }
            }
        }
        #endregion

        #region variable alarms update

        internal void SetAlarmAckResValue(string variableId, System.Guid alr_guid, long val)
        {
            // Wraps the value as an INT image tagged with the alarm guid and NowAndGood
            // attributes. The write is forced, so it is sent even when the stored value is
            // unchanged.
            VariableImage new_image = new VariableImage(alr_guid, val, VariableType.INT, ValueAttributes.NowAndGood);

            SetValue(variableId, new_image, true);
        }
        #endregion

        #region variable manipulation

        /// <summary>
        /// Returns null when the ConnectionsManager has no sample for the id, so callers must check
        /// for null before reading Value.
        /// </summary>
        public VariableImage GetValueImage(string variable_name)
        {
            ValueSample vs = m_connections.GetValue(variable_name);
            if (vs != null)
            {
                return vs.mVariableImage;
            }
            return null;
        }

        /// <summary>
        /// Any exception from the write is swallowed, so callers get no sign that a write failed.
        /// </summary>
        public void SetValue(string id, VariableImage image, bool forceWrite)
        {
            try
            {
                m_connections.SetValue(id, image, forceWrite);
            }
            catch
            {
            }
        }

        #endregion

        #region Refresh
        public void Refresh()
        {
            Refresh(false);
        }
        /// <summary>
        /// Order matters: the project time is set first, then the gadgets are refreshed, then the
        /// alarm items get their values. Each gadget learns through IsPanelVisible whether its
        /// panel is shown; forcePaint is passed along unchanged.
        /// </summary>
        public void Refresh(bool forcePaint)
        {
            m_project_time = DateTime.Now;

            if (m_ProjectTimeVariables.Count > 0)
            {
                VariableImage time_variable = null;
                // The first time variable with a sample wins, in connection order. If A has no
                // sample yet and B has one, B's time is used. The value is cast to DateTime, so a
                // non-DateTime value throws here.
                foreach (string time_var in m_ProjectTimeVariables)
                {
                    time_variable = GetValueImage(time_var);
                    if (time_variable != null)
                    {
                        m_project_time = (DateTime)(time_variable.Value);
                        break;
                    }
                }
            }

            m_current_utc_time = DateTime.UtcNow;

            #region update gadgets
            for (int i = 0; i < m_gadgets.Count; ++i)
            {
                (m_gadgets[i] as Gadget).Refresh(IsPanelVisible((m_gadgets[i] as Gadget).PanelGuid), forcePaint);
            }
            #endregion

            #region update alarm checking hashtable
            if (m_alarms_controller != null)
            {
                // The lock on the controller's SyncRoot keeps the walk of AlarmsToCheck from
                // running while other code holding that lock changes it.
                lock (m_alarms_controller.SyncRoot)
                {
                    foreach (DictionaryEntry entry in m_alarms_controller.AlarmsToCheck)
                    {
                        AlarmItem item = entry.Value as AlarmItem;
                        if (item != null)
                        {
                            VariableImage var_img = GetValueImage(item.VariableId);
                            if (var_img != null)
                            {
                                bool need_alarm_check;
                                // The item stores the new value and its attributes and reports
                                // through need_alarm_check whether alarms must be evaluated again.
                                // Changed is only ever set true here, never cleared, in this
                                // class.
                                item.SetValue(var_img.Value, var_img.ValueAttrs, out need_alarm_check);

                                if (need_alarm_check)
                                {
                                    m_alarms_controller.Changed = true;
                                }
                            }
                        }

                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Called from setter button events. It blocks the calling thread for 100 ms, then
        /// refreshes with forced painting. Any exception is swallowed so a failed refresh does not
        /// reach the button handler.
        /// </summary>
        private void ForceRefresh()
        {
            try
            {
                Thread.Sleep(100);
                Refresh(true);
            }
            catch
            {
            }
        }
        #endregion

        #region other time

        /// <summary>
        /// Returns nothing; it only updates the field that CurrentUTCTime returns.
        /// </summary>
        public void GetCurrentUTCTime()
        {
            m_current_utc_time = DateTime.UtcNow;
        }

        /// <summary>
        /// Only time variables that already have a sample are written. The given time is put into
        /// the image that GetValueImage returned, which is then sent without forcing, once per
        /// connection that has a sample.
        /// </summary>
        public void SetProjectTime(DateTime time)
        {
            VariableImage time_variable = null;
            foreach (string time_var in m_ProjectTimeVariables)
            {
                time_variable = GetValueImage(time_var);
                if (time_variable != null)
                {
                    time_variable.Value = time;
                    SetValue(time_var, time_variable, false);
                }
            }
        }
        #endregion

        // alarms initialization
        private void InitAlarms()
        {
            // History is loaded first. Then the five alarm events are routed to the history
            // object, and the messaging thread starts last; StopCommunication is what stops it.
            if (m_alarms_controller != null)
            {
                // load alarms history
                m_alarms.LoadAlarmsHistory();

                #region register events
                m_alarms_controller.OnAlarmAcknowledged += new AlarmsController.AlarmActionDelegate(m_alarms.AlarmAcknowledged);
                m_alarms_controller.OnAlarmCanceled += new AlarmsController.AlarmActionDelegate(m_alarms.AlarmCanceled);
                m_alarms_controller.OnAlarmRaised += new AlarmsController.AlarmActionDelegate(m_alarms.AlarmRaised);
                m_alarms_controller.OnAlarmReRaised += new AlarmsController.AlarmActionDelegate(m_alarms.AlarmReRaised);
                m_alarms_controller.OnAlarmReset += new AlarmsController.AlarmActionDelegate(m_alarms.AlarmReset);
                #endregion

                m_alarms_controller.StartMessagingThread();
            }
        }

        /// <summary>
        /// Ignores which button was pressed; every press leads to the same forced refresh.
        /// </summary>
        private void aspmi_OnButtonPressed(AnalogSetUpDownInit sender, ButtonType button)
        {
            ForceRefresh();
        }

        /// <summary>
        /// Ignores the chosen state; every press leads to the same forced refresh as the analog
        /// setter.
        /// </summary>
        private void d_setter_OnDigitalButtonPressed(DigitalSetter sender, StateDescription state)
        {
            ForceRefresh();
        }
    }
}
