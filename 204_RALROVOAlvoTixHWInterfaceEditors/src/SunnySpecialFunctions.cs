/*
 * Provides a device tool that creates no variables itself and instead exposes a special tool. When
 * launched from the editor, that tool shows a discovery form, turns each checked row into a device
 * tool and hands them all to the editor in one call. SunnySpecialFunctions answers the device-tool
 * interface with fixed strings and null results. Its constructor builds the SunnySpecialTool,
 * which keeps a reference back to it. WebBox rows become SunnyWebBox tools, SMA-type rows become
 * SunnyWellKnownDevice tools only when their definition is known, and any other row yields null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using RALROVO.AlvoTix.HW.Interface;
using RALROVO.AlvoTix.Engine.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.SunnyWebBox;
using RALROVO.AlvoTix.Engine.Shared.Configuration;

namespace RALROVO.AlvoTix.HW.Interface.Editors.SunnyWebBox
{
    public class SunnySpecialFunctions : IDeviceTool
    {
        /// <summary>
        /// ToolGUID returns this fixed value, so every instance reports the same GUID.
        /// </summary>
        public static readonly Guid SpecialFunctionsToolGUID = new Guid("1AD75280-24AB-49d8-B027-C75E49639299");
        SunnySpecialTool m_special_tool;
        AlvoTixChannels m_channels;
        public IChannelTool m_associated_channel_tool;

        public SunnySpecialFunctions()
        {
            // Each instance builds its own special tool here, so a clone made by VirtualClone gets
            // a fresh one too.
            m_special_tool = new SunnySpecialTool(this);
        }

        #region IDeviceTool Members

        public Guid ToolGUID
        {
            get
            {
                return SunnySpecialFunctions.SpecialFunctionsToolGUID;
            }
        }

        public DriverEditorsManager DriverEditorsManager
        {
            get
            {
                //no editor for the driver as such
                return null;
            }
            // The setter discards the value, so the getter keeps returning null.
            set
            {
            }
        }

        public string DeviceDescription
        {
            get
            {
                return "Sunny WebBox special functions implementation";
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

        public ISpecialTool SpecialTool
        {
            get
			{
				return m_special_tool;
			}
        }

        public string DeviceName
        {
            get
            {
                return "Special tool";
            }
        }

        public bool SupportsDriver(Guid driver_type_guid)
        {
            // Only the driver whose GUID equals SunnyDriver.DriverGUID is accepted.
            return driver_type_guid == SunnyDriver.DriverGUID;
        }

        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            return null;
        }

        public bool HoldsVariables
        {
            // Reports no variables; GetVariables, CreateVariables and ReplaceVariables all return
            // null to match.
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
            // No state is copied, so the clone starts with no channels and no associated channel
            // tool.
            SunnySpecialFunctions new_device = new SunnySpecialFunctions();
            return new_device;
        }

        public string DeviceManufacturer
        {
            get
            {
                return "Sunny WebBox";
            }
        }

        public string GetDescription(CommunicationVariable[] variables)
        {
            return DeviceName;
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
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

    class SunnySpecialTool : ISpecialTool
    {
        SunnySpecialFunctions m_special_functions;
        public SunnySpecialTool(SunnySpecialFunctions special_functions)
        {
            m_special_functions = special_functions;
        }

        /// <summary>
        /// Maps one discovered device to a tool by its DeviceType. A null result means nothing was
        /// created for that row.
        /// </summary>
        IDeviceTool CreateDeviceTool(DetectedDevice deviceDescription)
        {
            switch (deviceDescription.DeviceType)
            {
                case DeviceType.WebBox:
                    return new SunnyWebBox();
                case DeviceType.SMA:
                    bool known;
                    // Whether a definition exists for this device's key decides if a tool is
                    // built.
                    DeviceDefinition def = deviceDescription.GetDeviceDefinition(out known);
                    if (known)
                    {
                        return new SunnyWellKnownDevice(deviceDescription.DeviceKey, def);
                    }
                    // An unknown device is refused with a message box and yields null, so the
                    // array later passed to the editor can hold null entries.
                    MessageBox.Show(String.Format("You cannot add an unknown device \"{0}\" to the channel", deviceDescription.DeviceKey), "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    return null;
                default:
                    // Other device types yield null without any message.
                    return null;
            }
        }

        #region ISpecialTool Members
        public void LaunchSpecialTool(IHWEditorAutomation editor_automation, AlvoTixChannels.ChannelInfo channel_info)
        {
            // The using block disposes the form whatever the dialog result.
            using (SunnySpecialFunctionsForm form = new SunnySpecialFunctionsForm(editor_automation, channel_info))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    Janus.Windows.GridEX.GridEXRow[] rows = form.dgFoundBoxes.GetCheckedRows();
                    // If no rows are checked, nothing is added to the channel.
                    if (rows != null && rows.Length > 0)
                    {
                        IDeviceTool[] deviceTools = new IDeviceTool[rows.Length];
                        for (int i = 0; i < rows.Length; i++)
                        {
                            // The array keeps row order, with one slot per checked row, including
                            // slots left null.
                            deviceTools[i] = CreateDeviceTool(rows[i].DataRow as DetectedDevice);
                        }

                        // All tools for this dialog go to the editor together in a single call,
                        // after the loop.
                        editor_automation.AddDeviceTools(channel_info, deviceTools);
                    }
                }
            }
        }
        #endregion
    }
}
