/*
 * Supplies a Mastervolt "special functions" device tool that holds no variables. Its one real
 * action is a device-discovery dialog that turns checked devices into per-device tools.
 * SpecialFunctions answers the IDeviceTool queries with fixed values. In its constructor it
 * creates a SpecialTool with a back-reference to itself and exposes it through the SpecialTool
 * property. LaunchSpecialTool shows the dialog modally. On OK it builds a three-phase or
 * single-phase tool for each checked row and hands them all to the editor automation for the given
 * channel.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.HW;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Windows.Forms;
using RALROVO.AlvoTix.HW.Interface.Editors;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Mastervolt
{
	public class SpecialFunctions : IDeviceTool
	{
		/// <summary>
		/// Fixed identifier returned by ToolGUID, so every instance reports the same tool type.
		/// </summary>
		public static readonly Guid SpecialFunctionsToolGUID = new Guid("412ca7ce-9ce2-419c-a809-e40ff668af45");

		private SpecialTool m_special_tool; 
		private AlvoTixChannels m_channels = null;
		public IChannelTool m_associated_channel_tool = null;

		public SpecialFunctions()
		{
			m_special_tool = new SpecialTool(this);
		}

        #region IDeviceTool Members
        public Guid ToolGUID
		{
			get { return SpecialFunctionsToolGUID; }
		}

		public DriverEditorsManager DriverEditorsManager
		{
			get { return null; }
			set { }
		}

		public string DeviceDescription
		{
			get { return "Mastervolt special functions implementation"; }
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
		
		public string DeviceName
		{
			get { return "Special tool"; }
		}

		public bool SupportsDriver(Guid driver_type_guid)
		{
			// Driver acceptance is delegated to the single-phase device check, so this tool is
			// offered for the same drivers.
			return Mastervolt_1Phase.AcceptsDriver(driver_type_guid);
		}
		
		public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
		{
			return null;
		}

		/// <summary>
		/// No variables are held, so GetVariables, CreateVariables and ReplaceVariables return null
		/// and EditVariables does nothing.
		/// </summary>
		public bool HoldsVariables
		{
			get { return false; }
		}

		public string GetDescription(CommunicationVariable[] variables)
		{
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

		/// <summary>
		/// The clone is a fresh instance, so Channels and AssociatedChannelTool are not copied and
		/// start as null.
		/// </summary>
		public IDeviceTool VirtualClone()
		{
			SpecialFunctions new_clone = new SpecialFunctions();
			return new_clone;
		}

		public string DeviceManufacturer
		{
			get { return "Mastervolt"; }
		}

		public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
		{
		}

		public bool Obsolete
		{
			get { return false; }
		}

		public IDeviceTool[] CreateDynamicTools()
		{
			return null;
		}
        #endregion
    }

	class SpecialTool : ISpecialTool
	{
		private SpecialFunctions m_special_functions;

		public SpecialTool(SpecialFunctions special_functions)
		{
			m_special_functions = special_functions;
		}

		private IDeviceTool CreateDeviceTool(MastervoltDevice deviceDescription)
		{
			// Type codes 194 to 199 inclusive select the three-phase tool. For example, 196 gives
			// Mastervolt_3Phase, while 193 or 200 gives Mastervolt_1Phase.
			if (deviceDescription.DeviceTypeCode >= 194 && deviceDescription.DeviceTypeCode <= 199)
			{
				return new Mastervolt_3Phase(deviceDescription.DeviceId, deviceDescription.SubId, deviceDescription.SerialNumber);
			}
			else
			{
				return new Mastervolt_1Phase(deviceDescription.DeviceId, deviceDescription.SubId, deviceDescription.SerialNumber);
			}
		}

		public void LaunchSpecialTool(IHWEditorAutomation editor_automation, AlvoTixChannels.ChannelInfo channel_info)
		{
			// The checked rows are read inside the using block, before the form is disposed.
			using (MastervoltSpecialFunctionsForm form = new MastervoltSpecialFunctionsForm(channel_info))
			{
				if (form.ShowDialog() == DialogResult.OK)
				{
					Janus.Windows.GridEX.GridEXRow[] selected_items = form.dgFoundBoxes.GetCheckedRows();
					if (selected_items != null && selected_items.Length > 0)
					{
						IDeviceTool[] new_tools = new IDeviceTool[selected_items.Length];
						for (int i = 0; i < selected_items.Length; i++)
						{
							new_tools[i] = CreateDeviceTool(selected_items[i].DataRow as MastervoltDevice);
						}
						// All new tools are added in one call, in the order of the checked rows.
						editor_automation.AddDeviceTools(channel_info, new_tools);
					}
					else
					{
						// OK with nothing checked only shows this message, and Cancel adds nothing
						// without any message.
						MessageBox.Show("No devices have been selected. Use the check row to select the devices that should be added.");
					}
				}
			}
		}
	}
}
