/*
 * Describes an eight-channel analog-output module, labelled "8 AO (PWM SSR)", for the Modbus
 * device editor. Each channel becomes a read-write double variable mapped onto holding registers.
 * Building, editing and replacing variables are handed to CommonFunctions, which receives this
 * tool, the channel count 8, the descriptions below and, for creation, the static CreateVariable
 * as the per-channel factory. The module address given at construction is the only state passed on
 * when the tool is cloned.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
	public class M312 : IDeviceTool
	{
		public static readonly Guid M312ToolGUID = new Guid("CC0140A0-B397-4175-978E-BA290B2E3AEB");
		

		private AlvoTixChannels m_channels;
		public IChannelTool m_associated_channel_tool;
		private byte m_module_address;

		public M312() 
			: this(0)
		{
		}

		/// <summary>
		/// Default channel names, one per channel; the array length has to stay at 8 to match the
		/// count passed to CreateVariables and EditVariables.
		/// </summary>
		private string[] m_module_descriptions = new string[]
		{ "AO 1", "AO 2", "AO 3", "AO 4", "AO 5", "AO 6", 
 	"AO 7", "AO 8"  };

		public M312(byte module_address)
		{
			m_module_address = module_address;
		}

		#region IDeviceTool Members

		public Guid ToolGUID
		{
			get { return M312ToolGUID; }
		}

		public string DeviceDescription
		{
			get { return "8 AO (PWM SSR)"; }
		}

		public string DeviceName
		{
			get { return "M312/R312"; }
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
		/// After CommonFunctions rebuilds the variables, their update periods are reset with the
		/// values 0 s and 10 s, and their access is forced to ReadWrite.
		/// </summary>
		public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
		{
			List<CommunicationVariable> vars_replaced = CommonFunctions.ReplaceVariables(own_variables, data_list);
			CommonFunctions.SetUpdatePeriodsAndAccess(vars_replaced, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(10), ValueAccess.ReadWrite); 
			return vars_replaced;			
		}

		public string GetDescription(CommunicationVariable[] variables)
		{
			return CommonFunctions.GetDescription(variables) + DeviceName;
		}


		/// <summary>
		/// Maps channel input_num to holding register 9 + input_num and reads from there to the
		/// last channel's register 16. For example, input_num 2 gives start 11 and quantity 6,
		/// while input_num 7 reads register 16 alone. Writes go to the same start register.
		/// </summary>
		internal static CommunicationVariable CreateVariable(byte station_number, int input_num, string variable_name)
		{
			DoubleCommunicationVariable Var = new DoubleCommunicationVariable(
				variable_name, "",
				ValueAccess.ReadWrite,
				0, Guid.NewGuid());

			ModbusHWAddress address = new ModbusHWAddress();
			address.StationNumber = station_number;
			address.ReadFunctionCode = FunctionCode.ReadHoldingRegisters;
			address.ReadStartingAddress = 9 + input_num;
			address.ReadQuantityInputs = (8 - input_num);
			address.WriteFunctionCode = FunctionCode.WriteMultipleRegisters;
			address.WriteStartingAddress = 9 + input_num;
			address.BigEndian = false;
			Var.CommunicationParameters = address;
			// The first channel is polled every 5 seconds and all the other channels every 20
			// seconds.
			if (input_num == 0)
			{
				Var.UpdatePeriod = TimeSpan.FromSeconds(5);
			}
			else
			{
				Var.UpdatePeriod = TimeSpan.FromSeconds(20);
			}
			return Var;
		}

		public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
		{


			// Passes the static CreateVariable as the factory and m_module_address for the new
			// variables; CommonFunctions decides how the flags are used.
			return CommonFunctions.CreateVariables(this, 8, new CreateVariableDelegate(CreateVariable),
				m_module_descriptions, true, true, true, false, m_module_address, helperEditMethods);


		}

		public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
		{
				// Here all four flags are false, unlike the true, true, true, false passed by
				// CreateVariables.
				CommonFunctions.EditVariables(this, variables, 8, m_module_descriptions, false, false, false, false, helperEditMethods,false);
			return;
		}

		public CommunicationVariable[] GetVariables()
		{
			return null;
		}

		/// <summary>
		/// The clone carries only the module address; Channels and AssociatedChannelTool start out
		/// unset on the copy.
		/// </summary>
		public IDeviceTool VirtualClone()
		{
			M312 tool_virt = new M312(m_module_address);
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

		/// <summary>
		/// Raw values from 0 to 1000 map linearly onto 0 to 100, so 500 gives 50. The extra points
		/// at -100 and 5000 hold the output flat at 0 below zero and at 100 above 1000.
		/// </summary>
		internal static LinearInterpolation CreateAOTransform1000()
		{
			LinearInterpolation trans = new LinearInterpolation();
			trans.AddPoint(new InterpolationPoint(-100, 0));
			trans.AddPoint(new InterpolationPoint(0, 0));
			trans.AddPoint(new InterpolationPoint(1000, 100));
			trans.AddPoint(new InterpolationPoint(5000, 100));
			return trans;
		}
		#endregion
	}
}
