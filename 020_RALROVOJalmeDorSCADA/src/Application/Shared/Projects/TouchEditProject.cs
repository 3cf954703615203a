/*
 * Holds a touch-screen HMI editor project: display size, grid, paths, the schemas container with
 * its gadgets, and the variable selector dialog that supplies data connections. The parameterless
 * constructor wires the dialog's validation and search callbacks back into the project, and the
 * Schemas setter hooks gadget-added notifications so new gadgets get the dialog. SaveToXML writes
 * settings, then the connections, then the schemas. LoadFromXML starts from a default instance,
 * reads those sections by element name, and then re-binds every attached variable to the loaded
 * dialog before raising the variables-retrieved event. Counting, checking and resizing methods all
 * walk every gadget in every schema.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.Application.Shared.Projects.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.Application.Shared.Schemas;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;
using RALROVO.JalmeDor.SCADA.BasicGadgets;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Projects
{
    public class TouchEditProject
    {
		#region Constants

        #region Public constants
        
        public const string IMAGES_DIRECTORY = "\\images\\";

        public const string TOUCHEDIT_EXTENSION = ".touch";
        public const string TOUCHEDTI_FILE_FILTER = "Touch Editor File (*.touch)|*.touch";

        public const int MINIMUM_PROJECT_SIZE = 100;
        public const int MAXIMUM_PROJECT_SIZE = 1600;
        #endregion
        #endregion
        
        #region Delegates & Events
        public delegate void SelectGadgetDelegate(GadgetBase gadget);

        public event SelectGadgetDelegate OnGadgetSelectRequest;
        #endregion
        
        #region Fields

        private SchemasContainer m_schemas;

		private Size m_size;
		private string m_version;
		private string m_path;
		/// <summary>
		/// Snap grid spacing; the default instance uses 10.
		/// </summary>
		private uint m_grid;
		private string m_name;
        /// <summary>
        /// Never set by this class except in its constructor and GetBackChanges; callers raise and
        /// clear it through ProjectChangedFlag.
        /// </summary>
        private bool m_projectChangedFlag;
        private UndoRedoManager m_undoRedoManager;
        private VariableSelectorDialog m_variableSelectorDialog;
	    private string m_alarmsConfigFilePath;
        private string m_export_path;
		#endregion 
		
		#region Properties

        [Editor(typeof (FileToSaveEditor), typeof (System.Drawing.Design.UITypeEditor))]
        public string AlarmsConfigFilePath
        {
            get { return m_alarmsConfigFilePath; }
            set { m_alarmsConfigFilePath = value; }
        }

        [Browsable(false)]
        public VariableSelectorDialog VariableSelectorDialog
        {
            get { return m_variableSelectorDialog; }
            set { m_variableSelectorDialog = value; }
        }

        /// <summary>
        /// Delegates to the dialog, so it requires VariableSelectorDialog to be non-null.
        /// </summary>
        public int TotalVariablesCount
        {
            get { return VariableSelectorDialog.TotalVariablesCount; }
        }

        public int InvalidVariablesCount
        {
            get { return VariableSelectorDialog.InvalidVariablesCount; }
        }

        [Browsable(false)]
        public UndoRedoManager UndoRedoManager
        {
            get { return m_undoRedoManager; }
        }

        [Editor(typeof (PathEditor), typeof (System.Drawing.Design.UITypeEditor))]
        public string Path
        {
            get { return m_path; }
            set { m_path = value; }
        }

        [ReadOnly(true)]
        public string ImagesPath
        {
            // Plain string concatenation with the constant, e.g. Path "D:\Work" gives
            // "D:\Work\images\".
            get { return m_path + IMAGES_DIRECTORY; }
        }

        [Browsable(false)]
        public bool ProjectChangedFlag
        {
            get { return m_projectChangedFlag; }
            set { m_projectChangedFlag = value; }
        }

		[Editor(typeof (SizeEditor), typeof (System.Drawing.Design.UITypeEditor))]
		public Size Size
		{
			get { return m_size; }
			set { m_size = value; }
		}

		#region Non-Browsable
		public int TotalGadgetsCount
		{
			get 
			{ 
				// Sums Count over all schemas; returns 0 when no schemas container is set.
				int gadgetsCount = 0;
                
                if (m_schemas!=null)
                {
                    foreach (GadgetsContainer container in m_schemas)
                    {
                        gadgetsCount += container.Count;
                    }
                }
			    return gadgetsCount;
			}
		}

		public int TotalImagesCount
		{
			get
			{
				int imagesCount = 0;
				if (m_schemas != null)
				{
					foreach (GadgetsContainer container in m_schemas)
					{
						foreach (GadgetBase gadget in container)
						{
							// Every gadget is cast directly to IGadgetImages, so a gadget that
							// does not implement it throws InvalidCastException; a null image list
							// counts as zero.
							TouchEditImage[] images = ((IGadgetImages)gadget).GetImagesList();
							imagesCount += images == null ? 0 : images.Length;
						}
					}
				}
				return imagesCount;
			}
		}

        public string ImagesSizeInMb
        {
            get
            {
                double totalImagesSize = 0;
                if (m_schemas != null)
                {
                    foreach (GadgetsContainer container in m_schemas)
                    {
                        foreach (GadgetBase gadget in container)
                        {
                            TouchEditImage[] images = ((IGadgetImages)gadget).GetImagesList();
                            if (images != null)
                            {
                                foreach (TouchEditImage image in images)
                                {
                                    // The product is computed in int before the floating division,
                                    // e.g. an 800x600 image adds 800*600*3 = 1,440,000 / 1,048,576
                                    // ≈ 1.37 to the total.
                                    totalImagesSize += image.Data.Width*image.Data.Height*3/1024.0/1024.0;
                                }
                            }
                        }
                    }
                }
                // The ".00" format drops the leading zero below one, so a total of 0.5 reads ".50
                // MBytes".
                return totalImagesSize.ToString(".00")+" MBytes";
            }
        }
		#endregion
		
		#region Browsable
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

		public string Version
		{
			get { return m_version; }
		}
        #endregion
        #region NotBrowsable

        [Browsable(false)]
	    public SchemasContainer Schemas
	    {
	        get { return m_schemas; }

	        set
	        {
	            m_schemas = value;
	            // Each assignment sets the back reference and subscribes the project to the new
	            // container's gadget-added event; a null value throws here.
	            m_schemas.ParentProject = this;
                value.GadgetAddedEvent += schematicsv_GadgetAddedEvent;
	        }
	    }
        [Browsable(false)]
        public string ExportPath
        {
            get { return m_export_path; }
            set { m_export_path = value; }
        }

		#endregion
		#endregion
		
		#region Event hunters

        /// <summary>
        /// Gives every variable of a newly added gadget the project's current selector dialog, so
        /// later checks and lookups resolve through it.
        /// </summary>
        void schematicsv_GadgetAddedEvent(GadgetBase addedGadget)
        {
            if (addedGadget is IAttachedVariables)
            {
                IAttachedVariables va = (IAttachedVariables)addedGadget;
                List<AttachedVariable> attachedVariableList = va.AttachedVariables;
                foreach (AttachedVariable attachedVariable in attachedVariableList )
                {
                    attachedVariable.VariableSelectorDialog = m_variableSelectorDialog;
                }
            }
        }

	    #endregion

		#region Constructors and initialization
	    public uint Grid
	    {
	        get { return m_grid; }
	        set { m_grid = value; }
	    }

	    public string ProjectFilePath
	    {
	        // Joins with a backslash, e.g. Path "D:\Work" and Name "Plant" give
	        // "D:\Work\Plant.touch".
	        get { return m_path +"\\"+ m_name + TOUCHEDIT_EXTENSION; }
	    }

		public TouchEditProject()
		{
		    // Defaults the project and export folders to the process working directory at
		    // construction time.
		    m_path = System.IO.Directory.GetCurrentDirectory();
            m_export_path = m_path;
            Schemas = new SchemasContainer();

		    m_size = new Size(784, 504);
			m_version = "1.0";
			m_grid = 10;
			m_name = "New Project";
            m_alarmsConfigFilePath = m_path + System.IO.Path.DirectorySeparatorChar + "alarms.config";
            m_projectChangedFlag = false;
            m_undoRedoManager = new UndoRedoManager();
            m_variableSelectorDialog = new VariableSelectorDialog();
            // These two callbacks let the dialog ask the project which gadget variables are
            // invalid and which variables are in use.
            m_variableSelectorDialog.CheckForIvalidVariablesInProject += CheckForIvalidVariablesInGadgets;
            m_variableSelectorDialog.SearchForVariablesUsedInProject += SearchForVariablesUsedInProject;
		}

        /// <summary>
        /// Copies the settings, clones the schemas via VirtualClone, and assigns the source's undo
        /// manager and selector dialog instead of creating new ones.
        /// </summary>
        public TouchEditProject(TouchEditProject project)
        {
            m_grid = project.m_grid;
            m_path = project.m_path;
            m_export_path = project.ExportPath;
            // Goes through the Schemas setter, so the clone becomes the parent of the cloned
            // container and is subscribed to its gadget-added event.
            Schemas = project.Schemas.VirtualClone();
            m_size = project.m_size;
            m_version = project.m_version;
            m_name = project.m_name;
            m_alarmsConfigFilePath = project.AlarmsConfigFilePath;
            m_undoRedoManager = project.m_undoRedoManager;
            m_variableSelectorDialog = project.m_variableSelectorDialog;
        }

        /// <summary>
        /// Asks the dialog to check each attached variable, labelling it as "Gadget from panel
        /// 'Main' on position (10,20)"; non-empty results are concatenated, and a select request is
        /// raised once per failing variable, so a gadget with two bad variables is selected twice.
        /// </summary>
        private string CheckForIvalidVariablesInGadgets()
        {
            string variablesIvalidationResult = string.Empty;
            foreach (GadgetsContainer container in Schemas)
            {
                foreach (GadgetBase gadget in container)
                {
                    if (gadget is IAttachedVariables)
                    {
                        foreach (AttachedVariable attachVariable in ((IAttachedVariables)gadget).AttachedVariables)
                        {
                            string objInfo = string.Format("{0} from panel '{1}' on position ({2},{3})", gadget.ToString(), container.PanelName, gadget.Geometry.X, gadget.Geometry.Y);
                            string checkResult = m_variableSelectorDialog.CheckProjectVariable(objInfo, attachVariable.VariableDescriptor, attachVariable.IsNeccessary);
                            if (checkResult.Length > 0)
                            {
                                variablesIvalidationResult += checkResult;
                                if (OnGadgetSelectRequest != null)
                                {
                                    OnGadgetSelectRequest(gadget);
                                }
                            }
                        }
                    }
                }
            }
            return variablesIvalidationResult;           
        }

	    /// <summary>
	    /// Returns true when the check text is empty; otherwise shows the text in a modal dialog
	    /// and returns false.
	    /// </summary>
	    public bool CheckInvalidVariablesInGadgetsMessage()
        {
            string variablesInvalidationResult = CheckForIvalidVariablesInGadgets();
            if (variablesInvalidationResult != string.Empty)
            {
                VariablesMessageDialog variablesMessageDialog = new VariablesMessageDialog();
                variablesMessageDialog.SetMessage(variablesInvalidationResult);
                variablesMessageDialog.Text = "JalmeDor HMI Editor: variables check";
                variablesMessageDialog.ShowDialog();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only ButtonGadgets whose ReferedPanel ID is not Guid.Empty are checked; a link counts as
        /// invalid when no schema in Schemas.Schemas has that Guid.
        /// </summary>
        public string CheckForIvalidButtonLinks(bool showMessage)
        {
            string buttonLinkInvalidation= string.Empty;
            foreach (GadgetsContainer container in Schemas)
            {
                foreach (GadgetBase gadget in container)
                {
                    if (gadget is ButtonGadget)
                    {
                        if (((ButtonGadget)(gadget)).ReferedPanel.ID != Guid.Empty)
                        {
                            ButtonGadget buttonG = gadget as ButtonGadget;
                            if(Schemas.Schemas.Find(gadc => gadc.Guid == buttonG.ReferedPanel.ID) == null)
                            {
                                buttonLinkInvalidation += string.Format("{0} from panel '{1}' on position ({2},{3}) has invalid panel link ['{4}'].\n", gadget.ToString(), container.PanelName, gadget.Geometry.X, gadget.Geometry.Y,buttonG.ReferedPanel.PanelName);
                                if (OnGadgetSelectRequest != null)
                                {
                                    OnGadgetSelectRequest(gadget);
                                }
                            }
                        }
                    }
                }
            }
            // The message box appears only when showMessage is true; the text is returned either
            // way, empty when every link resolves.
            if (buttonLinkInvalidation.Length>0)
            {
                if (showMessage)
                {
                    MessageBox.Show(buttonLinkInvalidation, "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Warning);   
                }
            }           
            return buttonLinkInvalidation;           
        }

        /// <summary>
        /// Filters the variables attached to gadgets down to those in the given list; with unique
        /// false a descriptor attached to three gadgets appears three times, with unique true once.
        /// </summary>
        private List<VariableDescriptor> SearchForVariablesUsedInProject(List<VariableDescriptor> variables, bool unique)
        {
            List<VariableDescriptor> vdList = new List<VariableDescriptor>();
            foreach (GadgetsContainer container in Schemas)
            {
                foreach (GadgetBase gadget in container)
                {
                    if (gadget is IAttachedVariables)
                    {
                        foreach (AttachedVariable attachVariable in ((IAttachedVariables)gadget).AttachedVariables)
                        {
                            if (variables.Contains(attachVariable.VariableDescriptor))
                            {
                                if (!unique || !vdList.Contains(attachVariable.VariableDescriptor))
                                {
                                    vdList.Add(attachVariable.VariableDescriptor);
                                }
                            }
                        }
                    }
                }
            }
            return vdList;
        }

		/// <summary>
		/// Scales every gadget by the new-to-old ratio per axis, e.g. 784x504 to 1568x504 gives
		/// ratioW 2.0 and ratioH 1.0; a zero old dimension makes the double division infinite or
		/// NaN rather than throwing.
		/// </summary>
		public void Resize(Size oldSize, Size newSize)
		{
			double ratioW = ((double)newSize.Width) / ((double)oldSize.Width);
			double ratioH = ((double)newSize.Height) / ((double)oldSize.Height);
			foreach (GadgetsContainer container in Schemas)
			{
				foreach (GadgetBase gadget in container)
				{
					gadget.Resize(ratioW, ratioH);
				}
			}
		}

		#endregion

		#region Project Serialization

        /// <summary>
        /// Adds one ConnectionConfig per variables connection; does nothing when clientConfig is
        /// null.
        /// </summary>
        public void FillClientConfig(ClientConfig clientConfig, string defaultHost, int defaultPort, string defaultUserName, string defaultPassword)
        {
            if (clientConfig!=null)
            {
                foreach (VariablesConnection vc in VariableSelectorDialog.VariablesConnectionsContainer)
                {
                    // Remote providers keep their own address, port and credentials; a
                    // Remote-typed provider that is not a RemoteVariablesProvider is skipped.
                    if (vc.VariablesProvider.VariablesConnectionType == VariablesProviderTypeEnum.Remote)
                    {
                        RemoteVariablesProvider remoteConnection = vc.VariablesProvider as RemoteVariablesProvider;
                        if (remoteConnection!=null)
                        {
                            ConnectionConfig conf = new ConnectionConfig(remoteConnection.Address, remoteConnection.Port, remoteConnection.ConnectionString);
                            conf.Credentials.User = remoteConnection.UserName;
                            conf.Credentials.Password = remoteConnection.Password;
                            conf.Platform.TCPNativeConfig.SimplifiedLogin = remoteConnection.MiniPLCLogin;
                            // MiniPLCLogin swaps in smaller telegram, request and event limits and
                            // a one-second refresh rate.
                            if (remoteConnection.MiniPLCLogin)
                            {
                                conf.Performance.MaxItemsInOneTelegram = (ushort)50;
                                conf.Performance.RefreshRate = TimeSpan.FromSeconds(1);
                                conf.Platform.TCPNativeConfig.MaxDataRequestLen = 50;
                                conf.Platform.TCPNativeConfig.MaxSetValueRequestLen = 50;
                                conf.Platform.TCPNativeConfig.MaxTPGDailyEvents = 10;
                                conf.Platform.TCPNativeConfig.MaxTPGTotalEvents = (ushort)MINIMUM_PROJECT_SIZE;
                            }
                            
                            clientConfig.AddConnection(conf);
                        }                        
                    }
                    else
                    {
                        // Non-remote providers get the caller's default host, port and
                        // credentials, keeping only their connection string.
                        ConnectionConfig conf = new ConnectionConfig(defaultHost, defaultPort, vc.VariablesProvider.ConnectionString);
                        conf.Credentials.User = defaultUserName;
                        conf.Credentials.Password = defaultPassword;
                        clientConfig.AddConnection(conf);
                    }                    
                }
            }
        }

        public void SaveToXML()
        {
            SaveToXML(m_path + System.IO.Path.DirectorySeparatorChar + m_name + TOUCHEDIT_EXTENSION);
        }

        public void SaveToXML(string fileName)
        {
            // FileMode.Create truncates an existing file, so a save that fails partway leaves a
            // partial file behind.
            using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
            {
                XmlTextWriter writer = new XmlTextWriter(fs, Encoding.UTF8);
                writer.Formatting = Formatting.Indented;

                try
                {
                    writer.WriteStartDocument();

                    // TouchScreenProject
                    writer.WriteStartElement("TouchScreenProject");
                    // Declares the esgid and esghmi prefixes on the root so nested elements and
                    // attributes can use those namespaces.
                    writer.WriteAttributeString("xmlns", "esgid", "http://www.w3.org/2000/xmlns/", "http://xml.example/ns/id");
                    writer.WriteAttributeString("xmlns", "esghmi", "http://www.w3.org/2000/xmlns/", "http://xml.example/ns/hmi");
                    // Written for the file but not read back; loading sets the version itself.
                    writer.WriteAttributeString("Version", Version);

                    // ProjectSettings
                    writer.WriteStartElement("ProjectSettings");
                    {
                        writer.WriteStartElement("Resolution");
                        {
                            writer.WriteStartElement("W");
                            writer.WriteString(XmlConvert.ToString(Size.Width));
                            writer.WriteEndElement();

                            writer.WriteStartElement("H");
                            writer.WriteString(XmlConvert.ToString(Size.Height));
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteStartElement("Grid");
                    writer.WriteString(XmlConvert.ToString(Grid));
                    writer.WriteEndElement();

                    writer.WriteStartElement("Grid");
                    writer.WriteString(XmlConvert.ToString(Grid));
                    writer.WriteEndElement();

                    writer.WriteStartElement("AlarmConfigFilePath");
                    writer.WriteString(AlarmsConfigFilePath);
                    writer.WriteEndElement();

                    // The export folder is stored as an attribute, which LoadProjectSettings reads
                    // as DefaultPath.
                    writer.WriteStartElement("Export");
                    writer.WriteAttributeString("DefaultPath", m_export_path);
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                    // ~ProjectSettings
                    // @VariableSelectorDialog
                    this.VariableSelectorDialog.VariablesConnectionsContainer.SaveToXML(writer);

                    // TouchScreenObjects
                    Schemas.SaveToXML(writer);

                    writer.WriteEndElement();
                    // ~TouchScreenProject
                    writer.WriteEndDocument();
                }
                finally
                {
                    // Closing the writer flushes it before the using block disposes the stream.
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Restores only grid, name, path, changed flag, size and version from the backup; schemas,
        /// paths for alarms and export, and the dialog are left as they are.
        /// </summary>
        public void GetBackChanges(TouchEditProject backupOfProject)
        {
            m_grid = backupOfProject.m_grid;
            m_name = backupOfProject.m_name;
            m_path = backupOfProject.m_path;
            m_projectChangedFlag = backupOfProject.m_projectChangedFlag;
            m_size = backupOfProject.m_size;
            m_version = backupOfProject.m_version;
        }

        public static TouchEditProject LoadFromXML(string path)
        {
            // A default instance is used so the dialog callbacks are already wired and unset
            // settings keep their defaults.
            TouchEditProject touchEditProject = GetDefaultInstance();
            touchEditProject.m_path = System.IO.Path.GetDirectoryName(path);
            touchEditProject.Name = System.IO.Path.GetFileNameWithoutExtension(path);
            // Changes the process working directory to the project folder, so relative paths
            // resolve against it from here on.
            System.IO.Directory.SetCurrentDirectory(touchEditProject.Path);
            try
            {
                using (System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open))
                {
                    XmlDocument document = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched.
                    document.XmlResolver = null;
                    document.Load(fileStream);

                    foreach (XmlNode node in document.DocumentElement.ChildNodes)
                    {
                        switch (node.Name)
                        {
                            case "ProjectSettings":
                                touchEditProject = LoadProjectSettings(node, touchEditProject);
                                break;
                            case "alvoTixVariables":
                                touchEditProject.VariableSelectorDialog.VariablesConnectionsContainer = VariablesConnectionsContainer.LoadFromXML(node);
                                break;
                            case "TouchScreenObjects":
                                touchEditProject.Schemas = SchemasContainer.LoadFromXML(node);
                                break;
                        }
                    }
                }
            }
            catch(Exception)
            {
                // Any failure only shows a message; the project is returned with whatever sections
                // were read before the error.
                MessageBox.Show("Loading project failed", "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
            // Runs after all sections are read, so attachment works whatever order the connections
            // and schemas appear in.
            foreach (GadgetsContainer schema in touchEditProject.Schemas)
            {
                foreach (GadgetBase gadget in schema)
                {
                    if (gadget is IAttachedVariables)
                    {
                        List<AttachedVariable> attachedVariables = ((IAttachedVariables) gadget).AttachedVariables;
                        foreach (AttachedVariable av in attachedVariables)
                        {
                            av.VariableSelectorDialog = touchEditProject.VariableSelectorDialog;
                            if (av != AttachedVariable.Empty)
                            {
                                // Non-empty variables are re-bound by connection string and name
                                // through the newly loaded connections.
                                av.AttachVariableDescriptor(av.ConnectionString, av.VariableName);
                            }
                        }
                    }
                }
            }
            touchEditProject.VariableSelectorDialog.VariablesConnectionsContainer.CallVariablesRetrievedEvent();
            return touchEditProject;
        }

        /// <summary>
        /// Unknown child elements are ignored; if Grid appears more than once, the last value wins.
        /// </summary>
        private static TouchEditProject LoadProjectSettings(XmlNode node, TouchEditProject project)
		{
			foreach (XmlNode childNode in node.ChildNodes)
			{
				switch (childNode.Name)
				{
					case "Resolution":
						project.Size = LoadProjectResolution(childNode);
						break;
					case "Grid":
						// Malformed numbers throw FormatException, which reaches the catch in
						// LoadFromXML.
						project.Grid = XmlConvert.ToUInt32(childNode.InnerText);
						break;
                    case "AlarmConfigFilePath":
                        project.AlarmsConfigFilePath = childNode.InnerText;
                        break;
                    case "Export":
                        XmlAttribute defaultPath = (XmlAttribute)childNode.Attributes.GetNamedItem("DefaultPath");
                        if (defaultPath != null)
                        {
                            project.ExportPath = defaultPath.Value;
                        }
                        break;
				}
			}
            // The version is fixed to "1.0" regardless of the file's Version attribute.
            project.m_version = "1.0";
			return project;
		}

		private static Size LoadProjectResolution(XmlNode node)
		{
			// A missing W or H element leaves that dimension at 500.
			int width = 500;
			int heigth = 500;
			foreach (XmlNode childNode in node.ChildNodes)
			{
				switch (childNode.Name)
				{
					case "W":
						width = XmlConvert.ToInt32(childNode.InnerText);
						break;
					case "H":
						heigth = XmlConvert.ToInt32(childNode.InnerText);
						break;
				}
			}
			return new Size(width, heigth);
		}
		#endregion

		#region Static method

		public static TouchEditProject GetDefaultInstance()
		{
			return new TouchEditProject();
		}

		#endregion

        /// <summary>
        /// Uses the copy constructor, so the clone gets cloned schemas but the same undo manager
        /// and selector dialog.
        /// </summary>
        public TouchEditProject VirtualClone()
        {
            TouchEditProject temp = new TouchEditProject(this);
            return temp;
        }
    }
}
