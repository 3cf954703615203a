/*
 * Describes one Solutronic variable by name. It locates the variable by memory address, byte
 * offset and length, and by bit offset and bit length. The constructor stores the six values as
 * given, without checks, and every property stays writable afterwards.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Solutronic.Editor
{
    class SolutronicVariableDefinition
    {
        public SolutronicVariableDefinition(string variableName, int memoryAddress, int offset, int length, int bitOffset, int bitLength)
        {
            m_VariableName  = variableName;
            m_MemoryAddress = memoryAddress;
            m_Offset        = offset;
            m_Length        = length;
            m_BitOffset     = bitOffset;
            m_BitLength     = bitLength;
        }

        /// <summary>
        /// Returns only the variable name, so any code that formats an instance as text shows that
        /// name.
        /// </summary>
        public override string ToString()
        {
            return m_VariableName;
        }

        private int m_Length;

        public int Length
        {
            get { return m_Length; }
            set { m_Length = value; }
        }
        private int m_Offset;

        public int Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }
        private int m_MemoryAddress;

        public int MemoryAddress
        {
            get { return m_MemoryAddress; }
            set { m_MemoryAddress = value; }
        }
        private string m_VariableName;

        public string VariableName
        {
            get { return m_VariableName; }
            set { m_VariableName = value; }
        }

        private int m_BitOffset;

        public int BitOffset
        {
            get { return m_BitOffset; }
            set { m_BitOffset = value; }
        }

        private int m_BitLength;

        public int BitLength
        {
            get { return m_BitLength; }
            set { m_BitLength = value; }
        }
    }
}
