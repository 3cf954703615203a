/*
 * Describes one Daikin data point as a one-byte address plus the variable kind to access, and
 * saves and loads those two values as XML elements. ReadFrom and WriteTo hand the XML load and
 * save methods to LegacyXmlSerialization, so both persistence paths share one element layout. The
 * address byte is split into three numbers for the display string, and cloning copies both fields
 * into a new instance.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Daikin
{
    public class DaikinAddress : ICommunicationParameters
    {
        public string DefaultName => "daikinAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        private byte m_Address;
        private DaikinVariableKind m_VariableType;

        public byte Address
        {
            get
            {
                return m_Address;
            }
            set
            {
                m_Address = value;
            }
        }

        public DaikinVariableKind VariableType
        {
            get
            {
                return m_VariableType;
            }
            set
            {
                m_VariableType = value;
            }
        }

        #region ICommunicationParameters Members

        public Guid DriverGuid
        {
            get { return DaikinDriver.DriverGUID; }
        }

        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        /// <summary>
        /// Splits the byte into blocks of 64, groups of 16 and a position 0-15. For example, 70
        /// gives 70/64+1 = 2, (70%64)/16+1 = 1 and 70%16 = 6, so the result is "2:1-6 Status". For
        /// 0-255 the first two numbers run from 1 to 4.
        /// </summary>
        public string ReadAddressString
        {
            get
            {
                return String.Format("{0}:{1}-{2} {3}", m_Address / 64 + 1, (m_Address % 64) / 16 + 1, m_Address % 16, m_VariableType.ToString());
            }
        }

        /// <summary>
        /// Reads and writes use the same address text.
        /// </summary>
        public string WriteAddressString
        {
            get { return ReadAddressString; }
        }

        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
            text_writer.WriteElementString("VariableKind", m_VariableType.ToString());
        }

        /// <summary>
        /// Reading stops at the end tag of the CommParams element, or when ReadAndMoveToContent
        /// returns false.
        /// </summary>
        public void LoadCommunicationParametersFromXML(XmlReader commParamsReader)
        {
            // Defaults are reset first, so a missing element leaves Address 0 and kind Status.
            m_Address = 0;
            m_VariableType = DaikinVariableKind.Status;

            while (Auxiliary.ReadAndMoveToContent(commParamsReader))
            {
                // Empty elements are skipped, so they also keep the defaults.
                if (commParamsReader.NodeType == XmlNodeType.Element && !commParamsReader.IsEmptyElement)
                {
                    switch (commParamsReader.LocalName)
                    {
                        case "Address":
                            // XmlConvert.ToByte throws on text that is not a number in 0-255.
                            m_Address = XmlConvert.ToByte(commParamsReader.ReadString());
                            break;
                        case "VariableKind":
                            // Enum.Parse is case-sensitive here and throws on a name that is not a
                            // DaikinVariableKind member.
                            m_VariableType = (DaikinVariableKind)Enum.Parse(typeof(DaikinVariableKind), commParamsReader.ReadString());
                            break;
                    }
                }
                if (commParamsReader.LocalName == "CommParams" && commParamsReader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
            }
        }

        public ICommunicationParameters CloneCommunicationParameters()
        {
            DaikinAddress ret = new DaikinAddress();
            ret.Address = m_Address;
            ret.VariableType = m_VariableType;
            return ret;
        }

        /// <summary>
        /// Returns a new description with default values on every call.
        /// </summary>
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }

        #endregion

        public DaikinAddress()
        {
        }
    }
}
