using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.IDE.Auxiliary;
using RALROVO.AlvoTix.IDE.Automation;
using RALROVO.AlvoTix.IDE.HWVisuals;
using RALROVO.AlvoTix.IDE.Projects;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.AlvoTix.IDE.MDIForms
{
	/// <summary>
	/// The project's hardware: its channels with their devices as a tree (the project's
	/// HWVisualEditor draws into it); a double click opens a device's dialog. Its static members
	/// are the device tools' helpers for editing communication variables.
	/// </summary>
	public class HWEditor : Form, IAlvoTixMDIForm
	{
		private PLCProject m_project;
		private TreeView tvHW;
		/// <summary>The project whose hardware is being edited, for the device tools' callbacks.</summary>
		private static PLCProject m_edited_project;

		public HWEditor(IIDEAutomation ide_automation, PLCProject project)
		{
			m_project = project;
			m_edited_project = project;
			Text = "HW - " + project.Name;
			tvHW = new TreeView();
			tvHW.Dock = DockStyle.Fill;
			tvHW.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(tvHW_NodeMouseDoubleClick);
			Controls.Add(tvHW);
			project.VisualHWEditor.IDEAutomation = ide_automation;
			project.VisualHWEditor.VisualTree = tvHW;
			project.VisualHWEditor.FillVisualTree();
			tvHW.ExpandAll();
			Activated += delegate { m_edited_project = m_project; };
			FormClosed += delegate { m_project.VisualHWEditor.VisualTree = null; };
		}

		public PLCProject Project { get { return m_project; } }
		public NodeType EditorType { get { return NodeType.HW; } }

		public void SaveWindowSpecificToXML(System.Xml.XmlWriter writer)
		{
		}

		public void LoadWindowSpecificFromXML(System.Xml.XmlNode node)
		{
		}

		private void tvHW_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			DeviceBox device_box = e.Node.Tag as DeviceBox;
			if (device_box != null && device_box.OnDoubleClick())
				e.Node.Text = device_box.ToString();
		}

		/// <summary>The driver's own editor sets the variable's communication parameters; null when cancelled.</summary>
		public static CommunicationVariable EditCommunicationVariable(CommunicationVariable comm_var, CommDataList data_list, DriverEditorsManager driver_editors_manager)
		{
			IDriverEditor editor = driver_editors_manager.GetEditor(data_list.Driver.DriverGuid);
			if (editor != null && editor.SetCommunicationParameters(comm_var, data_list.Channel, data_list.Driver))
				return comm_var;
			return null;
		}

		/// <summary>A new (floating point) variable of the device, named and set up in the driver's editor; null when cancelled.</summary>
		public static CommunicationVariable AddCommunicationVariable(CommDataList data_list, DriverEditorsManager driver_editors_manager)
		{
			using (HWAccess.VariableForm form = new HWAccess.VariableForm())
			{
				form.cmProperties.SetSWVariableControls("Variable", "", typeof(double), true);
				if (form.ShowDialog() != DialogResult.OK)
					return null;
				RALROVO.EvaluationEngine.FBD.Variables.IVariable properties;
				form.cmProperties.GetSWVariableControls(null, out properties);
				CommunicationVariable comm_var = new DoubleCommunicationVariable(properties.Name, properties.Unit, ValueAccess.ReadWrite, 0.0d, Guid.NewGuid());
				return EditCommunicationVariable(comm_var, data_list, driver_editors_manager);
			}
		}

		/// <summary>The IDE keeps no linear interpolation of its own for a variable: nothing changes.</summary>
		public static bool EditLinearInterpolation(CommunicationVariable comm_var)
		{
			return false;
		}

		/// <summary>A variable no schema of the edited project uses may be deleted.</summary>
		public static bool CanDeleteCommunicationVariable(CommunicationVariable comm_var)
		{
			Dictionary<Guid, int> guids = new Dictionary<Guid, int>();
			guids.Add(comm_var.GUID, 0);
			return m_edited_project == null || m_edited_project.FUPLA.GetVariablesReferences(true, guids) == 0;
		}
	}
}
