/*
 * Adds a device tool to the hardware editor that has no variables of its own and only offers a
 * special-functions dialog for Landis driver channels. SpecialFunctions answers the tool queries
 * with fixed text and returns null or false for variable handling. It creates one SpecialTool,
 * bound to itself, when it is constructed. When the editor launches that tool, a modal
 * SpecialFunctionForm opens for the given channel info. ListItem pairs a Landis hardware address
 * with display text for list controls.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Landis;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.Engine.Shared.Configuration;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Landis
{
	public class SpecialFunctions : IDeviceTool
	{
		/// <summary>
		/// ToolGUID returns this fixed value, so every instance reports the same tool identity.
		/// </summary>
		public static readonly Guid SpecialFunctionsToolGUID = new Guid("9E1EAFE8-E597-4a32-97B9-BCC06BDFADFC");		
 
		SpecialTool m_SpecialTool;
		AlvoTixChannels m_Channels;

		public SpecialFunctions()
		{
			m_SpecialTool = new SpecialTool(this);
		}

		#region IDeviceTool Members

		public System.Guid ToolGUID
		{
			get { return SpecialFunctionsToolGUID; }
		}

		public RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriverEditorsManager DriverEditorsManager
		{
			get	{ return null /* no editor manager for special functions*/; }
			set	{}
		}

		
		public string DeviceDescription
		{
			get	{ return "Landis&Gyr special functions implementation"; }
		}

		public RALROVO.AlvoTix.Engine.Shared.Configuration.AlvoTixChannels Channels
		{
			get	{ return m_Channels; }
			set	{ m_Channels = value; }
		}

		public ISpecialTool SpecialTool
		{
			get	{
				return m_SpecialTool;
			}
		}

		public string DeviceName
		{
			get	{
				return "Special tool";
			}
		}

		public string Description
		{
			get	{
				return DeviceName;
			}
		}

		public bool SupportsDriver(System.Guid driver_type_guid)
		{
			// Only the Landis driver type matches, and any other driver GUID gives false.
			return LandisDriver.DriverGUID == driver_type_guid;
		}

		public System.Collections.Generic.List<CommunicationVariable> ReplaceVariables(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] own_variables, CommDataList data_list)
		{
			// Returns null instead of a list, in line with HoldsVariables being false.
			return null;
		}

		public bool HoldsVariables
		{
			get { return false; }
		}

		public RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] GetVariables()
		{
			return null;
		}

		public IChannelTool m_AssociatedChannelTool;
		public IChannelTool AssociatedChannelTool
		{
			get	{ return m_AssociatedChannelTool; }
			set	{ m_AssociatedChannelTool = value; }
		}

		public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
		{
			return null;
		}

		public IDeviceTool VirtualClone()
		{
			// The clone is a fresh instance, so Channels and AssociatedChannelTool are not copied
			// and start null.
			SpecialFunctions clone = new SpecialFunctions();
			return clone;
		}

		#endregion

		#region ITool Members

		public string DeviceManufacturer
		{
			get	{
				return "Landis&Gyr";
			}
		}

		public string GetDescription(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] variables)
		{
			return DeviceName;
		}

		public void EditVariables(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
		{
			
		}

		public bool Obsolete
		{
			get	{ return false; }
		}

		public IDeviceTool[] CreateDynamicTools()
		{
			return null;
		}

		#endregion
	}

	class SpecialTool : ISpecialTool
	{
		SpecialFunctions m_SpecialFunctions;

		public SpecialTool(SpecialFunctions special_functions)
		{
			m_SpecialFunctions = special_functions;
		}

		#region ISpecialTool Members

		public void LaunchSpecialTool(IHWEditorAutomation editor_automation, AlvoTixChannels.ChannelInfo channel_info)
		{
			// ShowDialog blocks the caller until the user closes the form.
			SpecialFunctionForm sf_form = new SpecialFunctionForm(channel_info);
			if (sf_form != null)
				sf_form.ShowDialog();
		}

		#endregion
	}

	public class ListItem
	{
		public LandisHWAddress m_Address = null;

		public LandisHWAddress Address
		{
			get	{ return m_Address; }
		}

		public string m_Text = "";

		public ListItem(string text, LandisHWAddress address)
		{
			m_Text = text;
			m_Address = address;
		}

		/// <summary>
		/// List controls show items through ToString, so the visible entry is m_Text while the
		/// selected item still gives access to Address.
		/// </summary>
		public override string ToString()
		{
			return m_Text;
		}
	}
}
