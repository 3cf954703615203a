/*
 * Locates an alarm point within the parsed VM image: the variable's section, the offset inside it,
 * and the data type section found there.
 */
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class AlarmVmInfoDefinition
    {
        #region Properties

        /// <summary>
        /// The variable section's own Type for a whole-variable alarm point, or the type found at
        /// the end of the field path.
        /// </summary>
        private DataTypeSection m_DataTypeSection;
        public DataTypeSection DataTypeSection
        {
            get { return m_DataTypeSection; }
            set { m_DataTypeSection = value; }
        }

        /// <summary>
        /// Zero when the variable itself is the alarm point; otherwise the value from
        /// Image.TryCalculateOffsetByPath.
        /// </summary>
        private uint m_Offset;
        public uint Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }

        private VariableSection m_VariableSection;
        public VariableSection VariableSection
        {
            get { return m_VariableSection; }
            set { m_VariableSection = value; }
        }
        #endregion

        public AlarmVmInfoDefinition(VariableSection variableSection, uint offset, DataTypeSection dataTypeSection)
        {
            m_VariableSection = variableSection;
            m_Offset = offset;
            m_DataTypeSection = dataTypeSection;
        }
    }
}
