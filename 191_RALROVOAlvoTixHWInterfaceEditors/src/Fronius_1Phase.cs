/*
 * Describes a single-phase solar inverter to the hardware editor: it reports fixed names, accepts
 * only the matching driver, and creates and edits that device's variables. CreateVariables and
 * GetDescription delegate to FroniusCommon. EditVariables opens a modal form that writes user
 * changes back into the given variables and into the stored device type. The bus address is fixed
 * at construction and copied by VirtualClone.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Fronius
{
    public class Fronius_1Phase : IDeviceTool
    {
        #region Constants
        /// <summary>
        /// Returned as ToolGUID to identify this tool type.
        /// </summary>
        public static readonly Guid Fronius_1PhaseGUID =
            new Guid("32f1923f-06cd-4d5f-a491-eac0b6612659");
        #endregion

        #region Fields
        private AlvoTixChannels m_channels;

        public IChannelTool m_associated_channel_tool;

        private byte m_Address;

        private FroniusDeviceType m_DeviceType;

        #endregion

        internal static bool AcceptsDriver(Guid driver_type_guid)
        {
            // True only for the driver's own GUID; SupportsDriver forwards here.
            return (driver_type_guid == FroniusDriver.DriverGUID);
        }

        public Fronius_1Phase()
            : this((byte)0, FroniusDeviceType.Inverter_1phase)
        {
        }

        /// <summary>
        /// The deviceType argument is ignored, so the stored type always starts as Inverter_1phase.
        /// </summary>
        public Fronius_1Phase(byte deviceAddress, FroniusDeviceType deviceType)
        {
            m_Address = deviceAddress;
            m_DeviceType = FroniusDeviceType.Inverter_1phase;
        }

        #region IHardwareTool Members

        public Guid ToolGUID
        {
            get { return Fronius_1PhaseGUID; }
        }
        #endregion

        #region IHardwareElement Members

        public string DeviceDescription
        {
            get { return "Solar Inverter"; }
        }

        public string DeviceManufacturer
        {
            get { return "Fronius"; }
        }

        public string DeviceName
        {
            get { return "1-Phase Inverter"; }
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

        /// <summary>
        /// The getter always gives null and the setter discards its value, so a manager assigned
        /// here cannot be read back.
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
        #endregion

        #region IDeviceTool Members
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
            return (AcceptsDriver(driver_type_guid));
        }

        public System.Collections.Generic.List<RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable> ReplaceVariables(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] own_variables, RALROVO.AlvoTix.Engine.Shared.Configuration.CommDataList data_list)
        {
            return null;
        }

        public string GetDescription(CommunicationVariable[] variables)
        {
            // For a variable at address 5 this yields "[005] 1-Phase Inverter".
            return FroniusCommon.GetDescription(variables) + this.DeviceName;
        }

        /// <summary>
        /// Ignores helperEditMethods and the stored device type. Variables always use the stored
        /// address with the single-phase kind and type, giving the 15 entries flagged for it.
        /// </summary>
        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            return FroniusCommon.CreateVariables(m_Address,
                FroniusDeviceBoxKind.Inverter1Phase,
                FroniusDeviceType.Inverter_1phase);
        }

        /// <summary>
        /// The passed array is changed in place only when the dialog returns OK. On cancel, neither
        /// the variables nor the stored device type change, and the form is disposed on both paths.
        /// </summary>
        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            using (Fronius_1PhaseForm editorForm = new Fronius_1PhaseForm())
            {
                editorForm.SetControls(variables, m_DeviceType);
                if (System.Windows.Forms.DialogResult.OK == editorForm.ShowDialog())
                {
                    editorForm.GetControls(variables, out m_DeviceType);
                }
            }
        }

        /// <summary>
        /// Gets the variables.
        /// </summary>
        /// <returns></returns>
        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        public IDeviceTool VirtualClone()
        {
            // The clone gets the same address but a device type reset to Inverter_1phase, so a
            // type chosen in EditVariables is not carried over.
            Fronius_1Phase clone = new Fronius_1Phase(m_Address, FroniusDeviceType.Inverter_1phase);
            return clone;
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
