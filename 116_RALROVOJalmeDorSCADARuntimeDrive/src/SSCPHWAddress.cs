/*
 * Describes where one variable lives on an SSCP device and how it is typed, and lets the runtime
 * print, save, load and copy that description. The constructor and the XML loader both start from
 * SetDefaultValues, so any field missing from saved XML keeps its default. The saver writes one
 * child element per field, and the loader reads them back by element name until it reaches the
 * closing CommParams element. ToString supplies both the read and the write address strings.
 * GetVariableDefinition passes CommId, Offset and Length to the parser library.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Globalization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SSCP
{
    public class SSCPHWAddress : ICommunicationParameters
    {
        #region Fields

        int m_Address; // SSCP address

        uint m_CommId;
        uint m_Length;
        uint m_Offset;

        ElementarySTType m_ElementaryType;

        bool m_TimeIsSytemRtc;
        string m_VListName;

        ParentTypeFamilyKind m_ParentTypeFamily;

        #endregion

        #region Properties

        public int Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }

        public uint CommId
        {
            get { return m_CommId; }
            set { m_CommId = value; }
        }

        public uint Length
        {
            get { return m_Length; }
            set { m_Length = value; }
        }

        public uint Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }

        public ElementarySTType ElementaryType
        {
            get { return m_ElementaryType; }
            set { m_ElementaryType = value; }
        }

        public bool TimeIsSystemRtc
        {
            get { return m_TimeIsSytemRtc; }
            set { m_TimeIsSytemRtc = value; }
        }

        public string VListName
        {
            get { return m_VListName; }
            set { m_VListName = value; }
        }

        public ParentTypeFamilyKind ParentTypeFamily
        {
            get { return m_ParentTypeFamily; }
            set { m_ParentTypeFamily = value; }
        }

        #endregion

        public SSCPHWAddress()
            : base()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// Shared by the constructor and the loader; resetting at the start of a load means a
        /// reused instance keeps none of its earlier values when elements are absent.
        /// </summary>
        private void SetDefaultValues()
        {
            m_Address = 1;
            m_Offset = 0;
            m_Length = 0;
            m_ElementaryType = ElementarySTType.BYTE;
            m_CommId = 0;
            m_TimeIsSytemRtc = false;
            m_VListName = "";

            m_ParentTypeFamily = ParentTypeFamilyKind.None;
        }

        /// <summary>
        /// Joins five fields with dots using the invariant culture, so numbers never take
        /// culture-specific formatting; Address 1, CommId 7, BYTE, Length 0 and Offset 4 give
        /// "1.7.BYTE.0.4". VListName, TimeIsSystemRtc and ParentTypeFamily are left out, so two
        /// addresses that differ only in those print the same.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}.{4}", this.Address, this.CommId, this.ElementaryType, this.Length, this.Offset);
        }

        #region ICommunicationParameters Members

        /// <summary>
        /// Ties these parameters to the SSCP driver through its GUID.
        /// </summary>
        public Guid DriverGuid
        {
            get { return SSCPDriver.DriverGUID; }
        }

        /// <summary>
        /// Reads and writes use the same address string.
        /// </summary>
        public string ReadAddressString
        {
            get { return ToString(); }
        }

        public string WriteAddressString
        {
            get { return ToString(); }
        }

        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        /// <summary>
        /// Writes inside whatever element the caller has open; the caller supplies the enclosing
        /// CommParams element where the loader stops. Enums are written by member name, so renaming
        /// a member makes older saved values fail to parse, and they silently fall back to the
        /// default.
        /// </summary>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            System.Xml.XmlWriter w = text_writer;

            // XmlConvert produces culture-invariant text that the XmlConvert calls in the loader
            // can parse back.
            w.WriteElementString("Address", XmlConvert.ToString(m_Address));
            w.WriteElementString("CommId", XmlConvert.ToString(this.CommId));
            w.WriteElementString("Length", XmlConvert.ToString(this.Length));
            w.WriteElementString("Offset", XmlConvert.ToString(this.Offset));
            w.WriteElementString("ElementaryType", m_ElementaryType.ToString());
            w.WriteElementString("TimeIsSystemRtc", XmlConvert.ToString(m_TimeIsSytemRtc));
            w.WriteElementString("VListName", m_VListName);
            w.WriteElementString("ParentTypeFamily", m_ParentTypeFamily.ToString());
        }

        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            System.Xml.XmlReader r = comm_params_reader;

            SetDefaultValues();

            // Each pass moves the reader on through the child nodes of the parameters block.
            while (Auxiliary.ReadAndMoveToContent(r))
            {
                // Empty elements such as <VListName/> are skipped, so that field keeps its default
                // instead of being set to an empty value.
                if ((r.NodeType == XmlNodeType.Element) && !r.IsEmptyElement)
                {
                    // Element names that match no case are ignored.
                    switch (r.LocalName)
                    {
                        case "Address":
                            {
                                // Every case swallows its own parse failure, so one malformed
                                // value leaves only that field at its default and the other fields
                                // still load.
                                try
                                {
                                    m_Address = XmlConvert.ToInt32(r.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "CommId":
                            {
                                try
                                {
                                    this.CommId = (uint)XmlConvert.ToInt32(r.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "Offset":
                            {
                                try
                                {
                                    this.Offset = (uint)XmlConvert.ToInt32(r.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "Length":
                            {
                                try
                                {
                                    this.Length = (uint)XmlConvert.ToInt32(r.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "ElementaryType":
                            {
                                try
                                {
                                    // Enum.Parse matches the member name that the saver wrote; an
                                    // unknown name throws, and the field stays at BYTE.
                                    m_ElementaryType = (ElementarySTType)Enum.Parse(typeof(ElementarySTType), r.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "TimeIsSystemRtc":
                            {
                                try
                                {
                                    m_TimeIsSytemRtc = XmlConvert.ToBoolean(r.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "VListName":
                            {
                                try
                                {
                                    m_VListName = r.ReadString();
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "ParentTypeFamily":
                            {
                                try
                                {
                                    m_ParentTypeFamily = (ParentTypeFamilyKind)Enum.Parse(typeof(ParentTypeFamilyKind), r.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                    }
                }
                // Checked after the switch on every node, so reading stops at the end tag of the
                // enclosing CommParams element instead of running on into content that follows it.
                if ((r.LocalName == "CommParams") && (r.NodeType == XmlNodeType.EndElement))
                {
                    // Exit loop
                    break;
                }
            }
        }

        /// <summary>
        /// Copies all eight fields into a new instance, so changing the clone leaves this address
        /// unchanged.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            SSCPHWAddress result = new SSCPHWAddress();

            result.Address = this.Address;
            result.ElementaryType = this.ElementaryType;
            result.CommId = this.CommId;
            result.Length = this.Length;
            result.Offset = this.Offset;
            result.TimeIsSystemRtc = this.TimeIsSystemRtc;
            result.VListName = this.VListName;

            result.ParentTypeFamily = this.ParentTypeFamily;

            return result;
        }

        /// <summary>
        /// Returns a default-constructed description; no field of this address feeds into it.
        /// </summary>
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }

        #endregion

        /// <summary>
        /// The definition identifies the data only by CommId, Offset and Length; Address and
        /// ElementaryType are not passed on.
        /// </summary>
        public VariableDefinition GetVariableDefinition()
        {
            return new VariableDefinition(CommId, Offset, Length);
        }
    }
}
