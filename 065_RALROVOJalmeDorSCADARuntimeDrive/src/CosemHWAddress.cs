/*
 * Holds the address of one COSEM data point: a destination address, an interface class, an OBIS
 * identifier string and an attribute index. It exposes these values through
 * ICommunicationParameters. LegacyXmlSerialization persists the object by calling
 * SaveCommunicationParametersToXML and LoadCommunicationParametersFromXML, and both use the same
 * four element names. The constructor defaults are applied again at the start of every load, so an
 * element missing from the stored XML falls back to them. ToString builds the read address string,
 * and the write address is always empty.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.IEC62056
{
	public class CosemHWAddress : ICommunicationParameters
	{
		public string DefaultName => "cosemHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		private int			m_DestinationAddress;
		private string		m_OBISIdentifier = "";
		private ClassId	m_Class;
		private byte		m_Attribute;

		/// <summary>
		/// These defaults are repeated at the start of LoadCommunicationParametersFromXML, so
		/// change both places together.
		/// </summary>
		public CosemHWAddress()
		{
			m_DestinationAddress = 0x10011;
			m_Class = ClassId.Register;
			m_OBISIdentifier = "";
			m_Attribute = 0x02;
		}
		public int			DestinationAddress
		{
			get
			{
				return m_DestinationAddress;
			}
			set
			{
				m_DestinationAddress = value;
			}
		}
		public ClassId		Class
		{
			get
			{
				return m_Class;
			}
			set
			{
				m_Class = value;
			}
		}
		public string		OBISIdentifier
		{
			get
			{
				return m_OBISIdentifier;
			}
			set
			{
				m_OBISIdentifier = value;
			}
		}
		public byte			Attribute
		{
			get
			{
				return m_Attribute;
			}
			set
			{
				m_Attribute = value;
			}
		}

		/// <summary>
		/// ICommunicationParameters
		/// </summary>
		public Guid			DriverGuid
		{
			get
			{
				return CosemUpdateDriver.DriverGUID;
			}
		}
		public void			GetAddressStrings(out string read_address, out string write_address)
		{
			read_address = ReadAddressString;
			write_address = WriteAddressString;
		}
		public override string		ToString()
		{
			// For example, DestinationAddress 17, Class Register, OBIS "1.0.1.8.0.255" and
			// Attribute 2 give "17 - Register:1.0.1.8.0.255.2", with the enum name written for the
			// class.
			return string.Format("{0} - {1}:{2}.{3}", m_DestinationAddress, m_Class, m_OBISIdentifier, m_Attribute);
		}		
		public string		ReadAddressString
		{
			get
			{
				return ToString();
			}
		}
		public string		WriteAddressString
		{
			get
			{
				// No write address is produced, so GetAddressStrings always reports an empty write
				// address.
				return "";
			}
		}

		public void SaveCommunicationParametersToXML(XmlWriter text_writer)
		{
			// The class is stored by its enum name, not its number, so the loader's Enum.Parse
			// must get back the same name.
			text_writer.WriteElementString("DestinationAddress", XmlConvert.ToString(m_DestinationAddress));
			text_writer.WriteElementString("Class", m_Class.ToString());
			text_writer.WriteElementString("OBIS", m_OBISIdentifier);
			text_writer.WriteElementString("Attribute", XmlConvert.ToString(m_Attribute));
		}
		public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
		{
			// Resetting first means a load never keeps values from an earlier load, and absent
			// elements keep these defaults.
			DestinationAddress = 0x10011;
			Class = ClassId.Register;
			OBISIdentifier = "";
			Attribute = 0x02;

			while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
			{
				// Empty elements such as <OBIS/> are skipped, so they leave the default value in
				// place.
				if (comm_params_reader.NodeType == XmlNodeType.Element && (!comm_params_reader.IsEmptyElement))
				{
					switch (comm_params_reader.LocalName)
					{
						case "DestinationAddress":
							// An unparsable number keeps the default already set, and an unknown
							// class name (matched without regard to case) becomes Register.
							try {	m_DestinationAddress = XmlConvert.ToInt32(comm_params_reader.ReadString());} catch {}
							break;
						case "Class":
							try {	m_Class = (ClassId)Enum.Parse(typeof(ClassId), comm_params_reader.ReadString(), true);} catch {m_Class = ClassId.Register;}
							break;
						case "OBIS":
							m_OBISIdentifier = comm_params_reader.ReadString();
							break;
						case "Attribute":
							// The int is cast to byte without a range check, so 258 is stored as
							// 2.
							try {	m_Attribute = (byte)XmlConvert.ToInt32(comm_params_reader.ReadString());} catch {}							break;
					}
				}
				// Stopping at the CommParams end element keeps the loop from reading the XML that
				// follows it.
				if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
				{
					return;
				}
			}
		}
		/// <summary>
		/// Copies all four values into a new instance. The OBIS string is shared, which is harmless
		/// because strings are immutable.
		/// </summary>
		public ICommunicationParameters CloneCommunicationParameters()
		{
			CosemHWAddress addressClone = new CosemHWAddress();
			
			addressClone.DestinationAddress	= DestinationAddress;
			addressClone.Class						= Class;
			addressClone.OBISIdentifier				= OBISIdentifier;
			addressClone.Attribute					= Attribute;

			return addressClone;
		}

		/// <summary>
		/// Returns a new description with none of its members set.
		/// </summary>
		public CommunicationDataTypeDescription GetTypeDescription()
		{
			CommunicationDataTypeDescription description = new CommunicationDataTypeDescription();
			return description;
		}
	}
}
