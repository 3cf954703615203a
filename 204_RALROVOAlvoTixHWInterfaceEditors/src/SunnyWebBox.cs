/*
 * Device tool for the WebBox itself. It reports fixed names and identity and accepts only the
 * driver whose GUID is SunnyDriver.DriverGUID. It builds its variables from the WebBox variable
 * list in the shared device definitions and edits them in a dialog. It keeps no variables of its
 * own: CreateVariables produces them and the host passes them back to EditVariables.
 */
using System;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using System.Windows.Forms;
using RALROVO.AlvoTix.Engine.Shared;
using RALROVO.AlvoTix.HW.Interface.Editors.SunnyWebBox;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.SunnyWebBox;

namespace RALROVO.AlvoTix.HW.Interface.Editors.SunnyWebBox
{
    public class SunnyWebBox : IDeviceTool
    {
        /// <summary>
        /// ToolGUID returns this fixed value, so every instance reports the same GUID.
        /// </summary>
        public static readonly Guid SunnyWebBoxToolGUID = new Guid("2545BF4B-EE8A-4404-A1F3-788BD00E1571");
        AlvoTixChannels m_channels;
        public IChannelTool m_associated_channel_tool;

        public SunnyWebBox()
        {
        }

        #region IDeviceTool Members
        public Guid ToolGUID
        {
            get { return SunnyWebBoxToolGUID; }
        }

        public string DeviceDescription
        {
            get
            {
                return "WebBox Device";
            }
        }

        public string DeviceManufacturer
        {
            get
            {
                return "SMA";
            }
        }

        public string DeviceName
        {
            get
            {
                return "WebBox";
            }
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
        /// <summary>
        /// Gets or sets the channels.
        /// </summary>
        /// <value>The channels.</value>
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
        /// Gets or sets the driver editors manager.
        /// </summary>
        /// <value>The driver editors manager.</value>
        public DriverEditorsManager DriverEditorsManager
        {
            get
            {
                return null;
            }
            // The setter discards the value, so the getter keeps returning null.
            set
            {
            }
        }

        public ISpecialTool SpecialTool
        {
            get
            {
                // There is no special tool here; discovery is offered by SunnySpecialFunctions
                // instead.
                return null;
            }
        }

        public bool HoldsVariables
        {
            // Reports true, unlike SunnySpecialFunctions, even though GetVariables returns null.
            // The variables come from CreateVariables.
            get { return true; }
        }

        public bool SupportsDriver(Guid driver_type_guid)
        {
            return driver_type_guid == SunnyDriver.DriverGUID;
        }
        #endregion

        #region IDeviceTool Members

        public string GetDescription(CommunicationVariable[] variables)
        {
            return "WebBox";
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            // Passes the shared WebBox variable array, the WebBox device type and an empty string
            // to the builder in SunnyWellKnownDevice. If both definition sources failed to load,
            // that array is null.
            return SunnyWellKnownDevice.CreateVariablesFromDefinition(DeviceDefinitions.GetWebBoxVariables(), DeviceType.WebBox, String.Empty);
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            // The using block disposes the dialog whatever its result.
            using(SunnyDeviceEditorForm form = new SunnyDeviceEditorForm(variables, false))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // Values are read back from the form only when the dialog ends with OK. On any
                    // other result nothing is taken from it.
                    form.GetControls();
                }
            }
        }

        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        // Holds no variables of its own, so the host keeps the ones it has.
        public System.Collections.Generic.List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            return null;
        }
        #endregion
        #region IDeviceTool Members


        public IDeviceTool VirtualClone()
        {
            // No state is copied, so the clone starts with no channels and no associated channel
            // tool.
            SunnyWebBox new_device = new SunnyWebBox();
            return new_device;
        }

        #endregion

        #region IDeviceTool Members

        public bool Obsolete
        {
            get { return false; }
        }

        public IDeviceTool[] CreateDynamicTools()
        {
            // This tool creates no dynamic tools.
            return null;
        }

        #endregion
    }

}
