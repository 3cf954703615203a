/*
 * Holds one data point's addressing for the Delta driver: the device address, a 16-bit command
 * code, the offset and length of the value in the reply, and how to read that value. The ReadFrom
 * and WriteTo methods pass LoadCommunicationParametersFromXML and SaveCommunicationParametersToXML
 * to the legacy XML helper. Loading resets the defaults first, so an element that is absent or
 * unreadable keeps its default. ToString builds the one string used as both the read and the write
 * address. A stored RequestType element is turned into a command code on load, using the same
 * values as DeltaProtocolLayer.ConvertRequestTypeToCommandCode.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.Globalization;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Delta
{
    [Serializable]
    public enum RequestType
    {
        Identification = 0,
        Monitoring = 1,
        SWVersion = 2,
        UserDefined = 3,
        // The Delta device tools' (189) names: a command given by its own code, the version request,
        // and the monitoring request whose reply length gives the data length.
        NonPublic = UserDefined,
        /// <summary>
        /// The aliases share numeric values with the primary names, so parsing an alias such as
        /// "Capabilities" on load picks the same command code as "Monitoring".
        /// </summary>
        SWVersionInformation = SWVersion,
        Capabilities = Monitoring
    }

    /// <summary>
    /// Stored in XML by name and parsed back without regard to case.
    /// </summary>
    [Serializable]
    public enum ValueKind
    {
        Number = 0,
        Text,
        Version
    }

    /// <summary>
    /// Represents the communication parameters of conversion point for <see cref="DeltaDriver"/>.
    /// </summary>
    public class DeltaHWAddress : ICommunicationParameters
    {
        public string DefaultName => "deltaHWAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        /// <summary>
        /// The GUID comes from the runtime type, so a derived class reports its own GUID and not
        /// this class's.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        // конкретные настраиваемые параметры
        
        private byte m_Address;
        private int m_Offset;
        private int m_Length;
        /// <summary>
        /// The high byte is shown after "c" and the low byte after "s" in ToString, matching how
        /// the protocol layer sends the two command bytes.
        /// </summary>
        private ushort m_CommandCode;
        private ValueKind m_ValueKind;
        

        public byte Address
        {
            get => m_Address;
            set => m_Address = value;
        }
        public int Offset
        {
            get => m_Offset;
            set => m_Offset = value;
        }
        public int Length
        {
            get => m_Length;
            set => m_Length = value;
        }
        public ushort CommandCode
        {
            get => m_CommandCode;
            set => m_CommandCode = value;
        }
        public ValueKind ValueKind
        {
            get => m_ValueKind;
            set => m_ValueKind = value;
        }

        #region Constructors and destructor.

        /// <summary>
        /// Creates a new instance of <see cref="DeltaHWAddress"/> class.
        /// </summary>
        public DeltaHWAddress()
        {
            SetDefaultValues();
        }
        /// <summary>
        /// Sets default values for address components.
        /// </summary>
        private void SetDefaultValues()
        {
            m_Address = 0;
            m_CommandCode = 0;
            m_Offset = 0;
            // The length defaults to 1 rather than 0, so a point loaded without a Length element
            // still covers one byte.
            m_Length = 1;
            m_ValueKind = ValueKind.Number;
        }
        #endregion

        #region ICommunicationParameters members

        /// <summary>
        /// Creates a string, which represents this address.
        /// </summary>
        public override string ToString()
        {
            // генерим какую-нить удобную строку

            CultureInfo ci = CultureInfo.InvariantCulture;
            // Invariant culture keeps the digits free of local formatting. Example: Address 1,
            // CommandCode 0x6001, Offset 0 and Length 1 give "1.c96.s1.0.1", since 0x60 is 96.
            return string.Format(ci, "{0}.c{1}.s{2}.{3}.{4}",
                m_Address,
                m_CommandCode >> 8,
                m_CommandCode & 0xFF,
                m_Offset,
                m_Length
                );
        }

        /// <summary>
        /// Gets the identifier of <see cref="DeltaDriver"/> class.
        /// </summary>
        public Guid DriverGuid
        {
            get { return DeltaDriver.DriverGUID; }
        }

        /// <summary>
        /// Это строка комьюникейшн такой, как она хранится на момент дизайна
        /// </summary>
        public string ReadAddressString
        {
            get { return ToString(); }
        }

        /// <summary>
        /// Это строка комьюникейшн такой, как она хранится на момент дизайна
        /// </summary>
        public string WriteAddressString
        {
            // Returns the same string as ReadAddressString, because a point uses one address for
            // both directions.
            get { return ToString(); }
        }

        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        /// <summary>
        /// Writes only the five child elements, with no enclosing element; CommandCode is written
        /// as a decimal number and ValueKind by its name.
        /// </summary>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
            text_writer.WriteElementString("CommandCode", XmlConvert.ToString(m_CommandCode));
            text_writer.WriteElementString("Offset", XmlConvert.ToString(m_Offset));
            text_writer.WriteElementString("Length", XmlConvert.ToString(m_Length));
            text_writer.WriteElementString("ValueKind", Enum.GetName(typeof(ValueKind), m_ValueKind));
        }

        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            // Clear the object before load
            SetDefaultValues();

            // Reads node by node while the helper returns true; the loop also stops at the closing
            // CommParams element.
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                // Empty elements such as <Offset/> are skipped, so those fields keep their
                // defaults.
                if ((comm_params_reader.NodeType == XmlNodeType.Element) && (!comm_params_reader.IsEmptyElement))
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "Address":
                            try
                            {
                                // A value that does not parse as a byte, such as "300", is
                                // swallowed and the field keeps its current value.
                                m_Address = XmlConvert.ToByte(comm_params_reader.ReadString());
                            }
                            catch { }
                            break;
                        // If both RequestType and CommandCode appear, whichever comes later in the
                        // document sets m_CommandCode.
                        case "RequestType":
                            try
                            {
                                // This parse is case-sensitive, unlike ValueKind. UserDefined, an
                                // unlisted value or a parse failure all give command code 0.
                                RequestType rt = (RequestType)Enum.Parse(typeof(RequestType), comm_params_reader.ReadString());
                                switch (rt)
                                {
                                    case RequestType.Identification:
                                        m_CommandCode = 0x0000;
                                        break;
                                    case RequestType.Monitoring:
                                        m_CommandCode = 0x6001;
                                        break;
                                    case RequestType.SWVersion:
                                        m_CommandCode = 0x40;
                                        break;
                                    default:
                                        m_CommandCode = 0x0000;
                                        break;
                                }
                            }
                            catch
                            {
                                m_CommandCode = 0x0000;
                            }
                            break;
                        case "CommandCode":
                            try
                            {
                                // Read as a 32-bit integer and then narrowed to 16 bits, so the
                                // stored value is expected to lie in 0..65535.
                                m_CommandCode = (ushort)XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch { }
                            break;
                        case "Offset":
                            try
                            {
                                m_Offset = XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch { }
                            break;
                        case "Length":
                            try
                            {
                                m_Length = XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch { }
                            break;
                        case "ValueKind":
                            try
                            {
                                // The third argument makes the match case-insensitive, so "text"
                                // loads as ValueKind.Text.
                                m_ValueKind = (ValueKind)Enum.Parse(typeof(ValueKind), comm_params_reader.ReadString(), true);
                            }
                            catch { }
                            break;
                    }
                }

                // Tested after the switch because ReadString moves the reader on. Stopping at the
                // CommParams end tag leaves any following siblings unread.
                if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The constructor's defaults are overwritten, so the copy matches all five fields of this
        /// instance.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            DeltaHWAddress new_instance = new DeltaHWAddress();

            new_instance.Address = m_Address;
            new_instance.CommandCode = m_CommandCode;
            new_instance.Offset = m_Offset;
            new_instance.Length = m_Length;
            new_instance.ValueKind = m_ValueKind;
            return new_instance;
        }

        /// <summary>
        ///     We do not read stuff as analog values.
        /// </summary>
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            // Returns the type's default value.
            return default(CommunicationDataTypeDescription);
        }
        #endregion
    }
}
