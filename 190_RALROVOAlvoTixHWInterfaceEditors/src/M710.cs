/*
 * Describes a Modbus counter module with seven values, each read as an unsigned 32-bit number from
 * holding registers. CreateVariables and EditVariables pass the count 7, the seven labels and the
 * module address to CommonFunctions. CreateVariables also passes CreateVariable as the callback
 * that builds one variable per input index. ReplaceVariables passes replaced variables through
 * CommonFunctions and then sets their access and update periods. Cloning keeps only the module
 * address.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using RALROVO.AlvoTix.HW.Interface;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.AlvoTix.Engine.Shared.Configuration;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
	public class M710 : IDeviceTool
	{
        public static readonly Guid M710ToolGUID = new Guid("B9BECFE8-BEA8-4fca-8FCE-40F90EAE4409");

		AlvoTixChannels m_channels = null;
		public IChannelTool m_associated_channel_tool;
		/// <summary>
		/// Module address passed to CommonFunctions.CreateVariables and copied by VirtualClone; the
		/// parameterless constructor leaves it at 0.
		/// </summary>
		byte m_module_address;

		public M710() : this(0)
		{

		}

        /// <summary>
        /// One label per value, in input-index order; the count of seven must match the 7 passed to
        /// CreateVariables and EditVariables.
        /// </summary>
        string[] m_module_descriptions =
			{	
				"CNT 1",
				"CNT 2",
				"Pulses in period",
				"Last period pulses",
				"Period duration",
				"CNT 3",
				"CNT 4"
			};

        public M710(byte module_address)
		{
			m_module_address = module_address;
		}

		#region IDeviceTool Members

		public Guid ToolGUID
		{
			get { return M710ToolGUID; }
		}

		public string DeviceDescription
		{
			get { return "4 Analog counters"; }
		}

		public string DeviceName
		{
			get { return "M710/R710"; }
		}

		public IChannelTool AssociatedChannelTool
		{
			get { return m_associated_channel_tool ; }
			set { m_associated_channel_tool = value; }
		}

		public String DeviceManufacturer
		{
            get { return "Caldelio-Modbus"; }
		}

		public AlvoTixChannels Channels
		{
			get{ return m_channels; }
			set{ m_channels = value; }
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
			get { return null; }
		}

		public bool HoldsVariables
		{
			get { return true; }
		}

		public bool SupportsDriver(Guid driver_type_guid)
		{
			return M200.AcceptsDriver(driver_type_guid);
		}

		public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
		{
            List<CommunicationVariable> result =
				CommonFunctions.ReplaceVariables(own_variables, data_list);
			// Every replaced variable is reset to server-read access, with the same 0 and 10
			// second periods that CreateVariable uses.
			CommonFunctions.SetUpdatePeriodsAndAccess(result,
				TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(10), ValueAccess.ServerRead);
			return result;
		}

		public string GetDescription(CommunicationVariable[] variables)
		{
			return CommonFunctions.GetDescription(variables) + DeviceName;
		}

		/// <summary>
		/// Builds one read-only double variable for input_num, expected in 0..6. It reads holding
		/// registers as unsigned 32-bit values and writes back with write-multiple-registers at the
		/// same address. For example, input_num 3 gives start 0x04 + 6 = 0x0A and read quantity 7 -
		/// 3 = 4.
		/// </summary>
		CommunicationVariable CreateVariable(byte station_number, int input_num, string variable_name)
			{
                CommunicationVariable var = new DoubleCommunicationVariable(variable_name, "",
				ValueAccess.ServerRead, 0, Guid.NewGuid());

                ModbusHWAddress mh_addr = new ModbusHWAddress();
				mh_addr.StationNumber = station_number;

				mh_addr.ReadFunctionCode = FunctionCode.READ_HOLDING_REGISTERS;
				// The stride of 2 gives each 32-bit value two 16-bit registers, so input 0 starts
				// at 0x04 and input 6 at 0x10.
				mh_addr.ReadStartingAddress = (UInt16)(0x04 + 2 * input_num);
				mh_addr.ReadQuantityInputs = (UInt16)(7 - input_num);
				mh_addr.AnalogType = AnalogType.UNSIGNED_32_Direct;

				mh_addr.WriteFunctionCode = FunctionCode.WRITE_MULTIPLE_REGISTERS;
				mh_addr.WriteStartingAddress = (UInt16)(0x04 + 2 * input_num);

				var.CommunicationParameters = mh_addr;

				// Only the first value gets a zero update period; every later one gets 10 seconds.
				if (input_num == 0)
					var.UpdatePeriod = TimeSpan.FromSeconds(0);
				else
					var.UpdatePeriod = TimeSpan.FromSeconds(10);

				return var;
			}
		
		public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
		{
			return CommonFunctions.CreateVariables(this, 7,
				new CreateVariableDelegate(CreateVariable),m_module_descriptions, false, false, true, false, m_module_address, helperEditMethods);
		}

		public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
		{
			CommonFunctions.EditVariables(this,
				variables, 7,
				m_module_descriptions, false, false, true, false, helperEditMethods, true);
		}

		#endregion

		#region IDeviceTool Members


		public CommunicationVariable[] GetVariables()
		{
			return null;
		}
		#endregion

        #region IDeviceTool Members


        /// <summary>
        /// Only the module address is copied; channels and the associated channel tool start unset
        /// on the clone.
        /// </summary>
        public IDeviceTool VirtualClone()
        {
            M710 clone = new M710((byte)m_module_address);
            return clone;
        }

        #endregion

        #region IDeviceTool Members

        public bool Obsolete { get { return false; } }
        public IDeviceTool[] CreateDynamicTools()
        {
            return null;
        } 

        #endregion

        /// <summary>
        /// The single wrapper's range text spans the full unsigned 32-bit range, which matches the
        /// UNSIGNED_32_Direct type set in CreateVariable.
        /// </summary>
        internal TransformationNodeWrapper[] GetTransformationWrappers()
        {
            TransformationNodeWrapper[] array = new TransformationNodeWrapper[1];
            array[0] = new TransformationNodeWrapper("0..4294967295", "",
                0, null);
            return array;
        }
	}
}
