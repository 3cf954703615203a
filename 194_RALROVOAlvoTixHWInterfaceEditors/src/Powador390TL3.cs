/*
 * Describes the KACO Powador 39.0 TL3 solar inverter to the configuration editor as an
 * IDeviceTool, offered only for the driver whose GUID equals KACOUpdateDriver.DriverGUID. The
 * device address given at construction is the one per-instance setting that shapes output.
 * CreateVariables passes it with the Powador390TL3 device type to PowadorCommon, and VirtualClone
 * carries it into the copy. Editing is a modal Powador390TL3Form round trip over an existing
 * variable array. Channels and the associated channel tool are held on the instance for the host
 * to set and read.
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
    /// 太阳能逆变器
    /// </summary>
    public class Powador390TL3 : IDeviceTool
    {
        /// <summary>
        /// Static so the driver check can run before any instance exists; SupportsDriver forwards
        /// here, so both always give the same answer.
        /// </summary>
        internal static bool AcceptsDriver(Guid driver_type_guid)
        {
            return driver_type_guid == KACOUpdateDriver.DriverGUID;
        }

        /// <summary>
        /// ToolGUID returns this value, so every instance of this class reports the same tool
        /// identity.
        /// </summary>
        public static readonly Guid Powador_00xiToolGUID = new Guid("b96f58db-2e7c-4559-9bab-c1868002f461");

        AlvoTixChannels m_channels;
        public IChannelTool m_associated_channel_tool;

        /// <summary>
        /// Chains to the address constructor, so a tool built without arguments uses device address
        /// 0.
        /// </summary>
        public Powador390TL3() : this(0)
        {
        }

        byte m_DeviceAddress;

        public Powador390TL3(byte deviceAddress)
        {
            this.m_DeviceAddress = deviceAddress;
        }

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
            get { return "Powador 39.0 TL3"; }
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
            // The common text is joined directly to DeviceName with no separator added here.
            return PowadorCommon.GetDescription(variables) + DeviceName;
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            // The stored address and the fixed device type are the only inputs this method passes
            // to PowadorCommon to build the variable set.
            var variables = PowadorCommon.CreateVariables(m_DeviceAddress, KACODeviceType.Powador390TL3);
            return variables;
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            // The using block disposes the form on every path, including when SetControls,
            // ShowDialog or GetControls throws.
            using (var m_form = new Powador390TL3Form())
            {
                m_form.SetControls(variables);

                // Only an OK result passes the array to GetControls; on cancel or close
                // GetControls is not called.
                if (m_form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    m_form.GetControls(variables);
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
            // channel tool until the host sets them.
            var device = new Powador390TL3(this.m_DeviceAddress);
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
