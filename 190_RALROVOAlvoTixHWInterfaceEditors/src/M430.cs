/*
 * Describes a thirty-two-input digital Modbus module, giving each input one read-only boolean
 * variable read as a coil. Variables are created through CommonFunctions with CreateVariable as
 * the per-input callback. Editing uses a dedicated form, M430BoxEditorForm, and not the shared
 * editor. That form shows the station number, the thirty-two names and write-limit controls split
 * into two groups of sixteen. Changes reach the variables only when the dialog closes with OK.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio {
    using System;
    using System.Collections.Generic;
    using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
    using RALROVO.AlvoTix.Engine.Shared.Configuration;
    public class M430 : IDeviceTool {
        public static readonly Guid M430ToolGUID = new Guid("440FBE21-4A0E-4e97-B228-D2A69D2F6845");
        AlvoTixChannels m_channels;
        public IChannelTool m_associated_channel_tool;
        /// <summary>
        /// Station number for new variables; it is 0 when built with the parameterless constructor.
        /// </summary>
        byte m_module_address;
        public M430() : this(0) { }
        /// <summary>
        /// Thirty-two labels in input order, matching the count of 32 passed to CreateVariables.
        /// </summary>
        private string[] m_module_descriptions = new string[] {
			"DI 1",
			"DI 2",
			"DI 3",
			"DI 4",
			"DI 5",
			"DI 6",
			"DI 7",
			"DI 8",
			"DI 9",
			"DI 10",
			"DI 11",
			"DI 12",
			"DI 13",
			"DI 14",
			"DI 15",
			"DI 16",
			"DI 17",
			"DI 18",
			"DI 19",
			"DI 20",
			"DI 21",
			"DI 22",
			"DI 23",
			"DI 24",
			"DI 25",
			"DI 26",
			"DI 27",
			"DI 28",
			"DI 29",
			"DI 30",
			"DI 31",
			"DI 32"
		};
        public M430(byte module_address) {
            m_module_address = module_address;
        }
        public Guid ToolGUID { get { return M430ToolGUID; } }
        public string DeviceDescription { get { return "32 DI"; } }
        public string DeviceName { get { return "M430/R430"; } }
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
        /// <summary>
        /// Delegates the driver check to M200.AcceptsDriver.
        /// </summary>
        public bool SupportsDriver(Guid driver_type_guid) {
            return M200.AcceptsDriver(driver_type_guid);
        }
        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list) {
            List<CommunicationVariable> list = CommonFunctions.ReplaceVariables(own_variables, data_list);
            // Resets periods to 0 s for the first variable and 10 s for the rest, and sets
            // read-only access, matching CreateVariable.
            CommonFunctions.SetUpdatePeriodsAndAccess(list, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(10), ValueAccess.ReadOnly);
            return list;
        }
        public string GetDescription(CommunicationVariable[] variables) {
            return CommonFunctions.GetDescription(variables) + DeviceName;
        }
        /// <summary>
        /// input_num is zero-based. Each read runs from this input to the last: input 0 reads 32
        /// coils from 64, and input 31 reads 1 coil at 95. No write function or address is set,
        /// which fits the read-only access.
        /// </summary>
        private CommunicationVariable CreateVariable(byte station_number, int input_num, string variable_name) {
            BoolCommunicationVariable bool_var = new BoolCommunicationVariable(variable_name, "", ValueAccess.ReadOnly, false, Guid.NewGuid());
            ModbusHWAddress comm_addr = new ModbusHWAddress();
            comm_addr.StationNumber = station_number;
            comm_addr.ReadFunctionCode = FunctionCode.ReadCoils;
            comm_addr.ReadStartingAddress = 64 + input_num;
            comm_addr.ReadQuantityInputs = 32 - input_num;
            comm_addr.BigEndian = false;
            bool_var.CommunicationParameters = comm_addr;
            // Input 0 gets an update period of zero; every other input uses 10 seconds.
            if (input_num == 0) bool_var.UpdatePeriod = TimeSpan.FromSeconds(0);
            else bool_var.UpdatePeriod = TimeSpan.FromSeconds(10);
            return bool_var;
        }
        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods) {
            // Builds all 32 variables with m_module_address as their station number.
            return CommonFunctions.CreateVariables(this, 32, new CreateVariableDelegate(CreateVariable), m_module_descriptions, false, false, false, true, m_module_address, helperEditMethods);
        }
        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods) {
            // The using block disposes the form whether or not the dialog is confirmed.
            using (M430BoxEditorForm box_editor = new M430BoxEditorForm(variables, helperEditMethods)) {
                // Takes the station number from the first variable. This needs at least 32
                // variables, each with ModbusHWAddress parameters; otherwise the cast yields null
                // or the indexing fails.
                box_editor.nmModuleAddress.Value = Convert.ToByte((variables[0].CommunicationParameters as ModbusHWAddress).StationNumber);
                for (byte i = 0; i < 32; ++i) {
                    box_editor.m_DITbs[i].Text = variables[i].Name;
                    // Inputs 0..15 map to the first write-limit control at the same slot, and
                    // 16..31 to the second at i - 16. For example, input 20 uses slot 4 of
                    // writeLimitsDI_17_32.
                    if (i < 16) MXIO.SetWriteLimitControls(variables[i], box_editor.writeLimitsDI_1_16, i);
                    else MXIO.SetWriteLimitControls(variables[i], box_editor.writeLimitsDI_17_32, (byte)(i - 16));
                }

                // On any result other than OK, the variables are left untouched.
                if (box_editor.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    byte new_module_address = (byte)box_editor.nmModuleAddress.Value;
                    for (byte i = 0; i < 32; ++i) {
                        (variables[i].CommunicationParameters as ModbusHWAddress).StationNumber = new_module_address;
                        // The single station number entered in the form is written to all 32
                        // variables before names and transformations are applied.
                        variables[i].Name = box_editor.m_DITbs[i].Text;
                        // Uses the same split into two groups of sixteen as when the controls were
                        // loaded, so each variable reads back from the slot it was shown in.
                        if (i < 16) box_editor.writeLimitsDI_1_16.SetupTransformations(this, variables[i], i, false);
                        else box_editor.writeLimitsDI_17_32.SetupTransformations(this, variables[i], (byte)(i - 16), false);
                    }
                }
            }
        }
        public CommunicationVariable[] GetVariables() {
            return null;
        }
        public IDeviceTool VirtualClone() {
            // Copies only the module address; channels and the associated channel tool are not
            // carried over.
            M430 clone = new M430(m_module_address);
            return clone;
        }
        public bool Obsolete { get { return false; } }
        public IDeviceTool[] CreateDynamicTools() {
            return null;
        }
    }
}
