/*
 * Holds one row of the device definition table: a display name, the device kinds it applies to,
 * the command and value kind used to read it, a unit, and a block status. Instances are plain
 * mutable holders with no argument checks, and the short constructor defaults the block status to
 * None.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Fronius
{
    public class FroniusVariable
    {
        private string m_VariableName;
        private FroniusDeviceBoxKind m_DeviceBoxFlag;
        private CommandId m_CommandId;
        private ValueKind m_ValueKind;
        private string m_Unit;
        private CommunicationBlockStatus m_BlockStatus;

        public string VariableName
        {
            get { return m_VariableName; }
            set { m_VariableName = value; }
        }

        /// <summary>
        /// A flag set; FroniusCommon keeps a row for a device kind only when every bit of that kind
        /// is present here.
        /// </summary>
        public FroniusDeviceBoxKind DeviceBoxFlag
        {
            get { return m_DeviceBoxFlag; }
            set { m_DeviceBoxFlag = value; }
        }

        public CommandId CommandId
        {
            get { return m_CommandId; }
            set { m_CommandId = value; }
        }

        public ValueKind ValueKind
        {
            get { return m_ValueKind; }
            set { m_ValueKind = value; }
        }

        public string Unit
        {
            get { return m_Unit; }
            set { m_Unit = value; }
        }

        public CommunicationBlockStatus BlockStatus
        {
            get { return m_BlockStatus; }
            set { m_BlockStatus = value; }
        }

        /// <summary>
        /// Used for read-only rows; it delegates to the full constructor so that all six fields are
        /// assigned in one place.
        /// </summary>
        public FroniusVariable(string variableName, FroniusDeviceBoxKind deviceBoxFlag, CommandId commandId, ValueKind valueKind, string unit)
            :this(variableName, deviceBoxFlag, commandId, valueKind, unit, CommunicationBlockStatus.None)
        {
        }

        public FroniusVariable(string variableName, FroniusDeviceBoxKind deviceBoxFlag, CommandId commandId, ValueKind valueKind, string unit, CommunicationBlockStatus blockStatus)
        {
            m_VariableName = variableName;
            m_DeviceBoxFlag = deviceBoxFlag;
            m_CommandId = commandId;
            m_ValueKind = valueKind;
            m_Unit = unit;
            m_BlockStatus = blockStatus;
        }
    }
}
