/*
 * Describes an eight-relay digital output Modbus module to the configuration editors, giving each
 * relay one writable boolean variable addressed as a coil. CreateVariables passes CreateVariable
 * and the relay labels to CommonFunctions, which calls it back once per relay with the module
 * address as the station number. EditVariables and ReplaceVariables also go through
 * CommonFunctions, with the same count of 8. The module address set at construction is the only
 * state VirtualClone carries over.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio {
    using System;
    using System.Collections.Generic;
    using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
    using RALROVO.AlvoTix.Engine.Shared.Configuration;
    public class M210 : IDeviceTool {
        /// <summary>
        /// True only when the driver type GUID equals the Modbus update driver's GUID.
        /// SupportsDriver below delegates to M200.AcceptsDriver instead of calling this.
        /// </summary>
        internal static bool AcceptsDriver(Guid driver_type_guid) {
            return driver_type_guid == ModbusUpdateDriver.DriverGUID;
        }
        public static readonly Guid M210ToolGUID = new Guid("2E2049B5-2091-45a9-81C4-5849C6945EBA");
        AlvoTixChannels m_channels;
        public IChannelTool m_associated_channel_tool;
        /// <summary>
        /// Modbus station number that CreateVariables gives every new variable. The parameterless
        /// constructor leaves it at 0.
        /// </summary>
        byte m_module_address;
        public M210() : this(0) { }
        /// <summary>
        /// One label per relay, in relay order. Its eight entries line up with the count of 8
        /// passed to CommonFunctions below.
        /// </summary>
        private string[] m_module_descriptions = new string[] { 
            "DO 1",
            "DO 2",
            "DO 3",
            "DO 4",
            "DO 5",
            "DO 6",
            "DO 7",
            "DO 8"
        };

        public M210(byte module_address) {
            m_module_address = module_address;
        }
        public Guid ToolGUID { get { return M210ToolGUID; } }
        public string DeviceDescription { get { return "8 DO (Realys)"; } }
        public string DeviceManufacturer { get { return "Caldelio-Modbus"; } }
        public string DeviceName { get { return "M210/R210"; } }
        public IChannelTool AssociatedChannelTool {
            get { return m_associated_channel_tool; }
            set { m_associated_channel_tool = value; }
        }
        public AlvoTixChannels Channels {
            get { return m_channels; }
            set { m_channels = value; }
        }

        public DriverEditorsManager DriverEditorsManager {
            // Always null, and the setter discards any value, so this tool never holds a driver
            // editors manager.
            get { return null; }
            set { }
        }

        public ISpecialTool SpecialTool { get { return null; } }
        public bool HoldsVariables { get { return true; } }

        public bool SupportsDriver(Guid driver_type_guid) {
            return M200.AcceptsDriver(driver_type_guid);
        }

        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list) {
            List<CommunicationVariable> list = CommonFunctions.ReplaceVariables(own_variables, data_list);
            // Reapplies the same 5 s and 10 s periods and write-master access that CreateVariable
            // assigns, so replaced variables carry the same settings as newly created ones.
            CommonFunctions.SetUpdatePeriodsAndAccess(list, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10), ValueAccess.WriteMaster);
            return list;
        }

        public string GetDescription(CommunicationVariable[] variables) {
            // The device name is appended directly to CommonFunctions' text; no separator is added
            // here.
            return CommonFunctions.GetDescription(variables) + DeviceName;
        }

        /// <summary>
        /// relay_num is zero-based. Each read covers this relay through the last one: relay 0 reads
        /// 8 coils from address 64, and relay 3 reads 5 coils from 67, that is 67..71. Writes start
        /// at the same address as the read.
        /// </summary>
        private CommunicationVariable CreateVariable(byte station_number, int relay_num, string variable_name) {
            BoolCommunicationVariable bool_var = new BoolCommunicationVariable(variable_name, "", ValueAccess.WriteMaster, false, Guid.NewGuid());
            ModbusHWAddress comm_addr = new ModbusHWAddress();
            comm_addr.StationNumber = station_number;
            comm_addr.ReadFunctionCode = FunctionCode.ReadCoils;
            comm_addr.ReadStartingAddress = 64 + relay_num;
            comm_addr.ReadQuantityInputs = 8 - relay_num;
            comm_addr.WriteFunctionCode = FunctionCode.WriteMultipleCoils;
            comm_addr.WriteStartingAddress = 64 + relay_num;
            comm_addr.BigEndian = false;
            bool_var.CommunicationParameters = comm_addr;
            // Only relay 0 is polled every 5 seconds; every other relay uses 10 seconds.
            if (relay_num == 0) bool_var.UpdatePeriod = TimeSpan.FromSeconds(5);
            else bool_var.UpdatePeriod = TimeSpan.FromSeconds(10);
            return bool_var;
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods) {
            // The station number comes from m_module_address at the time of the call, not from any
            // existing variables.
            return CommonFunctions.CreateVariables(this, 8, new CreateVariableDelegate(CreateVariable), m_module_descriptions, true, false, false, false, m_module_address, helperEditMethods);
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods) {
            CommonFunctions.EditVariables(this, variables, 8, m_module_descriptions, true, false, false, false, helperEditMethods, true);
        }

        public CommunicationVariable[] GetVariables() {
            return null;
        }

        public IDeviceTool VirtualClone() {
            // Only the module address is copied, so the clone starts with null channels and a null
            // associated channel tool.
            M210 clone = new M210(m_module_address);
            return clone;
        }

        public bool Obsolete { get { return false; } }

        public IDeviceTool[] CreateDynamicTools() {
            return null;
        }
    }
}
