/*
 * Device tools plug into a hardware editor through these contracts. When the host asks a tool to
 * create or edit communication variables, it passes a HelperEditDelegates bundle. The tool calls
 * those delegates back for adding, editing, lock checks, interpolation and deletion checks, and
 * the bundle also carries added and removed variable lists. A special tool receives an
 * IHWEditorAutomation to list the devices on a channel and add device tools there.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.AlvoTix.HW.Interface.Editors
{
    public delegate CommunicationVariable EditCommunicationVariableDelegate(CommunicationVariable comm_var, CommDataList data_list,
        DriverEditorsManager driver_editors_manager);
    public delegate CommunicationVariable AddCommunicationVariableDelegate(CommDataList data_list, DriverEditorsManager driver_editors_manager);
    /// <summary>
    /// Implementations must assign containedInBox on every return path, even when returning false,
    /// because it is an out parameter.
    /// </summary>
    public delegate bool IsCommunicationVariableLockedDelegate(CommunicationVariable comm_var, IDeviceTool device_tool, out string containedInBox);
    public delegate bool EditLinearInterpolationDelegate(CommunicationVariable comm_var);
    public delegate bool CanDeleteCommunicationVariableDelegate(CommunicationVariable comm_var);

    /// <summary>
    /// Because this bundle is a struct, it is copied when passed to CreateVariables or
    /// EditVariables. Reassigning a field inside the tool stays local, but the two lists are
    /// references, so items added to them reach the caller.
    /// </summary>
    public struct HelperEditDelegates
    {
        public EditCommunicationVariableDelegate EditCommunicationVariable;
        public AddCommunicationVariableDelegate AddCommunicationVariable;
        public IsCommunicationVariableLockedDelegate IsCommunicationVariableLocked;
        public EditLinearInterpolationDelegate EditLinearInterpolation;
        public CanDeleteCommunicationVariableDelegate CanDeleteCommunicationVariable;

        /// <summary>
        /// In a default-constructed bundle these lists are null, so the host must create them
        /// before passing the bundle on.
        /// </summary>
        public List<CommunicationVariable> AddedVariables;
        public List<CommunicationVariable> RemovedVariables;
    }

    public struct DeviceToolsAndVariables
    {
        public IDeviceTool DeviceTool;
        public List<CommunicationVariable> ConnectedVariables;
    }

    public interface ISpecialTool
    {
        /// <summary>
        /// The automation object lets the tool read the devices already on the channel and add new
        /// device tools to it.
        /// </summary>
        void LaunchSpecialTool(IHWEditorAutomation editor_automation, AlvoTixChannels.ChannelInfo channel_info);
    }

    public interface IHWEditorAutomation
    {
        List<DeviceToolsAndVariables> GetAllDevicesOnChannel();
        void AddDeviceTools(AlvoTixChannels.ChannelInfo channel_info, IDeviceTool[] devices);
    }

    public interface IDeviceTool
    {
        Guid ToolGUID
        {
            get;
        }
        IChannelTool AssociatedChannelTool
        {
            get;
            set;
        }
        string DeviceManufacturer
        {
            get;
        }
        string DeviceName
        {
            get;
        }
        //Summary info about device
        string DeviceDescription
        {
            get;
        }
        string GetDescription(CommunicationVariable[] variables);
        ISpecialTool SpecialTool
        {
            get;
        }
        bool HoldsVariables
        {
            get;
        }
        bool Obsolete
        {
            get;
        }
        IDeviceTool[] CreateDynamicTools();
        bool SupportsDriver(Guid driver_type_guid);
        List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list);
        CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods);
        void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods);
        CommunicationVariable[] GetVariables();
        AlvoTixChannels Channels
        {
            get;
            set;
        }
        DriverEditorsManager DriverEditorsManager
        {
            get;
            set;
        }
        IDeviceTool VirtualClone();
    }
}
