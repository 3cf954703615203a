using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using Janus.Windows.UI.Dock;
using RALROVO.AlvoTix.IDE.Auxiliary;
using RALROVO.AlvoTix.IDE.MDIForms;

namespace RALROVO.AlvoTix.IDE.Projects
{
	/// <summary>
	/// The solution: its projects and the editor windows left open, saved as
	/// FilePath/Name.splcsln; each project keeps its files in its own folder (see PLCProject).
	/// </summary>
	public class PLCProjectSolution : ITreeNodeAction, IEnumerable
	{
		private string m_name;
		private string m_file_path;
		private Automation.IIDEAutomation m_ide_automation;
		private List<PLCProject> m_projects = new List<PLCProject>();
		private TreeNode m_tree_view_node;

		public event SolutionRenamedDelegate OnSolutionRenamed;

		public PLCProjectSolution(string name, string file_path, Automation.IIDEAutomation ide_automation)
		{
			m_name = name;
			m_file_path = file_path;
			m_ide_automation = ide_automation;
		}

		public string Name { get { return m_name; } }

		/// <summary>The solution's folder; empty until the solution is first saved.</summary>
		public string FilePath
		{
			get { return m_file_path; }
			set { m_file_path = value; }
		}

		public int Count { get { return m_projects.Count; } }

		public PLCProject this[int index] { get { return m_projects[index]; } }

		public IEnumerator GetEnumerator()
		{
			return m_projects.GetEnumerator();
		}

		public void AddProject(PLCProject project)
		{
			project.ParentSolution = this;
			m_projects.Add(project);
		}

		public string ComposeSolutionPath()
		{
			return m_file_path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + m_name + ".splcsln";
		}

		/// <summary>
		/// Writes the solution file: its projects (their IDE settings) and the open editor windows.
		/// With save_projects every project also saves its own files.
		/// </summary>
		public void SaveToXML(bool save_as, bool save_projects, Form[] mdi_children, UIPanelManager panel_manager)
		{
			Directory.CreateDirectory(m_file_path);
			if (save_projects)
				foreach (PLCProject project in m_projects)
					project.SaveToXML(save_as, false);

			using (XmlTextWriter writer = new XmlTextWriter(ComposeSolutionPath(), System.Text.Encoding.UTF8))
			{
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument();
				writer.WriteStartElement("AlvoTixSolution");
				writer.WriteAttributeString("Version", "1.0");
				writer.WriteAttributeString("Name", m_name);
				foreach (PLCProject project in m_projects)
				{
					writer.WriteStartElement("Project");
					project.SaveSettingsToXML(writer);
					writer.WriteEndElement();
				}
				if (mdi_children != null)
					foreach (Form child in mdi_children)
					{
						IAlvoTixMDIForm window = child as IAlvoTixMDIForm;
						if (window == null || window.Project == null)
							continue;
						writer.WriteStartElement("Window");
						writer.WriteAttributeString("Project", window.Project.Name);
						writer.WriteAttributeString("EditorType", window.EditorType.ToString());
						window.SaveWindowSpecificToXML(writer);
						writer.WriteEndElement();
					}
				if (panel_manager != null && panel_manager.GetLayout().GetXmlString() != null)
					writer.WriteElementString("PanelLayout", panel_manager.GetLayout().GetXmlString());
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
		}

		/// <summary>
		/// Reads a solution file with its projects and reopens the windows it lists. Returns null
		/// when the file is not a solution.
		/// </summary>
		public static PLCProjectSolution LoadFromXML(Automation.IIDEAutomation ide_automation, string file_name, UIPanelManager panel_manager)
		{
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.Load(file_name);
			XmlElement root = document.DocumentElement;
			if (root.Name != "AlvoTixSolution")
				return null;

			PLCProjectSolution solution = new PLCProjectSolution(root.GetAttribute("Name"), Path.GetDirectoryName(Path.GetFullPath(file_name)), ide_automation);
			foreach (XmlNode node in root.SelectNodes("Project"))
			{
				PLCProject project = PLCProject.LoadSettingsFromXML(node, ide_automation);
				solution.AddProject(project);
				project.LoadFromXML();
			}
			// the windows open the solution's projects, so it must be the current one first
			ide_automation.Solution = solution;
			Automation.IDEAutomation automation = ide_automation as Automation.IDEAutomation;
			if (automation != null)
				foreach (XmlElement node in root.SelectNodes("Window"))
					automation.OpenWindow(solution, node.GetAttribute("Project"), (NodeType)Enum.Parse(typeof(NodeType), node.GetAttribute("EditorType")), node);
			XmlNode layout = root.SelectSingleNode("PanelLayout");
			if (layout != null && panel_manager != null)
				panel_manager.LoadLayout(UIPanelLayout.FromXMLString(layout.InnerText));
			return solution;
		}

		public void SetTreeViewNode(TreeNode node)
		{
			m_tree_view_node = node;
		}

		/// <summary>The solution's one property is its name.</summary>
		public void MenuProperties()
		{
			using (InputBoxForm dlg = new InputBoxForm("Solution name", m_name))
			{
				if (dlg.ShowDialog(m_ide_automation.MainForm) == DialogResult.OK && Rename(dlg.tbInput.Text) && m_tree_view_node != null)
					m_tree_view_node.Text = m_name;
			}
		}

		public bool Rename(string new_name)
		{
			if (new_name == null || new_name == "" || !SolutionTreeMetadata.CorrectNameForFileSystem(new_name))
				return false;
			m_name = new_name;
			if (OnSolutionRenamed != null)
				OnSolutionRenamed(this);
			return true;
		}

		public void RightClick(int x, int y, TreeNode node)
		{
		}
	}
}
