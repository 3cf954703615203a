/*
 * Models field-bus I/O modules as device tools that reach their points through a Modbus converter,
 * and turns each module's channel table into Modbus communication variables. Each concrete module
 * class passes a fixed array of ModuleStruct entries to ConfigureModule. CreateVariables and
 * EditVariables map those entries to register or coil addresses from the shared gateway and module
 * address fields. GetDescription reads those same two fields back out of existing variables and
 * overwrites them, so whichever of these methods runs last sets the addresses the others use.
 * ReplaceVariables then swaps newly built variables for matching ones already in a data list.
 */
using System;
using System.Collections.Generic;

using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.AlvoTix.HW.Interface.Editors.Caldelio;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Pbus
{
	/// <summary>
	/// Base for every module type; the only thing a subclass must supply is its channel table
	/// (through ConfigureModule in its constructor) plus the clone and GUID overrides.
	/// </summary>
	public abstract class PBusModule : IDeviceTool
	{
		public static readonly Guid LG_4Y10S_ToolGUID = new Guid("F24684A2-DB05-11E0-9BBE-34D54824019B");
		private AlvoTixChannels m_channels;
		/// <summary>
		/// Stored and returned through AssociatedChannelTool without being read anywhere else in
		/// this class.
		/// </summary>
		public RALROVO.AlvoTix.HW.Interface.Editors.IChannelTool m_associated_channel_tool;

		private string m_Description;

		/// <summary>
		/// Number of channel entries; it always equals the length of m_ModuleDescription once
		/// ConfigureModule has run, and stays 0 before that, so CreateVariables then returns an
		/// empty array.
		/// </summary>
		private int m_FunctionsCount;

		/// <summary>
		/// Modbus station number of the converter; it is written by GetDescription and by an
		/// accepted EditVariables dialog, and used as StationNumber for every new variable.
		/// </summary>
		private byte m_GatewayAddress;

		/// <summary>
		/// Channel table indexed in parallel with the variables array: entry i describes
		/// variables[i] in CreateVariables, EditVariables and the form.
		/// </summary>
		private ModuleStruct[] m_ModuleDescription;
		private string m_Name;
		private string[] m_VariablesNames = new string[32];
		/// <summary>
		/// Module position behind the converter; it selects the block of 4 holding registers or 64
		/// coils from base address 1000, and the editor limits it to 0..127.
		/// </summary>
		private byte m_ModuleAddress;

		public abstract IDeviceTool VirtualClone();

		/// <summary>
		/// Leaves the channel table null and the counts at zero; callers must call ConfigureModule
		/// before CreateVariables or EditVariables, as every concrete constructor here does.
		/// </summary>
		public PBusModule(string name, string description, byte module_address)
		{
			m_Description = description;
			m_FunctionsCount = 0;
			m_GatewayAddress = 0;
			m_Name = name;
			m_ModuleDescription = null;
			m_ModuleAddress = module_address;
		}

		/// <summary>
		/// Keeps the array by reference rather than copying it, and takes the channel count from
		/// its length.
		/// </summary>
		internal void ConfigureModule(ModuleStruct[] definition)
		{
			m_FunctionsCount = definition.Length;
			m_ModuleDescription = definition;
		}

		#region IDeviceTool Members

		public Guid ToolGUID
		{
			get { return GetToolGuid(); }
		}

		public string DeviceManufacturer
		{
			get { return "Landis & Gyr"; }
		}

		public string DeviceName
		{
			get { return m_Name; }
		}

		public string DeviceDescription
		{
			// The suffix is added on every read, so the stored description itself never contains
			// it.
			get { return m_Description + " [! Via Modbus-Pbus converter !]"; }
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

		/// <summary>
		/// No editors manager is kept: the getter always yields null and assignments are discarded.
		/// </summary>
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
			get { return null; }
		}

		public bool HoldsVariables
		{
			get { return true; }
		}

		/// <summary>
		/// Only the Modbus update driver is accepted; any other driver GUID, including Guid.Empty,
		/// gives false.
		/// </summary>
		public bool SupportsDriver(Guid driver_type_guid)
		{
			return AcceptsDriver(driver_type_guid);
		}

		internal static bool AcceptsDriver(Guid driver_type_guid)
		{
			return driver_type_guid == RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.ModbusUpdateDriver.DriverGUID;
		}

		/// <summary>
		/// The base returns Guid.Empty; each concrete module overrides this with its own fixed
		/// GUID, and ToolGUID forwards here.
		/// </summary>
		public virtual Guid GetToolGuid()
		{
			return Guid.Empty;
		}

		/// <summary>
		/// Has side effects: it recovers the gateway and module address from the given variables
		/// before formatting, so later CreateVariables and EditVariables calls use the recovered
		/// values. With null or empty input the stored addresses are formatted unchanged.
		/// </summary>
		public virtual string GetDescription(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] variables)
		{
			if (((variables != null) && (variables.Length > 0)))
			{
				// Starts above any 16-bit register address so that the first Modbus variable
				// always sets the module address.
				int lowest_address = 0xFFFF;

				for (int i = 0; (i < variables.Length); i++)
				{
					CommunicationVariable cv = variables[i];

					ModbusHWAddress hw_address = (cv.CommunicationParameters as ModbusHWAddress);
					if ((hw_address != null))
					{
						// Set for every Modbus variable, not just the lowest one, so the station
						// of the last such variable in the array wins.
						m_GatewayAddress = hw_address.StationNumber;
						if ((hw_address.ReadStartingAddress < lowest_address))
						{
							lowest_address = hw_address.ReadStartingAddress;
							// Reverses the layouts used by CreateVariables: registers come 4 per
							// module and coils 64 per module above 1000. For example, a coil at
							// 1210 gives (210)/64 = 3, and a register at 1013 gives 13/4 = 3; the
							// label then shows the module as "03" because of the D2 format.
							if ((hw_address.ReadFunctionCode == RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.FunctionCode.ReadHoldingRegisters))
								m_ModuleAddress = (byte)((lowest_address - 1000) / 4);
							else
								m_ModuleAddress = (byte)((lowest_address - 1000) / 64);
						}
					}
				}
			}

			return "[" + m_GatewayAddress + "/" + m_ModuleAddress.ToString("D2") + "] " + DeviceManufacturer + " - " + m_Name;
		}

		/// <summary>
		/// Builds one variable: a coil becomes a bool variable using coil read and multiple-coil
		/// write codes; anything else uses holding-register read and multiple-register write codes,
		/// as an Int64 variable when discrete and as a double otherwise. Read and write start at
		/// the same address, and each call gets a fresh GUID.
		/// </summary>
		private CommunicationVariable CreateVariable(byte station_number, int address, int count, bool coil, bool discrete, bool readOnly, int updatePeriodSeconds, string variable_name, string unit)
		{
			// Read access is always granted; write access is added only when readOnly is false.
			ValueAccess va = ValueAccess.ReadAccess;
			if ((readOnly == false))
				va |= ValueAccess.WriteAccess;

			CommunicationVariable cv = null;

			if (coil == true)
				cv = new BoolCommunicationVariable(variable_name, unit, va, false, Guid.NewGuid());
			else
				if (discrete)
					cv = new Int64CommunicationVariable(variable_name, unit, va, 0, Guid.NewGuid());
				else
					cv = new DoubleCommunicationVariable(variable_name, unit, va, 0, Guid.NewGuid());

			ModbusHWAddress comm_params = new RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.ModbusHWAddress();
			comm_params.StationNumber = station_number;
			comm_params.ReadFunctionCode = coil == true ? RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.FunctionCode.ReadCoilStatus : RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.FunctionCode.ReadHoldingRegisters;
			comm_params.ReadStartingAddress = address;
			comm_params.ReadQuantityInputs = count;
			comm_params.WriteFunctionCode = coil == true ? RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.FunctionCode.WriteMultipleCoils : RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.FunctionCode.WriteMultipleRegisters;
			comm_params.WriteStartingAddress = address;
			comm_params.BigEndian = false;
			cv.CommunicationParameters = comm_params;
			// An update period of 0 seconds is passed through unchanged as TimeSpan.Zero.
			cv.UpdatePeriod = TimeSpan.FromSeconds(updatePeriodSeconds);
			return cv;
		}

		/// <summary>
		/// Builds one variable per channel entry, in table order, from the current gateway and
		/// module address; helperEditMethods is not used here. An entry whose type matches no case
		/// leaves a null slot, which ApplyTransform skips.
		/// </summary>
		public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
		{
			CommunicationVariable[] variables = new CommunicationVariable[m_FunctionsCount];

			for (int i = 0; i < m_FunctionsCount; i++)
			{
				switch (m_ModuleDescription[i].ProcessAsType)
				{
					case ModuleFunction.Voltage10Input:
					case ModuleFunction.Voltage10Output:
					case ModuleFunction.CurrentInput:
					case ModuleFunction.CurrentOutput:
					case ModuleFunction.Resistance1kInput:
					case ModuleFunction.Resistance100Input:
						// Despite its name, this is true for the input types and is passed as
						// readOnly, so inputs come out read-only and the two output types come out
						// writable.
						bool write_access = (m_ModuleDescription[i].ProcessAsType != ModuleFunction.Voltage10Output) && (m_ModuleDescription[i].ProcessAsType != ModuleFunction.CurrentOutput);
						// Only the two resistance types get a °C unit; the other analog types get
						// %.
						bool celcius = m_ModuleDescription[i].ProcessAsType == ModuleFunction.Resistance1kInput || m_ModuleDescription[i].ProcessAsType == ModuleFunction.Resistance100Input;
						// Register address is 1000 + module*4 + Function, and the read count
						// covers the rest of the module's 4 registers. For module 3 with Function
						// 1 that is address 1013 and count 3. Function 0 gets a 0-second update
						// period and the others 10 seconds.
						variables[i] = CreateVariable(m_GatewayAddress, 1000 + (m_ModuleAddress * 4 + m_ModuleDescription[i].Function), 4 - m_ModuleDescription[i].Function, false/*coil*/, false/*discrete*/, write_access, (m_ModuleDescription[i].Function == 0 ? 0 : 10), m_ModuleDescription[i].Description, celcius ? "°C" : "%");
						break;
					case ModuleFunction.DigitalInput:
						// Coil address is 1000 + module*64 + Function*16 + BitPosition, and the
						// count runs to the end of the module's 64 coils. For module 2 with
						// Function 1 and bit 4 that is address 1148 and count 44. Digital inputs
						// are read-only.
						variables[i] = CreateVariable(m_GatewayAddress, 1000 + m_ModuleAddress * 64 + m_ModuleDescription[i].Function * 16 + m_ModuleDescription[i].BitPosition, 64 - (m_ModuleDescription[i].Function * 16 + m_ModuleDescription[i].BitPosition), true/*coil*/, false/*discrete*/, true, (m_ModuleDescription[i].Function == 0 ? 0 : 10), m_ModuleDescription[i].Description, "");
						break;
					case ModuleFunction.DigitalOutput:
						// Same coil layout as digital inputs, but writable, and Function 0 polls
						// every 5 seconds instead of 0.
						variables[i] = CreateVariable(m_GatewayAddress, 1000 + m_ModuleAddress * 64 + m_ModuleDescription[i].Function * 16 + m_ModuleDescription[i].BitPosition, 64 - (m_ModuleDescription[i].Function * 16 + m_ModuleDescription[i].BitPosition), true/*coil*/, false/*discrete*/, false, (m_ModuleDescription[i].Function == 0 ? 5 : 10), m_ModuleDescription[i].Description, "");
						break;
					case ModuleFunction.Raw:
						// Uses the analog register layout as a read-only Int64 variable with no
						// scaling, since ApplyTransform has no Raw case.
						variables[i] = CreateVariable(m_GatewayAddress, 1000 + m_ModuleAddress * 4 + m_ModuleDescription[i].Function, 4 - m_ModuleDescription[i].Function, false/*coil*/, true/*discrete*/, true, (m_ModuleDescription[i].Function == 0 ? 0 : 10), m_ModuleDescription[i].Description, "");
						break;
					case ModuleFunction.RawWrite:
						variables[i] = CreateVariable(m_GatewayAddress, 1000 + m_ModuleAddress * 4 + m_ModuleDescription[i].Function, 4 - m_ModuleDescription[i].Function, false/*coil*/, true/*discrete*/, false, (m_ModuleDescription[i].Function == 0 ? 0 : 10), m_ModuleDescription[i].Description, "");
						break;
				}
				// Runs for every slot, including null ones, which ApplyTransform ignores.
				ApplyTransform(variables[i], m_ModuleDescription[i].ProcessAsType);
			}
			return variables;
		}

		/// <summary>
		/// Sets two factor/offset pairs (K, Q and the post pair) for the analog types. Raw,
		/// RawWrite and digital variables keep whatever defaults the variable classes give them.
		/// </summary>
		private void ApplyTransform(CommunicationVariable comm_var, ModuleFunction function)
		{
			if ((comm_var != null))
			{
				switch (function)
				{
					case (ModuleFunction.Resistance1kInput):
						comm_var.KTransform = 0.125;
						comm_var.QTransform = 0.0;
						comm_var.KPostTransform = 0.05;
						comm_var.QPostTransform = -52.4;
						break;
					case (ModuleFunction.Resistance100Input):
						comm_var.KTransform = 0.25;
						comm_var.QTransform = 0.00;
						comm_var.KPostTransform = 0.08591065;
						comm_var.QPostTransform = -287.5085;
						break;
					case (ModuleFunction.Voltage10Input):
					case (ModuleFunction.CurrentInput):
						comm_var.KTransform = 0.125;
						comm_var.QTransform = 0.0;
						comm_var.KPostTransform = 0.03125;
						comm_var.QPostTransform = -14.0;
						break;
					// Both output types share one scaling, with zero offsets in both pairs.
					case (ModuleFunction.Voltage10Output):
					case (ModuleFunction.CurrentOutput):
						comm_var.KTransform = 0.0078125;
						comm_var.QTransform = 0.0;
						comm_var.KPostTransform = 0.416666;
						comm_var.QPostTransform = 0.0;
						break;
				}
			}
		}

		/// <summary>
		/// For each own Modbus variable, returns the first other variable in data_list with an
		/// identical address set, or the own variable if none matches. Result order follows
		/// own_variables, and own variables without a Modbus address are left out.
		/// </summary>
		public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
		{
			List<CommunicationVariable> list = new List<CommunicationVariable>();
			for (int i = 0; (i < own_variables.Length); i++)
			{
				ModbusHWAddress own_address = (own_variables[i].CommunicationParameters as ModbusHWAddress);
				if ((own_address != null))
				{
					bool found = false;
					foreach (CommunicationVariable existing_data_list_var in data_list)
					{
						// Compares by reference, so the own variable never matches itself when it
						// is already in the list.
						if ((existing_data_list_var != own_variables[i]))
						{
							ModbusHWAddress existing_address = (existing_data_list_var.CommunicationParameters as ModbusHWAddress);
							if ((existing_address != null))
							{
								// All seven fields must match, including SignedNumber; BigEndian
								// and the update period play no part in the match.
								if ((own_address.StationNumber == existing_address.StationNumber && own_address.ReadFunctionCode == existing_address.ReadFunctionCode && own_address.ReadStartingAddress == existing_address.ReadStartingAddress && own_address.ReadQuantityInputs == existing_address.ReadQuantityInputs && own_address.WriteFunctionCode == existing_address.WriteFunctionCode && own_address.WriteStartingAddress == existing_address.WriteStartingAddress && own_address.SignedNumber == existing_address.SignedNumber))
								{ 
									list.Add(existing_data_list_var);
									found = true;
									break;
								}
							}
						}
					}
					// The own variable is used only when the whole data list held no match.
					if ((found == false))
						list.Add(own_variables[i]);
				}
			}
			return list;
		}

		/// <summary>
		/// Shows the module editor and, only on OK, writes the chosen addresses and names back into
		/// the given variables in place. Cancel leaves both the variables and the stored addresses
		/// untouched. variables must hold at least m_FunctionsCount entries, each with Modbus
		/// parameters.
		/// </summary>
		public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
		{
			int cnt = m_FunctionsCount;
			using (CaldelioBoxEditorForm frm = new CaldelioBoxEditorForm())
			{
				string[] variablesNames = new string[cnt];
				for (int i = 0; i < cnt; i++)
				{
					variablesNames[i] = variables[i].Name;
				}
				// The form's module-address box holds the converter station number, and its
				// sub-address box holds this module's position.
				frm.nmModuleAddress.Value = m_GatewayAddress;
				frm.nmSubAddress.Minimum = 0;
				frm.nmSubAddress.Maximum = 127;
				frm.nmSubAddress.Value = m_ModuleAddress;
				bool write, gain;
				bool supportsPwm = false;
				// The write, gain and dosd flags come only from the first channel entry, so a
				// mixed module such as one with outputs and inputs is judged by entry 0 alone.
				write = m_ModuleDescription[0].ProcessAsType == ModuleFunction.DigitalOutput || m_ModuleDescription[0].ProcessAsType == ModuleFunction.Voltage10Output;
				gain = m_ModuleDescription[0].ProcessAsType == ModuleFunction.Voltage10Output;
				bool dosd = m_ModuleDescription[0].ProcessAsType == ModuleFunction.DigitalInput;
				frm.EnableSubAddress(true);
				frm.FillTexts(this, DeviceType.PbusModule, m_ModuleDescription, variablesNames, variables, write, gain, supportsPwm, dosd, helperEditMethods);
				// Stored addresses change only after OK, and before any variable is updated.
				if (frm.ShowDialog() == DialogResult.OK)
				{
					m_GatewayAddress = (byte)frm.nmModuleAddress.Value;
					m_ModuleAddress = (byte)frm.nmSubAddress.Value;
					for (int i = 0; i < cnt; i++)
					{
						((variables[i].CommunicationParameters as ModbusHWAddress).StationNumber) = m_GatewayAddress;
						// Rebuilds each variable's start address with the same layouts as
						// CreateVariables. The counts differ here: every digital entry gets 16,
						// and every register entry gets channel count minus Function. For example,
						// a two-channel analog module with Function 1 gets a count of 1 rather
						// than the 3 that CreateVariables gives.
						switch (m_ModuleDescription[i].ProcessAsType)
						{
							case ModuleFunction.DigitalInput:
							case ModuleFunction.DigitalOutput:
								(variables[i].CommunicationParameters as ModbusHWAddress).ReadStartingAddress = 1000 + (m_ModuleAddress * 64) + (m_ModuleDescription[i].Function * 16) + (m_ModuleDescription[i].BitPosition);
								(variables[i].CommunicationParameters as ModbusHWAddress).ReadQuantityInputs = 16;
								break;
							case ModuleFunction.Voltage10Input:
							case ModuleFunction.Voltage10Output:
							case ModuleFunction.CurrentInput:
							case ModuleFunction.CurrentOutput:
							case ModuleFunction.Resistance1kInput:
							case ModuleFunction.Resistance100Input:
							case ModuleFunction.Raw:
							case ModuleFunction.RawWrite:
								int fcnt = m_FunctionsCount;
								(variables[i].CommunicationParameters as ModbusHWAddress).ReadStartingAddress = 1000 + (m_ModuleAddress * 4) + m_ModuleDescription[i].Function;
								(variables[i].CommunicationParameters as ModbusHWAddress).ReadQuantityInputs = fcnt - (m_ModuleDescription[i].Function);
								break;
						}
						(variables[i].CommunicationParameters as ModbusHWAddress).WriteStartingAddress = (variables[i].CommunicationParameters as ModbusHWAddress).ReadStartingAddress;
						// Text box i renames variable i, so the form's boxes must stay in
						// channel-table order.
						variables[i].Name = frm.m_tbs[i].Text;
					}
				}
			}
		}

		/// <summary>
		/// Always returns null; modules build their variables through CreateVariables instead.
		/// </summary>
		public CommunicationVariable[] GetVariables()
		{
			return null;
		}

		public bool Obsolete
		{
			get { return false; }
		}

		/// <summary>
		/// Always returns null, so no dynamic sub-tools are offered.
		/// </summary>
		public IDeviceTool[] CreateDynamicTools()
		{
			return null;
		}

		#endregion IDeviceTool Members
	}


	#region Concrete modules implementation

	/// <summary>
	/// Two current inputs on registers Function 0 and 1; the initial module address is 0 until
	/// GetDescription or the editor sets it.
	/// </summary>
	class module_2i420 : PBusModule
	{
		private static readonly Guid MyGuid = new Guid("04F6C53C-ACC0-4269-BE7F-E2D0F9AEE755");
 
        public module_2i420()
            : base("2I420", "2x 4-20 mA input", 0)
        { 
            ModuleStruct[] def = new ModuleStruct[2];
            def[0] = new ModuleStruct(0,ModuleFunction.CurrentInput,0,"I10");
            def[1] = new ModuleStruct(1,ModuleFunction.CurrentInput,0,"I20");
            ConfigureModule(def);
        }

        public override Guid GetToolGuid()
		{
			return MyGuid;
		}
 
		/// <summary>
		/// Returns a freshly configured instance rather than a copy, so addresses, channels and the
		/// associated tool are not carried over.
		/// </summary>
		public override IDeviceTool VirtualClone()
		{
			module_2i420 new_module = new module_2i420();
			return new_module;
		}
	}

    class module_4qd : PBusModule
    {
        private static readonly Guid MyGuid = new Guid("23ED29DD-67FD-4805-AB36-E613011B33C7");

 
        /// <summary>
        /// Two writable coils at bits 2 and 3 of group 0, and two read-only status coils at bits 0
        /// and 1 of group 1 (coil offsets 16 and 17).
        /// </summary>
        public module_4qd() : base("4QD", "2x relay output with status input", 0)
        {
            ModuleStruct[] def = new ModuleStruct[4];
            def[0]= new ModuleStruct(0,ModuleFunction.DigitalOutput,2,"Q1");
            def[1]= new ModuleStruct(0,ModuleFunction.DigitalOutput,3,"Q2");
            def[2]= new ModuleStruct(1,ModuleFunction.DigitalInput,0,"E1");
            def[3]= new ModuleStruct(1,ModuleFunction.DigitalInput,1,"E2");
            ConfigureModule(def);
        }

        public override Guid GetToolGuid()
        {
            return MyGuid;
        }
 
        public override IDeviceTool VirtualClone()
        {
            module_4qd new_module = new module_4qd();
            return new_module;
        }
    }

    class module_2d250 : PBusModule
    {
        private static readonly Guid MyGuid = new Guid("040D7A2B-D210-41E2-98E2-AF99E3FDFDB0");

        public module_2d250()
            : base("2D250", "2x digital input for AC 24-250 V or DV 24-100V", 0)
        {
            ModuleStruct[] def = new ModuleStruct[2];
            def[0] = new ModuleStruct(0, ModuleFunction.DigitalInput, 0, "E1");
            def[1] = new ModuleStruct(0, ModuleFunction.DigitalInput, 1, "E2");
            ConfigureModule(def);
        }
        public override Guid GetToolGuid()
        {
            return MyGuid;
        }
        public override IDeviceTool VirtualClone()
        {
            module_2d250 new_module = new module_2d250();
            return new_module;
        }
    }

    class module_2r1k : PBusModule
    {
        private static readonly Guid MyGuid = new Guid("9c822cf4-9de1-4da7-9ca8-5129355b070c");

        public module_2r1k()
            : base("2R1K", "2x L&G Ni1000 Thermometer", 0)
        {
            ModuleStruct[] def = new ModuleStruct[2];
            def[0] = new ModuleStruct(0, ModuleFunction.Resistance1kInput, 0, "B1");
            def[1] = new ModuleStruct(1, ModuleFunction.Resistance1kInput, 0, "B2");
            ConfigureModule(def);
        }
        public override Guid GetToolGuid()
        {
            return MyGuid;
        }
        public override IDeviceTool VirtualClone()
        {
            module_2r1k new_module = new module_2r1k();
            return new_module;
        }
    }


    class module_2y10 : PBusModule
    {
        private static readonly Guid MyGuid = new Guid("7F40EB47-A6DB-4B9B-A8BB-0DE3298F1DF9");
 
        public module_2y10() : base("2Y10", "2x Output 0-10V", 0)
        {
            ModuleStruct[] def = new ModuleStruct[2];
            def[0] = new ModuleStruct(0,ModuleFunction.Voltage10Output,0,"Y10");
            def[1] = new ModuleStruct(1,ModuleFunction.Voltage10Output,0,"Y20");
            ConfigureModule(def);
        }

        public override Guid GetToolGuid()
        {
            return MyGuid;
        }
 
        public override IDeviceTool VirtualClone()
        {
            module_2y10 new_module = new module_2y10();
            return new_module;
        }
    }




    class module_4r1k : PBusModule
    {
        private static readonly Guid MyGuid = new Guid("f107116d-2f34-4588-a018-4f2b87525ea8");

        public module_4r1k()
            : base("4R1K", "4x L&G Ni1000 Thermometer", 0)
        {
            ModuleStruct[] def = new ModuleStruct[4];
            def[0] = new ModuleStruct(0, ModuleFunction.Resistance1kInput, 0, "B1");
            def[1] = new ModuleStruct(1, ModuleFunction.Resistance1kInput, 0, "B2");
            def[2] = new ModuleStruct(2, ModuleFunction.Resistance1kInput, 0, "B3");
            def[3] = new ModuleStruct(3, ModuleFunction.Resistance1kInput, 0, "B4");
            ConfigureModule(def);
        }
        public override Guid GetToolGuid()
        {
            return MyGuid;
        }
        public override IDeviceTool VirtualClone()
        {
            module_4r1k new_module = new module_4r1k();
            return new_module;
        }
    }


    /// <summary>
    /// Command and Status both use Function 0, so both point at register 1000 + module*4 with count
    /// 4. Command is writable and Status read-only, and both have a 0-second update period.
    /// </summary>
    class module_2y250t : PBusModule
    {
        private static readonly Guid MyGuid = new Guid("C0A13128-6EBF-4D48-8AE4-51E9C475E424");

        public module_2y250t()
            : base("2Y250T", "Three-position valve control", 0)
        {
            ModuleStruct[] def = new ModuleStruct[2];
            def[0] = new ModuleStruct(0, ModuleFunction.RawWrite, 0, "Command");
            def[1] = new ModuleStruct(0, ModuleFunction.Raw, 0, "Status");
            ConfigureModule(def);
        }
        public override Guid GetToolGuid()
        {
            return MyGuid;
        }
 
        public override IDeviceTool VirtualClone()
        {
            module_2y250t new_module = new module_2y250t();
            return new_module;
        }
    }

    class module_2p100 : PBusModule
    {
        private static readonly Guid MyGuid = new Guid("3104ACFF-FE69-4B0E-867A-3AC405D2E440");

        public module_2p100()
            : base("2P100", "2x L&G Pt100 Thermometer", 0)
        {
            ModuleStruct[] def = new ModuleStruct[2];
            def[0] = new ModuleStruct(0, ModuleFunction.Resistance100Input, 0, "B1");
            def[1] = new ModuleStruct(1, ModuleFunction.Resistance100Input, 0, "B2");
            ConfigureModule(def);
        }

        public override Guid GetToolGuid()
        {
            return MyGuid;
        }
 
        public override IDeviceTool VirtualClone()
        {
            module_2p100 new_module = new module_2p100();
            return new_module;
        }
    }

	#endregion Concrete modules implementation

	/// <summary>
	/// One channel of a module: Function selects the register or 16-coil group, BitPosition the
	/// coil within that group, and ProcessAsType picks the address layout, access and scaling.
	/// </summary>
	public class ModuleStruct
	{
		public int Function;
		public ModuleFunction ProcessAsType;
		public int BitPosition;
		public string Description;

		public ModuleStruct(int function, ModuleFunction processAsType, int bitPosition, string description)
		{
			Function = function;
			ProcessAsType = processAsType;
			BitPosition = bitPosition;
			Description = description;
		}

		/// <summary>
		/// Lets list controls show the channel label directly.
		/// </summary>
		public override string ToString()
		{
			return Description;
		}

	}

	class module_4y10s : PBusModule
	{
		private static readonly Guid MyGuid = new Guid("7191d239-8e71-4223-acbb-de5671adb8ed");
 
        public module_4y10s() : base("4Y10S", "4x Output 0-10V", 0)
        {
            ModuleStruct[] def = new ModuleStruct[4];
            def[0] = new ModuleStruct(0,ModuleFunction.Voltage10Output,0,"Y10");
            def[1] = new ModuleStruct(1,ModuleFunction.Voltage10Output,0,"Y20");
            def[2] = new ModuleStruct(2,ModuleFunction.Voltage10Output,0,"Y30");
            def[3] = new ModuleStruct(3,ModuleFunction.Voltage10Output,0,"Y40");
            ConfigureModule(def);
        }

        public override Guid GetToolGuid()
        {
            return MyGuid;
        }
 
        public override IDeviceTool VirtualClone()
        {
            module_4y10s new_module = new module_4y10s();
            return new_module;
        }
    }

	class module_2u10 : PBusModule
	{
		private static readonly Guid MyGuid = new Guid("8c7d1b9a-44b9-4fbf-8979-31ddcda5c5ad");

		public module_2u10()
			: base("2U10", "2x 0-10V input", 0)
		{
			ModuleStruct[] def = new ModuleStruct[2];
			def[0] = new ModuleStruct(0, ModuleFunction.Voltage10Input, 0, "U10");
			def[1] = new ModuleStruct(1, ModuleFunction.Voltage10Input, 0, "U20");
			ConfigureModule(def);
		}

		public override Guid GetToolGuid()
		{
			return MyGuid;
		}

		public override IDeviceTool VirtualClone()
		{
			module_2u10 new_module = new module_2u10();
			return new_module;
		}
	}

	class module_12d20 : PBusModule
	{
		private static readonly Guid MyGuid = new Guid("531bde37-44f4-4bbe-ac37-d9f16b0170f7");

		public module_12d20()
			: base("12D20", "12x Potential free inputs", 0)
		{
			// Twelve read-only coils at bits 0 to 11 of group 0; they share Function 0, so all of
			// them get a 0-second update period.
			ModuleStruct[] def = new ModuleStruct[12];
			def[0] = new ModuleStruct(0, ModuleFunction.DigitalInput, 0, "E1");
			def[1] = new ModuleStruct(0, ModuleFunction.DigitalInput, 1, "E2");
			def[2] = new ModuleStruct(0, ModuleFunction.DigitalInput, 2, "E3");
			def[3] = new ModuleStruct(0, ModuleFunction.DigitalInput, 3, "E4");
			def[4] = new ModuleStruct(0, ModuleFunction.DigitalInput, 4, "E5");
			def[5] = new ModuleStruct(0, ModuleFunction.DigitalInput, 5, "E6");
			def[6] = new ModuleStruct(0, ModuleFunction.DigitalInput, 6, "E7");
			def[7] = new ModuleStruct(0, ModuleFunction.DigitalInput, 7, "E8");
			def[8] = new ModuleStruct(0, ModuleFunction.DigitalInput, 8, "E9");
			def[9] = new ModuleStruct(0, ModuleFunction.DigitalInput, 9, "E10");
			def[10] = new ModuleStruct(0, ModuleFunction.DigitalInput, 10, "E11");
			def[11] = new ModuleStruct(0, ModuleFunction.DigitalInput, 11, "E12");
			ConfigureModule(def);
		}
		public override Guid GetToolGuid()
		{
			return MyGuid;
		}

		public override IDeviceTool VirtualClone()
		{
			module_12d20 new_module = new module_12d20();
			return new_module;
		}
	}

	class module_4qdm2 : PBusModule
	{
		private static readonly Guid MyGuid = new Guid("0AC083AE-DE0B-4A80-929D-A99085D5C6CE");

		/// <summary>
		/// Outputs sit on high bits of group 0, so their coil counts are short. With module 2, Q1
		/// maps to 1000+128+15 = 1143 with count 49. The four status inputs sit in group 1 at bits
		/// 4, 5, 8 and 9.
		/// </summary>
		public module_4qdm2()
			: base("4QD-M2", "Two state relay output with status input and manual control", 0)
		{
			ModuleStruct[] def = new ModuleStruct[6];
			def[0] = new ModuleStruct(0, ModuleFunction.DigitalOutput, 15, "Q1");
			def[1] = new ModuleStruct(0, ModuleFunction.DigitalOutput, 14, "Q2");
			def[2] = new ModuleStruct(1, ModuleFunction.DigitalInput, 4, "E1");
			def[3] = new ModuleStruct(1, ModuleFunction.DigitalInput, 5, "E2");
			def[4] = new ModuleStruct(1, ModuleFunction.DigitalInput, 8, "Q1-Man");
			def[5] = new ModuleStruct(1, ModuleFunction.DigitalInput, 9, "Q2-Man");
			ConfigureModule(def);
		}
		public override Guid GetToolGuid()
		{
			return MyGuid;
		}

		public override IDeviceTool VirtualClone()
		{
			module_4qdm2 new_module = new module_4qdm2();
			return new_module;
		}
	}

	class module_2d20 : PBusModule
	{
		private static readonly Guid MyGuid = new Guid("9526C6EF-462F-49F4-B366-2E9B98320F74");

		public module_2d20()
			: base("2D20", "2x potential-free inputs", 0)
		{
			ModuleStruct[] def = new ModuleStruct[2];
			def[0] = new ModuleStruct(0, ModuleFunction.DigitalInput, 0, "E1");
			def[1] = new ModuleStruct(0, ModuleFunction.DigitalInput, 1, "E2");
			ConfigureModule(def);
		}

		public override Guid GetToolGuid()
		{
			return MyGuid;
		}

		public override IDeviceTool VirtualClone()
		{
			module_2d20 new_module = new module_2d20();
			return new_module;
		}
	}

	class module_2q250 : PBusModule
	{
		private static readonly Guid MyGuid = new Guid("0e54aa64-884d-4d67-a5e8-6d2710a89665");

		public module_2q250()
			: base("2Q250", "2x Relay output", 0)
		{
			// Two writable coils at bits 0 and 1 of group 0; Function 0 gives both a 5-second
			// update period.
			ModuleStruct[] def = new ModuleStruct[2];
			def[0] = new ModuleStruct(0, ModuleFunction.DigitalOutput, 0, "Q1");
			def[1] = new ModuleStruct(0, ModuleFunction.DigitalOutput, 1, "Q2");
			ConfigureModule(def);
		}
		public override Guid GetToolGuid()
		{
			return MyGuid;
		}
 
		public override IDeviceTool VirtualClone()
		{
			module_2q250 new_module = new module_2q250();
			return new_module;
		}
	}

	class module_2y420 : PBusModule
	{
		private static readonly Guid MyGuid = new Guid("49B28176-6F23-42E7-99DB-32619688173F");
 
        public module_2y420() : base("2Y420", "2x 4-20 mA outputs", 0)
        {
            ModuleStruct[] def = new ModuleStruct[2];
            def[0] = new ModuleStruct(0,ModuleFunction.CurrentOutput,0,"Y1");
            def[1] = new ModuleStruct(1,ModuleFunction.CurrentOutput,0,"Y2");
            ConfigureModule(def);
        }

        public override Guid GetToolGuid()
        {
            return MyGuid;
        }
 
        public override IDeviceTool VirtualClone()
        {
            module_2y420 new_module = new module_2y420();
            return new_module;
        }
    }

	class module_4d20 : PBusModule
	{
		private static readonly Guid MyGuid = new Guid("7AE75508-7501-44A6-8CBE-BB0CAFF550A7");

		public module_4d20()
			: base("4D20", "4x potential-free inputs", 0)
		{
			// Four read-only coils at bits 0 to 3 of the module's first 16-coil group.
			ModuleStruct[] def = new ModuleStruct[4];
			def[0] = new ModuleStruct(0, ModuleFunction.DigitalInput, 0, "E1");
			def[1] = new ModuleStruct(0, ModuleFunction.DigitalInput, 1, "E2");
			def[2] = new ModuleStruct(0, ModuleFunction.DigitalInput, 2, "E3");
			def[3] = new ModuleStruct(0, ModuleFunction.DigitalInput, 3, "E4");
			ConfigureModule(def);
		}

		public override Guid GetToolGuid()
		{
			return MyGuid;
		}

		public override IDeviceTool VirtualClone()
		{
			module_4d20 new_module = new module_4d20();
			return new_module;
		}
	}
}
