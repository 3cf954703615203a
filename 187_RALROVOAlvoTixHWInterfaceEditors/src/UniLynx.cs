/*
 * Describes a second inverter device type that works like TripleLynx, but builds its variables
 * from an explicit table rather than a shared preset. It is constructed with a
 * network/subnet/address triple (1.1.1 by default) and accepts only the CommLynx update driver.
 * CreateVariables creates 28 variables through CommLynxCommon: 22 read-only doubles, 2 strings and
 * 4 read-only Int64 values. It then hands the tool's address to SetDeviceVariablesAddresses.
 * EditVariables shows a UniLynxForm and writes values back only on OK, GetDescription formats the
 * address from the first variable, and VirtualClone copies just the address.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.CommLynx;
using System.Windows.Forms;
using System.Reflection;

namespace RALROVO.AlvoTix.HW.Interface.Editors.CommLynx
{
	public class UniLynx : IDeviceTool
	{
		#region Constants

		public static readonly Guid UniLynxGUID = new Guid("c5ae83b8-7BFA-4646-B013-6970035af8a2");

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
		/// True only for the CommLynx update driver's GUID; SupportsDriver forwards to this check.
		/// </summary>
		internal static bool AcceptsDriver(Guid driver_type_guid)
		{
			return driver_type_guid == CommLynxUpdateDriver.DriverGUID;
		}

		#endregion


		#region Constructors

		/// <summary>
		/// Defaults to address 1.1.1, which CreateVariables passes to SetDeviceVariablesAddresses.
		/// </summary>
		public UniLynx()
			: this(1, 1, 1)
		{
		}

		public UniLynx(byte network, byte subnet, byte address)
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
				return UniLynxGUID;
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
				return "UniLynx";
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

		/// <summary>
		/// Always null: this tool supplies no replacement variable list.
		/// </summary>
		public System.Collections.Generic.List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
		{
			return null;
		}

		public string GetDescription(CommunicationVariable[] variables)
		{
			try
			{
				// Only variables[0] is read, so the description assumes the first variable carries
				// the device address. A null or empty array falls through to "?". So do parameters
				// of another type, because "as" yields null and the dereference throws. Address
				// 1.1.1 gives "[1.1.1] UniLynx".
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
			CommunicationVariable[] variables;

			variables = new CommunicationVariable[]
				{
					/* 0 */ CommLynxCommon.CreateReadOnlyDoubleVariable("Power DC1"               , "W"     , 1.0, 1, 1, 1, 0),
					/* 1 */ CommLynxCommon.CreateReadOnlyDoubleVariable("Power DC2"               , "W"     , 1.0, 1, 1, 2, 0),
					/* 2 */ CommLynxCommon.CreateReadOnlyDoubleVariable("Power DC3"               , "W"     , 1.0, 1, 1, 3, 0),
					
					/* 3 */ CommLynxCommon.CreateReadOnlyDoubleVariable("Power AC"				  , "W"     , 1.0, 1, 1, 4, 0),

					/* 4 */ CommLynxCommon.CreateReadOnlyDoubleVariable("Energy Total DC1"        , "Wh"    , 1.0, 1, 2, 1, 0),
					/* 5 */ CommLynxCommon.CreateReadOnlyDoubleVariable("Energy Total DC2"        , "Wh"    , 1.0, 1, 2, 2, 0),
					/* 6 */ CommLynxCommon.CreateReadOnlyDoubleVariable("Energy Total DC3"        , "Wh"    , 1.0, 1, 2, 3, 0),

					/* 7 */ CommLynxCommon.CreateReadOnlyDoubleVariable("Energy Total AC"		  , "Wh"	, 1.0, 1, 2, 4, 0), 

					/* 8 */ CommLynxCommon.CreateReadOnlyDoubleVariable("Energy Today DC1"        , "Wh"    , 1.0, 1, 4, 1, 0),
					/* 9 */ CommLynxCommon.CreateReadOnlyDoubleVariable("Energy Today DC2"        , "Wh"    , 1.0, 1, 4, 2, 0),
					/*10 */ CommLynxCommon.CreateReadOnlyDoubleVariable("Energy Today DC3"        , "Wh"    , 1.0, 1, 4, 3, 0),
					
					/*11 */ CommLynxCommon.CreateReadOnlyDoubleVariable("Energy Total AC"		  , "Wh"	, 1.0, 1, 4, 4, 0), 

					/*12 */ CommLynxCommon.CreateReadOnlyDoubleVariable("Instant Energy Production", "W"     , 1.0, 2, 1, 13, 0),

					/*13 */ CommLynxCommon.CreateReadOnlyDoubleVariable("Grid Voltage"            , "V"     , 1.0, 2, 20, 13, 0),
					/*14 */ CommLynxCommon.CreateReadOnlyDoubleVariable("Grid Current"            , "mA"    , 1.0, 2, 21, 13, 0),
					/*15 */ CommLynxCommon.CreateReadOnlyDoubleVariable("Grid Frequency"          , "Hz"    , 0.01, 2, 22, 13, 0),

					/*16 */ CommLynxCommon.CreateReadOnlyDoubleVariable("PV Voltage 1"            , "V"     , 0.1, 2, 40, 13, 0),
					/*17 */ CommLynxCommon.CreateReadOnlyDoubleVariable("PV Voltage 2"            , "V"     , 0.1, 2, 41, 13, 0),
					/*18 */ CommLynxCommon.CreateReadOnlyDoubleVariable("PV Voltage 3"            , "V"     , 0.1, 2, 42, 13, 0),
					
					/*19 */ CommLynxCommon.CreateReadOnlyDoubleVariable("PV Current 1"            , "mA"    , 0.1, 2, 45, 13, 0),
					/*20 */ CommLynxCommon.CreateReadOnlyDoubleVariable("PV Current 2"            , "mA"    , 0.1, 2, 46, 13, 0),
					/*21 */ CommLynxCommon.CreateReadOnlyDoubleVariable("PV Current 3"            , "mA"    , 0.1, 2, 47, 13, 0),

					/*22 */ CommLynxCommon.CreateStringVariable        ("Product number"          , CommLynxVariableKindFlag.ProductNumber , 3600 * 10),
					/*23 */ CommLynxCommon.CreateStringVariable        ("Serial number"           , CommLynxVariableKindFlag.SerialNumber  , 3600 * 10),

					/*24 */ CommLynxCommon.CreateReadOnlyInt64Variable ("Operation Mode"         , ""      , 0xA, 2, 4, 0),
					/*25 */ CommLynxCommon.CreateReadOnlyInt64Variable ("Operation Mode"         , ""      , 0xA, 0xA, 4, 0),
					/*26 */ CommLynxCommon.CreateReadOnlyInt64Variable ("Latest Event"           , ""      , 0xA, 40, 13, 0),
					/*27 */ CommLynxCommon.CreateReadOnlyInt64Variable ("Latest Event Module"    , ""      , 0xA, 41, 13, 0),
				};

			// Addresses are applied after the table is built, so the hard-coded entries carry no
			// device address of their own; this tool's network, subnet and address bytes are
			// passed in.
			CommLynxCommon.SetDeviceVariablesAddresses(variables, m_Network, m_Subnet, m_Address);

			return variables;
		}

		public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
		{
			using (UniLynxForm form = new UniLynxForm(variables))
			{
				// Any result but OK returns early and leaves the variables as they were; on OK,
				// GetControls copies the form's edits back into the same array.
				if (form.ShowDialog() != DialogResult.OK)
					return;

				form.GetControls(variables);
			}
		}

		/// <summary>
		/// Always null, as are ReplaceVariables above and CreateDynamicTools below.
		/// </summary>
		public CommunicationVariable[] GetVariables()
		{
			return null;
		}

		public IDeviceTool VirtualClone()
		{
			// The clone keeps only the address; channels and the associated channel tool are left
			// null.
			UniLynx c = new UniLynx(m_Network, m_Subnet, m_Address);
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
