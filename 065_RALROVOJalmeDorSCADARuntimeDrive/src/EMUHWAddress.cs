/*
 * Describes where one EMU meter value comes from: a station number, a variable identifier, an
 * order byte and a position flag. The values are saved and loaded as child elements of CommParams.
 * The read address is built as "station|variable", and the write address is always empty. Station
 * numbers go through GetSafeString, which replaces null or over-long input with the default
 * "FECE001". Cloning copies through the properties, so that rule applies again.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.Xml;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.IEC62056
{
    public class EMUHWAddress : ICommunicationParameters
    {
        public string DefaultName => "eMUHWAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        private string m_station_number;
        public string StationNumber
        {
            get { return m_station_number; }
            set { m_station_number = GetSafeString(value, 32, "FECE001"); }
        }

        /// <summary>
        /// Returns def for null or for strings longer than len. Example with len 32: a 40-character
        /// value becomes "FECE001", while "" or a 32-character value is kept.
        /// </summary>
        private string GetSafeString(string value, int len, string def)
        {
            if (value == null)
            {
                value = def;
            }
            else
            {
                if (value.Length > len) value = def;
            }
            return value;
        }
        private string m_ident_var;
        public string VariableID
        {
            get { return m_ident_var; }
            set { m_ident_var = value; }
        }

        private byte m_var_order;
        public byte VariableOrder
        {
            get { return m_var_order; }
            set { m_var_order = value; }
        }

        private bool m_AddressPosition;
        public bool AddressPosition
        {
            get { return m_AddressPosition; }
            set { m_AddressPosition = value; }
        }
        public EMUHWAddress()
        {
            m_station_number = "FECE001";
            m_ident_var = "";
            m_var_order = 1;
            m_AddressPosition = false;
        }

        #region ICommunicationParameters Members

        /// <summary>
        /// Writes the four elements that LoadCommunicationParametersFromXML reads back. The flag is
        /// stored as "t" or "f".
        /// </summary>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("Address", m_station_number);
            text_writer.WriteElementString("VariableID", m_ident_var);
            text_writer.WriteElementString("VariableOrder", XmlConvert.ToString(m_var_order));
            text_writer.WriteElementString("AddressPosition", m_AddressPosition ? "t" : "f");
        }

        public Guid DriverGuid
        {
            get { return EMUUpdateDriver.DriverGUID; }
        }

        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        /// <summary>
        /// Example: station "FECE001" with VariableID "V1" gives "FECE001|V1".
        /// </summary>
        public string ReadAddressString
        {
            get
            {
                return string.Format("{0}|{1}", m_station_number, m_ident_var);
            }            
        }

        public string WriteAddressString
        {
            get
            {
                return "";
            }
        }


        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            // Resets the fields before reading. An empty station string passes GetSafeString, so a
            // missing Address element leaves "" rather than the default. AddressPosition is not
            // reset, so it keeps its earlier value when that element is absent.
            StationNumber = "";
            VariableID = string.Empty;
            VariableOrder = 1;

            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                // Self-closing elements such as <VariableID/> are skipped and keep the reset
                // values. Unknown element names are ignored.
                if ((comm_params_reader.NodeType == XmlNodeType.Element) && !comm_params_reader.IsEmptyElement)
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "Address":
                            StationNumber = comm_params_reader.ReadString();
                            break;
                        case "VariableID":
                            VariableID = comm_params_reader.ReadString();
                            break;
                        case "VariableOrder":
                            // XmlConvert.ToByte throws for non-numeric text or values above 255,
                            // so both fall back to 1.
                            try
                            {
                                VariableOrder = XmlConvert.ToByte(comm_params_reader.ReadString());
                            }
                            catch
                            {
                                VariableOrder = 1;
                            }
                            break;
                        case "AddressPosition":
                            // Only the exact text "t" gives true; anything else reads as false.
                            m_AddressPosition = comm_params_reader.ReadString() == "t";
                            break;
                    }
                }
                // Stops at the CommParams end tag so the reader does not move past this block.
                if ((comm_params_reader.LocalName == "CommParams") && (comm_params_reader.NodeType == XmlNodeType.EndElement))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Copies through the setters, so the station number passes GetSafeString again.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            EMUHWAddress new_comm_params = new EMUHWAddress();
            new_comm_params.StationNumber = StationNumber;
            new_comm_params.VariableID = VariableID;
            new_comm_params.VariableOrder = VariableOrder;
            new_comm_params.AddressPosition = AddressPosition;
            return new_comm_params;
        }

        /// <summary>
        /// Returns a default description and does not describe the value's data type.
        /// </summary>
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }
        #endregion
    }
}
