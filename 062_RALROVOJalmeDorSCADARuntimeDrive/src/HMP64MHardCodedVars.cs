/*
 * Holds the fixed catalogue of HMP64M variables that the editor can offer. One class describes a
 * variable: its name, its type, whether it is read as STATUS or MEMORY, and where its value sits.
 * That location is a memory address, a byte offset and length, a bit offset and length, and a
 * memory destination. A second class holds a public static array with one entry per predefined
 * variable. Since the array and its entries are shared and have setters, any change to an entry is
 * seen by every reader of the table.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.HMP64M.Editor
{
    internal class HMP64MVariableDefinition
    {
        /// <summary>
        /// Every field is set by the full constructor and exposed through a matching get/set
        /// property.
        /// </summary>
        private string m_VariableName;
        private CommunicationType m_CommunicationType;
        private VariableType m_VariableType;
        private int m_MemoryAddress;
        private int m_Offset;
        private int m_Length;
        private int m_BitOffset;
        private int m_BitLength;
        private MemoryDestination m_MemoryDestination;

        public string VariableName { get { return m_VariableName; } set { m_VariableName = value; } }
        public CommunicationType CommunicationType { get { return m_CommunicationType; } set { m_CommunicationType = value; } }
        public VariableType VariableType { get { return m_VariableType; } set { m_VariableType = value; } }
        public int MemoryAddress { get { return m_MemoryAddress; } set { m_MemoryAddress = value; } }
        public int Offset { get { return m_Offset; } set { m_Offset = value; } }
        public int Length { get { return m_Length; } set { m_Length = value; } }
        public int BitOffset { get { return m_BitOffset; } set { m_BitOffset = value; } }
        public int BitLength { get { return m_BitLength; } set { m_BitLength = value; } }
        public MemoryDestination MemoryDestination { get { return m_MemoryDestination; } set { m_MemoryDestination = value; } }

        /// <summary>
        /// The short form fixes memoryAddress at 0 and MemoryDestination at DISPLAY_INCREMENTAL.
        /// The STATUS entries and the first MEMORY entry of the table are built this way.
        /// </summary>
        public HMP64MVariableDefinition(string variableName, VariableType variableType, CommunicationType communicationType,
            int offset, int length, int bitOffset, int bitLength) : this(variableName, variableType, communicationType, 0,
            offset, length, bitOffset, bitLength, MemoryDestination.DISPLAY_INCREMENTAL)
        {
        }

        public HMP64MVariableDefinition(string variableName, VariableType variableType, CommunicationType communicationType, int memoryAddress,
            int offset, int length, int bitOffset, int bitLength, MemoryDestination memoryDestination)
        {
            m_VariableName = variableName;
            m_VariableType = variableType;
            m_CommunicationType = communicationType;
            m_MemoryAddress = memoryAddress;
            m_Offset = offset;
            m_Length = length;
            m_BitOffset = bitOffset;
            m_BitLength = bitLength;
            m_MemoryDestination = memoryDestination;
        }

        /// <summary>
        /// Returns only the name, so anything that shows a definition through ToString shows that
        /// name. Both "User defined" entries therefore display the same text.
        /// </summary>
        public override string ToString()
        {
            return this.m_VariableName;
        }

    }

    internal class HMP64MEditorDefinition
    {
        public HMP64MEditorDefinition()
        {
        }

        /// <summary>
        /// Each STATUS offset is mostly the previous offset plus its length, for example 5+2=7,
        /// 7+3=10 and 10+3=13. The exceptions are Quarter time (offset 2, length 2, bits 0 and 10)
        /// and Quarter estimate (offset 3, length 2, bits 4 and 12). Both of these span position 3,
        /// and they are the only entries with nonzero bit values. The four MEMORY entries use the
        /// long constructor with DISPLAY_ABSOLUTE, offset 3 and length 2 at addresses 32/34 for
        /// tariff 1 and 80/82 for tariff 2. The two "User defined" entries differ only in
        /// CommunicationType.
        /// </summary>
        public static HMP64MVariableDefinition[] HMP64MVariablesDefinition = new HMP64MVariableDefinition[]
        {
            new HMP64MVariableDefinition("User defined", VariableType.USER_DEFINED, CommunicationType.STATUS, 0, 1, 0, 0),
            new HMP64MVariableDefinition("User defined", VariableType.USER_DEFINED, CommunicationType.MEMORY, 0, 1, 0, 0),
            new HMP64MVariableDefinition("Outputs", VariableType.OUTPUTS, CommunicationType.STATUS, 0, 1, 0, 0),
            new HMP64MVariableDefinition("System status", VariableType.SYSTEM_STATUS, CommunicationType.STATUS, 1, 1, 0, 0),
            new HMP64MVariableDefinition("Quarter time [s]", VariableType.QUARTER_TIME, CommunicationType.STATUS, 2, 2, 0, 10),
            new HMP64MVariableDefinition("Quarter estimate [kWh]", VariableType.QUARTER_ESTIMATE, CommunicationType.STATUS, 3, 2, 4, 12),
            new HMP64MVariableDefinition("MainMeter - Counter", VariableType.MAIN_METER_COUNTER, CommunicationType.STATUS, 5, 2, 0, 0),
            new HMP64MVariableDefinition("MainMeter - Impulse diff [ms]", VariableType.MAIN_METER_IMPULSE_DIFF, CommunicationType.STATUS, 7, 3, 0, 0),
            new HMP64MVariableDefinition("Input1 - Impulse diff [ms]", VariableType.INPUT1_IMPULSE_DIFF, CommunicationType.STATUS, 10, 3, 0, 0),
            new HMP64MVariableDefinition("Input1 - Counter", VariableType.INPUT1_COUNTER, CommunicationType.STATUS, 13, 2, 0, 0),
            new HMP64MVariableDefinition("Input2 - Impulse diff [ms]", VariableType.INPUT2_IMPULSE_DIFF, CommunicationType.STATUS, 15, 3, 0, 0),
            new HMP64MVariableDefinition("Input2 - Counter", VariableType.INPUT2_COUNTER, CommunicationType.STATUS, 18, 2, 0, 0),
            new HMP64MVariableDefinition("QuarterMax tariff 1. [kWh]", VariableType.QUARTER_MAX_TARIFF1, CommunicationType.MEMORY, 32, 3, 2, 0, 0, MemoryDestination.DISPLAY_ABSOLUTE),
            new HMP64MVariableDefinition("TechnologyMax tariff 1. [kWh]", VariableType.TECHNOLOGY_MAX_TARIFF1, CommunicationType.MEMORY, 34, 3, 2, 0, 0, MemoryDestination.DISPLAY_ABSOLUTE),
            new HMP64MVariableDefinition("QuarterMax tariff 2. [kWh]", VariableType.QUARTER_MAX_TARIFF2, CommunicationType.MEMORY, 80, 3, 2, 0, 0, MemoryDestination.DISPLAY_ABSOLUTE),
            new HMP64MVariableDefinition("TechnologyMax tariff 2. [kWh]", VariableType.TECHNOLOGY_MAX_TARIFF2, CommunicationType.MEMORY, 82, 3, 2, 0, 0, MemoryDestination.DISPLAY_ABSOLUTE)
        };
    }
}
