/*
 * Registers a BACnet-only device tool that holds no communication variables and exists to expose a
 * special tool. The host reaches the tool through the SpecialTool property and calls
 * LaunchSpecialTool, which opens a modal SpecialFunctionForm for the chosen channel. The
 * variable-related members return null or false, or do nothing.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Bacnet
{
    public class SpecialFunctions : IDeviceTool
    {
        /// <summary>
        /// Fixed identifier returned by ToolGUID; every instance, clones included, reports this
        /// same value.
        /// </summary>
        static public readonly Guid SpecialFunctionsToolGUID = new Guid("36c58505-68aa-407d-81bb-a06b071b3744");
        private SpecialTool m_SpecialTool;
        private AlvoTixChannels m_Channels;
        public IChannelTool m_AssociatedChannelTool;

        /// <summary>
        /// Each instance builds its own SpecialTool, which keeps a back-reference to this object.
        /// </summary>
        public SpecialFunctions()
        {
            m_SpecialTool = new SpecialTool(this);
        }

        public Guid ToolGUID
        {
            get { return SpecialFunctionsToolGUID; }
        }
        /// <summary>
        /// The getter always returns null and the setter discards its value, so no editors manager
        /// is stored.
        /// </summary>
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriverEditorsManager DriverEditorsManager
        {
            get { return null; }
            set { }
        }
        public string DeviceDescription
        {
            get { return "BACNet special functions implementation"; }
        }
        public AlvoTixChannels Channels
        {
            get { return m_Channels; }
            set { m_Channels = value; }
        }
        public ISpecialTool SpecialTool
        {
            get { return m_SpecialTool; }
        }
        public string DeviceName
        {
            get { return "Special tool"; }
        }
        /// <summary>
        /// True only when the given GUID equals the BACnet driver's DriverGUID; any other driver
        /// type gets false.
        /// </summary>
        public bool SupportsDriver(Guid driver_type_guid)
        {
            return driver_type_guid == BACNetDriverImplementation.DriverGUID;
        }
        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            return null;
        }
        /// <summary>
        /// False matches GetVariables and CreateVariables both returning null.
        /// </summary>
        public bool HoldsVariables
        {
            get { return false; }
        }
        public CommunicationVariable[] GetVariables()
        {
            return null;
        }
        public IChannelTool AssociatedChannelTool
        {
            get { return m_AssociatedChannelTool; }
            set { m_AssociatedChannelTool = value; }
        }
        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            return null;
        }
        /// <summary>
        /// The clone is a fresh instance, so Channels and AssociatedChannelTool are not copied and
        /// stay null until set.
        /// </summary>
        public IDeviceTool VirtualClone()
        {
            SpecialFunctions clone = new SpecialFunctions();
            return clone;
        }

        public string DeviceManufacturer
        {
            get { return "n/a"; }
        }
        /// <summary>
        /// Ignores the variables argument and always returns the fixed name "Special tool".
        /// </summary>
        public string GetDescription(CommunicationVariable[] variables)
        {
            return DeviceName;
        }
        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            return;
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

    /// <summary>
    /// The ISpecialTool handed out by SpecialFunctions.SpecialTool; it opens the dialog for a
    /// channel.
    /// </summary>
    class SpecialTool : ISpecialTool
    {
        private SpecialFunctions m_SpecialFunctions;
        public SpecialTool(SpecialFunctions special_functions)
        {
            m_SpecialFunctions = special_functions;
        }
        public void LaunchSpecialTool(IHWEditorAutomation editor_automation, AlvoTixChannels.ChannelInfo channel_info)
        {
            // The channel info goes to the form's constructor, and ShowDialog blocks the caller
            // until the form closes.
            SpecialFunctionForm in_form = new SpecialFunctionForm(channel_info);
            if(in_form != null)
                in_form.ShowDialog();
        }
    }
}
