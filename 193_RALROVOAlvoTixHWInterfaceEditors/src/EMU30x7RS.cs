/*
 * Describes one three-phase meter model for the EMU update driver and accepts no other driver.
 * CreateVariables builds a fixed set of 41 read-only double variables, each carrying an
 * EMUHWAddress with a station number, a variable ID and a variable order. EditVariables hands that
 * same array to a dialog, which writes the user's changes back into it. GetDescription reads the
 * station number back from the first variable. The framework assigns Channels and
 * AssociatedChannelTool after construction, and this class only stores them. GetVariables and
 * ReplaceVariables both return null.
 */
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
    public class EMU30x7RS : IDeviceTool
    {
        #region Device specific variables
		/// <summary>
		/// Fixed identity returned by ToolGUID, so every instance and every clone reports the same
		/// value.
		/// </summary>
		public static readonly Guid EMU30x7RSToolGUID = new Guid("6E47CA15-ABA9-49d2-8FF5-0864EE7C211B");
        AlvoTixChannels m_channels;
        // The associated channel tool is provided by the framework as a method to gain access 
        // to components of the channel that this device is attached to.
        public IChannelTool m_associated_channel_tool = null;

        /// <summary>
        /// Set only by the constructors, where the default is "001", and read only by VirtualClone;
        /// CreateEMUVariable does not use it and writes its own literal station number.
        /// </summary>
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
        /// The default "001" is the same station number that CreateEMUVariable hard-codes into
        /// every address.
        /// </summary>
        public EMU30x7RS() : this("001") { }
        public EMU30x7RS(string module_address)
        {
            m_module_address = module_address;
        }
        #endregion //Init device

        #region IDeviceTool Members
        public Guid ToolGUID
        {
            get { return EMU30x7RSToolGUID; }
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
            get { return "EMU 30.x7RS"; }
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
            // The getter always returns null and the setter discards its value, so nothing
            // assigned here is kept.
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
            // Delegates to the static AcceptsDriver so that the initialization-time check and the
            // instance check cannot disagree.
            return AcceptsDriver(driver_type_guid);
        }

        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            // A non HW Device should return null in this method!
            return null;
        }
      
        /// <summary>
        /// With variables from CreateVariables, the first address holds station "001", which gives
        /// "[001] EMU 30.x7RS".
        /// </summary>
        public string GetDescription(CommunicationVariable[] variables)
        {
            // An empty array (IndexOutOfRangeException), a null array, or a first variable whose
            // parameters are not an EMUHWAddress (the as-cast yields null, then
            // NullReferenceException) all land in the catch and produce "?".
            try
            {
                EMUHWAddress address = (variables[0].CommunicationParameters as EMUHWAddress);
                return string.Format("[{0}] {1}", address.StationNumber, this.DeviceName);
            }
            catch { return "?"; }
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            // The array length must equal the highest index used plus one (here indices 0 to 40).
            // Adding an entry without enlarging the array throws IndexOutOfRangeException.
            CommunicationVariable[] variables = new CommunicationVariable[41];
            
            // This is the only call that passes true, so L1 voltage gets a zero update period and
            // every other variable gets two minutes.
            variables[0] = CreateEMUVariable("L1 Voltage", "V", "5.0.L1", 1, true);
            variables[1] = CreateEMUVariable("L2 Voltage", "V", "5.0.L2", 1, false);
            variables[2] = CreateEMUVariable("L3 Voltage", "V", "5.0.L3", 1, false);
            variables[3] = CreateEMUVariable("Mains frequency", "Hz", "5.3", 1, false);
            variables[4] = CreateEMUVariable("L1-L2 Voltage", "V", "5.0.L1_L2", 1, false);
            variables[5] = CreateEMUVariable("L2-L3 Voltage", "V", "5.0.L2_L3", 1, false);
            variables[6] = CreateEMUVariable("L1-L3 Voltage", "V", "5.0.L1_L3", 1, false);
            // The tariff 1 power and its time share the ID "0.4.1" and differ only by
            // VariableOrder, 2 here and 1 on the next line; tariff 2 repeats the pattern with
            // "0.4.2".
            variables[7] = CreateEMUVariable("Active power tarif 1", "kW", "0.4.1", 2, false);
            variables[8] = CreateEMUVariable("Active power tarif 1 time", "min", "0.4.1", 1, false);
            variables[9] = CreateEMUVariable("Active power tarif 2", "kW", "0.4.2", 2, false);
            variables[10] = CreateEMUVariable("Active power tarif 2 time", "min", "0.4.2", 1, false);
            variables[11] = CreateEMUVariable("Active power total", "kW", "0.4.t", 1, false);
            variables[12] = CreateEMUVariable("L1 Active power", "kW", "0.4.L1", 1, false);
            variables[13] = CreateEMUVariable("L2 Active power", "kW", "0.4.L2", 1, false);
            variables[14] = CreateEMUVariable("L3 Active power", "kW", "0.4.L3", 1, false);
            variables[15] = CreateEMUVariable("Total current", "A", "5.1.t", 1, false);
            variables[16] = CreateEMUVariable("L1 Current", "A", "5.1.L1", 1, false);
            variables[17] = CreateEMUVariable("L2 Current", "A", "5.1.L2", 1, false);
            variables[18] = CreateEMUVariable("L3 Current", "A", "5.1.L3", 1, false);
            variables[19] = CreateEMUVariable("Max. active power tarif 1", "kW", "0.6.1", 1, false);
            variables[20] = CreateEMUVariable("Max. active power tarif 2", "kW", "0.6.2", 1, false);
            variables[21] = CreateEMUVariable("Total active consumption", "kWh", "0.8.t", 1, false);
            variables[22] = CreateEMUVariable("Active consumption tarif 1", "kWh", "0.8.1", 1, false);
            variables[23] = CreateEMUVariable("Active consumption tarif 2", "kWh", "0.8.2", 1, false);
            variables[24] = CreateEMUVariable("Reactive power total", "kVAR", "2.4.t", 1, false);
            variables[25] = CreateEMUVariable("L1 Reactive power", "kVAR", "2.4.L1", 1, false);
            variables[26] = CreateEMUVariable("L2 Reactive power", "kVAR", "2.4.L2", 1, false);
            variables[27] = CreateEMUVariable("L3 Reactive power", "kVAR", "2.4.L3", 1, false);
            variables[28] = CreateEMUVariable("Total reactive consumption", "kVARh", "2.8.t", 1, false);
            variables[29] = CreateEMUVariable("Reactive consumption tarif 1", "kVARh", "2.8.1", 1, false);
            variables[30] = CreateEMUVariable("Reactive consumption tarif 2", "kVARh", "2.8.2", 1, false);
            variables[31] = CreateEMUVariable("Apparent power total", "kVA", "3.4.t", 1, false);
            variables[32] = CreateEMUVariable("L1 Apparent power", "kVA", "3.4.L1", 1, false);
            variables[33] = CreateEMUVariable("L2 Apparent power", "kVA", "3.4.L2", 1, false);
            variables[34] = CreateEMUVariable("L3 Apparent power", "kVA", "3.4.L3", 1, false);
            variables[35] = CreateEMUVariable("Total apparent consumption", "kVAh", "3.8.t", 1, false);
            variables[36] = CreateEMUVariable("Apparent consumption tarif 1", "kVAh", "3.8.1", 1, false);
            variables[37] = CreateEMUVariable("Apparent consumption tarif 2", "kVAh", "3.8.2", 1, false);
            variables[38] = CreateEMUVariable("Phase shift L1", "cos", "5.2.L1", 1, false);
            variables[39] = CreateEMUVariable("Phase shift L2", "cos", "5.2.L2", 1, false);
            variables[40] = CreateEMUVariable("Phase shift L3", "cos", "5.2.L3", 1, false);
            return variables;
        }

        /// <summary>
        /// Each call creates a new Guid, so calling CreateVariables twice yields distinct variables
        /// even when their addresses are identical.
        /// </summary>
        private CommunicationVariable CreateEMUVariable(string name, string unit, string variable_address, byte order, bool firstUpdate)
        {
            DoubleCommunicationVariable variable = new DoubleCommunicationVariable(name, unit, ValueAccess.Read, 0, Guid.NewGuid());

            EMUHWAddress hw_address = new EMUHWAddress();
            // This literal is used instead of m_module_address, so every created variable carries
            // station "001" whatever address the tool was built with.
            hw_address.StationNumber = "001";
            hw_address.VariableID = variable_address;            
            hw_address.VariableOrder = order;
            variable.CommunicationParameters = hw_address;
            // TimeSpan(hours, minutes, seconds) makes the period zero when firstUpdate is true and
            // two minutes when it is false.
            TimeSpan period = (firstUpdate) ? new System.TimeSpan(0, 0, 0) : new System.TimeSpan(0, 2, 0);
            variable.UpdatePeriod = period;

            return variable;
        }
        
        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            // The using block disposes the form whether the dialog ends with OK or with anything
            // else.
            using (EMU30x7RSForm form = new EMU30x7RSForm(variables))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // The edits are written into the caller's array only when the dialog returns
                    // OK.
                    form.GetControls(variables);
                }
            }
        }

        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        /// <summary>
        /// Only the module address is carried over; Channels and AssociatedChannelTool start unset
        /// on the clone, so the framework has to assign them again.
        /// </summary>
        public IDeviceTool VirtualClone()
        {
            EMU30x7RS clone = new EMU30x7RS(m_module_address);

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
