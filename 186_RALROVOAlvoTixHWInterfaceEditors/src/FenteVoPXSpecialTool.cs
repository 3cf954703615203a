/*
 * Provides a device tool for the hardware interface editor that offers only a special-functions
 * entry point for the FenteVoPX driver, and holds no variables of its own. Most IDeviceTool
 * members return null, false or fixed strings, so the tool neither creates, edits nor replaces
 * communication variables. The constructor builds one SpecialTool, which the SpecialTool property
 * hands out, and its LaunchSpecialTool opens a modal variable editor form for the given channel.
 * Channels and AssociatedChannelTool only store whatever the caller assigns.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

using RALROVO.JalmeDor.SCADA.Runtime.Drivers.FenteVoPX;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using System.Collections.Generic;

namespace RALROVO.AlvoTix.HW.Interface.Editors.FenteVoPX
{
    internal class FenteVoPXSpecialTool: IDeviceTool
    {
        #region Interface IDeviceTool Members

        /// <summary>
        /// Static and fixed, so every instance of the tool reports the same identifier through
        /// ToolGUID.
        /// </summary>
        public static readonly Guid SpecialFunctionsToolGUID = new Guid("9de95a2d-5648-4810-907e-81035d02c69d");

        public Guid ToolGUID
        {
            get { return SpecialFunctionsToolGUID; }
        }

        public DriverEditorsManager DriverEditorsManager
        {
            get
            {
                return null;
            }
            // The assigned value is discarded, so the getter above keeps returning null even after
            // a manager is set.
            set
            {
                // Just disregard
            }
        }

        public string DeviceDescription
        {
            get { return "FenteVoPX special functions implementation"; }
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

        public ISpecialTool SpecialTool
        {
            get { return m_special_tool; }
        }        

        public string DeviceName
        {
            get { return "Special tool"; }
        }

        /// <summary>
        /// Any driver GUID other than the FenteVoPX driver's yields false.
        /// </summary>
        public bool SupportsDriver(Guid driver_type_guid)
        {
            //
            // Only the FenteVoPX driver is supported
            //
            return FenteVoPXDriver.DriverGUID == driver_type_guid;
        }

        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            return null;
        }

        public bool HoldsVariables
        {
            // False here matches GetVariables and CreateVariables, which both return null.
            get { return false; }
        }

        /// <summary>
        /// The passed variables are ignored, so any array, including null, gives "Special tool".
        /// </summary>
        public string GetDescription(CommunicationVariable[] variables)
        {
            return DeviceName;
        }

        public CommunicationVariable[] GetVariables()
        {
            return null;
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

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            return null;
        }

        public IDeviceTool VirtualClone()
        {
            return null;
        }

        public string DeviceManufacturer
        {
            get { return "FenteVoPX"; }
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
        }

        public bool Obsolete
        {
            get
            {
                return false;
            }
        }

        public IDeviceTool[] CreateDynamicTools()
        {
            return null;
        }

        #endregion

        /// <summary>
        /// The SpecialTool created here is the one instance returned by the SpecialTool property
        /// for this object's lifetime.
        /// </summary>
        public FenteVoPXSpecialTool()
        {
            m_special_tool = new SpecialTool();
        }

        private SpecialTool m_special_tool; // our sub-implementation
        private AlvoTixChannels m_channels;
        public IChannelTool m_associated_channel_tool;
    }


    #region SPECIAL TOOL IMPLEMENTATION

    class SpecialTool: ISpecialTool
    {
        public SpecialTool() 
        {
        }

        /// <summary>
        /// Only channel_info reaches the form; the dialog result is not read.
        /// </summary>
        public void LaunchSpecialTool(IHWEditorAutomation editor_automation, AlvoTixChannels.ChannelInfo channel_info)
        {
            // The using block disposes the form once the modal ShowDialog call returns.
            using (FenteVoPXVariablnorvaTiaEditorForm frm
                = new FenteVoPXVariablnorvaTiaEditorForm(channel_info))
            {
                frm.ShowDialog();
            }
        }
    }
    #endregion
}
