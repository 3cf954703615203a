/*
 * Describes a sixteen-output open-collector Modbus module to the configuration editors, giving
 * each output one writable boolean coil variable. CreateVariables passes CreateVariable and the
 * sixteen labels to CommonFunctions, which calls it back once per output with the module address
 * as the station number. EditVariables and ReplaceVariables go through the same helpers with a
 * count of 16. Unlike its sibling tools, it checks driver support with its own AcceptsDriver.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio {
    using System;
    using System.Collections.Generic;
    using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
    using RALROVO.AlvoTix.Engine.Shared.Configuration;
    public class M320 : IDeviceTool {
        /// <summary>
        /// Accepts only the Modbus update driver; the other Caldelio tools here route their check
        /// through M200.AcceptsDriver.
        /// </summary>
        internal static bool AcceptsDriver(Guid driver_type_guid) {
            return driver_type_guid == ModbusUpdateDriver.DriverGUID;
        }
        public static readonly Guid M320ToolGUID = new Guid("32A9F9E9-BDE4-444e-B4DD-3B4626116BB5");
        AlvoTixChannels m_channels;
        public IChannelTool m_associated_channel_tool;
        /// <summary>
        /// Station number that CreateVariables gives every new variable. It defaults to 0 through
        /// the parameterless constructor.
        /// </summary>
        byte m_module_address;
        public M320() : this(0) { }
        /// <summary>
        /// Sixteen labels in output order, matching the count of 16 passed to CommonFunctions in
        /// CreateVariables and EditVariables.
        /// </summary>
        private string[] m_module_descriptions = new string[] { 
            "DO 1",
            "DO 2",
            "DO 3",
            "DO 4",
            "DO 5",
            "DO 6",
            "DO 7",
            "DO 8",
            "DO 9",
            "DO 10",
            "DO 11",
            "DO 12",
            "DO 13",
            "DO 14",
            "DO 15",
            "DO 16"
        };

        public M320(byte module_address) {
            m_module_address = module_address;
        }
        public Guid ToolGUID { get { return M320ToolGUID; } }
        public string DeviceDescription { get { return "16 DO (Open collector)"; } }
        public string DeviceManufacturer { get { return "Caldelio-Modbus"; } }
        public string DeviceName { get { return "M320/R320"; } }
        public IChannelTool AssociatedChannelTool {
            get { return m_associated_channel_tool; }
            set { m_associated_channel_tool = value; }
        }
        public AlvoTixChannels Channels {
            get { return m_channels; }
            set { m_channels = value; }
        }

        public DriverEditorsManager DriverEditorsManager {
            // Returns null, and the setter ignores its value, so no driver editors manager is ever
            // kept.
            get { return null; }
            set { }
        }

        public ISpecialTool SpecialTool { get { return null; } }
        public bool HoldsVariables { get { return true; } }

        public bool SupportsDriver(Guid driver_type_guid) {
            // Uses this class's own check, so only the Modbus update driver is accepted.
            return AcceptsDriver(driver_type_guid);
        }

        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list) {
            List<CommunicationVariable> list = CommonFunctions.ReplaceVariables(own_variables, data_list);
            // Resets update periods to 5 s and 10 s and access to write-master, the same values
            // CreateVariable uses.
            CommonFunctions.SetUpdatePeriodsAndAccess(list, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10), ValueAccess.WriteMaster);
            return list;
        }

        public string GetDescription(CommunicationVariable[] variables) {
            // The device name is joined directly onto CommonFunctions' text with no separator.
            return CommonFunctions.GetDescription(variables) + DeviceName;
        }

        /// <summary>
        /// relay_num is zero-based. The read spans from this output to the sixteenth: output 0
        /// reads 16 coils from 64, and output 15 reads 1 coil at 79. Writes use the same starting
        /// address.
        /// </summary>
        private CommunicationVariable CreateVariable(byte station_number, int relay_num, string variable_name) {
            BoolCommunicationVariable bool_var = new BoolCommunicationVariable(variable_name, "", ValueAccess.WriteMaster, false, Guid.NewGuid());
            ModbusHWAddress comm_addr = new ModbusHWAddress();
            comm_addr.StationNumber = station_number;
            comm_addr.ReadFunctionCode = FunctionCode.ReadCoils;
            comm_addr.ReadStartingAddress = 64 + relay_num;
            comm_addr.ReadQuantityInputs = 16 - relay_num;
            comm_addr.WriteFunctionCode = FunctionCode.WriteMultipleCoils;
            comm_addr.WriteStartingAddress = 64 + relay_num;
            comm_addr.BigEndian = false;
            bool_var.CommunicationParameters = comm_addr;
            // Output 0 alone is polled every 5 seconds; outputs 1 to 15 use 10 seconds.
            if (relay_num == 0) bool_var.UpdatePeriod = TimeSpan.FromSeconds(5);
            else bool_var.UpdatePeriod = TimeSpan.FromSeconds(10);
            return bool_var;
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods) {
            // Uses m_module_address at the time of the call as the station number for all sixteen
            // variables.
            return CommonFunctions.CreateVariables(this, 16, new CreateVariableDelegate(CreateVariable), m_module_descriptions, true, false, false, false, m_module_address, helperEditMethods);
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods) {
            CommonFunctions.EditVariables(this, variables, 16, m_module_descriptions, true, false, false, false, helperEditMethods, true);
        }

        public CommunicationVariable[] GetVariables() {
            return null;
        }

        public IDeviceTool VirtualClone() {
            // Only the module address is copied; channels and the associated channel tool are left
            // null on the clone.
            M320 clone = new M320(m_module_address);
            return clone;
        }

        public bool Obsolete { get { return false; } }


        public IDeviceTool[] CreateDynamicTools() {
            return null;
        }
    }
}
