/*
 * Describes where a Luxmate item sits on the bus and how the driver talks to it.
 * LuxmateAddressRange holds five optional address parts: TLR, room, group, output and device type.
 * Each part has a flag that drops it from the address. The range renders itself as text, reads its
 * parts from the head of a response through LuxmateHelpers.ParseKeyValuePair, and matches request
 * ranges against response ranges. LuxmateHWAddress wraps one range with a read key and read and
 * write commands, derives the item's read and write address strings from them, and persists
 * everything as flat XML elements, resetting to defaults before each load.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Luxmate;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Luxmate
{
    /// <summary>
    /// Chooses what the driver sends to read an item; WriteOnly makes ReadAddressString return "#".
    /// </summary>
    public enum LuxmateReadCommand
    {
        WriteOnly = 0,
        PollScene = 1,
        // The driver's name for an item that is not polled.
        ReadDisabled = WriteOnly
    }

    /// <summary>
    /// Chooses what the driver sends to write an item; ReadOnly makes WriteAddressString return
    /// "#".
    /// </summary>
    public enum LuxmateWriteCommand
    {
        ReadOnly = 0,
        CallUpScene = 1,
        // The driver's name for an item that is not written.
        WriteDisabled = ReadOnly
    }

    /// <summary>
    /// Error state kept per item; it is saved by name and restored with Enum.Parse in
    /// LuxmateHWAddress.
    /// </summary>
    public enum LuxmateErrorType
    {
        NoError = 0,
        DeviceCommError = 1,
        OutputError = 2,
        SensorError = 3,
        TlmError = 4
    }

    /// <summary>
    /// Address of one device or a range of devices, made of five parts in a fixed order: TLR, room
    /// (R), group (G), output (B) and device type (T). Each part has a value and a Default flag. A
    /// part whose flag is true is left out of the text form and matches any value in
    /// CompareWithResponseAddress.
    /// </summary>
    public class LuxmateAddressRange
    {
        private Int32 m_TLR;
        private bool m_DefaultTLR;
        private Int32 m_Room;
        private bool m_DefaultRoom;
        private Int32 m_Group;
        private bool m_DefaultGroup;
        private Int32 m_Output;
        private bool m_DefaultOutput;
        private Int32 m_DeviceType;
        private bool m_DefaultDeviceType;

        public Int32 TLR
        {
            get { return m_TLR; }
            set { m_TLR = value; }
        }

        public bool DefaultTLR
        {
            get { return m_DefaultTLR; }
            set { m_DefaultTLR = value; }
        }

        public Int32 Room
        {
            get { return m_Room; }
            set { m_Room = value; }
        }

        public bool DefaultRoom
        {
            get { return m_DefaultRoom; }
            set { m_DefaultRoom = value; }
        }

        public Int32 Group
        {
            get { return m_Group; }
            set { m_Group = value; }
        }

        public bool DefaultGroup
        {
            get { return m_DefaultGroup; }
            set { m_DefaultGroup = value; }
        }

        public Int32 Output
        {
            get { return m_Output; }
            set { m_Output = value; }
        }

        public bool DefaultOutput
        {
            get { return m_DefaultOutput; }
            set { m_DefaultOutput = value; }
        }

        public Int32 DeviceType
        {
            get { return m_DeviceType; }
            set { m_DeviceType = value; }
        }

        public bool DefaultDeviceType
        {
            get { return m_DefaultDeviceType; }
            set { m_DefaultDeviceType = value; }
        }

        /// <summary>
        /// Starts as a fully specified address with every part at 1, so ToString gives
        /// "TLR1R1G1B1T1".
        /// </summary>
        public LuxmateAddressRange()
        {
            this.m_TLR = 1;
            this.m_DefaultTLR = false;
            this.m_Room = 1;
            this.m_DefaultRoom = false;
            this.m_Group = 1;
            this.m_DefaultGroup = false;
            this.m_Output = 1;
            this.m_DefaultGroup = false;
            this.m_DeviceType = 1;
            this.m_DefaultDeviceType = false;
        }

        /// <summary>
        /// Concatenates prefix and value for each part whose Default flag is false, in the fixed
        /// order and with no separators. E.g. TLR defaulted, Room 2, Group 5, Output defaulted and
        /// DeviceType 1 gives "R2G5T1". With every part defaulted the result is an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();

            if (!this.m_DefaultTLR)
            {
                s.AppendFormat("TLR{0}", this.m_TLR);
            }

            if (!this.m_DefaultRoom)
            {
                s.AppendFormat("R{0}", this.m_Room);
            }

            if (!this.m_DefaultGroup)
            {
                s.AppendFormat("G{0}", this.m_Group);
            }

            if (!this.m_DefaultOutput)
            {
                s.AppendFormat("B{0}", this.m_Output);
            }

            if (!this.m_DefaultDeviceType)
            {
                s.AppendFormat("T{0}", this.m_DeviceType);
            }

            return s.ToString();
        }

        /// <summary>
        /// Matches one parsed pair against the expected key. On a match it takes the pair's value
        /// as an explicit part and returns true. Otherwise it marks the part as defaulted with
        /// value 0 and returns false, which tells ParseFromResponse to keep the same pair for the
        /// next key.
        /// </summary>
        private static bool ParseAddressPart(string description, KeyValuePair<string, int> keyValue, out bool useDefaultValue, out int value)
        {
            if (description == keyValue.Key)
            {
                useDefaultValue = false;
                value = keyValue.Value;
                return true;
            }
            else
            {
                useDefaultValue = true;
                value = 0;
                return false;
            }
        }

        /// <summary>
        /// Reads address parts from a response, skipping its first character. The five parts are
        /// tried in order, and a new pair is read only after the previous pair matched its key. A
        /// missing part is therefore skipped and the pending pair is retried against the next key.
        /// E.g. "?R2G3S1": pair R2 fails TLR and matches R; G3 matches G; S1 fails both B and T.
        /// That leaves TLR, B and T defaulted, and firstNoHeaderOffset is 5, the start of S1.
        /// </summary>
        public static LuxmateAddressRange ParseFromResponse(string response, out int firstNoHeaderOffset)
        {
            LuxmateAddressRange addressRange = new LuxmateAddressRange();
            int currentOffset = 1; // Omitting outgoing control char in request
            firstNoHeaderOffset = 1;
            KeyValuePair<string, int> kv = new KeyValuePair<string, int>();
            bool parseKeyValues = true;

            for (int i = 0; i < 5; i++)
            {
                if (parseKeyValues)
                { 
                    // Recorded before each read, so after a mismatch it marks where the first pair
                    // that is not part of the address begins, not where it ends.
                    firstNoHeaderOffset = currentOffset;
                    currentOffset = LuxmateHelpers.ParseKeyValuePair(response, currentOffset, out kv);
                }
                
                switch (i)
                {
                    case 0:
                        parseKeyValues = ParseAddressPart("TLR", kv, out addressRange.m_DefaultTLR, out addressRange.m_TLR);
                        break;
                    case 1:
                        parseKeyValues = ParseAddressPart("R", kv, out addressRange.m_DefaultRoom, out addressRange.m_Room);
                        break;
                    case 2:
                        parseKeyValues = ParseAddressPart("G", kv, out addressRange.m_DefaultGroup, out addressRange.m_Group);
                        break;
                    case 3:
                        parseKeyValues = ParseAddressPart("B", kv, out addressRange.m_DefaultOutput, out addressRange.m_Output);
                        break;
                    case 4:
                        parseKeyValues = ParseAddressPart("T", kv, out addressRange.m_DefaultDeviceType, out addressRange.m_DeviceType);
                        break;
                }
            }

            return addressRange;
        }

        /// <summary>
        /// True when any part that is present holds 0 for TLR, room, group or output, or 1 for
        /// device type; defaulted parts are ignored. A freshly constructed range returns true
        /// because of its explicit DeviceType 1.
        /// </summary>
        public bool HasWildCard()
        {
            if ((!m_DefaultTLR && m_TLR == 0) ||
                (!m_DefaultRoom && m_Room == 0) ||
                (!m_DefaultGroup && m_Group == 0) ||
                (!m_DefaultOutput && m_Output == 0) ||
                (!m_DefaultDeviceType && m_DeviceType == 1))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Treats this range as the request. A defaulted part here matches any response value, and
        /// a present part must equal the response's value whatever the response's own Default flag
        /// is. E.g. a request with only R2 present matches a response of TLR1R2G7.
        /// </summary>
        public bool CompareWithResponseAddress(LuxmateAddressRange response)
        {
            if ((m_DefaultTLR || m_TLR == response.m_TLR) &&
                (m_DefaultRoom || m_Room == response.m_Room) &&
                (m_DefaultGroup || m_Group == response.m_Group) &&
                (m_DefaultOutput || m_Output == response.m_Output) &&
                (m_DefaultDeviceType || m_DeviceType == response.m_DeviceType))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stricter than CompareWithResponseAddress: both ranges must leave out exactly the same
        /// parts and agree on every present value. So a range of R2 does not match one of TLR1R2.
        /// </summary>
        public bool CompareWithRequestAddress(LuxmateAddressRange request)
        {
            if (m_DefaultTLR == request.m_DefaultTLR &&
                (m_DefaultTLR || m_TLR == request.m_TLR) &&
                m_DefaultRoom == request.m_DefaultRoom &&
                (m_DefaultRoom || m_Room == request.m_Room) &&
                m_DefaultGroup == request.m_DefaultGroup &&
                (m_DefaultGroup || m_Group == request.m_Group) &&
                m_DefaultOutput == request.m_DefaultOutput &&
                (m_DefaultOutput || m_Output == request.m_Output) &&
                m_DefaultDeviceType == request.m_DefaultDeviceType &&
                (m_DefaultDeviceType || m_DeviceType == request.m_DeviceType)
                )
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Luxmate (EIB) address
    /// </summary>
    /// <remarks>
    /// Single device addresses (or device range addresses):
    /// 
    /// [[TLRn][Rn[1-9]]][G[0-99|x]][B[0-99]][T[0|1|x]]
    /// 
    /// Examples:
    /// Rxx - all rooms
    /// RxxGxx - all groups in all rooms
    /// RxxGxxBxxT1 - all devices with type - 1 in all rooms and groups
    /// 
    /// Luxmate communication parameters definition (contained in place of scada-item hardware address):
    /// 
    /// ReadKey - (string) additional unique identifier (key) to be used in diagnostics show and for filtering incomming demands and responses
    /// ReadCommand - (enum) command to send for value reading - none or scene poll
    /// WriteCommand - (enum) command to send for value writting - none or call up scene
    /// </remarks>
    public class LuxmateHWAddress : ICommunicationParameters
    {
        public string DefaultName => "luxmateHWAddress";
        /// <summary>
        /// Persistence goes through the legacy XML path, which calls
        /// LoadCommunicationParametersFromXML and SaveCommunicationParametersToXML below.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        /// <summary>
        /// CloneCommunicationParameters copies this range's values into a new range instead of
        /// sharing the instance.
        /// </summary>
        private LuxmateAddressRange m_AddressRange;
        /// <summary>
        /// Appended after a dot in ToString, so it becomes part of both the read and the write
        /// address string.
        /// </summary>
        private string m_ReadKey;
        private LuxmateReadCommand m_ReadCommand;
        private LuxmateWriteCommand m_WriteCommand;
        private LuxmateErrorType m_ErrorType;

        public LuxmateAddressRange AddressRange
        {
            get { return this.m_AddressRange; }
            set { this.m_AddressRange = value; }
        }

        public string ReadKey
        {
            get { return m_ReadKey; }
            set { m_ReadKey = value; }
        }

        public LuxmateReadCommand ReadCommand
        {
            get { return m_ReadCommand; }
            set { m_ReadCommand = value; }
        }

        public LuxmateWriteCommand WriteCommand
        {
            get { return m_WriteCommand; }
            set { m_WriteCommand = value; }
        }

        public LuxmateErrorType ErrorType
        {
            get { return m_ErrorType; }
            set { m_ErrorType = value; }
        }

        public LuxmateHWAddress()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// Shared by the constructor and LoadCommunicationParametersFromXML, so any element missing
        /// from stored XML keeps these values. The range is replaced by a new instance, not reset
        /// in place.
        /// </summary>
        private void SetDefaultValues()
        {
            m_AddressRange = new LuxmateAddressRange();
            m_ReadKey = "S";
            m_ReadCommand = LuxmateReadCommand.PollScene;
            m_WriteCommand = LuxmateWriteCommand.CallUpScene;
            m_ErrorType = LuxmateErrorType.NoError;
        }

        /// <summary>
        /// E.g. a range "R2G5" with read key "S" gives "R2G5.S"; a fresh instance gives
        /// "TLR1R1G1B1T1.S".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}.{1}", AddressRange.ToString(), m_ReadKey);
        }

        #region ICommunicationParameters Members

        public Guid DriverGuid
        {
            get { return LuxmateDriver.DriverGUID; }
        }

        /// <summary>
        /// Returns "#" when reading is off (WriteOnly, also named ReadDisabled), otherwise the full
        /// ToString text.
        /// </summary>
        public string ReadAddressString
        {
            get
            {
                if (m_ReadCommand != LuxmateReadCommand.WriteOnly)
                {
                    return ToString();
                }

                return "#";
            }
        }

        /// <summary>
        /// Same rule for writing: "#" when WriteCommand is ReadOnly, which is also named
        /// WriteDisabled.
        /// </summary>
        public string WriteAddressString
        {
            get
            {
                if (m_WriteCommand != LuxmateWriteCommand.ReadOnly)
                {
                    return ToString();
                }

                return "#";
            }
        }

        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        /// <summary>
        /// Writes one flat element per field with no enclosing element. The enums are written by
        /// name so that LoadCommunicationParametersFromXML can read them back with Enum.Parse.
        /// </summary>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            // Address range
            text_writer.WriteElementString("TLR", XmlConvert.ToString(AddressRange.TLR));
            text_writer.WriteElementString("DefaultTLR", XmlConvert.ToString(AddressRange.DefaultTLR));
            text_writer.WriteElementString("Room", XmlConvert.ToString(AddressRange.Room));
            text_writer.WriteElementString("DefaultRoom", XmlConvert.ToString(AddressRange.DefaultRoom));
            text_writer.WriteElementString("Group", AddressRange.Group.ToString());
            text_writer.WriteElementString("DefaultGroup", XmlConvert.ToString(AddressRange.DefaultGroup));
            text_writer.WriteElementString("Output", AddressRange.Output.ToString());
            text_writer.WriteElementString("DefaultOutput", XmlConvert.ToString(AddressRange.DefaultOutput));
            text_writer.WriteElementString("DeviceType", XmlConvert.ToString(AddressRange.DeviceType));
            text_writer.WriteElementString("DefaultDeviceType", XmlConvert.ToString(AddressRange.DefaultDeviceType));

            text_writer.WriteElementString("ReadKey", m_ReadKey.ToString());
            text_writer.WriteElementString("ReadCommand", m_ReadCommand.ToString());
            text_writer.WriteElementString("WriteCommand", m_WriteCommand.ToString());
            text_writer.WriteElementString("ErrorType", m_ErrorType.ToString());
        }

        /// <summary>
        /// Resets to defaults, then reads elements until the closing CommParams element. Unknown
        /// and empty elements are skipped. A value that fails to convert is swallowed, leaving that
        /// field at its default or earlier value, so one bad element does not abort the load.
        /// </summary>
        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            SetDefaultValues();

            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                if (comm_params_reader.NodeType == XmlNodeType.Element && comm_params_reader.IsEmptyElement == false)
                {
                    switch (comm_params_reader.LocalName)
                    {
                        // Address range
                        case "TLR":
                            try { AddressRange.TLR = XmlConvert.ToInt32(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "DefaultTLR":
                            try { AddressRange.DefaultTLR = XmlConvert.ToBoolean(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "Room":
                            try { AddressRange.Room = XmlConvert.ToInt32(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "DefaultRoom":
                            try { AddressRange.DefaultRoom = XmlConvert.ToBoolean(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "Group":
                            try { AddressRange.Group = XmlConvert.ToInt32(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "DefaultGroup":
                            try { AddressRange.DefaultGroup = XmlConvert.ToBoolean(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "Output":
                            try { AddressRange.Output = XmlConvert.ToInt32(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "DefaultOutput":
                            try { AddressRange.DefaultOutput = XmlConvert.ToBoolean(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "DeviceType":
                            try { AddressRange.DeviceType = XmlConvert.ToInt32(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "DefaultDeviceType":
                            try { AddressRange.DefaultDeviceType = XmlConvert.ToBoolean(comm_params_reader.ReadString()); }
                            catch { }
                            break;

                        // LWA communication parameters
                        case "ReadKey":
                            try { m_ReadKey = comm_params_reader.ReadString(); }
                            catch { }
                            break;
                        case "ReadCommand":
                            // The enum's 0 value has two names; Enum.Parse accepts either, so both
                            // load as the same value.
                            try { m_ReadCommand = (LuxmateReadCommand) Enum.Parse(typeof(LuxmateReadCommand), comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "WriteCommand":
                            try { m_WriteCommand = (LuxmateWriteCommand)Enum.Parse(typeof(LuxmateWriteCommand), comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "ErrorType":
                            try { m_ErrorType = (LuxmateErrorType)Enum.Parse(typeof(LuxmateErrorType), comm_params_reader.ReadString()); }
                            catch { }
                            break;
                    }
                }

                // Checked after each node so the loop stops at the end of this item's parameters
                // instead of consuming content that follows them.
                if (comm_params_reader.LocalName == "CommParams" &&
                    comm_params_reader.NodeType == XmlNodeType.EndElement)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Builds a new instance, which gets its own range, and copies every field across. ReadKey
        /// is an immutable string, so sharing the reference does not link the two copies.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            LuxmateHWAddress clone = new LuxmateHWAddress();

            clone.AddressRange.TLR = AddressRange.TLR;
            clone.AddressRange.DefaultTLR = AddressRange.DefaultTLR;
            clone.AddressRange.Room = AddressRange.Room;
            clone.AddressRange.DefaultRoom = AddressRange.DefaultRoom;
            clone.AddressRange.Group = AddressRange.Group;
            clone.AddressRange.DefaultGroup = AddressRange.DefaultGroup;
            clone.AddressRange.Output = AddressRange.Output;
            clone.AddressRange.DefaultOutput = AddressRange.DefaultOutput;
            clone.AddressRange.DeviceType = AddressRange.DeviceType;
            clone.AddressRange.DefaultDeviceType = AddressRange.DefaultDeviceType;

            clone.ReadKey = ReadKey;
            clone.ReadCommand = ReadCommand;
            clone.WriteCommand = WriteCommand;
            clone.ErrorType = ErrorType;

            return clone;
        }

        public CommunicationDataTypeDescription GetTypeDescription()
        {
            CommunicationDataTypeDescription type = default(CommunicationDataTypeDescription);

            return type;
        }

        #endregion
    }
}
