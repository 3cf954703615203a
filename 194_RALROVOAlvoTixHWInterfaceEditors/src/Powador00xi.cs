/*
 * Describes one KACO Powador inverter model to the configuration editor through IDeviceTool. It
 * supplies a reserved GUID and fixed identity strings, accepts only the KACO update driver, and
 * stores a bus address. Building variables and the description text is handed to PowadorCommon
 * with the Powador00xi device type. Editing opens a modal form that writes changes back into the
 * caller's array only when the dialog ends with OK. The host may assign Channels and
 * AssociatedChannelTool after construction, but VirtualClone carries over just the address.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.Engine.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO;

namespace RALROVO.AlvoTix.HW.Interface.Editors.KACO
{
    // *********************************************************************
    //
    // COMMENT  : Tool for Powador 00xi solar inverter configuration
    //
    // *********************************************************************
    public class Powador00xi : IDeviceTool
    {
        #region ReservedData
        // *********************************************************************
        //
        // GUIDs of this device tool, association
        //
        // *********************************************************************
        public static readonly Guid Powador_00xiToolGUID = new Guid("F1589DF2-FEF7-4052-9DE9-6A1BB64E1EB1");
        #endregion

        #region InternalVariables
        /// <summary>
        /// Set by the host through the Channels property; nothing else in this class reads it.
        /// </summary>
        AlvoTixChannels m_channels;
        /// <summary>
        /// Backing field for AssociatedChannelTool, kept public so it can also be reached directly.
        /// </summary>
        public IChannelTool m_associated_channel_tool;
        /// <summary>
        /// Bus address handed to PowadorCommon.CreateVariables; it is 0 when the parameterless
        /// constructor is used.
        /// </summary>
        byte m_DeviceAddress;
        #endregion

        #region PrivateMethods
        /// <summary>
        /// Internal static, so it can be asked without an instance; it is true only for the KACO
        /// update driver's GUID and false for every other value, Guid.Empty included.
        /// </summary>
        internal static bool AcceptsDriver(Guid driver_type_guid)
        {
            bool is_supported = false;

            if (driver_type_guid == KACOUpdateDriver.DriverGUID)
                is_supported = true;

            return is_supported;
        }
        #endregion

        #region PublicMethods
        // *********************************************************************
        //
        // Constructor
        //
        // *********************************************************************
        public Powador00xi()
            : this(0)
        {
        }

        /// <summary>
        /// The address is fixed here for the tool's lifetime, since no member of this class changes
        /// it afterwards.
        /// </summary>
        public Powador00xi(byte deviceAddress)
        {
            m_DeviceAddress = deviceAddress;
        }
        #endregion

        #region PublicProperties
        // *********************************************************************
        //
        // ToolGUID is giving back the reserved GUID
        //
        // *********************************************************************
        public Guid ToolGUID
        {
            get { return Powador_00xiToolGUID; }
        }

        public string DeviceDescription
        {
            get { return "Solar Inverter"; }
        }

        public string DeviceManufacturer
        {
            get { return "KACO"; }
        }

        public string DeviceName
        {
            get { return "Powador 00xi/01xi/02/100K/XP"; }
        }

        public IChannelTool AssociatedChannelTool
        {
            get { return m_associated_channel_tool; }
            set
            { m_associated_channel_tool = value; }
        }

        // *********************************************************************
        //
        // Channels object is usefull for checking names against doubles
        //
        // *********************************************************************
        public AlvoTixChannels Channels
        {
            get { return m_channels; }
            set { m_channels = value; }
        }


        public DriverEditorsManager DriverEditorsManager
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
            get { return true; }
        }

        public bool SupportsDriver(Guid driver_type_guid)
        {
            return AcceptsDriver(driver_type_guid);
        }
        #endregion

        #region IDeviceTool Members

        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            return null;
        }

        // *********************************************************************
        //
        // This function has to return a brief description of what the device can do
        //
        // *********************************************************************
        public string GetDescription(CommunicationVariable[] variables)
        {
            // The common text comes first and the model name is appended with no separator, so any
            // spacing has to come from PowadorCommon's part; the appended name matches DeviceName.
            return PowadorCommon.GetDescription(variables) + "Powador 00xi/01xi/02/100K/XP";
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            // Each call builds a fresh set from the stored address: a tool constructed with
            // address 3 yields variables for device 3, typed as Powador00xi.
            return PowadorCommon.CreateVariables(m_DeviceAddress, KACODeviceType.Powador00xi);
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            // The using block disposes the form whether the dialog is accepted or cancelled.
            using (Powador00xiForm powform = new Powador00xiForm())
            {
                powform.SetControls(variables);

                // Only OK copies edited values back into the passed array; any other result leaves
                // the variables as they were.
                if (powform.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    powform.GetControls(variables);
                }
            }
        }

        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        public IDeviceTool VirtualClone()
        {
            // Only the address is copied, so Channels and AssociatedChannelTool start unset on the
            // clone and must be assigned again by the host.
            Powador00xi clonedtool = new Powador00xi(m_DeviceAddress);
            return clonedtool;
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
