/*
 * Describes one inverter device type to the hardware-interface editor. It reports a fixed tool
 * GUID and fixed identity strings, and accepts only the CommLynx update driver. It also turns a
 * network/subnet/address triple into communication variables. CreateVariables builds the basic
 * variable set through CommLynxCommon and applies the tool's address to it. EditVariables opens a
 * tabbed form over those variables, GetDescription reads the address back from the first variable,
 * and VirtualClone makes a tool with the same address.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.CommLynx;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.HW.Interface.Editors.CommLynx
{
	public class TripleLynx : IDeviceTool
	{
		#region Constants

		public static readonly Guid TripleLynxGUID = new Guid("9E88719f-A34A-4a33-895b-7773eca0bacd");

		#endregion

		#region Class Data Members

		private AlvoTixChannels m_channels = null;
		public IChannelTool m_associated_channel_tool = null;
		private byte m_Network;
		private byte m_Subnet;
		private byte m_Address;
		#endregion

		#region Class Internal Methods
		/// <summary>
		/// Only the CommLynx update driver's GUID matches; SupportsDriver delegates to this check.
		/// </summary>
		internal static bool AcceptsDriver(Guid driver_type_guid)
		{
			return driver_type_guid == CommLynxUpdateDriver.DriverGUID;
		}

		#endregion


		#region Constructors

		/// <summary>
		/// Defaults the device address to network 1, subnet 1, address 1.
		/// </summary>
		public TripleLynx()
			: this(1, 1, 1)
		{
		}

		public TripleLynx(byte network, byte subnet, byte address)
		{
			m_Network = network;
			m_Subnet = subnet;
			m_Address = address;
		}

		#endregion

		#region IDeviceTool Members

		public Guid ToolGUID
		{
			get
			{
				return TripleLynxGUID;
			}
		}

		public string DeviceDescription
		{
			get
			{
				return "Solar inverter";
			}
		}

		public string DeviceManufacturer
		{
			get
			{
				return "Danfoss";
			}
		}

		public string DeviceName
		{
			get
			{
				return "TripleLynx";
			}
		}

		public IChannelTool AssociatedChannelTool
		{
			get
			{
				return m_associated_channel_tool;
			}
			set
			{
				m_associated_channel_tool = value;
			}
		}

		public AlvoTixChannels Channels
		{
			get
			{
				return m_channels;
			}

			set
			{
				m_channels = value;
			}
		}

		public DriverEditorsManager DriverEditorsManager
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public ISpecialTool SpecialTool
		{
			get
			{
				return null;
			}
		}

		public bool HoldsVariables
		{
			get
			{
				return true;
			}
		}

		public bool SupportsDriver(Guid driver_type_guid)
		{
			return AcceptsDriver(driver_type_guid);
		}

		public System.Collections.Generic.List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
		{
			return null;
		}

		public string GetDescription(CommunicationVariable[] variables)
		{
			try
			{
				// Any failure lands in the catch and yields "?": a null or empty array, or
				// parameters that are not a CommLynxHWAddress (so address is null). For address
				// 2.3.5 the result is "[2.3.5] TripleLynx".
				CommLynxHWAddress address = variables[0].CommunicationParameters as CommLynxHWAddress;
				return String.Format("[{0}.{1}.{2}] {3}", address.Network, address.Subnet, address.Address, DeviceName);
			}
			catch
			{
				return "?";
			}
		}

		
		public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
		{
			List<CommunicationVariable> variables = new List<CommunicationVariable>();

			// The shared helper fills the list with the basic variable set; the tool's three
			// address bytes are applied afterwards.
			CommLynxCommon.AddTripleLynxBasicVariables(variables);

			CommLynxCommon.SetDeviceVariablesAddresses(variables.ToArray(), m_Network, m_Subnet, m_Address);

			return variables.ToArray();
		}

		public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
		{
			using (TripleLynxForm form = new TripleLynxForm(variables, 
				"TripleLynx Pro",
				TripleLynxVisibleTabs.PVVars |
				TripleLynxVisibleTabs.GridVars1 | 
				TripleLynxVisibleTabs.GridVars2 | 
				TripleLynxVisibleTabs.Production |
				TripleLynxVisibleTabs.SystemStatus |
				TripleLynxVisibleTabs.Sensors))
			{
				// Cancelling or closing the form leaves the passed variables untouched; only OK
				// copies the form's values back into them.
				if (form.ShowDialog() != DialogResult.OK)
					return;

				form.GetControls(variables);
			}
		}

		public CommunicationVariable[] GetVariables()
		{
			return null;
		}

		public IDeviceTool VirtualClone()
		{
			// Only the address bytes carry over; channels and the associated channel tool start
			// null in the clone.
			TripleLynx c = new TripleLynx(m_Network, m_Subnet, m_Address);
			return c;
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
}
