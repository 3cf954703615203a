/*
 * Describes a four-channel current-output module, labelled "4 AO (mA)", for the Modbus device
 * editor. Each channel becomes a read-write double variable on holding registers starting at
 * register 6. Creation, editing and replacement go through CommonFunctions, with the static
 * CreateVariable as the per-channel factory. The class also builds a fixed set of three named
 * transformations: two fixed interpolation curves over the raw range 0 to 16383, and one entry
 * that carries no curve. VirtualClone copies only the module address.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.AlvoTix.Engine.Shared.Configuration;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
	public class M620 : IDeviceTool
	{
		public static readonly Guid M620ToolGUID = new Guid("F9BBC817-104A-4311-8329-285E5680C791");


		private AlvoTixChannels m_channels;
		public IChannelTool m_associated_channel_tool;
		private byte m_module_address;

		public M620()
			: this(0)
		{
		}

		/// <summary>
		/// Four default channel names, matching the count of 4 passed to CreateVariables and
		/// EditVariables.
		/// </summary>
		private string[] m_module_descriptions = new string[]
		{ "AO 1", "AO 2", "AO 3", "AO 4" };

		public M620(byte module_address)
		{
			m_module_address = module_address;
		}

		#region IDeviceTool Members

		public Guid ToolGUID
		{
			get { return M620ToolGUID; }
		}

		public string DeviceDescription
		{
			get { return "4 AO (mA)"; }
		}

		public string DeviceName
		{
			get { return "M620"; }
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
		/// Rebuilt variables get update periods of 0 s and 10 s and ReadWrite access.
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
		/// Maps channel input_num to holding register 6 + input_num and reads through register 9.
		/// Channel 0 reads four registers (6 to 9), while channel 3 reads register 9 alone. Writes
		/// start at the same register as reads.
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
			address.ReadStartingAddress = 6 + input_num;
			address.ReadQuantityInputs = (4 - input_num);
			address.WriteFunctionCode = FunctionCode.WriteMultipleRegisters;
			address.WriteStartingAddress = 6 + input_num;
			address.BigEndian = false;
			Var.CommunicationParameters = address;
			// The first channel gets an update period of 0 and the rest 10 seconds.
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


			// The flags true, true, true, false are passed here; EditVariables passes the same
			// four values.
			return CommonFunctions.CreateVariables(this, 4, new CreateVariableDelegate(CreateVariable),
				m_module_descriptions, true, true, true, false, m_module_address, helperEditMethods);


		}

		public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
		{
			CommonFunctions.EditVariables(this, variables, 4, m_module_descriptions, true, true, true, false, helperEditMethods, false);
			return;
		}

		public CommunicationVariable[] GetVariables()
		{
			return null;
		}

		public IDeviceTool VirtualClone()
		{
			M620 tool_virt = new M620(m_module_address);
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
		/// Raw values from 0 to 16383 map linearly onto 4 to 20 mA, so 8191.5 gives 12. The outer
		/// points hold the output at 4 from -100 up to 0, and at 20 from 16383 up to 20000.
		/// </summary>
		internal static LinearInterpolation CreateCurrentTransform420()
		{
			LinearInterpolation trans = new LinearInterpolation();
			trans.AddPoint(new InterpolationPoint(-100, 4));
			trans.AddPoint(new InterpolationPoint(0, 4));
			trans.AddPoint(new InterpolationPoint(16383, 20));
			trans.AddPoint(new InterpolationPoint(20000, 20));
			return trans;
		}
		/// <summary>
		/// The same raw span, 0 to 16383, maps onto 0 to 100, so 8191.5 gives 50. The output stays
		/// flat at 0 and at 100 beyond the ends of the span.
		/// </summary>
		internal static LinearInterpolation CreateCurrentTransform100()
		{
			LinearInterpolation trans = new LinearInterpolation();
			trans.AddPoint(new InterpolationPoint(-100, 0));
			trans.AddPoint(new InterpolationPoint(0, 0));
			trans.AddPoint(new InterpolationPoint(16383, 100));
			trans.AddPoint(new InterpolationPoint(20000, 100));
			return trans;


		}
		/// <summary>
		/// Returns three entries, each with a UI name, an XML name, the interpolation type and a
		/// curve. Only the first two carry a curve and an XML name; both come from the static
		/// builders above.
		/// </summary>
		internal TransformationNodeWrapper[] GetTransformationWrappers()
		{
			TransformationNodeWrapper[] result = new TransformationNodeWrapper[3];
			result[0] =
						new TransformationNodeWrapper(
							"4..20 mA", //ui name
							"AMP420_TRANS", //xml name
							(int)BasicTransformationTypes.LinearInterpolation, //interpolation
							CreateCurrentTransform420()); //hard-coded transformation
			result[1] =
						new TransformationNodeWrapper(
							"0..100 (4..20 mA)", //ui name
							"AMP100_TRANS", //xml name
							(int)BasicTransformationTypes.LinearInterpolation, //interpolation
							CreateCurrentTransform100()); //hard-coded transformation
			// This entry has an empty XML name and a null transformation, even though its type is
			// still LinearInterpolation.
			result[2] =
						new TransformationNodeWrapper(
							"0..16383 (4..20 mA)", //ui name
							"", //xml name
							(int)BasicTransformationTypes.LinearInterpolation, //interpolation
							null); //hard-coded transformation;
			return result;
		}
		#endregion
	}
}
