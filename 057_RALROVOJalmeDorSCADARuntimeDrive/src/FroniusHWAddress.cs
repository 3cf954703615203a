/*
 * Holds the address of one Fronius data point: device address, command id, value kind and device
 * type. The constructor sets defaults, and every load sets them again first. Saving and loading go
 * through the legacy XML helper, which calls back into SaveCommunicationParametersToXML and
 * LoadCommunicationParametersFromXML. Loading reads child elements by name until the CommParams
 * end tag, and any element that is missing, empty or unparsable keeps its default. The text from
 * ToString serves as both the read and the write address string.
 */
using System;
using System.Globalization;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius
{
    public class FroniusHWAddress : ICommunicationParameters
    {
        public string DefaultName => "froniusHWAddress";
        /// <summary>
        /// The legacy helper is handed the XML loader as a callback, so every read ends up in
        /// LoadCommunicationParametersFromXML; WriteTo passes the saver the same way.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        /// <summary>
        /// Because GetType is used, a derived type would report its own GUID rather than this
        /// class's.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        private byte m_Address;
        public byte Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }

        private CommandId m_CommandId;
        public CommandId CommandId
        {
            get { return m_CommandId; }
            set { m_CommandId = value; }
        }

        private ValueKind m_ValueKind;
        public ValueKind ValueKind
        {
            get { return m_ValueKind; }
            set { m_ValueKind = value; }
        }

        private FroniusDeviceType m_DeviceType;
        public FroniusDeviceType DeviceType
        {
            get { return m_DeviceType; }
            set { m_DeviceType = value; }
        }

        public FroniusHWAddress()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// The constructor and the loader share these defaults.
        /// </summary>
        private void SetDefaultValues()
        {
            m_Address = 0x00;
            m_CommandId = CommandId.EnergyDay;
            m_ValueKind = ValueKind.SignedFloat16;
            m_DeviceType = FroniusDeviceType.Inverter;
        }

        // Device address + hexadecimal command id + command name, e.g. "1.0x12.EnergyDay"
        public override string ToString()
        {
            // Formatting the short with X prints its 16 bits, so the hex still matches the command
            // number: 40705 casts to -24831 but prints as 0x9F01.
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}.0x{1:X}.{2}",
                m_Address,
                (short)m_CommandId,
                m_CommandId.ToString());
        }

        public Guid DriverGuid
        {
            // Every address reports the driver's static id, whatever its field values are.
            get { return FroniusDriver.DriverGUID; }
        }

        public string ReadAddressString
        {
            get { return ToString(); }
        }

        public string WriteAddressString
        {
            // This is the same text as the read string, so reads and writes use one address.
            get { return ToString(); }
        }

        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString(
                "Address",
                XmlConvert.ToString(m_Address));
            // Names rather than numbers are saved. For a value with two names, the name written
            // may be either one, and loading accepts both.
            text_writer.WriteElementString(
                "CommandId",
                Enum.GetName(typeof(CommandId), m_CommandId));
            text_writer.WriteElementString(
                "ValueKind",
                Enum.GetName(typeof(ValueKind), m_ValueKind));
            text_writer.WriteElementString(
                "DeviceType",
                Enum.GetName(typeof(FroniusDeviceType), m_DeviceType));
        }

        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            // Resetting first means a field absent from the XML gets its default, not the value
            // from an earlier load.
            SetDefaultValues();

            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                if (comm_params_reader.NodeType == XmlNodeType.Element
                    && !comm_params_reader.IsEmptyElement)
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "Address":
                            // Non-numeric or out-of-range text throws and is swallowed; for
                            // example, "300" leaves the address at its default of 0.
                            try { m_Address = XmlConvert.ToByte(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "CommandId":
                            // Matching ignores case, and either name of an aliased command yields
                            // the same value.
                            try { m_CommandId = (CommandId)Enum.Parse(typeof(CommandId), comm_params_reader.ReadString(), true); }
                            catch { }
                            break;
                        case "ValueKind":
                            try { m_ValueKind = (ValueKind)Enum.Parse(typeof(ValueKind), comm_params_reader.ReadString(), true); }
                            catch { }
                            break;
                        case "DeviceType":
                            try { m_DeviceType = (FroniusDeviceType)Enum.Parse(typeof(FroniusDeviceType), comm_params_reader.ReadString(), true); }
                            catch { }
                            break;
                    }
                }
                // exit the cycle reading this driver's section
                if (comm_params_reader.LocalName == "CommParams"
                    && comm_params_reader.NodeType == XmlNodeType.EndElement)
                {
                    // Stopping at this section's end tag keeps any elements after it from being
                    // read as parameters.
                    break;
                }
            }
        }

        public ICommunicationParameters CloneCommunicationParameters()
        {
            // The new object starts with defaults, and then all four fields are copied into it, so
            // later changes to one object do not affect the other.
            FroniusHWAddress clone = new FroniusHWAddress();
            clone.Address = m_Address;
            clone.CommandId = m_CommandId;
            clone.ValueKind = m_ValueKind;
            clone.DeviceType = m_DeviceType;
            return clone;
        }

        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return default(CommunicationDataTypeDescription);
        }
    }
}
