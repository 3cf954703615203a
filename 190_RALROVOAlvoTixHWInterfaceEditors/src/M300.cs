/*
 * Describes an eight-output Modbus device to the editor framework, with fixed identity strings, a
 * tool GUID and one boolean read/write variable per output. CreateVariables and EditVariables hand
 * the count 8, the eight labels and the private CreateVariable builder to CommonFunctions, along
 * with the module address given to the constructor. ReplaceVariables remaps stored variables
 * through CommonFunctions and then resets their update periods and access. Channels and
 * AssociatedChannelTool are plain settable state, and VirtualClone copies only the module address,
 * so a clone starts with neither of them set.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.AlvoTix.Engine.Shared.Configuration;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
    public class M300 : IDeviceTool
    {
        private AlvoTixChannels m_channels;
        /// <summary>
        /// Public field that backs AssociatedChannelTool, so it can also be set directly without
        /// going through the property.
        /// </summary>
        public IChannelTool m_associated_channel_tool;
        private byte m_module_address;
        /// <summary>
        /// True only for the Modbus update driver's GUID. It is static, so it can be called without
        /// an instance, and SupportsDriver simply forwards to it.
        /// </summary>
        internal static bool AcceptsDriver(Guid driver_type_guid)
        {
            return (driver_type_guid == ModbusUpdateDriver.DriverGUID );
        }
        /// <summary>
        /// A parameterless instance gets module address 0.
        /// </summary>
        public M300()
            : this(0)
        {
        }
        /// <summary>
        /// Eight labels, matching the count 8 that CreateVariables and EditVariables pass to
        /// CommonFunctions.
        /// </summary>
        private string[] m_module_descriptions = 
                new string[]{"DO 1", "DO 2", "DO 3", "DO 4",
                             "DO 5", "DO 6", "DO 7", "DO 8"};

        public M300(byte module_address)
        {
            this.m_module_address = module_address;
        }
        #region ITool Members

  
        public Guid ToolGUID
        {
            get { return M300ToolGUID; }
        }

        public string DeviceDescription
        {
            get { return "8 DO (Open collector)"; }
        }

        public string DeviceManufacturer
        {
            get { return "Caldelio-Modbus"; }
        }

        public string DeviceName
        {
            get
            {
                return "M300";
            }
        }

        #endregion

        #region IDeviceTool Members
        /// <summary>
        /// Static, so the identity can be read without an instance. ToolGUID returns this same
        /// value.
        /// </summary>
        public static readonly Guid M300ToolGUID = new Guid("77F2847A-D938-4f64-889C-F6739B371557");
        
        public IChannelTool AssociatedChannelTool
        {
            get
            {
                return m_associated_channel_tool;
            }
            set
            {
                this.m_associated_channel_tool = value;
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
                this.m_channels = value;
            }
        }

        /// <summary>
        /// This device has no driver editors manager: the getter yields null and the setter
        /// discards its value.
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

        public bool SupportsDriver(System.Guid driver_type_guid)
        {
            return AcceptsDriver(driver_type_guid);
        }

        /// <summary>
        /// After CommonFunctions rebuilds the list from own_variables and data_list, it applies
        /// periods of 5 s and 10 s with ReadWrite access. These are the same two periods that
        /// CreateVariable gives output 0 and the other outputs.
        /// </summary>
        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, AlvoTix.Engine.Shared.Configuration.CommDataList data_list)
        {
            List<CommunicationVariable> variables = CommonFunctions.ReplaceVariables(own_variables, data_list); 
            CommonFunctions.SetUpdatePeriodsAndAccess(variables, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10), ValueAccess.ReadWrite );
            return variables;
        }

        public string GetDescription(CommunicationVariable[] variables)
        {
            // The device name is appended directly to the common text, with no separator.
            return CommonFunctions.GetDescription(variables) + DeviceName;
        }

        /// <summary>
        /// Builds one output variable. station_number becomes the Modbus station, and relay_num
        /// selects the output counted from 0.
        /// </summary>
        private CommunicationVariable CreateVariable(byte station_number, int relay_num, string variable_name)
        {
            BoolCommunicationVariable variable = new BoolCommunicationVariable(variable_name, "", ValueAccess.ReadWrite, false, Guid.NewGuid());
            ModbusHWAddress modbus_address = new ModbusHWAddress();
            modbus_address.StationNumber = station_number;
            modbus_address.ReadFunctionCode = FunctionCode.ReadDiscreteOutputs;
            // Output n maps to coil 64 + n, so relay_num 3 reads from coil 67.
            modbus_address.ReadStartingAddress = 64 + relay_num;
            // The read spans from this output to the last of the eight. relay_num 3 reads 8 - 3 =
            // 5 coils, and relay_num 0 reads all 8.
            modbus_address.ReadQuantityInputs = (ushort)(8 - relay_num);
            modbus_address.WriteFunctionCode = FunctionCode.WriteMultipleCoils;
            // Writes target the same coil the read starts at, so reading and writing stay aligned
            // per output.
            modbus_address.WriteStartingAddress = 64 + relay_num ;
            modbus_address.BigEndian = false;
            variable.CommunicationParameters = modbus_address;
            // Output 0 is polled every 5 s and every other output every 10 s, the same pair
            // ReplaceVariables reapplies.
            if (relay_num == 0 )
            {
                variable.UpdatePeriod = TimeSpan.FromSeconds(5);
            }
            else
            {
                variable.UpdatePeriod = TimeSpan.FromSeconds(10);
            }
            return variable;
        }
    
        /// <summary>
        /// The builder passed here is CreateVariable, and m_module_address is handed over with it.
        /// </summary>
        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            return CommonFunctions.CreateVariables(this, 8,
                new CreateVariableDelegate(this.CreateVariable)
                , m_module_descriptions, true, false, false, false, m_module_address, helperEditMethods);
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            CommonFunctions.EditVariables(this, variables, 8,
                m_module_descriptions, true, false, false, false, helperEditMethods, true);
        }

        /// <summary>
        /// Returns null. The variables are produced by CreateVariables instead.
        /// </summary>
        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        /// <summary>
        /// Only the module address carries over. Channels and the associated channel tool stay null
        /// on the copy.
        /// </summary>
        public IDeviceTool VirtualClone() 
        {
            M300 device = new M300(this.m_module_address);
            return device;            
        }

        public bool Obsolete
        {
            get { return false; }
        }


        /// <summary>
        /// Returns null, so this tool offers no dynamic sub-tools.
        /// </summary>
        public IDeviceTool[] CreateDynamicTools()
        {
            return null;
        }

        #endregion
    }
}
