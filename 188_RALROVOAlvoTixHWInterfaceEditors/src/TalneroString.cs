/*
 * Acts as the device tool for one string device on the Talnero driver. It reports fixed identity
 * strings and builds that device's variable set through TalneroCommon. It stamps every variable
 * with the node and device ids given at construction, and those ids never change afterwards. It
 * formats a description from a variable's address and opens a modal form for editing. Channels and
 * the associated channel tool are only stored for the caller to read back.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using RALROVO.AlvoTix.Engine.Shared.Configuration;

using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;


namespace RALROVO.AlvoTix.HW.Interface.Editors.Talnero
{
    /// <summary>
    /// Editor tool for one string box on the Talnero bus, identified by node and serial number.
    /// </summary>
    public class TalneroString : IDeviceTool
    {
        /// <summary>
        /// ToolType
        /// </summary>
        public static readonly Guid TalneroStringGUID = new Guid("4607f09b-b7a5-41b4-9e02-9abd2a76e846");

        /// <summary>
        /// Being static, this check needs no instance, and SupportsDriver forwards to it so both
        /// give the same answer.
        /// </summary>
        internal static bool AcceptsDriver(Guid driver_type_guid)
        {
            return (driver_type_guid == TalneroDriver.DriverGUID);
        }

        private AlvoTixChannels m_channels;

        public IChannelTool m_associated_channel_tool = null;

        /// <summary>
        /// Only the constructors set these ids; CreateVariables copies them into every variable it
        /// returns and VirtualClone carries them into the copy.
        /// </summary>
        int m_NodeId = 0;
        int m_DeviceId = 0;

        /// <summary>
        /// The parameterless form gives node 0 and device 0.
        /// </summary>
        public TalneroString() : this(0, 0) { }

        public TalneroString(int nodeId, int deviceId)
        {
            m_NodeId = nodeId;
            m_DeviceId = deviceId;
        }

        public Guid ToolGUID
        {
            get { return TalneroString.TalneroStringGUID; }
        }

        public String DeviceDescription
        {
            get { return "SmartConnect"; }
        }

        public String DeviceManufacturer
        {
            get { return "Talnero"; }
        }

        public String DeviceName
        {
            get { return "StringBox"; }
        }

        public IChannelTool AssociatedChannelTool
        {
            get { return m_associated_channel_tool; }
            set { m_associated_channel_tool = value; }
        }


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

        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            return null;
        }

        public String GetDescription(CommunicationVariable[] variables)
        {
            try
            {
                // Any failure here, whether an empty array, a null entry, or parameters that are
                // not a TalneroAddress, falls through to the catch and shows "?" instead of
                // throwing into the caller.
                TalneroAddress addr = variables[0].CommunicationParameters as TalneroAddress;
                // Example: node 5 and device 1234 give "[05] String [S/N 1234]"; D2 pads the node
                // to at least two digits but never truncates wider values such as 123.
                return String.Format("[{0:D2}] {1} [S/N {2}]", addr.NodeId, "String", addr.DeviceId);
            }
            catch { return "?"; }
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            List<CommunicationVariable> variables = new List<CommunicationVariable>();

            // AddVariables fills the empty list with the variable set for the String device type,
            // whose addresses are filled in below.
            TalneroCommon.AddVariables(variables, DeviceType.String);
            CommunicationVariable[] ret = variables.ToArray();

            // Every variable gets the same node and device ids, so the whole set addresses this
            // one device.
            for(int i=0; i < ret.Length; i++)
            {
                TalneroCommon.SetDeviceVariableAddress(ret[i], m_NodeId, m_DeviceId);
            }

            return ret;
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            using (TalneroStringForm talneroStringForm = new TalneroStringForm(variables))
            {
                // The form's GetControls runs only when the dialog ends with OK; any other result
                // skips it, and the using block disposes the form either way.
                if (talneroStringForm.ShowDialog() == DialogResult.OK)
                {
                    talneroStringForm.GetControls();
                }
            }
        }

        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        public IDeviceTool VirtualClone()
        {
            // Only the two ids are copied, so the clone starts with Channels and
            // AssociatedChannelTool unset.
            return new TalneroString(this.m_NodeId, this.m_DeviceId);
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
