/*
 * Acts as a device tool for the EMU update driver that holds no variables and instead exposes an
 * ISpecialTool. Each instance creates its own SpecialTool in its constructor and returns that same
 * object from the SpecialTool property. When LaunchSpecialTool is called, SpecialTool shows a
 * modal SpecialFunctionForm for the given channel. The variable-related members (CreateVariables,
 * GetVariables and ReplaceVariables) return null, and EditVariables does nothing. This matches
 * HoldsVariables returning false.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.HW.Interface;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

using RALROVO.JalmeDor.SCADA.Runtime.Drivers.IEC62056;


namespace RALROVO.AlvoTix.HW.Interface.Editors.IEC62056
{
    public class SpecialFunctions : IDeviceTool
    {
        #region Device specific variables
        public static readonly Guid SpecialFunctionsToolGUID = new Guid("60931f13-0bf6-4b4c-853d-c4a5cc4b89b3");

        SpecialTool m_SpecialTool = null;
        AlvoTixChannels m_Channels;
        public IChannelTool m_AssociatedChannelTool = null;
        #endregion

        #region Device properties
        public SpecialFunctions()
        {
            // Passing this gives the SpecialTool a back-reference to the device tool that owns it;
            // the pair is created together and never replaced.
            this.m_SpecialTool = new SpecialTool(this);
        }

        #endregion
        #region IDeviceTool Members

        public Guid ToolGUID
        {
            get { return SpecialFunctionsToolGUID; }
        }

        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriverEditorsManager DriverEditorsManager
        {
            get { return null; }
            set { }
        }

        public string DeviceDescription
        {
            get {  return "IEC 62056 special functions implementation"; }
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

        public bool SupportsDriver(Guid driver_type_guid)
        {
            // This is the same driver check that EMU30x7RS.AcceptsDriver makes, written inline, so
            // this tool can be added wherever those meters are accepted.
            return EMUUpdateDriver.DriverGUID == driver_type_guid;
        }

        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            return null;
        }

        public bool HoldsVariables
        {
            // False here, unlike the meter tools, which fits CreateVariables returning null.
            get { return false; }
        }

        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        public IChannelTool AssociatedChannelTool
        {
            get
            {
                return m_AssociatedChannelTool;
            }
            set
            {
                m_AssociatedChannelTool = value;
            }
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            return null;
        }

        public IDeviceTool VirtualClone()
        {
            // Calling the constructor gives the clone its own new SpecialTool rather than sharing
            // this one; Channels and AssociatedChannelTool are not copied.
            SpecialFunctions clone = new SpecialFunctions();
            return clone;
        }

        #endregion

        #region IDeviceTool Members


        public string DeviceManufacturer
        {
            get { return "IEC 62056"; }
        }

        #endregion

        #region IDeviceTool Members


        public string GetDescription(CommunicationVariable[] variables)
        {
            // The variables argument is ignored, so a null or empty array still produces "Special
            // tool".
            return this.DeviceName;
        }

        #endregion

        #region IDeviceTool Members

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
        }

        #endregion

        #region IDeviceTool Members


        public bool Obsolete
        {
            get
            {
                return false;
            }
        }
        public IDeviceTool[] CreateDynamicTools()
        {
            return null; // No dynamic devices
        }
        #endregion //IDeviceTool Members

    }

    /// <summary>
    /// Not public, so outside code reaches it only through the ISpecialTool returned by
    /// SpecialFunctions.SpecialTool.
    /// </summary>
    class SpecialTool : ISpecialTool
    {
        SpecialFunctions m_SpecialFunctions = null;
        public SpecialTool(SpecialFunctions special_functions)
        {
            this.m_SpecialFunctions = special_functions;
        }

        #region ISpecialTool Members

        public void LaunchSpecialTool(IHWEditorAutomation editor_automation, AlvoTixChannels.ChannelInfo channel_info)
        {
            // The form is built from channel_info alone.
            SpecialFunctionForm f = new SpecialFunctionForm(channel_info);
            
            if(f != null)
            {
                // ShowDialog is modal, so LaunchSpecialTool returns only after the user closes the
                // form; the dialog result is discarded.
                f.ShowDialog();
            }
        }
            
        #endregion
    }
}
