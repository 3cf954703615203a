/*
 * Describes a four-input Caldelio Modbus module with read-only analogue voltage inputs. It
 * produces four double variables that read input registers starting at 6 plus the input index.
 * Creating, editing, describing and rebinding its variables are all delegated to CommonFunctions,
 * with analogue transformation shown and K/Q scaling applied on edit. Both CreateVariable and
 * ReplaceVariables give the first variable a 0-second update period and the other variables 10
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.AlvoTix.HW.Interface.Editors.Caldelio;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
    public class M504 : IDeviceTool
    {
        /// <summary>
        /// Fixed identifier returned by ToolGUID.
        /// </summary>
        public static readonly Guid M504ToolGUID = new Guid("4E673838-A7D9-474c-A004-0801C361A01E");
        private AlvoTixChannels m_channels;

        public IChannelTool m_associated_channel_tool = null;

        /// <summary>
        /// Station number given to every newly created variable. The parameterless constructor sets
        /// it to 0.
        /// </summary>
        private byte m_module_address = 0;
        public M504()
            : this(0)
        { }
        /// <summary>
        /// Provides one description per input. Its length of 4 must match the count of 4 passed to
        /// CreateVariables and EditVariables.
        /// </summary>
        private string[] m_module_descriptions = { "AI 1", "AI 2", "AI 3", "AI 4" };
        public M504(byte module_address)
        {
            m_module_address = module_address;
        }
        #region IDeviceTool Members

        public Guid ToolGUID
        {
            get
            {
                return M504ToolGUID;
            }
        }

        public string DeviceDescription
        {
            get
            {
                return "4 AI (V)";
            }
        }

        public string DeviceName
        {
            get
            {
                return "M504";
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

        public string DeviceManufacturer
        {
            get
            {
                return "Caldelio-Modbus";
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

        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriverEditorsManager DriverEditorsManager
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

	    public bool SupportsDriver(Guid driver_type_guid)
        {
            // Driver support is decided entirely by M200's rule.
            return M200.AcceptsDriver(driver_type_guid);
        }

        public List<CommunicationVariable> ReplaceVariables(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] own_variables, CommDataList data_list)
        {
            List<CommunicationVariable> result = CommonFunctions.ReplaceVariables(own_variables, data_list);
            // Applies the same timing as CreateVariable: 0 seconds for the first result and 10
            // seconds for the rest, with every variable read-only.
            CommonFunctions.SetUpdatePeriodsAndAccess(result, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(10), ValueAccess.ReadOnly);
            return result;
        }

        public string GetDescription(CommunicationVariable[] variables)
        {
            return CommonFunctions.GetDescription(variables) + DeviceName;
        }

        /// <summary>
        /// Builds one read-only double variable for input_num from 0 to 3. For example, input 0
        /// reads 4 registers starting at address 6, and input 3 reads 1 register starting at
        /// address 9.
        /// </summary>
        internal static CommunicationVariable CreateVariable(byte station_number, int input_num, string variable_name)
        {
            CommunicationVariable result;

            result = new DoubleCommunicationVariable(variable_name, "", ValueAccess.ReadOnly, 0, Guid.NewGuid());
            result.CommunicationParameters = new ModbusHWAddress()
            {
                StationNumber = station_number,
                ReadFunctionCode = FunctionCode.ReadInputRegisters,
                ReadStartingAddress = (ushort)(6 + input_num),
                ReadQuantityInputs = (ushort)(4 - input_num),
                BigEndian = false
            };


            if (input_num == 0)
            {
                result.UpdatePeriod = TimeSpan.FromSeconds(0);
            }
            else
            {
                result.UpdatePeriod = TimeSpan.FromSeconds(10);
            }
            return result;
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            // Passes a count of 4 with analogue transformation shown and no write limitations,
            // hysteresis or digital transformation.
            return CommonFunctions.CreateVariables(this, 4, CreateVariable, m_module_descriptions, false, false, true, false, m_module_address, helperEditMethods);
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            // applyKq is true, so confirming the dialog can also rewrite the K/Q scaling.
            CommonFunctions.EditVariables(this, variables, 4, m_module_descriptions, false, false, true, false, helperEditMethods, true);
        }

        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        #endregion


        #region ICloneable Members

        /// <summary>
        /// Copies only the module address. The channels and the associated channel tool are not
        /// carried over to the clone.
        /// </summary>
        public IDeviceTool VirtualClone()
        {
            M504 result = new M504(m_module_address);
            return result;
        }

        #endregion


        #region IDeviceTool Members


        public bool Obsolete
        {
            get { return false; }
        }

        #endregion

        #region IDeviceTool Members


        public IDeviceTool[] CreateDynamicTools()
        {
            return null;
        }

        #endregion

    }; // class M504
} // namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
