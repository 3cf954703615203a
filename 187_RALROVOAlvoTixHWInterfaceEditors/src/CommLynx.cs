/*
 * Supplies a CommLynx device tool that holds no variables of its own and serves to expose a
 * special tool. The constructor creates a SpecialTool bound to this instance. When the editor
 * launches that tool, a dialog lists the devices it found. Each checked row becomes a TripleLynx
 * or UniLynx device tool, chosen by its device type, and is handed to the editor automation for
 * the given channel. The variable members return null or do nothing.
 */
using System;
using System.Collections.Generic;

using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.CommLynx;
using RALROVO.AlvoTix.HW.Interface.Editors.CommLynx;

namespace RALROVO.AlvoTix.HW.Interface.Editors.CommLynx
{
	public class SpecialFunctions : IDeviceTool
	{
		/// <summary>
		/// Fixed identity returned by ToolGUID, so every instance and clone reports the same value.
		/// </summary>
		public static readonly Guid SpecialFunctionsToolGUID = new Guid("3ec73c38-c026-4b3b-9430-969ae6a08bc9");
		private SpecialTool m_special_tool;
		private AlvoTixChannels m_channels;

		public IChannelTool	m_associated_channel_tool;

		public SpecialFunctions()
		{
			// The special tool keeps a reference back to this instance, so each SpecialFunctions
			// owns its own SpecialTool.
			m_special_tool = new SpecialTool(this);
		}

		#region IDeviceTool Members

		public Guid ToolGUID
		{
			get { return SpecialFunctionsToolGUID; }
		}

		public DriverEditorsManager DriverEditorsManager
		{
			get
			{
				// The getter always returns null and the setter discards the value.
				return null;
			}
			set
			{}
		}

		public string DeviceDescription
		{
			get { return "CommLynx special functions implementation"; }
		}

		public AlvoTixChannels Channels
		{
			get { return m_channels; }
			set { m_channels = value; }
		}

		public ISpecialTool SpecialTool
		{
			get { return m_special_tool; }
		}

		public bool SupportsDriver(Guid driver_type_guid)
		{
			// Support is decided by UniLynx.AcceptsDriver, so this tool offers itself for the same
			// drivers UniLynx accepts.
			return UniLynx.AcceptsDriver(driver_type_guid);
		}

		public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
		{
			return null;
		}

		public bool HoldsVariables
		{
			get { return false; }
		}

		public string GetDescription(CommunicationVariable[] variables)
		{
			// Ignores the variables and always returns "Special tool".
			return DeviceName;
		}

		public CommunicationVariable[] GetVariables()
		{
			return null;
		}

		public IChannelTool AssociatedChannelTool
		{
			get { return m_associated_channel_tool; }
			set { m_associated_channel_tool = value; }
		}

		public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
		{
			return null;
		}

		public IDeviceTool VirtualClone()
		{
			// The clone is a fresh instance: Channels and AssociatedChannelTool are not copied and
			// stay null until they are set.
			SpecialFunctions new_special = new SpecialFunctions();
			return new_special;
		}

		public string DeviceName
		{
			get { return "Special tool"; }
		}

		public string DeviceManufacturer
		{
			get { return "CommLynx"; }
		}

		public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
		{
		}

		public bool Obsolete
		{
			get
			{
				return false;
			}
		}

		public IDeviceTool[] CreateDynamicTools()
		{
			return null;
		}
		#endregion
	}


	internal class SpecialTool : ISpecialTool
	{
		private SpecialFunctions m_special_functions;

		public SpecialTool(SpecialFunctions special_functions)
		{
			m_special_functions = special_functions;
		}

		#region ISpecialTool Members

		/// <summary>
		/// Builds a tool from the found device's network, subnet and address; device types other
		/// than TLX and ULX yield null.
		/// </summary>
		private IDeviceTool CreateDeviceTool(CommLynxDevice deviceDescription)
		{
			switch (deviceDescription.DeviceType)
			{
				case CommLynxDeviceType.TLX:
					return new TripleLynx(deviceDescription.Network, deviceDescription.Subnet, deviceDescription.Address);
				case CommLynxDeviceType.ULX:
					return new UniLynx(deviceDescription.Network, deviceDescription.Subnet, deviceDescription.Address);
				default:
					return null;
			}
		}

		public void LaunchSpecialTool(IHWEditorAutomation editor_automation, AlvoTixChannels.ChannelInfo channel_info)
		{
			using (CommLynxSpecialFunctionsForm cf = new CommLynxSpecialFunctionsForm(channel_info))
			{
				if (cf.ShowDialog() == DialogResult.OK)
				{
					// Only checked rows of the found-devices grid count, and each one fills the
					// array slot that matches its position.
					Janus.Windows.GridEX.GridEXRow[] rows = cf.dgFoundBoxes.GetCheckedRows();
					if (rows != null && rows.Length > 0)
					{
						IDeviceTool[] tools = new IDeviceTool[rows.Length];
						for (int idx = 0; idx < rows.Length; idx++)
							tools[idx] = CreateDeviceTool(rows[idx].DataRow as CommLynxDevice);
						// All the created tools are added to the channel in one call, in row
						// order.
						editor_automation.AddDeviceTools(channel_info, tools);
					} 
					else 
					{
						// Reached when the dialog is confirmed with nothing checked, and nothing
						// is added. A cancelled dialog skips both branches.
						MessageBox.Show("No devices have been selected. Use the check row to select the devices that should be added.");
					}
				}
			}
		}

		#endregion
	}
}
