/*
 * One row of the variable table: where a value sits in a received frame, the offset and mask bit
 * used to write it, its value type and byte length, the frame it belongs to, and a display label.
 * It is a mutable container, and the constructor sets every field.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Daikin
{
    public class DaikinVariableDefinition
    {
        private DaikinVariableKind m_DaikinVariableKind;
        /// <summary>
        /// Byte offset of the value within a received frame of type m_FrameType.
        /// </summary>
        private int m_ReadOffset;
        /// <summary>
        /// Together with m_WriteMask, this is 0 in the table entries labelled read-only.
        /// </summary>
        private int m_WriteOffset;
        /// <summary>
        /// In the table each writable entry uses a distinct single bit.
        /// </summary>
        private byte m_WriteMask;

        private DaikinVariableType m_ValueType;
        private DaikinFrameType m_FrameType;
        /// <summary>
        /// Size of the value in bytes: 2 for Int16, 4 for Int32 and Float, 1 for Byte, and the
        /// field width for strings.
        /// </summary>
        private int m_Length;
        private string m_FullName;

        public DaikinVariableKind DaikinVariableKind
        {
            get
            {
                return m_DaikinVariableKind;
            }
            set
            {
                m_DaikinVariableKind = value;
            }
        }

        public int ReadOffset
        {
            get
            {
                return m_ReadOffset;
            }
            set
            {
                m_ReadOffset = value;
            }
        }

        public int WriteOffset
        {
            get
            {
                return m_WriteOffset;
            }
            set
            {
                m_WriteOffset = value;
            }
        }

        public byte WriteMask
        {
            get
            {
                return m_WriteMask;
            }
            set
            {
                m_WriteMask = value;
            }
        }

        public DaikinVariableType ValueType
        {
            get
            {
                return m_ValueType;
            }
            set
            {
                m_ValueType = value;
            }
        }

        public DaikinFrameType FrameType
        {
            get
            {
                return m_FrameType;
            }
            set
            {
                m_FrameType = value;
            }
        }

        public int Length
        {
            get
            {
                return m_Length;
            }
            set
            {
                m_Length = value;
            }
        }

        public string FullName
        {
            get
            {
                return m_FullName;
            }
            set
            {
                m_FullName = value;
            }
        }

        /// <summary>
        /// The parameter named variableType sets the kind. The length comes before the frame type,
        /// so the table rows read kind, offsets, mask, type, length, frame, label.
        /// </summary>
        public DaikinVariableDefinition(DaikinVariableKind variableType, int readOffset, int writeOffset, byte writeMask, DaikinVariableType valueType, int length, DaikinFrameType frameType, string fullName)
        {
            m_DaikinVariableKind = variableType;
            m_ReadOffset = readOffset;
            m_WriteOffset = writeOffset;
            m_WriteMask = writeMask;
            m_ValueType = valueType;
            m_Length = length;
            m_FrameType = frameType;
            m_FullName = fullName;
        }
    }
}
