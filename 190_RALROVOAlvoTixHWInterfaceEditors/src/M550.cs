/*
 * Describes an eight-input resistance-measuring analog Modbus module, giving each input one
 * read-only double variable read from holding registers. CreateVariables and EditVariables route
 * through CommonFunctions with CreateVariable as the callback and a count of 8.
 * GetTransformationWrappers supplies the single raw-to-resistance transformation entry offered for
 * these inputs. The module address is the only state VirtualClone copies.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio {
    using System;
    using System.Collections.Generic;
    using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
    using RALROVO.AlvoTix.Engine.Shared.Configuration;
    public class M550 : IDeviceTool {
        public static readonly Guid M550ToolGUID = new Guid("764723F6-8ADB-41de-A100-ABD4FB8CD07A");
        AlvoTixChannels m_channels;
        public IChannelTool m_associated_channel_tool;
        /// <summary>
        /// Station number for new variables; it defaults to 0.
        /// </summary>
        byte m_module_address;
        public M550() : this(0) { }
        /// <summary>
        /// Eight labels in input order, matching the count of 8 used below.
        /// </summary>
        private string[] m_module_descriptions = new string[] { 
            "AI 1",
            "AI 2",
            "AI 3",
            "AI 4",
            "AI 5",
            "AI 6",
            "AI 7",
            "AI 8"
        };

        public M550(byte module_address) {
            m_module_address = module_address;
        }

        public Guid ToolGUID { get { return M550ToolGUID; } }

        public string DeviceDescription { get { return "8 AI (Ohm)"; } }

        public string DeviceName { get { return "M550"; } }

        public IChannelTool AssociatedChannelTool {
            get { return m_associated_channel_tool; }
            set { m_associated_channel_tool = value; }
        }
        public string DeviceManufacturer { get { return "Caldelio-Modbus"; } }

        public AlvoTixChannels Channels {
            get { return m_channels; }
            set { m_channels = value; }
        }

        public DriverEditorsManager DriverEditorsManager {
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
            // Resets periods to 0 s for the first input and 10 s for the others, with read-only
            // access, matching CreateVariable.
            CommonFunctions.SetUpdatePeriodsAndAccess(list, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(10), ValueAccess.ReadOnly);
            return list;
        }

        public string GetDescription(CommunicationVariable[] variables) {
            return CommonFunctions.GetDescription(variables) + DeviceName;
        }


        /// <summary>
        /// Static and internal, so other classes can call it without an M550 instance. input_num is
        /// zero-based, and the read spans this input through the eighth: input 0 reads 8 registers
        /// from 6, that is 6..13, and input 7 reads 1 register at 13.
        /// </summary>
        internal static CommunicationVariable CreateVariable(byte station_number, int input_num, string variable_name) {
            DoubleCommunicationVariable integer_var = new DoubleCommunicationVariable(variable_name, "", ValueAccess.ReadOnly, 0, Guid.NewGuid());
            ModbusHWAddress comm_addr = new ModbusHWAddress();
            comm_addr.StationNumber = station_number;
            // Registers are read with the analog holding read function; no write function is set.
            comm_addr.ReadFunctionCode = FunctionCode.ReadAnalogHoldingInputs;
            comm_addr.ReadStartingAddress = 6 + input_num;
            comm_addr.ReadQuantityInputs = 8 - input_num;
            comm_addr.BigEndian = false;
            integer_var.CommunicationParameters = comm_addr;
            // Only input 0 gets a zero update period; inputs 1..7 poll every 10 seconds.
            if (input_num == 0) integer_var.UpdatePeriod = TimeSpan.FromSeconds(0);
            else integer_var.UpdatePeriod = TimeSpan.FromSeconds(10);
            return integer_var;
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods) {
            // Creates eight variables with m_module_address as the station number.
            return CommonFunctions.CreateVariables(this, 8, new CreateVariableDelegate(CreateVariable), m_module_descriptions, false, false, true, false, m_module_address, helperEditMethods);
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods) {
            // Uses the shared editor with the same count and flags as CreateVariables.
            CommonFunctions.EditVariables(this, variables, 8, m_module_descriptions, false, false, true, false, helperEditMethods, true);
        }

        public CommunicationVariable[] GetVariables() {
            return null;
        }

        public IDeviceTool VirtualClone() {
            // Only the module address carries over to the clone.
            M550 clone = new M550(m_module_address);
            return clone;
        }

        public bool Obsolete { get { return false; } }

        public IDeviceTool[] CreateDynamicTools() {
            return null;
        }

        /// <summary>
        /// Returns a one-element array, so exactly one transformation choice is offered.
        /// </summary>
        internal TransformationNodeWrapper[] GetTransformationWrappers() {
            TransformationNodeWrapper[] transformations = new TransformationNodeWrapper[1];
            // The label gives the raw and resistance ranges. The interpolation argument is null,
            // so no LinearInterpolation object is built here.
            transformations[0] = new TransformationNodeWrapper("0..65535 (0..1600 Ohm)", "", 0, (LinearInterpolation)null);
            return transformations;
        }
    }
}
