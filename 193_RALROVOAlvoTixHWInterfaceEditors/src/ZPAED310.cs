using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.HW.Interface;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.IEC62056;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.AlvoTix.HW.Interface.Editors.IEC62056
{
    /// <summary>
    /// Device tool for the ED 310 meter. It only accepts the EMU update driver and builds a fixed
    /// list of 16 read-only double variables, all addressed to station "001".
    /// </summary>
    public class ZPAED310 : IDeviceTool
    {
        #region Device specific variables
		public static readonly Guid ZPAED310ToolGUID = new Guid("DC4AC4C1-5754-4f5A-A83F-0D0DD42F4AEA");
        AlvoTixChannels m_channels;
        // The associated channel tool is provided by the framework as a method to gain access 
        // to components of the channel that this device is attached to.
        public IChannelTool m_associated_channel_tool = null;

        private string m_module_address;
        #endregion //Device specific variables

        #region  Init device
        // The following method is internal and static, this way no other dll can use 
        // it. Every device that is made should have a method like this so that during
        // initialization we can check if this device supports the given driver guid.
        internal static bool AcceptsDriver(Guid driver_type_guid)
        {
            // This method returns a boolean variable which tells us if the driver selected should be allowed on this device 
            return (EMUUpdateDriver.DriverGUID == driver_type_guid);
        }

        /// <summary>
        /// The parameterless constructor uses module address "001", the same station number that
        /// CreateEMUVariable writes into every variable.
        /// </summary>
        public ZPAED310() : this("001") { }
        public ZPAED310(string module_address)
        {
            m_module_address = module_address;
        }
        #endregion //Init device

        #region IDeviceTool Members
        public Guid ToolGUID
        {
            get { return ZPAED310ToolGUID; }
        }

        public string DeviceDescription
        {
            get { return "3 phase electrometer"; }
        }

        public string DeviceManufacturer
        {
            get { return "ZPA"; }
        }

        public string DeviceName
        {
            get { return "ED 310"; }
        }

        public IChannelTool AssociatedChannelTool
        {
            get { return m_associated_channel_tool; }
            set { m_associated_channel_tool = value; }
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
            // The return value determins if the device configuration editor should allow
            // editing of communication variables or if the framework should even show the 
            // variables controls.
            //
            // Normal HW devices should return true here.
            // Normal virtual devices (that communicate with a physical device through for
            // example a modem) can also return true, because they are in fact communicating
            // through the net, unless they poll (holds a variable list) a real device.
            get { return true; }
        }

        public bool SupportsDriver(Guid driver_type_guid)
        {
            return AcceptsDriver(driver_type_guid);
        }

        /// <summary>
        /// This returns null, so the framework's variable list is never replaced by this device.
        /// </summary>
        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            // A non HW Device should return null in this method!
            return null;
        }

        /// <summary>
        /// The station number is read from the first variable only. An empty or null array, a null
        /// first entry, or parameters that are not an EMUHWAddress all end in the catch and give
        /// "?".
        /// </summary>
        public string GetDescription(CommunicationVariable[] variables)
        {
            try
            {
                EMUHWAddress address = (variables[0].CommunicationParameters as EMUHWAddress);
                return string.Format("[{0}] {1}", address.StationNumber, this.DeviceName);
            }
            catch { return "?"; }
        }

        /// <summary>
        /// Every variable reads once at order 1. Only index 0 gets a zero update period, so if the
        /// list is reordered, the variable at index 0 should still be the one passed true.
        /// </summary>
        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            CommunicationVariable[] variables = new CommunicationVariable[16];

            // The third argument is the meter's register identifier and is passed through
            // unchanged as VariableID. These strings follow the meter's own register layout and
            // are kept as they are.
            variables[0] = CreateEMUVariable("L1 Voltage", "V", "32.7", 1, true);
            variables[1] = CreateEMUVariable("L2 Voltage", "V", "52.7", 1, false);
            variables[2] = CreateEMUVariable("L3 Voltage", "V", "72.7", 1, false);
            variables[3] = CreateEMUVariable("L1 Active power", "kW", "1.6.1", 1, false);
            variables[4] = CreateEMUVariable("L2 Active power", "kW", "1.6.2", 1, false);
            variables[5] = CreateEMUVariable("L3 Active power", "kW", "1.6.3", 1, false);
            variables[6] = CreateEMUVariable("Total current", "A", "91.7", 1, false);
            variables[7] = CreateEMUVariable("L1 Current", "A", "31.7", 1, false);
            variables[8] = CreateEMUVariable("L2 Current", "A", "51.7", 1, false);
            variables[9] = CreateEMUVariable("L3 Current", "A", "71.7", 1, false);
            variables[10] = CreateEMUVariable("Total consumption", "kWh", "1.8.1", 1, false);
            variables[11] = CreateEMUVariable("Phase shift L1", "cos", "33.7", 1, false);
            variables[12] = CreateEMUVariable("Phase shift L2", "cos", "53.7", 1, false);
            variables[13] = CreateEMUVariable("Phase shift L3", "cos", "73.7", 1, false);
            variables[14] = CreateEMUVariable("Total consumption (supply)", "kWh", "2.8.1", 1, false);
            // The unit "kWh" is passed with a power-total identifier, and the list order above
            // sets each variable's index.
            variables[15] = CreateEMUVariable("Active power total", "kWh", "1.7.0", 1, false);
            return variables;
        }

        /// <summary>
        /// A firstUpdate value of true gives a zero update period. Any other variable polls every 2
        /// minutes, so new TimeSpan(0, 2, 0) is 120 seconds.
        /// </summary>
        private CommunicationVariable CreateEMUVariable(string name, string unit, string variable_address, byte order, bool firstUpdate)
        {
            DoubleCommunicationVariable variable = new DoubleCommunicationVariable(name, unit, ValueAccess.Read, 0, Guid.NewGuid());

            EMUHWAddress hw_address = new EMUHWAddress();
            hw_address.StationNumber = "001";
            hw_address.VariableID = variable_address;
            hw_address.VariableOrder = order;
            // AddressPosition is set only for this meter type. The EMU30x7RS variant leaves it at
            // its default.
            hw_address.AddressPosition = true;

            variable.CommunicationParameters = hw_address;
            TimeSpan period = (firstUpdate) ? new System.TimeSpan(0, 0, 0) : new System.TimeSpan(0, 2, 0);
            variable.UpdatePeriod = period;

            return variable;
        }

        /// <summary>
        /// Values are copied back into the variables only when the dialog returns OK. If the dialog
        /// is cancelled, the array stays unchanged.
        /// </summary>
        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            using (ZPAED310Form form = new ZPAED310Form(variables))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    form.GetControls(variables);
                }
            }
        }

        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        /// <summary>
        /// The clone carries only the module address. The channels and the associated channel tool
        /// are not copied and must be assigned again.
        /// </summary>
        public IDeviceTool VirtualClone()
        {
            ZPAED310 clone = new ZPAED310(m_module_address);
            return clone;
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
            return null; // No dynamic devices
        }
        #endregion //IDeviceTool Members
    }
}
