/*
 * Describes where one data point lives on a Mastervolt device: device and sub id, command, Par1,
 * byte offset, value kind and serial number. It implements ICommunicationParameters so the runtime
 * can show, copy and store the address. ToString supplies both the read and write address strings,
 * and CloneCommunicationParameters copies every field. The two XML methods write and read the same
 * seven element names, so a saved address loads back with the same values. ReadFrom and WriteTo
 * route persistence through LegacyXmlSerialization, using those XML methods as callbacks.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Mastervolt
{
    /// <summary>
    /// Addresses are built in accordance with 
    /// NDK_MTS_Mini_Interface_RS485_protocol.pdf
    /// </summary>
    public class MastervoltHWAddress : ICommunicationParameters
    {
        public string DefaultName => "mastervoltHWAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        private ushort m_DeviceId;
        private CommandId m_CommandId;
        private byte m_SubId;
        private string m_SerialNumber;
        private int m_Par1;
        /// <summary>
        /// Defaults to 5, the first byte after the command byte in the telegrams
        /// MastervoltProtocolLayer builds and parses.
        /// </summary>
        private int m_Offset;
        private ValueKind m_ValueKind;

        public ushort DeviceId
        {
            get { return m_DeviceId; }
            set { m_DeviceId = value; }
        }
        public CommandId CommandId
        {
            get { return m_CommandId; }
            set { m_CommandId = value; }
        }
        public byte SubId
        {
            get { return m_SubId; }
            set { m_SubId = value; }
        }
        public string SerialNumber
        {
            get { return m_SerialNumber; }
            set { m_SerialNumber = value; }
        }
        public int Par1
        {
            get { return m_Par1; }
            set { m_Par1 = value; }
        }
        public int Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }
        public ValueKind ValueKind
        {
            get { return m_ValueKind; }
            set { m_ValueKind = value; }
        }

        public MastervoltHWAddress()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// Shared by the constructor and the XML loader. Resetting before a load means that any
        /// element that is absent, empty or unparsable ends up at these defaults rather than at a
        /// value left from earlier.
        /// </summary>
        private void SetDefaultValues()
        {
            m_DeviceId = 0;
            m_CommandId = CommandId.CurrentMonitorData;
            m_SubId = 0;
            m_Offset = 5;
            m_Par1 = 0;
            m_ValueKind = ValueKind.UInt16;
            m_SerialNumber = string.Empty;
        }

        /// <summary>
        /// Joins DeviceId, CommandId in hexadecimal, Offset and SerialNumber with dots. For
        /// DeviceId 3, a command whose numeric value is 0x21, Offset 5 and an empty serial number,
        /// the result is "3.0x21.5.". SubId, Par1 and ValueKind do not appear, so addresses that
        /// differ only in those give the same string.
        /// </summary>
        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.0x{1:X}.{2}.{3}", m_DeviceId, (short)m_CommandId, m_Offset, m_SerialNumber);
        }

        #region  ICommunicationParameters Members

        /// <summary>
        /// Links the address to the Mastervolt driver through that driver's static GUID.
        /// </summary>
        public Guid DriverGuid
        {
            get { return MastervoltDriver.DriverGUID; }
        }

        /// <summary>
        /// The read and write addresses are identical; both come from ToString.
        /// </summary>
        public string ReadAddressString
        {
            get { return this.ToString(); }
        }

        public string WriteAddressString
        {
            get { return this.ToString(); }
        }

        public void GetAddressStrings(out string read_DeviceId, out string write_DeviceId)
        {
            read_DeviceId = this.ReadAddressString;
            write_DeviceId = this.WriteAddressString;
        }

        /// <summary>
        /// Enums are written by name and numbers in XmlConvert's culture-independent format, which
        /// is what LoadCommunicationParametersFromXML parses. The loader looks elements up by name,
        /// so their order here does not matter to it.
        /// </summary>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("DeviceId", XmlConvert.ToString(m_DeviceId));
            text_writer.WriteElementString("CommandId", Enum.GetName(typeof(CommandId), m_CommandId));
			text_writer.WriteElementString("SubId", XmlConvert.ToString(m_SubId));
			text_writer.WriteElementString("Offset", XmlConvert.ToString(m_Offset));
			text_writer.WriteElementString("Par1", XmlConvert.ToString(m_Par1));

            text_writer.WriteElementString("ValueKind", Enum.GetName(typeof(ValueKind), m_ValueKind));
            text_writer.WriteElementString("SerialNumber", m_SerialNumber);
        }

        public void LoadCommunicationParametersFromXML(System.Xml.XmlReader comm_params_reader)
        {
            SetDefaultValues();
            // Keeps reading until Auxiliary.ReadAndMoveToContent returns false or the closing
            // CommParams element is reached. Unknown element names fall through the switch and are
            // ignored.
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                // Empty elements such as <SerialNumber/> are skipped, so that field keeps its
                // default.
                if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "DeviceId":
                            // Each field is parsed inside its own try. One bad value, for example
                            // "70000" for the 16-bit DeviceId, is swallowed and leaves only that
                            // field at its default while the rest still load.
                            try
                            {
                                m_DeviceId = XmlConvert.ToUInt16(comm_params_reader.ReadString());
                            }
                            catch
                            { }
                            break;
                        case "CommandId":
                            try
                            {
                                // Enum names are matched case-insensitively, so
                                // "currentmonitordata" also loads.
                                m_CommandId = (CommandId)(Enum.Parse(typeof(CommandId), comm_params_reader.ReadString(), true));
                            }
                            catch
                            { }
                            break;
                        case "SubId":
                            try
                            {
                                m_SubId = XmlConvert.ToByte(comm_params_reader.ReadString());
                            }
                            catch
                            { }
                            break;
                        case "Offset":
                            try
                            {
                                m_Offset = XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch
                            { }
                            break;
                        case "Par1":
                            try
                            {
                                m_Par1 = XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch
                            { }
                            break;
                        case "SerialNumber":
                            try
                            {
                                m_SerialNumber = comm_params_reader.ReadString();
                            }
                            catch
                            {}
                            break;
                        case "ValueKind":
                            try
                            {
                                m_ValueKind = (ValueKind)(Enum.Parse(typeof(ValueKind), comm_params_reader.ReadString(), true));
                            }
                            catch
                            { }
                            break;
                    }
                }
                // Checked after the switch, on whatever node the reader is positioned at, so
                // reaching the end of the CommParams element stops the loop.
                if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
            }
        }

        public ICommunicationParameters CloneCommunicationParameters()
        {
            // The constructor's defaults are overwritten field by field. The serial number string
            // is shared with the source, which causes no interference because strings are
            // immutable.
            MastervoltHWAddress res = new MastervoltHWAddress();

            res.m_DeviceId=m_DeviceId;
            res.m_CommandId=m_CommandId;
            res.m_SubId=m_SubId;
            res.m_Offset=m_Offset;
            res.m_Par1 = m_Par1;
            res.m_ValueKind=m_ValueKind;

            res.m_SerialNumber = m_SerialNumber;

            return res;
        }

        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return default(CommunicationDataTypeDescription);
        }

        #endregion
    }
}
