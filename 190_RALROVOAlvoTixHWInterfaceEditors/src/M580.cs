using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Windows.Forms;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
	#region M580
	/// <summary>
	/// Device tool for the M580, an eight-channel analog input module. Its variables are named from
	/// m_module_descriptions, in index order.
	/// </summary>
	public class M580 : IDeviceTool
	{
		#region Private member variables
		private string[] m_module_descriptions = new string[] {
			"AI 1", "AI 2", "AI 3", "AI 4", "AI 5", "AI 6", "AI 7", "AI 8" };
		#endregion

		#region Public member variables ////////////////////////////////////////////////
		public static readonly Guid M580ToolGUID = new Guid("EAAD0819-6138-4010-8C96-6659AAB5A539");

		private AlvoTixChannels m_channels = null; ///< Channel info list

		public IChannelTool m_associated_channel_tool;	///< Reference to the channel where tool is placed

		private byte m_module_address;	///< Module address
		#endregion

		#region Construction ////////////////////////////////////////////////////////////
		public M580()
			:
			this(0)
		{
		}

		public M580(byte module_address)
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
			get { return M580ToolGUID; }
		}

		/// <summary>
		/// Device description text
		/// </summary>
		public string DeviceDescription
		{
			get { return "8 AI (A)"; }
		}

		/// <summary>
		/// Device name
		/// </summary>
		public string DeviceName
		{
			get { return "M580"; }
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
		/// Device manufacturer. Used when XML description is generated.
		/// </summary>
		public string DeviceManufacturer
		{
			get { return "Caldelio-Modbus"; }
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
			return M200.AcceptsDriver(driver_type_guid);
		}

		/// <summary>
		/// Replaces communication variables (own_variables) with the ones contained in the data_list.
		/// </summary>
		/// <param name="own_variables">Predefined communication variables.</param>
		/// <param name="data_list">List of communication variables per device.</param>
		/// <returns>List of variables that are certainly part of the device.</returns>
		public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
		{
			// Reused variables are given new update periods and read-only access. Going by the
			// arguments, this means 0 s for the first variable and 10 s for the others, as in
			// CreateVariable.
			List<CommunicationVariable> list_of_all_hw_vars = CommonFunctions.ReplaceVariables(own_variables, data_list);

			CommonFunctions.SetUpdatePeriodsAndAccess(list_of_all_hw_vars, TimeSpan.FromSeconds(0), 
				TimeSpan.FromSeconds(10), ValueAccess.ReadOnly);
																			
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
		/// Builds one read-only analog input, input_num 0..7. It is also passed as a delegate to
		/// CommonFunctions.CreateVariables.
		/// </summary>
		internal static CommunicationVariable CreateVariable(byte station_number, int input_num, string variable_name)
		{
            DoubleCommunicationVariable variable =
                new DoubleCommunicationVariable(variable_name, "", ValueAccess.ReadOnly, 0, Guid.NewGuid());

            // Maps the raw 16-bit register to -50..+50. For example, 0 gives -50, 0xFFFF gives
            // +50, and about 0x7FFF gives 0. This matches the single "-50..+50 A" transformation
            // below.
            variable.KTransform = (100.0 / 0xFFFF);
            variable.QTransform = -50;

			ModbusHWAddress hw_adr = new ModbusHWAddress();
			hw_adr.StationNumber = station_number;
			hw_adr.ReadFunctionCode = FunctionCode.ReadHoldingRegisters;
			// The registers are 0x06..0x0D. The count (8 - input_num) ends each read at the last
			// input, so input 0 reads 8 registers and input 7 reads 1.
			hw_adr.ReadStartingAddress = (ushort)(0x06 + input_num);
			hw_adr.ReadQuantityInputs = (byte)(8 - input_num);
			hw_adr.BigEndian = false;

			variable.CommunicationParameters = hw_adr;
			// Input 0 gets a period of zero and the other inputs get 10 s, the same split that
			// ReplaceVariables applies.
			if (input_num == 0)
                variable.UpdatePeriod = TimeSpan.FromSeconds(0);
			else
				variable.UpdatePeriod = TimeSpan.FromSeconds(10);

			return variable;
		}

		public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
		{
			// The count 8 must match the length of m_module_descriptions. The flags are passed in
			// the same order in EditVariables.
			return CommonFunctions.CreateVariables(this, 8, CreateVariable, m_module_descriptions,
				false, false, true, false, m_module_address, helperEditMethods);
		}

		/// <summary>
		/// Edit communication variables selected in HW editor.
		/// </summary>
		/// <param name="variables">List of variables attached to tool instance.</param>
		/// <param name="helperEditMethods">helper methods</param>
		public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
		{
			CommonFunctions.EditVariables(this, variables, 8, m_module_descriptions, 
				false, false, true, false, helperEditMethods, true);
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
			M580 clone = new M580(m_module_address);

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

		#region WriteLimits (7, no write limits )
		/// <summary>
		/// Only one transformation is offered, the fixed -50..+50 A range. There are no write-limit
		/// options.
		/// </summary>
		internal TransformationNodeWrapper[] GetTransformationWrappers()
		{
			TransformationNodeWrapper[] tnw = new TransformationNodeWrapper[1];
			tnw[0] = new TransformationNodeWrapper("-50..+50 (-50..+50 A)", "A-50..50", 0, null);

			return tnw;
		}
		#endregion
	}
	#endregion
}
