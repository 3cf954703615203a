using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
	#region R330
	/// <summary>
	/// Device tool for the R330, a 32-output module. Outputs 1-16 and 17-32 sit in two separate
	/// coil blocks.
	/// </summary>
	public class R330 : IDeviceTool
	{
		#region Private member variables
		private string[] m_module_descriptions = new string[] {
			"DO 1", "DO 2", "DO 3", "DO 4", "DO 5", "DO 6", "DO 7", "DO 8", "DO 9", "DO 10", "DO 11", "DO 12", "DO 13", "DO 14", "DO 15", "DO 16",
			"DO 17", "DO 18", "DO 19", "DO 20", "DO 21", "DO 22", "DO 23", "DO 24", "DO 25", "DO 26", "DO 27", "DO 28", "DO 29", "DO 30", "DO 31", "DO 32" };
		#endregion

		#region Public member variables ////////////////////////////////////////////////
		public static readonly Guid R330ToolGUID = new Guid("31B6DA91-48C2-F9B4-4A9A-260B45EAC7D6");

		private AlvoTixChannels m_channels = null; ///< Channel info list

		public IChannelTool m_associated_channel_tool;	///< Reference to the channel where tool is placed

		private byte m_module_address;	///< Module address
		#endregion

		/// <summary>
        /// Checks if driver GUID belongs to a correct driver
		/// </summary>
		/// <param name="driver_type_guid">GUID of the driver</param>
		/// <returns></returns>
		internal static bool AcceptsDriver(Guid driver_type_guid)
		{
            if (driver_type_guid == ModbusUpdateDriver.DriverGUID)
				return true;
			else
				return false;
		}

		#region Construction ////////////////////////////////////////////////////////////
		public R330()
			:
			this(0)
		{
		}

		public R330(byte module_address)
		{
			m_module_address = module_address;
		}
		#endregion

		#region IDeviceTool Members /////////////////////////////////////////////////////
		/// <summary>
		/// GUID of device type
		/// </summary>
		public Guid ToolGUID
		{
			get { return R330ToolGUID; }
		}

		/// <summary>
		/// Device description text
		/// </summary>
		public string DeviceDescription
		{
			get { return "32 DO (Open collector)"; }
		}

		/// <summary>
		/// Device manufacturer. Used when XML description is generated.
		/// </summary>
		public string DeviceManufacturer
		{
			get { return "Caldelio-Modbus"; }
		}

		/// <summary>
		/// Device name
		/// </summary>
		public string DeviceName
		{
			get { return "R330"; }
		}

		/// <summary>
		/// Reference to the channel where tool is placed
		/// </summary>
		public IChannelTool AssociatedChannelTool
		{
			get { return m_associated_channel_tool; }
			set { m_associated_channel_tool = value; }
		}

		/// <summary>
		/// Channels information
		/// </summary>
		public AlvoTixChannels Channels
		{
			get { return m_channels; }
			set
			{
				m_channels = value;
			}
		}

		/// <summary>
		/// Driver editor manager.
		/// </summary>
		public DriverEditorsManager DriverEditorsManager
		{
			get { return null; }
			set { }
		}

		public ISpecialTool SpecialTool
		{
			get { return null; }
		}

		/// <summary>
		/// Indicates if the tool communication variables should be selectable in HW editor.
		/// </summary>
		public bool HoldsVariables
		{
			get { return true; }
		}

		/// <summary>
		/// Check if the device supports certain driver type
		/// </summary>
		/// <param name="driver_type_guid">GUID of driver type</param>
		/// <returns>True if the device supports driver type.</returns>
		public bool SupportsDriver(Guid driver_type_guid)
		{
			return AcceptsDriver(driver_type_guid);
		}

		/// <summary>
		/// Replaces communication variables (own_variables) with the ones contained in the data_list.
		/// </summary>
		/// <param name="own_variables">Predefined communication variables.</param>
		/// <param name="data_list">List of communication variables per device.</param>
		/// <returns>List of variables that are certainly part of the device.</returns>
		public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
		{
			List<CommunicationVariable> list_of_all_hw_vars = CommonFunctions.ReplaceVariables(own_variables, data_list);

			// Reused variables become read-write, with a 5 s period for one variable and 10 s for
			// the rest, as the arguments give it. CreateVariable instead uses 5 s for outputs 0
			// and 16.
			CommonFunctions.SetUpdatePeriodsAndAccess(list_of_all_hw_vars, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10), ValueAccess.ReadWrite);

			return list_of_all_hw_vars;
		}

		/// <summary>
		/// Get device description string, that will be plugged into device name HW editor.
		/// </summary>
		/// <param name="variables">List of variables attached to the tool instance.</param>
		/// <returns>Description string.</returns>
		public string GetDescription(CommunicationVariable[] variables)
		{
			return CommonFunctions.GetDescription(variables) + DeviceName;
		}

		/// <summary>
		/// relay_num runs 0..31. Values below 16 map into the 0x40 block, and higher values into
		/// the 0xA0 block.
		/// </summary>
		private CommunicationVariable CreateVariable(byte station_number, int relay_num, string variable_name)
		{
			BoolCommunicationVariable variable =
				new BoolCommunicationVariable(variable_name, "", ValueAccess.ReadWrite, false, Guid.NewGuid());
			ModbusHWAddress hw_adr = new ModbusHWAddress();

			if (relay_num < 16)
			{
				hw_adr.StationNumber = station_number;
				hw_adr.ReadFunctionCode = FunctionCode.ReadCoils;
				hw_adr.ReadStartingAddress = (ushort)(0x40 + relay_num);
				// Each read stops at the end of its block. Relay 0 reads 16 coils from 0x40, and
				// relay 15 reads 1 coil from 0x4F.
				hw_adr.ReadQuantityInputs = (byte)(16 - relay_num);
				hw_adr.WriteFunctionCode = FunctionCode.WriteMultipleCoils;
				hw_adr.WriteStartingAddress = (ushort)(0x40 + relay_num);
				hw_adr.BigEndian = false;
			}
			else
			{
				hw_adr.StationNumber = station_number;
				hw_adr.ReadFunctionCode = FunctionCode.ReadCoils;
				// Relay 16 maps to 0xA0 with a count of 16, and relay 31 maps to 0xAF with a count
				// of 1.
				hw_adr.ReadStartingAddress = (ushort)(0xA0 + relay_num - 16);
				hw_adr.ReadQuantityInputs = (byte)(32 - relay_num);
				hw_adr.WriteFunctionCode = FunctionCode.WriteMultipleCoils;
				hw_adr.WriteStartingAddress = (ushort)(0xA0 + relay_num - 16);
				hw_adr.BigEndian = false;
			}

			// The first output of each block polls every 5 s and all others every 10 s.
			if (relay_num == 0 || relay_num == 16)
				variable.UpdatePeriod = TimeSpan.FromSeconds(5);
			else
				variable.UpdatePeriod = TimeSpan.FromSeconds(10);

			variable.CommunicationParameters = hw_adr;

			return variable;
		}


		public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
		{
			// The count 32 must match the 32 entries of m_module_descriptions and the size of the
			// form's m_DOTbs.
			return CommonFunctions.CreateVariables(this, 32, CreateVariable, m_module_descriptions,
				true, false, false, false, m_module_address, helperEditMethods);
		}

		/// <summary>
		/// Edit communication variables selected in HW editor.
		/// </summary>
		/// <param name="variables">List of variables attached to tool instance.</param>
		/// <param name="helperEditMethods">helper methods</param>
		public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
		{
			using (R330BoxEditorForm form = new R330BoxEditorForm(variables, helperEditMethods))
			{
				// The station number is read from variable 0 alone. On OK, it is written back to
				// all 32 variables.
				form.nmModuleAddress.Value = Convert.ToByte((variables[0].CommunicationParameters as ModbusHWAddress).StationNumber);

				for (byte i = 0; i < 32; i++)
				{
					form.m_DOTbs[i].Text = variables[i].Name;
					// The form has two write-limit panels of 16 each. Outputs 17-32 use the second
					// panel, at index i - 16.
					if (i < 16)
					{
						MXIO.SetWriteLimitControls(variables[i], form.writeLimitsDO_1_16, i);
					}
					else
					{
						MXIO.SetWriteLimitControls(variables[i], form.writeLimitsDO_17_32, (byte)(i - 16));
					}
				}

				// Changes are saved only on OK. Cancelling leaves the variables as they were.
				if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					byte module_addr = (byte)form.nmModuleAddress.Value;
					for (byte i = 0; i < 32; i++)
					{
						(variables[i].CommunicationParameters as ModbusHWAddress).StationNumber = module_addr;
						variables[i].Name = form.m_DOTbs[i].Text;
						if (i < 16)
						{
							form.writeLimitsDO_1_16.SetupTransformations(this, variables[i], i, false);
						}
						else
						{
							form.writeLimitsDO_17_32.SetupTransformations(this, variables[i], (byte)(i - 16), false);
						}
					}

				}
			}
		}

		/// <summary>
		/// Get variables contained in the tool. Work only if new tool was edited in HW editor.
		/// In opposite case return have to return null.
		/// </summary>
		/// <returns>List of variables in the tool.</returns>
		public CommunicationVariable[] GetVariables()
		{
			return null;
		}

		/// <summary>
		/// Returns clone of current tool without 
		/// network relations of channel and slave.
		/// </summary>
		/// <returns></returns>
		public IDeviceTool VirtualClone()
		{
			R330 clone = new R330(m_module_address);

			return clone;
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
	#endregion
}
