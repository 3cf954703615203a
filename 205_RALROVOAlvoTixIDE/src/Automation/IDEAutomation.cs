using System.Windows.Forms;
using System.Xml;
using RALROVO.AlvoTix.IDE.HWAccess;
using RALROVO.AlvoTix.IDE.DialogsForms;
using RALROVO.AlvoTix.IDE.Projects;
using RALROVO.AlvoTix.IDE.Auxiliary;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.AlvoTix.IDE.MDIForms;

namespace RALROVO.AlvoTix.IDE.Automation
{
    /// <summary>
    /// Provides the entry point for programming access (Smart Automation API concepts) for IDE programming.
    /// A one instance of this object only exists allways at the IDE application and can be refered through
    /// a static property.
    /// </summary>
    public class IDEAutomation : IIDEAutomation
    {
        // The one and only instance of the IDEAutomation object
        internal static IDEAutomation CurrentIDEAutomation;

        // Composition objects
        private BoxPluginsManipulation m_box_plugin_manager;
        private BoxEditorManipulation m_box_editor_manipulation;
        private DriversManager m_drivers_manager;
        private DriverEditorsManager m_driver_editors_manager;
        private ChannelsManager m_channels_manager;
        private ChannelEditorsManager m_channel_editors_manager;
        private ChannelToolsManipulation m_channel_tools;
        private DeviceToolsManipulation m_device_tools;
        private PlatformManipulation m_platforms_manager;
        private PLCProjectSolution m_solution;
        private UserSettings m_user_settings;

        // The main IDE form
        private MainForm m_main_form;

        /// <summary>
        /// Simple constructor for the objects
        /// </summary>
        /// <param name="main_form"></param>
        /// <param name="box_plugins_manager"></param>
        /// <param name="editor_manipulation"></param>
        /// <param name="drivers_manager"></param>
        /// <param name="channels_manager"></param>
        /// <param name="project_solution"></param>
        /// <param name="driver_editors_manager"></param>
        /// <param name="channel_editors_manager"></param>
        /// <param name="channel_tools"></param>
        /// <param name="device_tools"></param>
        /// <param name="platforms_manager"></param>
        /// <param name="user_settings"></param>
        public IDEAutomation(
            MainForm main_form,
            BoxPluginsManipulation box_plugins_manager,
            BoxEditorManipulation editor_manipulation,
            DriversManager drivers_manager,
            ChannelsManager channels_manager,
            PLCProjectSolution project_solution,
            DriverEditorsManager driver_editors_manager,
            ChannelEditorsManager channel_editors_manager,
            ChannelToolsManipulation channel_tools,
            DeviceToolsManipulation device_tools,
            PlatformManipulation platforms_manager,
            UserSettings user_settings)
        {
            // All collaborators are stored as passed, with no null checks, so a null argument only
            // fails later when its property is used.
            m_box_plugin_manager = box_plugins_manager;
            m_box_editor_manipulation = editor_manipulation;
            m_drivers_manager = drivers_manager;
            m_driver_editors_manager = driver_editors_manager;
            m_channels_manager = channels_manager;
            m_channel_editors_manager = channel_editors_manager;
            m_channel_tools = channel_tools;
            m_device_tools = device_tools;
            m_platforms_manager = platforms_manager;
            m_solution = project_solution;
            m_user_settings = user_settings;
            m_main_form = main_form;

            // Registers this instance as the single shared one; constructing a second
            // IDEAutomation replaces the reference that other code reaches through
            // CurrentIDEAutomation.
            CurrentIDEAutomation = this;
        }


        #region IIDEAutomation Members

        /// <summary>
        /// Creates an manages the box plugins
        /// </summary>
        public BoxPluginsManipulation BoxPlugins
        {
            get { return m_box_plugin_manager; }
        }

        /// <summary>
        /// Let's assosiate editors with functional boxes
        /// </summary>
        public BoxEditorManipulation BoxEditorPlugins
        {
            get { return m_box_editor_manipulation; }
        }

        /// <summary>
        /// Creates and configure Hardware Drivers
        /// </summary>
        public DriversManager HWDrivers
        {
            get { return m_drivers_manager; }
        }

        /// <summary>
        /// Creates and configures Hardware Channels
        /// </summary>
        public ChannelsManager HWChannels
        {
            get { return m_channels_manager; }
        }

        /// <summary>
        /// Configures Channel Editors
        /// </summary>
        public ChannelEditorsManager ChannelEditors
        {
            get { return m_channel_editors_manager; }
        }

        /// <summary>
        /// Returns the current solution for programers
        /// </summary>
        public PLCProjectSolution Solution
        {
            // Unlike the other members, the solution can be replaced after construction, so
            // callers should read this property each time rather than caching the value.
            get
            {
                return m_solution;
            }
            set
            {
                m_solution = value;
            }
        }

        /// <summary>
        /// Manipulate Drivers Configuration Dialog
        /// </summary>
        public DriverEditorsManager DriverEditors
        {
            get { return m_driver_editors_manager; }
        }

        /// <summary>
        /// Manipulate Tools for HW Channels
        /// </summary>
        public ChannelToolsManipulation ChannelTools
        {
            get { return m_channel_tools; }
        }

        /// <summary>
        /// Manipulate tools for HW Devices
        /// </summary>
        public DeviceToolsManipulation DeviceTools
        {
            get { return m_device_tools; }
        }

        /// <summary>
        /// Helps a programmer to create it's own set of IDE "Platforms"
        /// </summary>
        public PlatformManipulation PlatformsPlugins
        {
            get { return m_platforms_manager; }
        }

        public UserSettings UserSettings { get { return m_user_settings; } }


        /// <summary>
        /// Refreshes the solution tree in the IDE explorer view
        /// </summary>
        public void RefreshSolutionTree()
        {
            m_main_form.RefreshSolutionTreeView();
        }

        /// <summary>
        /// Gets the available Windows for plugins programmers
        /// </summary>
        public Janus.Windows.UI.Dock.UIPanelManager PanelManger 
        {
            get
            {
                return m_main_form.uiMainPanelManager;
            }
        }

        /// <summary>
        /// Returns the MainForm window
        /// </summary>
        public Form MainForm
        {
            get
            {
                return m_main_form;
            }
        }

        /// <summary>
        /// Creates and opens on window.
        /// </summary>
        /// <param name="solution">The solution where project resides.</param>
        /// <param name="project_name">The name of the project.</param>
        /// <param name="editor_type">The type of the invoked editor</param>
        /// <param name="window_node">The node used for restoring. Can be null.</param>
        /// <returns></returns>
        public IAlvoTixMDIForm OpenWindow(PLCProjectSolution solution, string project_name, NodeType editor_type, XmlNode window_node)
        {
            Form f = null;

            // Only the first project whose name matches is used; if no project has that name,
            // nothing is opened and null is returned.
            foreach (PLCProject p in solution)
                if (p.Name == project_name)
                {
                    // Editor types other than Variables, HW and FUPLA leave the form null, so the
                    // method returns null for them too.
                    switch (editor_type)
                    {
                        case NodeType.Variables:
                            f = new VariablesEditor(this, p);
                            break;
                        case NodeType.HW:
                            f = new HWEditor(this, p);
                            break;
                        case NodeType.FUPLA:
                            // The FUPLA editor also gets the main form's function block tree and
                            // FUPLA panel, so the main form must have created them before this
                            // call.
                            f = new FUPLAEditorForm(this, p, null, m_main_form.tvFBDBoxes, m_main_form.uiFUPLAPanel);
                            break;
                    }
                    break;
                }

            if (f != null)
            {
                // The window becomes an MDI child of the main form before its saved layout is
                // restored and it is shown.
                f.MdiParent = m_main_form;
                (f as IAlvoTixMDIForm).LoadWindowSpecificFromXML(window_node);
                // Any exception thrown while showing the window is swallowed, and the form is
                // still returned to the caller.
                try
                {
                    f.Show();
                }
                catch
                {
                }

            }

            // The cast gives null if the created form does not implement IAlvoTixMDIForm, although
            // the earlier call through the same cast would already have thrown in that case.
            return f as IAlvoTixMDIForm;
        }

        #endregion
    }
}
