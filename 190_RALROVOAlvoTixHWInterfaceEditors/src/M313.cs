/*
 * Describes an eight-output Modbus analog output module as a device tool, building one double
 * variable per output and handing creation, editing and replacement to shared CommonFunctions
 * helpers. CreateVariables feeds the module address, the eight output labels and CreateVariable
 * into the shared builder, and CreateVariable turns an output index into Modbus register
 * addresses. Replaced variables then get their update periods and access overwritten.
 * CreateAOTransform1000 supplies a clamped linear scaling for analog outputs.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
    using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;


    public class M313 : IDeviceTool
    {
        /// <summary>
        /// Fixed identity returned by ToolGUID for every instance, whatever its module address.
        /// </summary>
        public static readonly Guid M313ToolGUID = new Guid("57D25DCC-F49D-429B-4638-36B82990778F");

        AlvoTixChannels m_channels;
        public IChannelTool m_associated_channel_tool = null;

        /// <summary>
        /// Handed to the shared variable builder in CreateVariables and carried over by
        /// VirtualClone.
        /// </summary>
        byte m_module_address;

        /// <summary>
        /// Default construction uses module address 0.
        /// </summary>
        public M313() : this(0)
        { }

        /// <summary>
        /// Eight labels, matching the count of 8 passed to CreateVariables and EditVariables.
        /// </summary>
        string[] m_module_descriptions = new string[]
            {"AO 1","AO 2","AO 3","AO 4","AO 5","AO 6","AO 7","AO 8"};

        public M313(byte module_address)
        {
            m_module_address = module_address;
        }

        public Guid ToolGUID
        {
            get { return M313ToolGUID; }
        }

        public string DeviceDescription
        {
            get { return "8 AO (PWM SSR)"; }
        }

        public string DeviceName
        {
            get { return "M313/R313"; }
        }

        public IChannelTool AssociatedChannelTool
        {
            get { return m_associated_channel_tool; }
            set { m_associated_channel_tool = value; }
        }

        public string DeviceManufacturer
        {
            get { return "Caldelio-Modbus"; }
        }
    
        public AlvoTixChannels Channels
        {
            get { return m_channels; }
            set { m_channels = value; }
        }

        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriverEditorsManager DriverEditorsManager
        {
            get { return null; }
            set { }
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
        /// Gets whether the device tool supports the given driver type
        /// </summary>
        /// <param name="driver_type_guid">Driver type GID to query support of</param>
        /// <returns>true if the driver type is supported, false if not</returns>
        public bool SupportsDriver(Guid driver_type_guid)
        {
            // Driver acceptance is delegated to M200's static check, so this tool accepts exactly
            // the drivers that check accepts.
            return M200.AcceptsDriver(driver_type_guid);
        }

        public List<CommunicationVariable> ReplaceVariables(
            CommunicationVariable[] own_variables, CommDataList data_list)
        {
            List<CommunicationVariable> variables = CommonFunctions.ReplaceVariables(own_variables, data_list);
            // Replaced variables get fixed update periods of 0 and 10 seconds and the ReadWrite
            // access of newly created variables, whose periods are 5 or 20 seconds.
            CommonFunctions.SetUpdatePeriodsAndAccess(variables, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(10), ValueAccess.ReadWrite);
            return variables;
        }

        public string GetDescription(CommunicationVariable[] variables)
        {
          // The device name is appended straight after the common description, with no separator.
          return CommonFunctions.GetDescription(variables) + DeviceName;
        }

        internal static CommunicationVariable CreateVariable(byte station_number, int input_num, string variable_name)
        {
            DoubleCommunicationVariable result = new DoubleCommunicationVariable(
                variable_name, "", ValueAccess.ReadWrite, 0, Guid.NewGuid());

            // Registers start at 9 plus the output index, and a read runs from there through the
            // last of the eight outputs. For example, input_num 0 reads registers 9 to 16
            // (quantity 8), while input_num 7 reads only register 16 (quantity 1). Writes start at
            // the same register as the read.
            ModbusHWAddress an_address = new ModbusHWAddress();
            an_address.StationNumber = station_number;
            an_address.ReadFunctionCode = FunctionCode.ReadHoldingRegisters;
            an_address.ReadStartingAddress = 9 + input_num;
            an_address.ReadQuantityInputs = 8 - input_num;
            an_address.WriteFunctionCode = FunctionCode.PresetMultipleRegisters;
            an_address.WriteStartingAddress = 9 + input_num;
            an_address.BigEndian = false;
            result.CommunicationParameters = an_address;

            // The first output is polled more often than the other seven.
            if (input_num == 0)
            {
                result.UpdatePeriod = TimeSpan.FromSeconds(5);
            }
            else
            {
                result.UpdatePeriod = TimeSpan.FromSeconds(20);
            }

            return result;
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {            
            // Eight outputs are built through the CreateVariable delegate, together with the
            // labels and the module address.
            return CommonFunctions.CreateVariables(this, 8, new CreateVariableDelegate(CreateVariable),
                m_module_descriptions, true, true, true, false, m_module_address, helperEditMethods);
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            CommonFunctions.EditVariables(this, variables, 8, m_module_descriptions,
                    false, false, false, false, helperEditMethods, false);
        }

        public CommunicationVariable[] GetVariables()
        {
            return null; 
        }

        /// <summary>
        /// Gets a copy of the tool
        /// </summary>
        public IDeviceTool VirtualClone()
        {
            // Only the module address is copied, so Channels and AssociatedChannelTool start as
            // null in the clone.
            M313 result = new M313(m_module_address);
            return result;
        }


        public bool Obsolete
        {
            get
            {
                return false;
            }
        }


        public IDeviceTool[] CreateDynamicTools()
        {
            return null;
        }

        /// <summary>
        /// The points map raw values to percent. Values from -100 to 0 give 0, values from 0 to
        /// 1000 scale linearly to 0 to 100, and values from 1000 to 5000 stay at 100. For example,
        /// raw 500 lies halfway between (0,0) and (1000,100) and gives 50.
        /// </summary>
        internal static LinearInterpolation CreateAOTransform1000()
        {
            LinearInterpolation result = new LinearInterpolation();
            result.AddPoint(new InterpolationPoint(-100, 0));
            result.AddPoint(new InterpolationPoint(0, 0));
            result.AddPoint(new InterpolationPoint(1000, 100));
            result.AddPoint(new InterpolationPoint(5000, 100));
            return result;
        }

    }


}
