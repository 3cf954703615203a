/*
 * Presents the KACO Powador Argus 24S string box to the configuration editor through IDeviceTool,
 * on the same pattern as Powador00xi. It has a reserved GUID, fixed identity strings, acceptance
 * of only the KACO update driver, and a stored bus address. Variables and the description text
 * come from PowadorCommon with the PowadorArgus24S device type. Editing uses PowadorArgusForm,
 * which receives that device type both when loading and when saving values, so the form is set up
 * by device type rather than tied to this model.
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
    // COMMENT  : Tool for Powador Argus 24S string box configuration
    //
    // *********************************************************************
    public class PowadorArgus24S : IDeviceTool
    {
        #region ReservedData
        public static readonly Guid Powador_Argus24SToolGUID = new Guid("526E8A15-CB7D-43F3-ACDE-7D3BCF0FC6F0");
        #endregion

        #region InternalVariables
        /// <summary>
        /// Assigned by the host through Channels; this class only stores and returns it.
        /// </summary>
        AlvoTixChannels m_channels;
        public IChannelTool m_associated_channel_tool;
        /// <summary>
        /// Passed to PowadorCommon.CreateVariables and copied by VirtualClone; it stays 0 when the
        /// parameterless constructor is used.
        /// </summary>
        byte m_DeviceAddress;
        #endregion

        #region PrivateMethods
        /// <summary>
        /// Accepts exactly the KACO update driver's GUID; any other driver, including Guid.Empty,
        /// is refused.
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
        public PowadorArgus24S()
            : this(0)
        {
        }

        /// <summary>
        /// Nothing in this class changes the address after this assignment.
        /// </summary>
        public PowadorArgus24S(byte deviceAddress)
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
            get { return Powador_Argus24SToolGUID; }
        }

        public string DeviceDescription
        {
            get { return "StringBox"; }
        }

        public string DeviceManufacturer
        {
            get { return "KACO"; }
        }

        public string DeviceName
        {
            get { return "Powador Argus 24S"; }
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
            // The model name is appended directly after PowadorCommon's text with no separator;
            // the name repeats DeviceName.
            return PowadorCommon.GetDescription(variables) + "Powador Argus 24S";
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            // A new set is built on every call, for example address 5 gives variables for device 5
            // with the PowadorArgus24S type.
            return PowadorCommon.CreateVariables(m_DeviceAddress, KACODeviceType.PowadorArgus24S);
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            using (PowadorArgusForm form = new PowadorArgusForm())
            {
                // The same device type must be passed here and to GetControls so that loading and
                // saving read the variables the same way.
                form.SetControls(variables, KACODeviceType.PowadorArgus24S);

                // Values are written back into the caller's array only on OK; a cancelled dialog
                // leaves them unchanged, and the using block disposes the form either way.
                if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    form.GetControls(variables, KACODeviceType.PowadorArgus24S);
                }
            }
        }

        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        public IDeviceTool VirtualClone()
        {
            // The clone receives only the address; Channels and AssociatedChannelTool have to be
            // set on it again.
            PowadorArgus24S clonedtool = new PowadorArgus24S(m_DeviceAddress);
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
