/*
 * Describes an eight-channel analog input module to the hardware configuration editor as an
 * IDeviceTool. It reports a fixed GUID, name, description and manufacturer, and builds one
 * read-only double variable per channel. CreateVariables hands the static CreateVariable factory,
 * the channel labels and the module address to CommonFunctions.CreateVariables, so each channel
 * becomes a Modbus holding-register read. EditVariables and ReplaceVariables go through the same
 * helper class with the same channel count and access. The instance holds only the module address
 * plus the channel and channel-tool references, and only the address survives VirtualClone.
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
    public class M500 : IDeviceTool
    {
        /// <summary>
        /// Returned by ToolGUID on every instance, so all M500 tools share one identity whatever
        /// their module address.
        /// </summary>
        public static readonly Guid M500ToolGUID = 
            new Guid("C447F01F-A1E7-4f39-9369-3498FF3A7D9C");

        /// <summary>
        /// Only stored and handed back through Channels; it starts null and VirtualClone does not
        /// copy it.
        /// </summary>
        private AlvoTixChannels m_channels = null;
        /// <summary>
        /// Public field that also backs AssociatedChannelTool, so callers can change it without the
        /// property; it starts null and is not copied by VirtualClone.
        /// </summary>
        public IChannelTool m_associated_channel_tool = null;
        /// <summary>
        /// Passed to CommonFunctions.CreateVariables together with the CreateVariable factory,
        /// whose first parameter is the station number.
        /// </summary>
        private byte m_module_address;

        /// <summary>
        /// The parameterless form sets the module address to 0.
        /// </summary>
        public M500()
            : this(0)
        {
        }

        /// <summary>
        /// One label per channel, in channel order. Its eight entries match the count of 8 passed
        /// to CreateVariables and EditVariables, so changing the channel count means changing both.
        /// </summary>
        private string[] m_module_descriptions = new string[] 
                                                     {
                                                         "AI 1", 
                                                         "AI 2", 
                                                         "AI 3",
"AI 4",
"AI 5",
"AI 6",
"AI 7",
"AI 8"};

        public M500(byte module_address)
        {
            m_module_address = module_address;
        }

        #region IHardwareConfigurationTool Members

        public Guid ToolGUID
        {
            get { return M500ToolGUID; }
        }

        public string DeviceDescription
        {
            get { return "8 AI (V, mA)"; }
        }

        public string DeviceName
        {
            get { return "M500"; }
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
        /// Delegates to M200.AcceptsDriver, so this module accepts exactly the drivers that check
        /// accepts.
        /// </summary>
        public bool SupportsDriver(Guid driver_type_guid)
        {
            return M200.AcceptsDriver(driver_type_guid);
        }


        /// <summary>
        /// CommonFunctions builds the replacement list from the existing variables and data_list.
        /// This method then applies update periods of 0 and 10 seconds and ReadOnly access to that
        /// list before returning it. These are the same periods and access that CreateVariable
        /// gives new variables.
        /// </summary>
        public List<CommunicationVariable> ReplaceVariables(
            RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[]
                own_variables,
                        RALROVO.AlvoTix.Engine.Shared.Configuration.CommDataList data_list)
        {
            List<CommunicationVariable> variables =
                CommonFunctions.ReplaceVariables(own_variables, data_list);
            CommonFunctions.SetUpdatePeriodsAndAccess(variables,
                                                                 TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(10),
                                                                 ValueAccess.ReadOnly);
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
        /// Builds the variable for channel input_num, from 0 to 7: a read-only double whose Modbus
        /// read always runs from register 6 + input_num up to register 13. For input_num 0 the
        /// start is 6 and the quantity 8; for input_num 3 the start is 9 and the quantity 5.
        /// </summary>
        internal static CommunicationVariable CreateVariable(byte station_number,
                        int input_num, string variable_name)
        {
            DoubleCommunicationVariable variable =
                new DoubleCommunicationVariable(variable_name,
                                                                "",
                                                                ValueAccess.ReadOnly,
                                                                0,
                                                                Guid.NewGuid());
            ModbusHWAddress mhwa = new ModbusHWAddress();
            mhwa.StationNumber = station_number;
            mhwa.ReadFunctionCode = FunctionCode.ReadHoldingRegisters;
            mhwa.ReadStartingAddress = 6 + input_num;
            mhwa.ReadQuantityInputs = 8 - input_num;
            mhwa.BigEndian = false;

            variable.CommunicationParameters = mhwa;

            // Only the first channel gets a 0-second period; channels 1 to 7 get 10 seconds, the
            // same pair ReplaceVariables applies.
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

        /// <summary>
        /// Creates eight variables through the shared helper, which receives CreateVariable as its
        /// per-channel factory together with the labels and the module address. The four boolean
        /// flags here match those passed in EditVariables.
        /// </summary>
        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            return CommonFunctions.CreateVariables(this, 8,
                                                   new CreateVariableDelegate(
                                                               CreateVariable),
                                                   m_module_descriptions, false, false, true,
                                                   false, m_module_address, helperEditMethods);
        }

        /// <summary>
        /// Uses the same channel count, labels and four flags as CreateVariables. The final
        /// argument is true here, whereas M610 passes false.
        /// </summary>
        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            CommonFunctions.EditVariables(this, variables, 8, m_module_descriptions, false, false, true, false, helperEditMethods, true);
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
            M500 new_tool = new M500(m_module_address);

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
        /// Returns twelve range choices. Entries 0 to 5 pair a display name with a short code and
        /// take the numeric arguments 10 to 15 in order. Entries 6 to 11 repeat those same numbers
        /// in the same order, with an empty code and a user transform label. No entry carries a
        /// transformation object, so, for example, entries 2 and 8 both use 12 and differ only in
        /// text and code.
        /// </summary>
        internal static TransformationNodeWrapper[] GetTransformationWrappers()
        {
            TransformationNodeWrapper[] retval = new TransformationNodeWrapper[12];
            retval[0] = new TransformationNodeWrapper("-10..+10 (-10..+10 V)",
                                                      "V-10..10",
                                                      10,
                                                      null);
            retval[1] = new TransformationNodeWrapper("-5..+5 (-5..+5 V)",
                                                      "V-5..5",
                                                      11,
                                                      null);
            retval[2] = new TransformationNodeWrapper("-1..+1 (-1..+1 V)",
                                                      "V-1..1",
                                                      12,
                                                      null);
            retval[3] = new TransformationNodeWrapper("-0.5..+0.5 (-0.5..+0.5 V)",
                                                      "V-0.5..0.5",
                                                      13,
                                                      null);
            retval[4] = new TransformationNodeWrapper("-0.15..+0.15 (-0.15..+0.15 V)",
                                                      "V-0.15..0.15",
                                                      14,
                                                      null);
            retval[5] = new TransformationNodeWrapper("-20..+20 (-20..+20 mA)",
                                                      "mA-20..20",
                                                      15,
                                                      null);


            retval[6] = new TransformationNodeWrapper("0..65535 user transform (-10..+10 V)",
                                                      "",
                                                      10,
                                                      null);
            retval[7] = new TransformationNodeWrapper("0..65535 user transform (-5..+5 V)",
                                                      "",
                                                      11,
                                                      null);
            retval[8] = new TransformationNodeWrapper("0..65535 user transform (-1..+1 V)",
                                                      "",
                                                      12,
                                                      null);
            retval[9] = new TransformationNodeWrapper("0..65535 user transform (-0.5..+0.5 V)",
                                                      "",
                                                      13,
                                                      null);
            retval[10] = new TransformationNodeWrapper("0..65535 user transform (-0.15..+0.15 V)",
                                                      "",
                                                      14,
                                                      null);
            retval[11] = new TransformationNodeWrapper("0..65535 user transform (-20..+20 mA)",
                                                      "",
                                                      15,
                                                      null);

            return retval;
        }
    }
}
