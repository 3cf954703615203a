/*
 * Holds one variable entry read from a semicolon-separated tag configuration line, and shows it as
 * namespace and name joined by a dot. ParseFromLine fills the fields by position, then picks the
 * parent type family from an optional seventh field when the major version is above zero, falling
 * back to Tag otherwise.
 */
using System;
using System.Windows.Forms;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SSCP.Editor
{
    internal class VariableListItem
    {
        private string m_Namespace;
        private string m_VariableName;
        private uint m_CommId;
        private uint m_Offset;
        private string m_STType;
        private uint m_Length;
        private ParentTypeFamilyKind m_ParentTypeFamily;

        public string Namespace
        {
            get
            {
                return m_Namespace;
            }
            set
            {
                m_Namespace = value;
            }
        }
        public string VariableName
        {
            get
            {
                return m_VariableName;
            }
            set
            {
                m_VariableName = value;
            }
        }
        public uint CommId
        {
            get
            {
                return m_CommId;
            }
            set
            {
                m_CommId = value;
            }
        }
        public uint Offset
        {
            get
            {
                return m_Offset;
            }
            set
            {
                m_Offset = value;
            }
        }
        public string STType
        {
            get
            {
                return m_STType;
            }
            set
            {
                m_STType = value;
            }
        }
        public uint Length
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

        public ParentTypeFamilyKind ParentTypeFamily
        {
            get { return m_ParentTypeFamily; }
            set { m_ParentTypeFamily = value; }
        }

        public override string ToString()
        {
            // For example, Namespace "Area" and VariableName "Speed" give "Area.Speed".
            return string.Format ("{0}.{1}", Namespace, VariableName);
        }

        public static VariableListItem ParseFromLine(string line, int majorVersion, int minorVersion)
        {
            VariableListItem item = new VariableListItem();

            string[] parts;

            // Fields 0 to 5 are required: a line with fewer than six parts throws before the try
            // block. A non-numeric or out-of-range number in fields 3 to 5 also makes Convert
            // throw, so the line is not parsed.
            parts = line.Split(';');

            item.Namespace = parts[0];
            // Every '$' is removed, wherever it appears, so "$Speed$" becomes "Speed".
            item.VariableName = parts[1].Replace("$", "");
            item.STType = parts[2].Replace("$", "");
            item.CommId = Convert.ToUInt32(parts[3]);
            item.Offset = Convert.ToUInt32(parts[4]);
            item.Length = Convert.ToUInt32(parts[5]);

            // A missing seventh field or an unrecognised name throws here, and the catch turns
            // either case into Tag instead of rejecting the whole line.
            try
            {
                if (majorVersion > 0) // Meaningless at the moment to write into any tag configuration file version lower than v1
                {
                    // The match ignores case, so "tag" and "TAG" both parse.
                    item.ParentTypeFamily = (ParentTypeFamilyKind)Enum.Parse(typeof(ParentTypeFamilyKind), parts[6], true);
                }
                else
                {
                    // Lines from version 0 files are not read for a seventh field, so Tag is
                    // assigned directly.
                    item.ParentTypeFamily = (ParentTypeFamilyKind)RALROVO.JalmeDor.SCADA.Drawing.ParentTypeFamilyKind.Tag;
                }
            }
            catch
            {
                item.ParentTypeFamily = RALROVO.JalmeDor.SCADA.Drawing.ParentTypeFamilyKind.Tag;
            }

            return item;
        }
    }
}
