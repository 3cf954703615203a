using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.IDE.Projects;
using RALROVO.EvaluationEngine.FBD.Variables;
using static RALROVO.AlvoTix.Engine.Shared.Configuration.AlvoTixChannels;

using RALROVO.AlvoTix.IDE.HWAccess;
using RALROVO.AlvoTix.IDE.Automation;
using RALROVO.AlvoTix.HW.Interface.Editors;


namespace RALROVO.AlvoTix.IDE.HWVisuals
{
	/// <summary> A container for the visual representation of the HW configuration. </summary>
	public class HWVisualEditor
	{
		#region delegates
		/// <summary> Delegate declaration for notifying for device boxes clicks or double clicks. </summary>
		/// <param name="device_box"> The DeviceBox clicked or double clicked. </param>
		public delegate void OnDeviceBoxClickedDelegate(DeviceBox device_box);
		
		/// <summary> Delegate declaration for notifying for channel boxes clicks or double clicks. </summary>
		/// <param name="channel_box"> The ChannelBox that is clicked or double clicked. </param>
		public delegate void OnChannelBoxClickedDelegate(ChannelBox channel_box);

		/// <summary> Event triggered when the user clicks in some device box on the screen. </summary>
		public event OnDeviceBoxClickedDelegate OnDeviceBoxClicked;

		/// <summary> Event triggered when the user double clicks in some device box on the screen. </summary>
		public event OnDeviceBoxClickedDelegate OnDeviceBoxDoubleClicked;

		/// <summary> Event triggered when the user clicks in some channel box on the screen. </summary>
		public event OnChannelBoxClickedDelegate OnChannelBoxClicked;

		/// <summary> Event triggered when the user double clicks in some channel box on the screen. </summary>
		public event OnChannelBoxClickedDelegate OnChannelBoxDoubleClicked;

		/// <summary> Event triggered when the last selection of the user is a channel box on the screen. </summary>
		public event OnChannelBoxClickedDelegate OnChannelBoxGotSelection;
		#endregion


		#region privates
		/// <summary> Holds all of the created DeviceBoxes on the screen. </summary>
		List<DeviceBox> m_device_boxes;
		/// <summary> Holds all of the created ChannelBoxes on the screen. </summary>
		List<ChannelBox> m_channel_boxes;
		/// <summary> Determines whether the file is loaded. </summary>
		bool m_is_loaded;

		/// <summary> IDE manipulation of channels. </summary>
		ChannelToolsManipulation m_channel_tools_manipulation;
		/// <summary> IDE manipulation of devices. </summary>
		DeviceToolsManipulation m_device_tools_manipulation;
		#endregion privates


		#region publics

		#region properties
		public List<DeviceBox> DeviceBoxes
		{
			get { return m_device_boxes; }
		}

		/// <summary> Gets / sets the currently associated ide automation. </summary>
		public RALROVO.AlvoTix.IDE.Automation.IIDEAutomation IDEAutomation
		{
			get
			{
				return m_ide_automation;
			}
			set
			{
				m_ide_automation = value;
				// Null automation keeps the previous tool lists instead of clearing them.
				if (m_ide_automation != null)
				{
					m_channel_tools_manipulation = m_ide_automation.ChannelTools;
					m_device_tools_manipulation = m_ide_automation.DeviceTools;
					// Device boxes created before the automation was set receive the driver
					// editors here.
					foreach (DeviceBox box in m_device_boxes)
					{
						box.DriverEditors = m_ide_automation.DriverEditors;
					}
				}
			}
		}

		/// <summary> Gets whether the file is loaded. </summary>
		public bool IsLoaded
		{
			get
			{
				return m_is_loaded;
			}
		}

		public bool IsEmpty
		{
			get
			{
				// True only when neither channels nor devices exist.
				return m_device_boxes.Count == 0 && m_channel_boxes.Count == 0;
			}
		}

		/// <summary> Gets / sets the tree view showing all node in the view. </summary>
		public System.Windows.Forms.TreeView VisualTree
		{
			get
			{
				return m_visual_tree;
			}
			set
			{
				m_visual_tree = value;
			}
		}
		#endregion


		public HWVisualEditor(RALROVO.AlvoTix.IDE.Automation.IIDEAutomation p_ide_automation, PLCProject p_project, System.Windows.Forms.TreeView visual_tree)
		{
			m_device_boxes = new List<DeviceBox>();
			m_channel_boxes = new List<ChannelBox>();

			m_project = p_project;
			m_ide_automation = p_ide_automation;
			m_visual_tree = visual_tree;

			if (m_ide_automation != null)
			{
				m_channel_tools_manipulation = m_ide_automation.ChannelTools;
				m_device_tools_manipulation = m_ide_automation.DeviceTools;
			}
			m_is_loaded = false;
		}

		/// <summary> Adds a given device box (usually created by the user) to the list of device boxes. </summary>
		/// <param name="box"> The box to add. </param>
		public void AddDeviceBox(DeviceBox box)
		{
			// Unlike AddChannelBox, no tree node is added here; the device needs nesting under a
			// channel to appear.
			m_device_boxes.Add(box);
		}

		/// <summary> Removes a given device box from the list of device boxes. </summary>
		/// <param name="box"> The box to remove. </param>
		public void RemoveDeviceBox(DeviceBox box)
		{
			if (box != null)
			{
				m_device_boxes.Remove(box);
				RemoveDeviceNodeFromTree(box);
			}
		}

		/// <summary> Adds a given channel box (usually created by the user) to the list of channel boxes. </summary>
		/// <param name="box"> The box to add. </param>
		public void AddChannelBox(ChannelBox box)
		{
			m_channel_boxes.Add(box);
			AddChannelNode(box);
		}

		/// <summary> Removes a given channel box from the list of channel boxes. </summary>
		/// <param name="box"> The box to remove. </param>
		public void RemoveChannelBox(ChannelBox box, bool remove_associated_device_boxes, bool force_remove)
		{
			if (remove_associated_device_boxes)
			{
				// find what device boxes to remove
				ArrayList remove_devices = new ArrayList();
				foreach (DeviceBox device_box in m_device_boxes)
					if (device_box.DeviceTool != null && device_box.DeviceTool.AssociatedChannelTool == box.ChannelTool)
						remove_devices.Add(device_box);
					
				// remove the device boxes
				foreach (DeviceBox device_box in remove_devices)
				{
					// Variables leave the engine before the box is dropped from the list and tree.
					device_box.RemoveVariablesFromEngine(force_remove);
					RemoveDeviceBox(device_box);
				}
			}

			// remove the box on itself
			m_channel_boxes.Remove(box);
			RemoveChannelNodeFromTree(box);
		}


		/// <summary> Determines whether the given device variables are not referenced anywhere. </summary>
		/// <param name="connectedVariables"> The variables to check. </param>
		/// <returns> Whether the variables can be removed. </returns>
		internal bool CanRemoveDeviceVariables(List<CommunicationVariable> connectedVariables)
		{
			// for each device check for connected variables.
			Dictionary<Guid, int> guids = new Dictionary<Guid, int>();

			foreach (CommunicationVariable comm_variable in connectedVariables)
				guids.Add(comm_variable.GUID, 0);

			// returns true if it would be safe to delete.
			if (m_project.FUPLA.GetVariablesReferences(true, guids) > 0)
				return false;

			return true;
		}


		/// <summary> Determines whether the given channel box can be removed. </summary>
		/// <param name="box"> The channel box to check. </param>
		/// <param name="force_remove"> Override the question - Do you want to force remove. </param>
		/// <returns> Whether the channel can be removed. </returns>
		public bool CanRemoveChannelVariables(ChannelBox box, bool force_remove)
		{
			if (box != null)
			{
				// check the device boxes of this channel
				foreach (DeviceBox device_box in m_device_boxes)
					if (device_box.DeviceTool != null && device_box.DeviceTool.AssociatedChannelTool == box.ChannelTool && !force_remove)
					{
						if (!device_box.CanRemoveVariables())
							return false;
					}

				// for each device check for connected variables.
				Dictionary<Guid, int> guids = new Dictionary<Guid, int>();

				try
				{
					guids.Add(box.ChannelTool.ChannelInstanceGUID, 0);
					// Both guids go into one lookup, the channel instance and its
					// "PriorityRefresh" dependent variable. If the info, the key or the cast
					// fails, the empty catch keeps only what was added before the failure.
					guids.Add((Guid)box.GetChannelInfo().Channel.ChannelDependentGuids["PriorityRefresh"], 0);
				}
				catch { }

				// if the evaluation return any reference - exit failure
				if (m_project.FUPLA.GetVariablesReferences(true, guids) > 0)
					return false;
			}

			// return true if it would be safe to delete.
			return true;
		}

		/// <summary> Gets a deivce tool given its tool guid. </summary>
		/// <param name="device_tool_guid"> The guid of the tool to look for. </param>
		/// <returns> The device tool found - if found. </returns>
		public IDeviceTool GetDeviceTool(Guid device_tool_guid)
		{
			if (m_device_tools_manipulation != null)
				foreach (DeviceToolsManipulation.DeviceToolInfo device_tool_info in m_device_tools_manipulation)
					if (device_tool_info.DeviceTool.ToolGUID == device_tool_guid)
						return device_tool_info.DeviceTool.VirtualClone();

			return null;
		}

		/// <summary> Gets a channel tool given its channel type guid. </summary>
		/// <param name="channel_guid"> The guid of the channel type to look for. </param>
		/// <returns> The channel tool found - if found. </returns>
		public IChannelTool GetChannelToolByType(Guid channel_guid)
		{
			if (m_channel_tools_manipulation != null)
				foreach (ChannelToolsManipulation.ChannelToolInfo channel_tool_info in m_channel_tools_manipulation)
					if (channel_tool_info.ChannelTool.ChannelTypeGUID == channel_guid)
						return channel_tool_info.ChannelTool.VirtualClone();

			return null;
		}

		/// <summary> Gets a channel tool given its channel identifier. </summary>
		/// <param name="channel_guid"> The guid of the channel tool to look for. </param>
		/// <returns> Channel tool - if exists. </returns>
		public IChannelTool GetChannelToolByInstance(Guid channel_guid)
		{
			if (m_channel_boxes != null)
				foreach (ChannelBox channel_box in m_channel_boxes)
					if (channel_box.ChannelTool != null && channel_box.ChannelTool.ChannelInstanceGUID == channel_guid)
						return channel_box.ChannelTool;
			return null;
		}		

		/// <summary> Gets a communication variable given its guid. </summary>
		/// <param name="guid"> The communication variable guid to look for. </param>
		/// <returns> The CommunicationVariable found - if found. </returns>
		public CommunicationVariable GetCommunicationVariable(Guid guid)
		{
			if (m_project != null && m_project.Evaluation != null)
			{
				VariableItem item = m_project.Evaluation.Variables[guid];
				if (item != null && item.CommunicationVariable != null)
					return item.CommunicationVariable;
			}

			return null;
		}

		/// <summary> Determines whether a variable is already in other device box. </summary>
		/// <param name="com_var"> The communication variable to check. </param>
		/// <returns> Whether the variable is found in the device boxes. </returns>
		public bool IsVariableInOtherDeviceTool(CommunicationVariable com_var, IDeviceTool asking_device_tool, out string containedInBox)
		{
			containedInBox = null;
			
			if (m_device_boxes != null)
				foreach (DeviceBox device_box in m_device_boxes)
					if (device_box.DeviceTool != null && device_box.DeviceTool.HoldsVariables && device_box.HasVariable(com_var) && device_box.DeviceTool != asking_device_tool)
					{
						containedInBox = device_box.ToString();
						return true;
					}

			return false;
		}

		/// <summary> Gets a channel box given its guid. </summary>
		/// <param name="guid"> The guid of the channel box to look for. </param>
		/// <returns> ChannelBox found if exists. </returns>
		public ChannelBox GetChannelBox(Guid guid)
		{
			if (m_channel_boxes != null)
				foreach (ChannelBox channel_box in m_channel_boxes)
					if (channel_box.ChannelTool != null && channel_box.ChannelTool.ChannelInstanceGUID == guid)
						return channel_box;

			return null;
		}

		/// <summary> Gets a device box given the device tool associated to it. </summary>
		/// <param name="device_tool"> The device tool, which identifies the device box. </param>
		/// <returns> DeviceBox - if exists. </returns>
		public DeviceBox GetDeviceBox(IDeviceTool device_tool)
		{
			if (m_device_boxes != null)
				foreach (DeviceBox device_box in m_device_boxes)
					if (device_box.DeviceTool == device_tool)
						return device_box;
			return null;
		}

		/// <summary> Determines whether given channel box contains a device box with the given guid of the device type. </summary>
		/// <param name="cbox"> The channel box to check. </param>
		/// <param name="device_type_guid"> The device type guid to determine existance. </param>
		/// <returns> Whether such a device box is on the channel. </returns>
		public bool IsDeviceTypeOnChannel(ChannelBox cbox, Guid device_type_guid)
		{
			if (cbox != null)
				foreach (DeviceBox dbox in m_device_boxes)
					if (dbox.DeviceTool.ToolGUID == device_type_guid && dbox.DeviceTool.AssociatedChannelTool == cbox.ChannelTool)
						return true;

			return false;
		}

		/// <summary> Gets the channel info of a given channel guids. </summary>
		/// <param name="channel_guid"> The channel instance guid to look for. </param>
		/// <param name="project"> The project to look in. </param>
		/// <returns> ChannelInfo - if found. </returns>
		public static ChannelInfo GetChannelInfo(Guid channel_guid, PLCProject project)
		{
			if (project != null && project.PLCSettings.Channels != null)
				foreach (DictionaryEntry entry in project.PLCSettings.Channels) 
				{
					ChannelInfo info = entry.Value as ChannelInfo;
					// Matches on the channel instance guid, not the dictionary key.
					if (info != null && info.Channel.InstanceGUID == channel_guid)
						return info;
				}

			return null;
		}
		#endregion


		#region privates
		/// <summary> Adds a node to the visual tree. </summary>
		/// <param name="cbox"> The channel box this node is based on. </param>
		private void AddChannelNode(ChannelBox cbox)
		{
			if (m_visual_tree != null)
			{
				System.Windows.Forms.TreeNode node = m_visual_tree.Nodes.Add(cbox.InitText());
				node.Tag = cbox;
				node.ImageIndex = 0;
				node.SelectedImageIndex = 0;
			}
		}

		/// <summary> Adds a node to the visual tree. </summary>
		/// <param name="dbox"> The box this node is based on. </param>
		private void AddDeviceNodeToAssociatedChannelNode(DeviceBox dbox)
		{
			if (m_visual_tree != null)
			{
				// search the desired node
				foreach (TreeNode node in m_visual_tree.Nodes)
				{
					ChannelBox box_node = node.Tag as ChannelBox;

					// if found the desired node - add the new node and quit
					if (box_node != null && box_node.ChannelTool != null)
						if (dbox.DeviceTool != null && dbox.DeviceTool.AssociatedChannelTool != null && dbox.DeviceTool.AssociatedChannelTool.ChannelInstanceGUID == box_node.ChannelTool.ChannelInstanceGUID)
						{
							TreeNode already_node = GetDeviceToolNode(dbox);
							// Prevents a second node for the same device when FillVisualTree runs
							// again over an already filled tree.
							if (already_node != null) 
								break;

							TreeNode son_node = node.Nodes.Add(dbox.GetDescription());
							son_node.Tag = dbox;
							// Image index 1 is used for the generic variables tool and 2 for all
							// other devices; index 0 is the channel icon set in AddChannelNode.
							if (dbox.DeviceTool.GetType().Name == "GenericVariablesTool")
							{
								son_node.ImageIndex = 1;
								son_node.SelectedImageIndex = 1;
							}
							else
							{
								son_node.ImageIndex = 2;
								son_node.SelectedImageIndex = 2;
							}
							
							
							break;
						}
				}
			}
		}

		/// <summary> Removes a node to the visual tree. </summary>
		/// <param name="cbox"> The box this node is based on. </param>
		private void RemoveChannelNodeFromTree(ChannelBox cbox)
		{
			if (m_visual_tree != null)
			{
				// search the desired node
				foreach (TreeNode node in m_visual_tree.Nodes)
				{
					ChannelBox box_node = node.Tag as ChannelBox;

					// if found the desired node - remove it and quit
					if (box_node != null && box_node == cbox)			// found - remove it
					{
						m_visual_tree.Nodes.Remove(node);
						break;
					}
				}
			}
		}

		/// <summary> Removes a node to the visual tree. </summary>
		/// <param name="dbox"> The box this node is based on. </param>
		private void RemoveDeviceNodeFromTree(DeviceBox dbox)
		{
			if (m_visual_tree != null)
			{
				// search the desired node
				foreach (TreeNode node in m_visual_tree.Nodes)
				{
					ChannelBox box_node = node.Tag as ChannelBox;

					// if found the desired channel node - remove the device node and quit
					if (box_node != null && box_node.ChannelTool != null)
						if (dbox.DeviceTool != null && dbox.DeviceTool.AssociatedChannelTool != null && dbox.DeviceTool.AssociatedChannelTool.ChannelInstanceGUID == box_node.ChannelTool.ChannelInstanceGUID)
						{
							// search the desired device node to remove
							foreach (TreeNode son_node in node.Nodes)
								if (son_node.Tag != null && son_node.Tag == dbox)
								{
									node.Nodes.Remove(son_node);
									break;
								}
							break;
						}
				}
			}
		}

		/// <summary> Gets a tree node given its tag pointing to a device box. </summary>
		/// <param name="dbox"> The device box associated to the node to look for. </param>
		/// <returns> TreeNode - if found. </returns>
		private TreeNode GetDeviceToolNode(DeviceBox dbox)
		{
			if (m_visual_tree != null)
				foreach (TreeNode node in m_visual_tree.Nodes)
					if (node.Nodes != null)
						foreach (TreeNode son_node in node.Nodes)
							if (son_node.Tag == dbox)
								return son_node;
			return null;
		}

		/// <summary> Nests a device to a channel box. </summary>
		/// <param name="device_box"> The device box to be nesetd. </param>
		/// <param name="channel_box"> The channel box to contain the device box. </param>
		/// <param name="also_visual"> Add the device node to the visual tree. </param>
		public void NestDeviceToChannel(DeviceBox device_box, ChannelBox channel_box, bool also_visual)
		{
			if (device_box != null && channel_box != null)
			{
				// Variables are taken out of the engine before the channel is switched and added
				// back afterwards, so they are registered under the new channel.
				device_box.RemoveVariablesFromEngine(false);
				device_box.DeviceTool.AssociatedChannelTool = channel_box.ChannelTool;
				device_box.AddVariablesToEngine();
				if (also_visual)
					AddDeviceNodeToAssociatedChannelNode(device_box);
			}
		}

		/// <summary> Fills the visual tree already existing. </summary>
		public void FillVisualTree()
		{
			if (m_visual_tree != null)
			{
				// update the control
				m_visual_tree.BeginUpdate();

				// add the channel nodes
				foreach (ChannelBox channel_box in m_channel_boxes)
					AddChannelNode(channel_box);

				// add the device boxes and their associated channel nodes
				foreach (DeviceBox device_box in m_device_boxes)
					AddDeviceNodeToAssociatedChannelNode(device_box);

				// update the control
				m_visual_tree.EndUpdate();
			}
		}
		#endregion
	
	
		#region clearers
		/// <summary> Clears the data of this visual editor. </summary>
		public void ClearData()
		{
			// Only the lists are cleared; the tree nodes and the engine variables are left as they
			// are.
			m_channel_boxes.Clear();
			m_device_boxes.Clear();
		}
		#endregion


		/// <summary> Determines whether a given device tool holds a variable that can't be loaded twice. </summary>
		/// <param name="comm_var"> The communication variable to check. </param>
		/// <returns> Whether the variable can't be loaded twice. </returns>
		public bool IsCommunicationVariableLocked(CommunicationVariable comm_var, IDeviceTool device_tool, out string containedInBox)
		{
			// Same check as IsVariableInOtherDeviceTool: a variable is locked when another
			// variable-holding device box already has it.
			return IsVariableInOtherDeviceTool(comm_var, device_tool, out containedInBox);
		}

		#region event handlers
		internal void DeviceBoxClickedEvent(DeviceBox device_box)
		{
			if (OnDeviceBoxClicked != null)
				try
				{
					OnDeviceBoxClicked(device_box);
				}
				catch { }
		}
		internal void DeviceBoxDoubleClickedEvent(DeviceBox device_box)
		{
			if (OnDeviceBoxDoubleClicked != null)
				try
				{
					OnDeviceBoxDoubleClicked(device_box);
				}
				catch { }
		}
		internal void ChannelBoxClickedEvent(ChannelBox channel_box)
		{
			if (OnChannelBoxClicked != null)
				try
				{
					OnChannelBoxClicked(channel_box);
				}
				catch { }
		}
		internal void ChannelBoxDoubleClickedEvent(ChannelBox channel_box)
		{
			if (OnChannelBoxDoubleClicked != null)
				try
				{
					OnChannelBoxDoubleClicked(channel_box);
				}
				catch { }
		}
		internal void ChannelBoxGotSelectionEvent(ChannelBox channel_box)
		{
			if (OnChannelBoxGotSelection != null)
				try
				{
					OnChannelBoxGotSelection(channel_box);
				}
				catch { }
		}
		#endregion event handlers

		#region XML support
		/// <summary> Saves the channel boxes to an XML file. </summary>
		/// <param name="file_name"> The file path to save to. </param>
		/// <returns> Whether it went okay. </returns>
		public bool SaveToXML(string file_name)
		{
			try
			{
				// generate the file using a temp file name
				string temp_file_name = Path.GetDirectoryName(file_name) + Path.DirectorySeparatorChar + XmlConvert.ToString(System.Guid.NewGuid()) + ".tmp"; ;

				// save to the actual file name
				bool save_success = false;
				using (XmlTextWriter wr = new XmlTextWriter(temp_file_name, System.Text.Encoding.UTF8))
				{
					wr.Formatting = Formatting.Indented;

					// start document
					wr.WriteStartDocument();

					// outmost
					wr.WriteStartElement("HWVisualEditor");
						// The root carries a format version so LoadFromXML-side readers can tell
						// layouts apart; the loader shown does not check it.
						wr.WriteStartAttribute("Version", "");
							wr.WriteString("0.0");
						wr.WriteEndAttribute();

						// channel boxes
						wr.WriteStartElement("ChannelBoxes");
						// Channels are written before devices; loading relies on this order
						// because devices are nested into channel nodes that must already exist.
						foreach (ChannelBox box in m_channel_boxes)
						{
							wr.WriteStartElement("ChannelBox");
								// The channel type guid is written beside each box so loading can
								// pick the matching channel tool before the box reads its own
								// data.
								wr.WriteAttributeString("ChannelTypeGuid", box.ChannelTool.ChannelTypeGUID.ToString());
								box.SaveToXML(wr);
							wr.WriteEndElement();
						}
						wr.WriteEndElement();

						// device boxes
						wr.WriteStartElement("DeviceBoxes");
						foreach (DeviceBox box in m_device_boxes)
						{
							wr.WriteStartElement("DeviceBox");
								// The device tool guid lets loading find the tool template via
								// GetDeviceTool before the box data is read.
								wr.WriteAttributeString("DeviceToolGuid", box.DeviceTool.ToolGUID.ToString());
								box.SaveToXML(wr);
							wr.WriteEndElement();
						}
						wr.WriteEndElement();
					wr.WriteEndElement();

					// end document
					wr.WriteEndDocument();

					save_success = true;
				}

				// copy the file, notice if it fails - using try catch stuff
				if (save_success)
				{
					try
					{
						// Keeps the previous layout as a ".bak" copy, overwriting any older
						// backup. The exception is swallowed so a missing first-time file does not
						// abort the save.
						File.Copy(file_name, file_name + ".bak", true);
					}
					catch (System.Exception )
					{
					}
					try
					{
						// The temporary file is copied over the existing file, so the existing
						// file is never removed beforehand. Errors here make the method return
						// false.
						File.Copy(temp_file_name, file_name, true);

					}
					catch (System.Exception )
					{
						return false;
					}
					finally
					{
						// Whatever happened above, the temporary file never stays behind in the
						// project directory.
						if (File.Exists(temp_file_name))
							File.Delete(temp_file_name);
					}
				}
				else
				for (int i = 0; i < 3; i++)
				{
					MessageBox.Show("A critical error encountered during project HW visuals save. Please contact your suppport and send the whole project to them.\r\nThis message is repeated 3 times.",
						"JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			catch (System.Exception )
			{
				// Any failure while creating or writing the temporary file ends here; the previous
				// file on disk is left untouched in that case.
				return false;
			}

			return true;
		}

		/// <summary> Loads a file with channel box data from an XML file. </summary>
		/// <param name="file_name"> The file path to load from. </param>
		/// <returns> Whether it went okay. </returns>
		public bool LoadFromXML(string file_name, RALROVO.AlvoTix.IDE.Automation.IIDEAutomation ide_automation)
		{
			// assume all is okay
			bool all_ok = true;

			// clear all
			ClearData();

			// Goes through the property setter so the channel and device tool lists are refreshed
			// before any box is created from them.
			IDEAutomation = ide_automation;

			try
			{
				// A missing file is not an error: the method returns true with an empty layout and
				// IsLoaded stays false.
				if (File.Exists(file_name))
				{
					// load the file
					XmlDocument doc = new XmlDocument();
					doc.Load(file_name);
					XmlNode u_node = doc.DocumentElement;

					foreach (XmlNode attached_node in u_node.ChildNodes)
					{
						if (attached_node.Name == "ChannelBoxes")
						{
							// parse all channel boxes
							foreach (XmlNode node in attached_node.ChildNodes)
								if (node.Name == "ChannelBox")
								{
									// Each box is parsed inside its own try, so one broken or
									// unknown entry only drops that box and turns the result false
									// while the rest still loads.
									try
									{
										ChannelBox channel_box = null;

										string str_channel_guid = node.Attributes["ChannelTypeGuid"].Value;

										if (m_ide_automation != null)
										{
											// The tool returned is a clone, or null if the channel
											// type is unknown to the current automation.
											channel_box = new ChannelBox(m_ide_automation, GetChannelToolByType(new Guid(node.Attributes["ChannelTypeGuid"].Value)),
												m_project != null ? m_project.PLCSettings : null,
												m_ide_automation != null ? m_ide_automation.ChannelEditors : null, this);
										}
										else
										{
											// Without automation no tools are registered, so
											// GetChannelToolByType returns null and the box is
											// built without a channel tool.
											Guid channel_guid = new Guid(str_channel_guid);
											RALROVO.AlvoTix.Engine.Shared.Configuration.AlvoTixSettings plc_settings = m_project.PLCSettings;
											IChannelTool channel_tool = GetChannelToolByType(channel_guid);

											channel_box = new ChannelBox(m_ide_automation, channel_tool, plc_settings, null, this);
										}

										channel_box.LoadFromXML(node);

										AddChannelBox(channel_box);
									}
									catch
									{
										all_ok = false;
									}
								}
						}

						if (attached_node.Name == "DeviceBoxes")
						{
							// parse all device boxes
							foreach (XmlNode node in attached_node.ChildNodes)
								if (node.Name == "DeviceBox")
								{
									try
									{
										// The device box is only stored here and not put into the
										// tree; FillVisualTree or NestDeviceToChannel adds the
										// node later.
										DeviceBox device_box = new DeviceBox(GetDeviceTool(new Guid(node.Attributes["DeviceToolGuid"].Value)),
											m_project != null ? m_project.PLCSettings.Channels : null,
											m_ide_automation != null ? m_ide_automation.DriverEditors : null, this, false);

										device_box.LoadFromXML(node);

										AddDeviceBox(device_box);
									}
									catch
									{
										all_ok = false;
									}
								}
						}
					}

					// Set even when single boxes failed; all_ok tells the caller about partial
					// loads.
					m_is_loaded = true;
				}
			}
			catch (System.Exception)
			{
				// Reached on an unreadable or malformed document; everything already parsed is
				// dropped so no half-loaded layout remains.
				ClearData();

				m_is_loaded = false;
				all_ok = false;
			}

			return all_ok;
		}

		#endregion


		#region privates
		/// <summary> IDE Automation. </summary>
		private IIDEAutomation m_ide_automation;

		/// <summary> The visual tree view to show the available node. </summary>
		private TreeView m_visual_tree;

		/// <summary> The currenly edited project. </summary>
		private PLCProject m_project;
		#endregion
	}
}
