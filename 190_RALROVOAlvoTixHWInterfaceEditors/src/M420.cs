/*
 * Describes a sixteen-input Modbus device as read-only boolean variables, built and edited through
 * CommonFunctions with the count 16, sixteen labels and the private CreateVariable builder. The
 * module address given to the constructor is passed along when variables are created.
 * ReplaceVariables remaps stored variables and then forces read-only access with its own update
 * periods. Driver support is decided by M200's static AcceptsDriver, and VirtualClone carries over
 * only the module address.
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
    public class M420 : IDeviceTool
    {
        private AlvoTixChannels m_channels;
        /// <summary>
        /// Public field behind AssociatedChannelTool, settable directly as well as through the
        /// property.
        /// </summary>
        public IChannelTool m_associated_channel_tool;
        private byte m_module_address;
        
        /// <summary>
        /// A parameterless instance gets module address 0.
        /// </summary>
        public M420()
            : this(0)
        {
        }
        /// <summary>
        /// Sixteen labels, matching the count 16 passed to CommonFunctions.
        /// </summary>
        private string[] m_module_descriptions = 
                new string[]{"DI 1", "DI 2", "DI 3", "DI 4", "DI 5", "DI 6", "DI 7", "DI 8",
                    "DI 9", "DI 10", "DI 11", "DI 12", "DI 13", "DI 14", "DI 15", "DI 16"};

        public M420(byte module_address)
        {
            this.m_module_address = module_address;
        }
        #region ITool Members

  
        public Guid ToolGUID
        {
            get { return M420ToolGUID; }
        }

        public string DeviceDescription
        {
            get { return "16 DI"; }
        }
        
        public string DeviceName
        {
            get
            {
                return "M420/R420";
            }
        }

        #endregion

        #region IDeviceTool Members

        public static readonly Guid M420ToolGUID = new Guid("DB875C44-6FD9-401c-BF94-34C400FC77C9");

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


        public string DeviceManufacturer
        {
            get { return "Caldelio-Modbus"; }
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
        /// Always null here, and any value assigned to it is ignored.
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
            // Delegates to M200's static AcceptsDriver, so this tool accepts whatever drivers that
            // check accepts.
            return M200.AcceptsDriver(driver_type_guid);
        }

        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, AlvoTix.Engine.Shared.Configuration.CommDataList data_list)
        {
            List<CommunicationVariable> variables = CommonFunctions.ReplaceVariables(own_variables, data_list);
            // Uses periods of 0 s and 10 s with ReadOnly access, the same settings CreateVariable
            // uses.
            CommonFunctions.SetUpdatePeriodsAndAccess(variables, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(10), ValueAccess.ReadOnly);
            return variables;
        }

        public string GetDescription(CommunicationVariable[] variables)
        {
            // The device name follows the common text with no separator.
            return CommonFunctions.GetDescription(variables) + DeviceName ;
        }

        /// <summary>
        /// Builds one input variable. No write function or write address is set, which fits the
        /// ReadOnly access given here.
        /// </summary>
        private CommunicationVariable CreateVariable(byte station_number, int input_num, string variable_name)
        {
            BoolCommunicationVariable variable = new BoolCommunicationVariable(variable_name, "", ValueAccess.ReadOnly, false, Guid.NewGuid());
            ModbusHWAddress modbus_address = new ModbusHWAddress();
            modbus_address.StationNumber = station_number;
            modbus_address.ReadFunctionCode = FunctionCode.ReadDiscreteOutputs;
            // Input n maps to address 64 + n, so input_num 5 starts at 69.
            modbus_address.ReadStartingAddress = 64 + input_num;
            // The read covers this input through the sixteenth: input_num 5 reads 11, input_num 15
            // reads 1 and input_num 0 reads all 16.
            modbus_address.ReadQuantityInputs = (ushort)(16 - input_num);
            modbus_address.BigEndian = false;
            variable.CommunicationParameters = modbus_address;
            // Input 0 gets a zero update period and every other input gets 10 s, the pair
            // ReplaceVariables reapplies.
            if (input_num == 0)
            {
                variable.UpdatePeriod = TimeSpan.FromSeconds(0);
            }
            else
            {
                variable.UpdatePeriod = TimeSpan.FromSeconds(10);
            }
            return variable;
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            // Uses the same 16 count and labels as EditVariables, together with CreateVariable and
            // the module address.
            return CommonFunctions.CreateVariables(this, 16,
                new CreateVariableDelegate(this.CreateVariable)
                , m_module_descriptions, false, false, false, true, m_module_address, helperEditMethods);
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            CommonFunctions.EditVariables(this, variables, 16,
               m_module_descriptions, false, false, false, true, helperEditMethods, true);
        }

        public CommunicationVariable[] GetVariables()
        {
            // Returns null. Variables come from CreateVariables.
            return null;
        }

        /// <summary>
        /// The copy keeps only the module address, so its channels and channel tool start unset.
        /// </summary>
        public IDeviceTool VirtualClone()
        {
            M420 device = new M420(this.m_module_address);
            return device;
        }

        public bool Obsolete
        {
            get { return false; }
        }


        public IDeviceTool[] CreateDynamicTools()
        {
            return null;
        }

        #endregion
    }
}
