using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.IDE.Auxiliary;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.AlvoTix.IDE.Automation;
using RALROVO.AlvoTix.IDE.HWAccess;
using RALROVO.AlvoTix.IDE.HWVisuals;
using RALROVO.AlvoTix.IDE.Projects;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.AlvoTix.IDE.MDIForms
{
	/// <summary>
	/// The project's hardware: its channels with their devices as a tree (the project's
	/// HWVisualEditor draws into it); a double click opens a device's dialog, the tree's context
	/// menu adds a channel (a channel tool with a driver for it), adds a device to a channel (the
	/// device tools of the channel's driver) and removes them. Its static members are the device
	/// tools' helpers for editing communication variables.
	/// </summary>
	public class HWEditor : Form, IAlvoTixMDIForm
	{
		private PLCProject m_project;
		private IIDEAutomation m_ide_automation;
		private TreeView tvHW;
		/// <summary>The project whose hardware is being edited, for the device tools' callbacks.</summary>
		private static PLCProject m_edited_project;

		public HWEditor(IIDEAutomation ide_automation, PLCProject project)
		{
			m_project = project;
			m_ide_automation = ide_automation;
			m_edited_project = project;
			Text = "HW - " + project.Name;
			tvHW = new TreeView();
			tvHW.Dock = DockStyle.Fill;
			tvHW.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(tvHW_NodeMouseDoubleClick);
			tvHW.ContextMenuStrip = new ContextMenuStrip();
			tvHW.ContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(tvHW_MenuOpening);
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

		private HWVisualEditor Editor { get { return m_project.VisualHWEditor; } }

		// the menu of the node under the mouse: channels to add; on a channel its devices to add; on
		// a channel or device, remove
		private void tvHW_MenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			ContextMenuStrip menu = tvHW.ContextMenuStrip;
			menu.Items.Clear();
			TreeNode node = tvHW.GetNodeAt(tvHW.PointToClient(Cursor.Position));
			tvHW.SelectedNode = node;
			ToolStripMenuItem channels = new ToolStripMenuItem("Add channel");
			foreach (ChannelToolsManipulation.ChannelToolInfo info in m_ide_automation.ChannelTools)
			{
				if (m_ide_automation.HWChannels.GetFactoryInstance(info.ChannelTool.ChannelTypeGUID) == null)
					continue;
				ToolStripMenuItem channel = new ToolStripMenuItem(info.ChannelTool.Description);
				foreach (System.Collections.DictionaryEntry entry in m_ide_automation.HWDrivers)
				{
					DriversManager.DriverInfo driver = (DriversManager.DriverInfo)entry.Value;
					if (driver.FactoryInstance.SupportsChannel(info.ChannelTool.ChannelTypeGUID))
					{
						IChannelTool tool = info.ChannelTool;
						channel.DropDownItems.Add(driver.FactoryInstance.DriverDescription, null, delegate { AddChannel(tool, driver.GUID); });
					}
				}
				if (channel.DropDownItems.Count > 0)
					channels.DropDownItems.Add(channel);
			}
			menu.Items.Add(channels);
			ChannelBox channel_box = node != null ? node.Tag as ChannelBox : null;
			AlvoTixChannels.ChannelInfo channel_info = channel_box != null ? channel_box.GetChannelInfo() : null;
			if (channel_info != null && channel_info.Driver != null)
			{
				ToolStripMenuItem devices = new ToolStripMenuItem("Add device");
				foreach (DeviceToolsManipulation.DeviceToolInfo info in m_ide_automation.DeviceTools)
				{
					IDeviceTool tool = info.DeviceTool;
					if (tool.Obsolete || !tool.SupportsDriver(channel_info.Driver.DriverGuid))
						continue;
					ToolStripMenuItem maker = null;
					foreach (ToolStripMenuItem item in devices.DropDownItems)
						if (item.Text == tool.DeviceManufacturer)
							maker = item;
					if (maker == null)
						devices.DropDownItems.Add(maker = new ToolStripMenuItem(tool.DeviceManufacturer));
					maker.DropDownItems.Add(tool.DeviceName, null, delegate { AddDevice(channel_box, tool.ToolGUID); });
				}
				menu.Items.Add(devices);
			}
			if (node != null)
				menu.Items.Add("Remove", null, delegate { Remove(node.Tag); });
		}

		/// <summary>A new channel of the tool's type in the project, run by the driver, and its box.</summary>
		internal ChannelBox AddChannel(IChannelTool tool, Guid driver_guid)
		{
			string name = tool.DefaultName;
			for (int i = 2; ChannelNameUsed(name); i++)
				name = tool.DefaultName + i;
			IDataUpdateChannel channel = m_ide_automation.HWChannels.CreateChannelInstance(tool.ChannelTypeGUID, name, Guid.NewGuid());
			IDataUpdatingDriver driver = m_ide_automation.HWDrivers.CreateDriverInstance(driver_guid, channel);
			m_project.PLCSettings.Channels.Add(channel, driver, m_project.Evaluation.Variables);
			IChannelTool box_tool = Editor.GetChannelToolByType(tool.ChannelTypeGUID);
			box_tool.ChannelInstanceGUID = channel.InstanceGUID;
			ChannelBox box = new ChannelBox(m_ide_automation, box_tool, m_project.PLCSettings, m_ide_automation.ChannelEditors, Editor);
			Editor.AddChannelBox(box);
			return box;
		}

		private bool ChannelNameUsed(string name)
		{
			foreach (System.Collections.DictionaryEntry entry in m_project.PLCSettings.Channels)
				if (((AlvoTixChannels.ChannelInfo)entry.Value).Channel.Name == name)
					return true;
			return false;
		}

		/// <summary>A device of the tool on the channel, with the variables the tool makes.</summary>
		internal DeviceBox AddDevice(ChannelBox channel_box, Guid tool_guid)
		{
			DeviceBox box = new DeviceBox(Editor.GetDeviceTool(tool_guid), m_project.PLCSettings.Channels, m_ide_automation.DriverEditors, Editor, true);
			Editor.AddDeviceBox(box);
			Editor.NestDeviceToChannel(box, channel_box, true);
			tvHW.ExpandAll();
			return box;
		}

		/// <summary>A device or a channel (with its devices) leaves the project unless a schema uses its variables.</summary>
		internal bool Remove(object box)
		{
			DeviceBox device_box = box as DeviceBox;
			ChannelBox channel_box = box as ChannelBox;
			if ((device_box != null && !device_box.CanRemoveVariables()) || (channel_box != null && !Editor.CanRemoveChannelVariables(channel_box, false)))
			{
				MessageBox.Show("Its variables are used in the project.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return false;
			}
			if (device_box != null)
			{
				device_box.RemoveVariablesFromEngine(false);
				Editor.RemoveDeviceBox(device_box);
			}
			else if (channel_box != null)
			{
				AlvoTixChannels.ChannelInfo info = channel_box.GetChannelInfo();
				Editor.RemoveChannelBox(channel_box, true, false);
				if (info != null)
					m_project.PLCSettings.Channels.Remove(info.Channel);
			}
			return true;
		}

		/// <summary>The driver's own editor sets the variable's communication parameters; null when cancelled.</summary>
		public static CommunicationVariable EditCommunicationVariable(CommunicationVariable comm_var, CommDataList data_list, DriverEditorsManager driver_editors_manager)
		{
			IDriverEditor editor = driver_editors_manager.GetEditor(data_list.Driver.DriverGuid);
			if (editor != null && editor.SetCommunicationParameters(comm_var, data_list.Channel, data_list.Driver))
				return comm_var;
			return null;
		}

		/// <summary>A new (floating point) variable of the device, named and set up in the driver's editor and added to the
		/// channel's data list; null when cancelled.</summary>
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
				if (EditCommunicationVariable(comm_var, data_list, driver_editors_manager) == null)
					return null;
				data_list.Add(comm_var, new BlockingVariableDefinition(comm_var.Name, Guid.Empty, RuntimeValueAttributes.NowAndGood));
				return comm_var;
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
