/*
 * Device tool for single-phase Mastervolt QS/XS/XL inverters, used by the editor when a Mastervolt
 * driver is selected. CreateVariables builds the 14 single-phase variables through
 * MastervoltCommon and stamps them with this tool's device id, sub id and serial. EditVariables
 * opens Mastervolt_1PhaseForm on an existing set. GetDescription reads the identity back from the
 * first variable's address. VirtualClone copies only the identity fields, so a clone has no
 * channels or associated channel tool.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.Engine;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.HW.Interface;
using RALROVO.AlvoTix.HW.Interface.Editors;
using Janus.Windows.GridEX;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Mastervolt;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Mastervolt
{
    public class Mastervolt_1Phase : IDeviceTool
    {
        /// <summary>
        /// Fixed identity for this tool type, returned by ToolGUID. Changing it would stop existing
        /// configurations from matching this tool.
        /// </summary>
        public static readonly Guid Mastervolt_1PhaseGUID = new Guid("5959de3f-f3bf-4b11-b5b4-21970e89c574");

        private AlvoTixChannels m_channels;
        public IChannelTool m_associated_channel_tool;
        private ushort m_DeviceId;
        private byte m_SubId;
        private string m_SerialNumber;

        /// <summary>
        /// Accepts only the Mastervolt driver. SupportsDriver delegates here, so both give the same
        /// answer.
        /// </summary>
        internal static bool AcceptsDriver(Guid driver_type_guid)
        {
            return (driver_type_guid == MastervoltDriver.DriverGUID);
        }

        /// <summary>
        /// Defaults to address 1.1 with an empty serial until real values are supplied.
        /// </summary>
        public Mastervolt_1Phase()
            : this(1, 1, string.Empty)
        {
           
        }

        public Mastervolt_1Phase(ushort deviceId, byte subId, string serialNumber)
        {
            m_DeviceId = deviceId;
            m_SubId = subId;
            m_SerialNumber = serialNumber;
        }

        #region IDeviceTool Members

        public Guid ToolGUID
        {
            get { return Mastervolt_1PhaseGUID; }
        }

        public string DeviceDescription
        {
            get { return "Solar inverter"; }
        }

        public string DeviceManufacturer
        {
            get { return "Mastervolt"; }
        }

        public string DeviceName
        {
            get { return "Mastervolt QS/XS/XL"; }
        }

        public IChannelTool AssociatedChannelTool
        {
            get
            {   return m_associated_channel_tool;
            }
            set 
            { m_associated_channel_tool = value; }
        }

        public AlvoTixChannels Channels
        {
            get { return m_channels; }
            set { m_channels = value; }
        }

        /// <summary>
        /// Always reads as null, and any value assigned is discarded.
        /// </summary>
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

        /// <summary>
        /// Returns null rather than a list, so callers get no replacement variables from this tool.
        /// </summary>
        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            return null;
        }

        /// <summary>
        /// Only the first variable is read, on the assumption that all share one device identity.
        /// An empty array, a null entry, or an address that is not a MastervoltHWAddress throws,
        /// and any exception becomes "?". For example, id 3, sub id 1 and serial ABC give "[3.1]
        /// Sunmaster QS/XS/XL [S/N ABC]".
        /// </summary>
        public string GetDescription(CommunicationVariable[] variables)
        {
            try
            {
                MastervoltHWAddress address = variables[0].CommunicationParameters as MastervoltHWAddress;
                return string.Format("[{0}.{1}] Sunmaster QS/XS/XL [S/N {2}]", address.DeviceId, address.SubId, address.SerialNumber);
            }
            catch
            {
                return "?";
            }
        }

        /// <summary>
        /// helperEditMethods is not used. The list is copied to an array only to stamp the
        /// addresses, and those are the same objects returned in the second array.
        /// </summary>
        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            List<CommunicationVariable> communicationVariables  = new List<CommunicationVariable>();
            MastervoltCommon.AddMAstervolt_1Phase(communicationVariables);
            MastervoltCommon.SetDeviceVariablesAddresses(communicationVariables.ToArray(), m_DeviceId, m_SubId, m_SerialNumber);
            return communicationVariables.ToArray();
        }

        /// <summary>
        /// GetControls is called only when the dialog closes with OK. Any other result ends the
        /// method without further action, and the dialog is disposed either way.
        /// </summary>
        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            using (Mastervolt_1PhaseForm dlg = new Mastervolt_1PhaseForm(variables))
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    dlg.GetControls();
                }
            }
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        /// <summary>
        /// Copies the identity fields into a new instance. Channels and the associated channel tool
        /// stay unset on the clone.
        /// </summary>
        public IDeviceTool VirtualClone()
        {
            Mastervolt_1Phase res = new Mastervolt_1Phase(m_DeviceId, m_SubId, m_SerialNumber);
            return res;
        }

        public bool Obsolete
        {
            get { return false; }
        }
        /// <summary>
        /// Returns null, so this tool supplies no dynamic tools.
        /// </summary>
        public IDeviceTool[] CreateDynamicTools()
        {
            return null;
        }
        #endregion
    }
}
