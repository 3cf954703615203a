/*
 * Describes where one variable's value comes from on the device: the device address, the SSK
 * function to request and a byte offset into the reply data. The driver reads these fields in
 * UpdateItem, ParseValue and GetRelatedItems, where all items sharing an address and function are
 * served by one reply. ToString supplies the address text used for both reading and writing, and
 * the XML methods persist the three fields as integers.
 */
using System;
using System.Xml;
using System.Globalization;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.PecontSSK
{
    public class PecontSSKHWAddress : ICommunicationParameters
    {
        public string DefaultName => "pecontSSKHWAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        /// <summary>
        /// Sent as two hex characters and echoed in byte 0 of the decoded reply, so only its low 8
        /// bits take part.
        /// </summary>
        private int m_Address;
        private SSK_Function m_Function;
        /// <summary>
        /// Byte offset into the reply data; ParseValue reads bytes Offset+3 and Offset+4 of the
        /// decoded buffer, so even values such as 0, 2 and 4 select successive 16-bit values.
        /// </summary>
        private int m_Offset;

        public int Address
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

        public SSK_Function Function
        {
            get
            {
                return m_Function;
            }
            set
            {
                m_Function = value;
            }
        }

        public int Offset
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

        public PecontSSKHWAddress()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// Defaults: address 0, the status function, offset 0.
        /// </summary>
        private void SetDefaultValues()
        {
            m_Address = 0;
            m_Function = SSK_Function.SSK_Status;
            m_Offset = 0;
        }

        /// <summary>
        /// Status addresses have no value index, so they show as, e.g., "5.SSK_Status". Other
        /// functions add a 1-based index derived from the byte offset, so address 5, SSK_Average
        /// and Offset 4 give "5.SSK_Average.3".
        /// </summary>
        public override string ToString()
        {
            if (m_Function == SSK_Function.SSK_Status)
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", m_Address, m_Function);
            else
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", m_Address, m_Function, (m_Offset / 2) + 1);
        }

        #region ICommunicationParameters Members

        public Guid DriverGuid
        {
            get { return PecontSSKDriver.DriverGUID; }
        }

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

        public void SaveCommunicationParametersToXML(System.Xml.XmlWriter text_writer)
        {
            // Function is stored as its integer value, not its name.
            text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
            text_writer.WriteElementString("Offset", XmlConvert.ToString(m_Offset));
            text_writer.WriteElementString("Function", XmlConvert.ToString((int)m_Function));
        }

        public void LoadCommunicationParametersFromXML(System.Xml.XmlReader comm_params_reader)
        {
            // Resetting first means elements absent from the XML end up at their defaults, rather
            // than keeping earlier values.
            SetDefaultValues();

            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                if ((comm_params_reader.NodeType == XmlNodeType.Element) && (!comm_params_reader.IsEmptyElement))
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "Address":
                            {
                                try
                                {
                                    m_Address = XmlConvert.ToInt32(comm_params_reader.ReadString());
                                }
                                catch { }
                            }
                            break;

                        case "Offset":
                            {
                                try
                                {
                                    m_Offset = XmlConvert.ToInt32(comm_params_reader.ReadString());
                                }
                                catch { }
                            }
                            break;

                        case "Function":
                            {
                                try
                                {
                                    // Any integer is accepted here, including values that are not
                                    // SSK_Function members; for those, the driver skips the reply
                                    // length check and ParseValue sets the variable to 0.
                                    m_Function = ((SSK_Function)(XmlConvert.ToInt32(comm_params_reader.ReadString())));
                                }
                                catch { }
                            }
                            break;
                    }
                }
                // Returns once the reader reaches the CommParams end element.
                if ((comm_params_reader.LocalName == "CommParams") && (comm_params_reader.NodeType == XmlNodeType.EndElement))
                    return;
            }
        }

        /// <summary>
        /// Copies all three fields into a new object, so changes to the clone leave this one
        /// untouched.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            PecontSSKHWAddress other = new PecontSSKHWAddress();
            other.Address = m_Address;
            other.Function = m_Function;
            other.Offset = m_Offset;
            return other;
        }

        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }

        #endregion
    }
}
