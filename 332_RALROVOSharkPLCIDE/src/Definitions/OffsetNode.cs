/*
 * OffsetNode is a value type that records where a variable, or a field reached by a path inside
 * it, lies in the image: its type section and its overall offset. GetFullPathEscaped joins the
 * escaped variable name and the path into one string.
 */
using System;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// With a variable and its free path FieldPath describes at which overall offset it is.
    /// </summary>
    public struct OffsetNode
    {
        /// <summary>
        /// The backing flag is stored inverted, so a default-constructed node has m_NotEmpty false
        /// and reads as IsEmpty true.
        /// </summary>
        public bool IsEmpty
        {
            get => !m_NotEmpty;
            set => m_NotEmpty = !value;
        }

        private bool m_NotEmpty;
        public bool IsResolved;
        public IIdentifier SharkVariable;
        public string FieldPath;
        public DataTypeSection Type;
        public UInt32 Offset;

        public string GetFullPathEscaped()
        {
            // With no variable the result is an empty string, even if FieldPath is set.
            if (SharkVariable == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(FieldPath))
            {
                return SharkVariable.EscapedValue;
            }

            // FieldPath is appended exactly as it is, with no separator added between it and the
            // variable name.
            return SharkVariable.EscapedValue + FieldPath;
        }
    }
}
