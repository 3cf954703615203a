/*
 * Describes the KACO Powador Argus 16S string box to the configuration editor as an IDeviceTool,
 * offered only for the driver whose GUID equals KACOUpdateDriver.DriverGUID. Its one per-instance
 * setting is the device address fixed at construction. CreateVariables hands that address with the
 * PowadorArgus16S device type to PowadorCommon, and VirtualClone copies it forward. Variable
 * editing goes through the PowadorArgusForm dialog, which receives the device type on both its
 * load and save calls. Channels and the associated channel tool are plain storage for the host.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.HW.Interface.Editors.KACO
{
    /// <summary>
    /// StringBox
    /// </summary>
    public class PowadorArgus16S : IDeviceTool
    {
        /// <summary>
        /// Static so the driver check needs no instance; SupportsDriver delegates here, keeping
        /// both answers identical.
        /// </summary>
        internal static bool AcceptsDriver(Guid driver_type_guid)
        {
            return driver_type_guid == KACOUpdateDriver.DriverGUID;
        }

        /// <summary>
        /// ToolGUID returns this value, so every instance reports the same tool identity.
        /// </summary>
        public static readonly Guid Powador_Argus16SToolGUID = new Guid("2dc2eacb-9ab3-4eb3-a1fa-5f9b480f2ecf");

        AlvoTixChannels m_channels;
        public IChannelTool m_associated_channel_tool;

        /// <summary>
        /// Chains to the address constructor with 0, so a tool built without arguments uses device
        /// address 0.
        /// </summary>
        public PowadorArgus16S()
            : this(0)
        {
        }

        byte m_DeviceAddress;

        public PowadorArgus16S(byte deviceAddress)
        {
            this.m_DeviceAddress = deviceAddress;
        }

        public Guid ToolGUID
        {
            get { return Powador_Argus16SToolGUID; }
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
            get { return "Powador Argus 16S"; }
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

        public bool SupportsDriver(Guid driver_type_guid)
        {
            return AcceptsDriver(driver_type_guid);
        }

        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            return null;
        }

        public string GetDescription(CommunicationVariable[] variables)
        {
            // The common text and DeviceName are concatenated with no separator added here.
            return PowadorCommon.GetDescription(variables) + DeviceName;
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            // The address and the PowadorArgus16S device type are the only inputs this method
            // passes to PowadorCommon to build the variable set.
            var variables = PowadorCommon.CreateVariables(m_DeviceAddress, KACODeviceType.PowadorArgus16S);
            return variables;
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            // The using block disposes the form on every path, even when a call inside it throws.
            using (var m_form = new PowadorArgusForm())
            {
                // Both form calls pass PowadorArgus16S; changing one without the other would make
                // the form load and save the variables under different device types.
                m_form.SetControls(variables, KACODeviceType.PowadorArgus16S);

                // GetControls runs only after an OK result; on cancel or close it is never called.
                if (m_form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    m_form.GetControls(variables, KACODeviceType.PowadorArgus16S);
                }
            }

        }

        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        public IDeviceTool VirtualClone()
        {
            // Only the address is copied; the clone starts with null channels and no associated
            // channel tool until the host assigns them.
            var device = new PowadorArgus16S(this.m_DeviceAddress);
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

    }
}
