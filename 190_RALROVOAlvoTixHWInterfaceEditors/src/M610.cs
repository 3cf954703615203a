/*
 * Describes an eight-channel analog output module to the configuration editor as an IDeviceTool,
 * following the same pattern as M500 but building read-write double variables. CreateVariables
 * passes the static CreateVariable factory, the labels and the module address to
 * CommonFunctions.CreateVariables. Each resulting variable both reads and writes holding registers
 * at its channel's offset. ReplaceVariables and EditVariables use the same helper class, and
 * VirtualClone keeps only the module address. GetTransformationWrappers offers three 0..10 V
 * scalings, two of them backed by transforms from MCIOBoxEditorForm.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
    public class M610 : IDeviceTool
    {
        public static readonly Guid M610ToolGUID =
            new Guid("E18CC50C-4938-40f6-BC0F-0E26235BB5FC");

        /// <summary>
        /// Only stored and handed back through Channels; it starts null and VirtualClone does not
        /// copy it.
        /// </summary>
        private AlvoTixChannels m_channels = null;
        /// <summary>
        /// Public field that also backs AssociatedChannelTool; it starts null and is not copied by
        /// VirtualClone.
        /// </summary>
        public IChannelTool m_associated_channel_tool = null;
        /// <summary>
        /// Passed to CommonFunctions.CreateVariables next to the CreateVariable factory, whose
        /// first parameter is the station number.
        /// </summary>
        private byte m_module_address;

        public M610()
            : this(0)
        {
        }

        /// <summary>
        /// Eight labels in channel order, matching the count of 8 given to CreateVariables and
        /// EditVariables.
        /// </summary>
        private string[] m_module_descriptions = new string[] 
        {
            "AO 1", 
            "AO 2", 
            "AO 3",
            "AO 4",
            "AO 5",
            "AO 6",
            "AO 7",
            "AO 8"
        };

        public M610(byte module_address)
        {
            m_module_address = module_address;
        }

        #region IHardwareConfigurationTool Members

        public Guid ToolGUID
        {
            get { return M610ToolGUID; }
        }

        public string DeviceDescription
        {
            get { return "8 AO (V)"; }
        }

        public string DeviceName
        {
            get { return "M610/R610"; }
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
                m_channels = value;
            }
        }

        /// <summary>
        /// Returns driver editors manager for a module configurator.
        /// Returns null if the module does not need to use
        /// a driver.
        /// </summary>
        public DriverEditorsManager DriverEditorsManager
        {
            get
            {
                return null;
            }
            // Assigned values are discarded, so the getter keeps returning null.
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
            get
            {
                return true;
            }
        }

        #endregion



        #region IDeviceTool Members

        /// <summary>
        /// Delegates to M200.AcceptsDriver, giving the same driver set as M500.
        /// </summary>
        public bool SupportsDriver(Guid driver_type_guid)
        {
            return M200.AcceptsDriver(driver_type_guid);
        }


        /// <summary>
        /// This overwrites the update periods and access that CreateVariable set. Replaced
        /// variables end up ReadWrite, matching how this output module's channels are created.
        /// </summary>
        public List<CommunicationVariable> ReplaceVariables(
            RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[]
                own_variables,
                        RALROVO.AlvoTix.Engine.Shared.Configuration.CommDataList data_list)
        {
            // Passes periods of 0 and 10 seconds, which differ from the 5 and 20 seconds
            // CreateVariable assigns.
            List<CommunicationVariable> variables =
                CommonFunctions.ReplaceVariables(own_variables, data_list);
            CommonFunctions.SetUpdatePeriodsAndAccess(variables,
                                                                 TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(10),
                                                                 ValueAccess.ReadWrite);
            return variables;
        }


        public string GetDescription(
            RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[]
                variables)
        {
            // Appends DeviceName directly to the helper's text, with no separator.
            return CommonFunctions.GetDescription(variables) + DeviceName;
        }


        /// <summary>
        /// Builds channel input_num's variable with one Modbus address for both directions. Reads
        /// start at 6 + input_num and cover 8 - input_num registers, and writes start at the same
        /// register. For input_num 7 that gives read start 13, quantity 1 and write start 13.
        /// </summary>
        internal static CommunicationVariable CreateVariable(byte station_number,
                        int input_num, string variable_name)
        {
            DoubleCommunicationVariable variable =
                new DoubleCommunicationVariable(variable_name,
                                                                "",
                                                                ValueAccess.ReadWrite,
                                                                0,
                                                                Guid.NewGuid());
            ModbusHWAddress mhwa = new ModbusHWAddress();
            mhwa.StationNumber = station_number;
            mhwa.ReadFunctionCode = FunctionCode.ReadHoldingRegisters;
            mhwa.ReadStartingAddress = 6 + input_num;
            mhwa.ReadQuantityInputs = 8 - input_num;
            mhwa.WriteFunctionCode = FunctionCode.WriteMultipleRegisters;
            mhwa.WriteStartingAddress = 6 + input_num;
            mhwa.BigEndian = false;

            variable.CommunicationParameters = mhwa;

            // Channel 0 gets a 5-second period and channels 1 to 7 get 20 seconds.
            if (input_num == 0)
            {
                variable.UpdatePeriod = TimeSpan.FromSeconds(5);
            }
            else
            {
                variable.UpdatePeriod = TimeSpan.FromSeconds(20);
            }

            return variable;
        }

        /// <summary>
        /// The first two flags are true here, where M500 passes false; the count, labels and module
        /// address are passed the same way.
        /// </summary>
        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            return CommonFunctions.CreateVariables(this, 8,
                                                   new CreateVariableDelegate(
                                                               CreateVariable),
                                                   m_module_descriptions, true, true, true,
                                                   false, m_module_address, helperEditMethods);
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            // The final argument is false here, where M500 passes true; the other flags match
            // CreateVariables.
            CommonFunctions.EditVariables(this, variables, 8, m_module_descriptions, true, true, true, false, helperEditMethods, false);
        }

        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        /// <summary>
        /// Copies only the module address, so Channels and AssociatedChannelTool start null on the
        /// clone.
        /// </summary>
        public IDeviceTool VirtualClone()
        {
            M610 new_tool = new M610(m_module_address);

            return new_tool;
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

        /// <summary>
        /// An instance method, unlike M500's static version. All three entries share the numeric
        /// argument 2. The first two attach transforms built by MCIOBoxEditorForm, while the user
        /// transform entry has an empty code and no transform object.
        /// </summary>
        internal TransformationNodeWrapper[] GetTransformationWrappers()
        {
            TransformationNodeWrapper[] retval = new TransformationNodeWrapper[3];
            retval[0] = new TransformationNodeWrapper("0..10 V",
                                                      "VOLT10_TRANS",
                                                      2,
                                                      MCIOBoxEditorForm.CreateAOVoltageTransform10());
            retval[1] = new TransformationNodeWrapper("0..100 (0..10 V)",
                                                      "VOLT100_TRANS",
                                                      2,
                                                      MCIOBoxEditorForm.CreateAOVoltageTransform100());
            retval[2] = new TransformationNodeWrapper("0..4095 user transform (0..10 V)",
                                                      "",
                                                      2,
                                                      null);
            return retval;
        }
    }
}
