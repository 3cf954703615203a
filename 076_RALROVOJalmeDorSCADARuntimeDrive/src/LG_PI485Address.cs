/*
 * Holds the per-variable address for the PI485 driver. It has three parts: a one-byte device
 * address, a value kind that picks which quantity of that device the variable maps to, and an
 * access type. A new instance starts at address 0, RoomTemperature, ReadOnly.
 * LoadCommunicationParametersFromXML resets to those defaults and then overrides each field whose
 * element parses, so a missing or malformed element keeps its default.
 * SaveCommunicationParametersToXML writes the same three element names the loader reads, and
 * ReadFrom and WriteTo pass these two methods to the legacy XML helpers as callbacks. The driver
 * uses Address as an index into its device table and ValueKind to pick the value it gets or sets
 * on that device.
 */
using System;
using System.Globalization;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.LG_PI485
{
    public class LG_PI485Address: ICommunicationParameters
    {
        public string DefaultName => "lG_PI485Address";
        /// <summary>
        /// Hands the loader below to the legacy XML helper as the callback that parses the
        /// parameter elements.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        // kom. adresa hladaneho prvku
        private byte m_Address;
        // typ prvku
        private ValueKind m_ValueKind;
		// prava pristupu
		private AccessType m_AccessType;

        /// <summary>
        /// Being a byte, the address always lies in 0–255, which is exactly the range of the
        /// 256-slot device table the driver indexes with it.
        /// </summary>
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

        public ValueKind ValueKind
        {
            get
            {
                return m_ValueKind;
            }
            set
            {
                m_ValueKind = value;
            }
        }

        public AccessType AccessType
        {
            get
            {
                return m_AccessType;
            }
            set
            {
                m_AccessType = value;
            }
        }

        /// <summary>
        /// Starts from the same defaults the XML loader resets to, so a fresh instance and one
        /// loaded from empty XML look alike.
        /// </summary>
        public LG_PI485Address()
        {
            SetDefaultValues();
        }
        // pri vytvoreni defaultnich hodnot se realne entity nevytvareji
        private void SetDefaultValues()
        {
            // Shared by the constructor and the loader; changing a default here changes both.
            m_Address = 0;
            m_ValueKind = ValueKind.RoomTemperature;
            m_AccessType = AccessType.ReadOnly;
        }
        /// <summary>
        /// Vraci adresovou informaci jako string - pouzije se pro GUI konfiguratoru jako info
        /// o konkretnim ppojeni
        /// </summary>
        public override string ToString()
        {
            // Invariant culture keeps the number free of locale formatting; e.g. address 5,
            // RoomTemperature, ReadOnly gives "5.RoomTemperature.ReadOnly".
            return string.Format(CultureInfo.InvariantCulture,
                "{0}.{1}.{2}", m_Address, m_ValueKind.ToString(), m_AccessType.ToString());
        }
        #region ICommunicationParameters Members

        public Guid DriverGuid
        {
            get { return LG_PI485Driver.DriverGUID; }
        }

        /// <summary>
        /// Pouze krat. identifikace adresy 
        /// </summary>
        public string ReadAddressString
        {
            // Both directions return the same ToString text, so the read and write address strings
            // never differ.
            get { return ToString(); }
        }

        /// <summary>
        /// Pouze krat. identifikace adresy 
        /// </summary>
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
            // Enums are saved by member name; the loader parses names ignoring case, so a saved
            // value reads back to the same member.
            text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
            text_writer.WriteElementString("ValueKind", Enum.GetName(typeof(ValueKind), m_ValueKind));
            text_writer.WriteElementString("AccessType", Enum.GetName(typeof(AccessType), m_AccessType));
        }

        public void LoadCommunicationParametersFromXML(System.Xml.XmlReader comm_params_reader)
        {
            // Reset first so that elements absent from the XML end up at defaults rather than
            // keeping values from an earlier load into this instance.
            SetDefaultValues();
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                // Empty elements are skipped, so an empty Address element keeps the default 0.
                if ((comm_params_reader.NodeType == XmlNodeType.Element) && !comm_params_reader.IsEmptyElement)
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "Address":
                            try
                            {
                                // Non-numeric text or a number above 255 makes ToByte throw; the
                                // empty catch keeps the value already set.
                                m_Address = XmlConvert.ToByte(comm_params_reader.ReadString());
                            }
                            catch { }
                            break;
                        case "ValueKind":
                            try
                            {
                                // Enum.Parse with ignoreCase accepts any casing of a member name
                                // and also numeric text; an unknown name throws and the current
                                // value stays.
                                m_ValueKind = (ValueKind)Enum.Parse(typeof(ValueKind), comm_params_reader.ReadString(), true);
                            }
                            catch { }
                            break;
                        case "AccessType":
                            try
                            {
                                m_AccessType = (AccessType)Enum.Parse(typeof(AccessType), comm_params_reader.ReadString(), true);
                            }
                            catch { }
                            break;
                    }
                }

                // Stops on the CommParams end tag, leaving the reader on it for the caller.
                if ((comm_params_reader.LocalName == "CommParams") && (comm_params_reader.NodeType == XmlNodeType.EndElement))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// All three fields are value types, so the clone shares no state with the original.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            LG_PI485Address result = new LG_PI485Address();
            result.Address = this.Address;
            result.ValueKind = this.ValueKind;
            result.AccessType = this.AccessType;
            return result;
        }
	    public CommunicationDataTypeDescription GetTypeDescription() 
	    {
	        return new CommunicationDataTypeDescription();
	    }

	    #endregion
    }
}
