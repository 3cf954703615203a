using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Talnero
{
    /// <summary>
    /// Inverter device on the Talnero CAN driver that creates its variables in one step, without an
    /// edit dialog at creation time.
    /// </summary>
    public class TalneroInverter : IDeviceTool
    {
        public static readonly Guid TalneroInverterGUID = new Guid("1323395B-559D-413E-BE70-A4E66D4A5E3B");

        private AlvoTixChannels m_channels;

        public IChannelTool m_associated_channel_tool;

        private int m_NodeId = 0;
        private int m_DeviceId = 0;

        internal static bool AcceptsDriver(Guid driver_type_guid)
        {
            // Only the Talnero driver is accepted.
            return (driver_type_guid == TalneroDriver.DriverGUID);
        }

        public TalneroInverter()
            : this(0, 0)
        {
        }

        public TalneroInverter(int nodeId, int deviceId)
        {
            m_NodeId = nodeId;
            m_DeviceId = deviceId;
        }

        #region IDeviceTool Members
        public Guid ToolGUID
        {
            get { return TalneroInverterGUID; }
        }

        public string DeviceDescription 
        {
            get { return "Inverter/CAN converter"; }
        }

        public string DeviceManufacturer 
        {
            get { return "Talnero"; }
        }

        public string DeviceName
        {
            get { return "Inverter"; }
        }

        public IChannelTool AssociatedChannelTool
        {
            get { return m_associated_channel_tool; }
            set { m_associated_channel_tool = value; }
        }

        public AlvoTixChannels Channels
        {
            set { m_channels = value; }
            get { return m_channels; }
        }

        public DriverEditorsManager DriverEditorsManager
        {
            set { /* nothing here */ }
            get { return null; }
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

        public List<CommunicationVariable> ReplaceVariables(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] own_variables, CommDataList data_list)
        {
            // InverterCAN does not replace variables
            return null; 
        }

        public string GetDescription(CommunicationVariable[] variables)
        {
            try
            {
                // Only the first variable is read, as every variable this tool creates carries the
                // same node and serial number. An empty array, a null array or parameters that are
                // not a TalneroAddress all end in the catch and give "?".
                TalneroAddress address = variables[0].CommunicationParameters as TalneroAddress;
                // Node 3 with serial 12345 gives "[03] Inverter [S/N 12345]"; the node is padded
                // to two digits.
                return String.Format("[{0:00}] Inverter [S/N {1}]", address.NodeId, address.DeviceId);
            }
            catch
            {
                return "?";
            }
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            // This device creates all the necessary variables without editing anything
            List<CommunicationVariable> variables = new List<CommunicationVariable>();

            TalneroCommon.AddVariables(variables, DeviceType.INVERTER);

            CommunicationVariable[] var_array = variables.ToArray();

            for (int nn = 0; nn < var_array.Length; ++nn)
            {
                // Every created variable gets the same node and serial number, so the values given
                // at construction decide the whole device; the parameterless constructor leaves
                // both at zero.
                TalneroCommon.SetDeviceVariableAddress(var_array[nn], m_NodeId, m_DeviceId);
            }
            return var_array; 
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            using (TalneroInverterForm f = new TalneroInverterForm(variables))
            {
                if (f.ShowDialog() == DialogResult.OK)
                {
                    // The form's controls are only read back when the user confirms with OK; on
                    // cancel the variables are left as they were.
                    f.GetControls();
                }
            }
        }

        public CommunicationVariable[] GetVariables()
        {
            // Actually creation and edit are the same thing. There's no specific editing
            return null;
        }

        public IDeviceTool VirtualClone()
        {
            // The clone keeps only node and serial number; channels and the associated channel
            // tool are not carried over and must be set again.
            TalneroInverter d = new TalneroInverter(m_NodeId, m_DeviceId);
            return d;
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
}
