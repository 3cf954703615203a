namespace RALROVO.AlvoTix.IDE.Projects
{
	// Delegates for supporting the SolutionExplorer
	public delegate void ProjectRenamedDelegate(PLCProject project);
	/// <summary>
	/// Raised after a project save so the Solution Explorer can refresh.
	/// </summary>
	public delegate void ProjectSavedDelegate(PLCProject saved_project);
	public delegate void SolutionRenamedDelegate(PLCProjectSolution solution);
}

namespace RALROVO.AlvoTix.IDE.Projects
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Windows.Forms;
	using RALROVO.AlvoTix.Engine.Shared.Configuration;
	using RALROVO.AlvoTix.Platforms.IDEExtension;
	using RALROVO.EvaluationEngine.FBD;

	/// <summary>
	/// One AlvoTix project of a solution: the engine's own project (AlvoTixSettings, saved as
	/// Name.splcproj) plus what the IDE keeps beside it: the FUPLA schema tree (Name.fupla), the
	/// hardware layout (Name.hw), the platform settings and the debug/remote connection state.
	/// Files live in the project folder: Path, or else the solution folder + Name.
	/// </summary>
	public class PLCProject : RALROVO.AlvoTix.IDE.Auxiliary.ITreeNodeAction
	{
		private string m_name;
		private string m_path;
		private AlvoTixSettings m_plc_settings;
		private Automation.IIDEAutomation m_ide_automation;
		private FUPLA.FUPLAEditor m_fupla;
		private HWVisuals.HWVisualEditor m_hw_editor;
		private IIDEPlatformExtensionParameters m_platform_parameters;
		private TreeNode m_tree_view_node;
		internal PLCProjectSolution ParentSolution;

		public event ProjectRenamedDelegate OnProjectRenamed;

		public DebugMode DebugMode = DebugMode.Stop;
		public DebugTarget DebugTarget = DebugTarget.Local;
		public RALROVO.AlvoTix.Engine.AlvoTixDevice DebugDevice;
		internal VariablesAccess.RemoteDeviceSynchronizer RemoteDeviceSynchronizer;

		public string DeviceConnectIP = "127.0.0.1";
		public int DeviceConnectPort = 12345;
		public string DeviceConnectUserName = "";
		public string DeviceConnectPassword = "";
		/// <summary>Number of variables sent or read in one remote request.</summary>
		public int DataChunkSize = 100;
		/// <summary>Milliseconds the remote synchronizer waits between two acquisitions.</summary>
		public int PauseBetweenAcquisition = 500;

		public PLCProject(string name, string path, AlvoTixSettings plc_settings, Automation.IIDEAutomation ide_automation)
		{
			m_name = name;
			m_path = path;
			m_plc_settings = plc_settings;
			m_ide_automation = ide_automation;
			m_fupla = new FUPLA.FUPLAEditor(this, ide_automation);
			m_hw_editor = new HWVisuals.HWVisualEditor(ide_automation, this, null);
		}

		public string Name { get { return m_name; } }
		public AlvoTixSettings PLCSettings { get { return m_plc_settings; } }
		public Evaluation Evaluation { get { return m_plc_settings.Evaluation; } }
		public FUPLA.FUPLAEditor FUPLA { get { return m_fupla; } }
		public HWVisuals.HWVisualEditor VisualHWEditor { get { return m_hw_editor; } }
		public IIDEPlatformExtensionParameters IDEPlatformExtensionParameters { get { return m_platform_parameters; } }

		/// <summary>True while a schema opened in an editor has unsaved changes.</summary>
		public bool DataEdited { get { return m_fupla.IsChanged(); } }

		/// <summary>Running locally or connected to a remote device.</summary>
		public bool InRunMode()
		{
			return DebugMode != DebugMode.Stop || RemoteDeviceSynchronizer != null;
		}

		public string ProjectFolder
		{
			get
			{
				if (m_path != null && m_path != "")
					return m_path;
				return ParentSolution.FilePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + m_name;
			}
		}

		string ProjectFile(string extension)
		{
			return ProjectFolder + Path.DirectorySeparatorChar + m_name + extension;
		}

		/// <summary>
		/// Saves the engine project, the FUPLA tree with its schemas and the hardware layout into
		/// the project folder.
		/// </summary>
		public void SaveToXML(bool save_as, bool change_project_guid)
		{
			Directory.CreateDirectory(ProjectFolder);
			m_plc_settings.ProjectFileName = ProjectFile(".splcproj");
			// the schemas' boxes go into the engine, evaluated in the order of the schema tree
			m_fupla.FillEvaluation(m_plc_settings.Evaluation);
			m_plc_settings.SaveToXML(m_plc_settings.ProjectFileName, change_project_guid, false, false, SaveMode.Authoring);
			m_fupla.SaveToXML(ProjectFile(".fupla"), ProjectFolder, save_as);
			m_hw_editor.SaveToXML(ProjectFile(".hw"));
			if (OnProjectSaved != null)
				OnProjectSaved(this);
		}

		public event ProjectSavedDelegate OnProjectSaved;

		/// <summary>Loads what SaveToXML wrote; a missing engine project leaves an empty one.</summary>
		public void LoadFromXML()
		{
			if (File.Exists(ProjectFile(".splcproj")))
				m_plc_settings.LoadFromXML(ProjectFile(".splcproj"), true, true);
			m_fupla.LoadFromXML(ProjectFile(".fupla"));
			m_hw_editor.LoadFromXML(ProjectFile(".hw"), m_ide_automation);
		}

		/// <summary>The IDE-side settings kept in the solution file under the project's element.</summary>
		internal void SaveSettingsToXML(XmlWriter writer)
		{
			writer.WriteAttributeString("Name", m_name);
			writer.WriteAttributeString("Path", m_path);
			writer.WriteAttributeString("ProjectGUID", XmlConvert.ToString(m_plc_settings.ProjectGUID));
			writer.WriteAttributeString("PlatformGUID", XmlConvert.ToString(m_plc_settings.PlatformGUID));
			writer.WriteAttributeString("DebugTarget", DebugTarget.ToString());
			writer.WriteAttributeString("DeviceConnectIP", DeviceConnectIP);
			writer.WriteAttributeString("DeviceConnectPort", XmlConvert.ToString(DeviceConnectPort));
			writer.WriteAttributeString("DeviceConnectUserName", DeviceConnectUserName);
			writer.WriteAttributeString("DataChunkSize", XmlConvert.ToString(DataChunkSize));
			writer.WriteAttributeString("PauseBetweenAcquisition", XmlConvert.ToString(PauseBetweenAcquisition));
			IIDEPlatformExtension platform = GetPlatformExtension();
			if (platform != null && m_platform_parameters != null)
			{
				writer.WriteStartElement("Platform");
				platform.SavePlatformSettingsToXML(writer, m_platform_parameters);
				writer.WriteEndElement();
			}
		}

		internal static PLCProject LoadSettingsFromXML(XmlNode node, Automation.IIDEAutomation ide_automation)
		{
			PLCProject project = new PLCProject(node.Attributes["Name"].Value, node.Attributes["Path"].Value,
				new AlvoTixSettings(ide_automation.HWDrivers, ide_automation.HWChannels, ide_automation.BoxPlugins,
					XmlConvert.ToGuid(node.Attributes["ProjectGUID"].Value), XmlConvert.ToGuid(node.Attributes["PlatformGUID"].Value)),
				ide_automation);
			project.DebugTarget = (DebugTarget)Enum.Parse(typeof(DebugTarget), node.Attributes["DebugTarget"].Value);
			project.DeviceConnectIP = node.Attributes["DeviceConnectIP"].Value;
			project.DeviceConnectPort = XmlConvert.ToInt32(node.Attributes["DeviceConnectPort"].Value);
			project.DeviceConnectUserName = node.Attributes["DeviceConnectUserName"].Value;
			project.DataChunkSize = XmlConvert.ToInt32(node.Attributes["DataChunkSize"].Value);
			project.PauseBetweenAcquisition = XmlConvert.ToInt32(node.Attributes["PauseBetweenAcquisition"].Value);
			XmlNode platform_node = node.SelectSingleNode("Platform");
			IIDEPlatformExtension platform = project.GetPlatformExtension();
			if (platform_node != null && platform != null)
				project.m_platform_parameters = platform.LoadPlatformSettingsFromXML(platform_node.FirstChild);
			return project;
		}

		private IIDEPlatformExtension GetPlatformExtension()
		{
			bool found;
			if (m_ide_automation == null || m_ide_automation.PlatformsPlugins == null)
				return null;
			IIDEPlatformExtension platform = m_ide_automation.PlatformsPlugins.GetPlatform(m_plc_settings.PlatformGUID, out found);
			return found ? platform : null;
		}

		public void SetTreeViewNode(TreeNode node)
		{
			m_tree_view_node = node;
		}

		/// <summary>The project's properties are its platform's settings, edited in the platform's own dialog.</summary>
		public void MenuProperties()
		{
			IIDEPlatformExtension platform = GetPlatformExtension();
			if (platform != null && platform.HasConfigDialog)
				platform.ShowConfigDialog(m_ide_automation.MainForm, ref m_platform_parameters);
		}

		public bool Rename(string new_name)
		{
			if (new_name == null || new_name == "" || !Auxiliary.SolutionTreeMetadata.CorrectNameForFileSystem(new_name))
				return false;
			m_name = new_name;
			if (OnProjectRenamed != null)
				OnProjectRenamed(this);
			return true;
		}

		public void RightClick(int x, int y, TreeNode node)
		{
		}
	}
}
