using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
	#region MLIO

	/// <summary>
	/// Device tool for the MLIO combined module. Its seven variables always keep one fixed order:
	/// DO 1-2 at indices 0-1, AI 1-4 at 2-5 and AO 1 at 6. EditVariables reads the array back by
	/// these same indices.
	/// </summary>
	public class MLIO: IDeviceTool 
	{
		#region Public member variables /////////////////////////////////////////////////
		public static readonly Guid MLIOToolGUID = new Guid("43237B39-166D-476b-A0BC-A10B8FCFBCE0");

		private AlvoTixChannels m_Channels = null; ///< Channel info list

		public IChannelTool m_AssociatedChannelTool;	///< Reference to the channel where tool is placed

		private byte m_ModuleAddress;	///< Module address
		#endregion

		#region Construction ////////////////////////////////////////////////////////////
		/// <summary>
		/// A module created without an address uses station 0. The address can be changed later in
		/// the editor dialog.
		/// </summary>
		public MLIO() : this(0)
		{
		}

		public MLIO(byte module_address)
		{
			m_ModuleAddress = module_address;
		}
		#endregion

		#region IDeviceTool Members /////////////////////////////////////////////////////
		/// <summary>
		/// GUID of device type
		/// </summary>
		public Guid ToolGUID
		{
			get { return MLIOToolGUID; }
		}

		/// <summary>
		/// Device description text
		/// </summary>
		public string DeviceDescription
		{
			get { return "MLIO Combined module (2 DO, 4 AI, 1 AO)"; }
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
			get { return "MLIO"; }
		}

		/// <summary>
		/// Reference to the channel where tool is placed
		/// </summary>
		public IChannelTool AssociatedChannelTool
		{
			get { return m_AssociatedChannelTool; }
			set { m_AssociatedChannelTool = value; }
		}

		/// <summary>
		/// Channels information
		/// </summary>
		public AlvoTixChannels Channels
		{
			get { return m_Channels; }
			set
			{
				m_Channels = value;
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
			// Driver acceptance is shared with M200, so both tools accept the same driver types.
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
			// Returns null, so this tool keeps no variables when the variable list is replaced.
			return null;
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
		/// Builds the seven variables for a new MLIO. Each one gets its own Modbus address record,
		/// all with the same station number.
		/// </summary>
		public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
		{
			// The size 7 is 2 DO + 4 AI + 1 AO. The index offsets 2 and 6 used below follow from
			// it.
			CommunicationVariable[] variables = new CommunicationVariable[7];

			byte station_addr = m_ModuleAddress;

			for (byte i = 0; i < 2; i++)
			{
				BoolCommunicationVariable variable = 
					new BoolCommunicationVariable("DO " + (i + 1).ToString(), "", ValueAccess.ReadWrite, false, Guid.NewGuid());

				ModbusHWAddress hw_adr = new ModbusHWAddress();
				hw_adr.StationNumber = station_addr;
				hw_adr.ReadFunctionCode = FunctionCode.ReadCoils;
				// The coils start at 0x90, so DO 1 reads 0x90 and DO 2 reads 0x91.
				hw_adr.ReadStartingAddress = (ushort)(0x90 + i);
				// The read quantity shrinks as the index grows, so every read ends on the last
				// coil: DO 1 reads 2 coils and DO 2 reads 1.
				hw_adr.ReadQuantityInputs = (byte)(2 - i);
				hw_adr.WriteFunctionCode = FunctionCode.WriteMultipleCoils;
				hw_adr.WriteStartingAddress = (ushort)(0x90 + i);
				hw_adr.BigEndian = false;

				variable.CommunicationParameters = hw_adr;
				// Only the first variable of each group gets the shorter period, 5 s here. The
				// rest use 10 s.
				if (i == 0)
					variable.UpdatePeriod = TimeSpan.FromSeconds(5);
				else
					variable.UpdatePeriod = TimeSpan.FromSeconds(10);

				variables[i] = variable;

			}

			for (byte i = 0; i < 4; i++)
			{
				DoubleCommunicationVariable variable =
					new DoubleCommunicationVariable("AI " + (i + 1).ToString(), "", ValueAccess.ReadOnly, 0, Guid.NewGuid());

				ModbusHWAddress hw_adr = new ModbusHWAddress();
				hw_adr.StationNumber = station_addr;
				hw_adr.ReadFunctionCode = FunctionCode.ReadHoldingRegisters;
				// The AI registers are 0x1A..0x1D, and the quantity (4 - i) again stops at the
				// last one. For example, AI 3 reads 0x1C with a count of 2.
				hw_adr.ReadStartingAddress = (ushort)(0x1A + i);
				hw_adr.ReadQuantityInputs = (byte)(4 - i);
				hw_adr.BigEndian = false;

				variable.CommunicationParameters = hw_adr;
				// AI 1 gets a period of zero, unlike the 5 s used for the DO and AO groups.
				if (i == 0)
					variable.UpdatePeriod = TimeSpan.FromSeconds(0);	// 0
				else
					variable.UpdatePeriod = TimeSpan.FromSeconds(10);

				variables[i + 2] = variable;
			}

			for (byte i = 0; i < 1; i++)
			{
				DoubleCommunicationVariable variable =
					new DoubleCommunicationVariable("AO " + (i + 1).ToString(), "", ValueAccess.ReadWrite, 0, Guid.NewGuid());

				ModbusHWAddress hw_adr = new ModbusHWAddress();
				hw_adr.StationNumber = station_addr;
				hw_adr.ReadFunctionCode = FunctionCode.ReadHoldingRegisters;
				// AO 1 is read from and written to the same holding register, 0x0A, with a count
				// of 1.
				hw_adr.ReadStartingAddress = (ushort)(0x0A + i);
				hw_adr.ReadQuantityInputs = (byte)(1 - i);
				hw_adr.WriteFunctionCode = FunctionCode.WriteMultipleRegisters;
				hw_adr.WriteStartingAddress = (ushort)(0x0A + i);
				hw_adr.BigEndian = false;

				variable.CommunicationParameters = hw_adr;
				if (i == 0)
					variable.UpdatePeriod = TimeSpan.FromSeconds(5);
				else
					variable.UpdatePeriod = TimeSpan.FromSeconds(10);

				variables[i + 6] = variable;
			}

			return variables;
		
		}

		/// <summary>
		/// Edit communication variables selected in HW editor.
		/// </summary>
		/// <param name="variables">List of variables attached to tool instance.</param>
		/// <param name="helperEditMethods">helper methods</param>
		public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
		{
			// The indices below assume the seven-entry layout from CreateVariables. A shorter
			// array throws IndexOutOfRangeException.
			using (MLIOBoxEditorForm form = new MLIOBoxEditorForm(variables, helperEditMethods))
			{
				// The station number is taken from variable 0 alone. Saving writes one address to
				// all seven variables, so they stay equal.
				form.nmModuleAddress.Value = Convert.ToByte((variables[0].CommunicationParameters as ModbusHWAddress).StationNumber);

				for (byte i = 0; i < 2; i++)
				{
					form.m_DOTtbs[i].Text = variables[i].Name;
					SetWriteLimitControls(variables[i], form.writeLimitsDO, i);
				}

				for (byte i = 0; i < 4; i++)
				{
					form.m_AITbs[i].Text = variables[i + 2].Name;
					SetWriteLimitControls(variables[i + 2], form.writeLimitsAI, i);
				}

				for (byte i = 0; i < 1; i++)
				{
					form.m_AOTbs[i].Text = variables[i + 6].Name;
					SetWriteLimitControls(variables[i + 6], form.writeLimitsAO, i);
				}

				// On OK, names, station address and transformations are copied back into the
				// variables. Nothing is written to them before this point.
				if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					byte module_addr = (byte)form.nmModuleAddress.Value;
					for (byte i = 0; i < 2; i++)
					{
						(variables[i].CommunicationParameters as ModbusHWAddress).StationNumber = module_addr;
						variables[i].Name = form.m_DOTtbs[i].Text;
						// The last argument is true only for the AI group.
						form.writeLimitsDO.SetupTransformations(this, variables[i], i, false);
					}

					for (byte i = 0; i < 4; i++)
					{
						(variables[i + 2].CommunicationParameters as ModbusHWAddress).StationNumber = module_addr;
						variables[i + 2].Name = form.m_AITbs[i].Text;
						form.writeLimitsAI.SetupTransformations(this, variables[i + 2], i, true);
					}

					for (byte i = 0; i < 1; i++)
					{
						(variables[i + 6].CommunicationParameters as ModbusHWAddress).StationNumber = module_addr;
						variables[i + 6].Name = form.m_AOTbs[i].Text;
						form.writeLimitsAO.SetupTransformations(this, variables[i + 6], i, false);
					}

				}
			}
		}

		/// <summary>
		/// Loads the stored write limits of one variable into the controls at the given index. A
		/// null variable leaves the controls as they are.
		/// </summary>
		private void SetWriteLimitControls(CommunicationVariable comm_var,
			ModbusWriteLimitationsAndTransforms write_limits, int index)
		{
			if (comm_var != null)
			{
				write_limits.m_nm_frequencies[index].Value = comm_var.MaximalWriteFrequency.TotalSeconds;
				// A write frequency of zero means no limit, so the checkbox is left unchecked.
				write_limits.m_chk_freq[index].Checked = comm_var.MaximalWriteFrequency.TotalSeconds > 0;

				write_limits.m_nm_hysteresies[index].Value = comm_var.WriteHysteresis;
				// A hysteresis of -1 means no hysteresis is set.
				write_limits.m_chk_hysteresis[index].Checked = comm_var.WriteHysteresis != -1;

				if (comm_var != null)
					CommonFunctions.SelectMeasurementType(write_limits.m_trans_combos[index], comm_var.CommunicationParameters as ModbusHWAddress);

				write_limits.m_chk_negate[index].Checked = comm_var.BoolNegated;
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
			// The clone keeps only the module address. Channel and associated tool references are
			// left unset.
			MLIO clone = new MLIO(m_ModuleAddress);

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
