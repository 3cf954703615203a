/*
 * Presents the R220 Modbus relay module, with twelve digital outputs, to the editor framework and
 * builds its communication variables. The identity properties return fixed text, and
 * SupportsDriver accepts only the Modbus update driver. CreateVariables and EditVariables pass the
 * twelve output labels, the module address and CreateVariable to CommonFunctions. CommonFunctions
 * calls CreateVariable to build boolean variables mapped onto Modbus coils. ReplaceVariables has
 * CommonFunctions rebuild variables from a data list, then resets their update periods and access.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
    /// <summary>
    /// Implements dedicated graphic editor for R220
    /// </summary>
    public class R220 : IDeviceTool
    {
        private AlvoTixChannels m_channels;
        public IChannelTool m_associated_channel_tool;
        /// <summary>
        /// Modbus station number used for every variable this tool creates; set only through the
        /// constructor.
        /// </summary>
        private byte m_module_address;

        public static readonly Guid R220ToolGUID = new Guid("7399B8D9-B6A0-18BD-4AB5-6078249983F2");

        /// <summary>
        /// Only the Modbus update driver is accepted, so this tool is never offered for other
        /// drivers.
        /// </summary>
        internal static bool AcceptsDriver(Guid driver_type_guid)
        {
            return driver_type_guid == ModbusUpdateDriver.DriverGUID;
        }

        /// <summary>
        /// Chains to the address constructor, so a tool built without arguments targets station 0.
        /// </summary>
        public R220()
            : this(0)
        {


        }

        /// <summary>
        /// One label per relay output; its length matches the count of 12 passed to
        /// CommonFunctions.
        /// </summary>
        string[] m_module_descriptions = new string[] { "DO 1", "DO 2", "DO 3", "DO 4", "DO 5", "DO 6", "DO 7", "DO 8", "DO 9", "DO 10", "DO 11", "DO 12" };

        public R220(byte module_address)
        {
            m_module_address = module_address;
        }
        #region ISFHControlConfigurationDevice Members
        public Guid ToolGUID
        {
            get
            {
                return R220ToolGUID;
            }
        }

        public string DeviceDescription
        {
            get
            {
                return "12 DO (Realys)";
            }
        }

        public string DeviceManufacturer
        {
            get
            {
                return "Caldelio-Modbus";
            }
        }

        public string DeviceName
        {
            get
            {
                return "R220";
            }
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


        #endregion

        #region IControlConfigDevice Members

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
            get
            {
                return null;
            }
        }

        public bool HoldsVariables
        {
            get { return true; }
        }

        public bool SupportsDriver(Guid driver_type_guid)
        {
            return AcceptsDriver(driver_type_guid);
        }

        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables,
            CommDataList data_list)
        {
            List<CommunicationVariable> result = CommonFunctions.ReplaceVariables(own_variables, data_list);
            // Existing variables get the same 5 s and 10 s update periods and full access as
            // freshly created ones.
            CommonFunctions.SetUpdatePeriodsAndAccess(result, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10), ValueAccess.Full);

            return result;
        }

        public string GetDescription(CommunicationVariable[] variables)
        {
            // Appends the fixed device name to the shared description, so the text always ends in
            // "R220".
            return CommonFunctions.GetDescription(variables) + DeviceName;
        }

        /// <summary>
        /// Matches CreateVariableDelegate, so CommonFunctions can call it for each relay with the
        /// module address as station_number.
        /// </summary>
        private CommunicationVariable CreateVariable(byte station_number, int relay_num, string variable_name)
        {
            BoolCommunicationVariable var = new BoolCommunicationVariable(variable_name, "", ValueAccess.Full, false, Guid.NewGuid());

            ModbusHWAddress modbus_address = new ModbusHWAddress();

            modbus_address.StationNumber = station_number;

            modbus_address.ReadFunctionCode = RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.FunctionCode.ReadCoils;
            // Relay coils start at Modbus address 64: relay 0 reads from 64 and relay 3 from 67.
            modbus_address.ReadStartingAddress = 64 + relay_num;
            // Reads from this relay through the last one: relay 0 reads 12 coils (64 to 75), and
            // relay 3 reads 9 (67 to 75).
            modbus_address.ReadQuantityInputs = 12 - relay_num;

            modbus_address.WriteFunctionCode = RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.FunctionCode.WriteMultipleCoils;
            // Writes start at the same coil that the read uses for this relay.
            modbus_address.WriteStartingAddress = 64 + relay_num;

            modbus_address.BigEndian = false;

            var.CommunicationParameters = modbus_address;

            // Relay 0, which reads all twelve coils, polls every 5 seconds. The others poll every
            // 10 seconds.
            if (relay_num == 0)
                var.UpdatePeriod = TimeSpan.FromSeconds(5);
            else
                var.UpdatePeriod = TimeSpan.FromSeconds(10);

            return var;
        }



        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            return CommonFunctions.CreateVariables(this, 12, CreateVariable, m_module_descriptions, true, false, false, false,
                m_module_address, helperEditMethods);



        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            CommonFunctions.EditVariables(this, variables, 12, m_module_descriptions, true, false, false, false, helperEditMethods,true);
        }

        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        /// <summary>
        /// The clone keeps only the module address; channels and the associated channel tool start
        /// unset.
        /// </summary>
        public IDeviceTool VirtualClone()
        {
            R220 result = new R220(this.m_module_address);
            return result;
        }

        public bool Obsolete
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region IContainerDevice Members

        public IDeviceTool[] CreateDynamicTools()
        {
            return null;
        }
        #endregion

    }
}
