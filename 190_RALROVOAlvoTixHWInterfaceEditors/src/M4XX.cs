/*
 * Describes an eight-channel digital-input module, labelled "8 DI" and named M400, for the Modbus
 * device editor. Each channel becomes a read-only boolean variable read from coils.
 * CreateVariables and EditVariables hand the work to CommonFunctions, and CreateVariables passes
 * this instance's CreateVariable as the per-channel factory. ReplaceVariables forces ReadOnly
 * access on every variable it rebuilds, so the inputs can't be written. VirtualClone copies only
 * the module address.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
	public class M4XX:IDeviceTool
	{


		public static readonly Guid M4XXToolGUID = new Guid("CA1E3030-6C65-4c92-B2C2-1F36D4612A32");


		private AlvoTixChannels m_channels;
		public IChannelTool m_associated_channel_tool;
		private byte m_module_address;

		public M4XX()
			: this(0)
		{
		}

		/// <summary>
		/// Default channel names; the array holds eight entries to match the channel count of 8
		/// passed to CommonFunctions.
		/// </summary>
		private string[] m_module_descriptions = new string[]
		{ "DI 1", "DI 2", "DI 3", "DI 4", "DI 5", "DI 6",
"DI 7", "DI 8"  };
		public M4XX(byte module_address)
		{
			m_module_address = module_address;
		}

		#region IDeviceTool Members

		public Guid ToolGUID
		{
			get { return M4XXToolGUID; }
		}

		public string DeviceDescription
		{
			get { return "8 DI"; }
		}

		public string DeviceName
		{
			get { return "M400"; }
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

		public string DeviceManufacturer
		{
			get { return "Caldelio-Modbus"; }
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

		public bool SupportsDriver(Guid driver_type_guid)
		{
			return M200.AcceptsDriver(driver_type_guid);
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
		/// Rebuilt variables are set to ReadOnly access, matching the read-only variables that
		/// CreateVariable produces.
		/// </summary>
		public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
		{
			List<CommunicationVariable> vars_replaced = CommonFunctions.ReplaceVariables(own_variables,data_list);
			CommonFunctions.SetUpdatePeriodsAndAccess(vars_replaced, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(10), ValueAccess.ReadOnly);
			return vars_replaced;		
			
		}

		public string GetDescription(CommunicationVariable[] variables)
		{
			return CommonFunctions.GetDescription(variables) + DeviceName;
		}


		/// <summary>
		/// Reads coils from 64 + input_num up to coil 71, so input_num 3 starts at coil 67 with
		/// quantity 5. No write function code or write address is set, so only the read side of the
		/// address is filled.
		/// </summary>
		private CommunicationVariable CreateVariable(byte station_number, int input_num, string variable_name)
		{
			BoolCommunicationVariable Var = new BoolCommunicationVariable(
				variable_name, "",
				ValueAccess.ReadOnly,
				false, Guid.NewGuid());

			ModbusHWAddress address = new ModbusHWAddress();
			address.StationNumber = station_number;
			address.ReadFunctionCode = FunctionCode.ReadCoils;
			address.ReadStartingAddress = 64 + input_num;
			address.ReadQuantityInputs = (8 - input_num);
			address.BigEndian = false;
			Var.CommunicationParameters = address;
			// The first channel gets an update period of 0 and the rest 10 seconds, the same pair
			// of values ReplaceVariables applies.
			if (input_num == 0)
			{
				Var.UpdatePeriod = TimeSpan.FromSeconds(0);
			}
			else
			{
				Var.UpdatePeriod = TimeSpan.FromSeconds(10);
			}

			return Var;
		}

		public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
		{


			// The delegate is bound to this instance, because CreateVariable here is an instance
			// method rather than a static one.
			return CommonFunctions.CreateVariables(this, 8, new CreateVariableDelegate(CreateVariable),
				m_module_descriptions, false, false,false, true, m_module_address, helperEditMethods); //no write functions supported
		}

		public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
		{
			CommonFunctions.EditVariables(this, variables, 8, m_module_descriptions, false, false, false, true, helperEditMethods,true);// no write functions 
			return; 
		}

		public CommunicationVariable[] GetVariables()
		{
			return null;
		}

		/// <summary>
		/// Only the module address is copied; the channel set and the associated tool are left
		/// unset.
		/// </summary>
		public IDeviceTool VirtualClone()
		{
			M4XX tool_virt = new M4XX(m_module_address);
			return tool_virt;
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
