/*
 * Describes where one variable lives on a PX controller: the controller Address, comm object id,
 * byte Length, category and data type. It also carries the configuration CRC, firmware version and
 * version comm id that the driver's integrity check compares against. The address is loaded from a
 * fixed sequence of XML elements. GroupId is never read from XML; RegisterData assigns it at run
 * time, and 0 marks a variable that is never polled.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using ObfuscationAttribute = System.Reflection.ObfuscationAttribute;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.FenteVoPX
{
	[System.Diagnostics.DebuggerDisplay("Addr:{Address}, Id:{CommObjectId}, Len:{Length}, Type:{CommObjectDataType}")]
	public class FenteVoPXHWAddress : ICommunicationParameters
	{
		public string DefaultName => "fenteVoPXHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		public FenteVoPXHWAddress()
		{
		}

		#region ICommunicationParameters Members

		public Guid DriverGuid
		{
			get { return FenteVoPXDriver.DriverGUID; }
		}

		/// <summary>
		/// Always false, and values set here are discarded.
		/// </summary>
		public bool InputOutputControllingUsed
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		/// <summary>
		/// Elements must appear in this order: Address, Length, Category, DataType, CommObjectId,
		/// ConfigCrc, FirmwareVersion, VersionCommId. A missing or unparsable Address, Length or
		/// VersionCommId throws ArgumentException, while the other numeric fields fall back to 0.
		/// </summary>
		public void LoadCommunicationParametersFromXML(System.Xml.XmlReader reader)
		{
			int address;
			int length;
			bool success;

			reader.ReadStartElement();

			// For a wrapper element with nothing inside, this returns with the reader on its
			// closing tag and every field at its default.
			if (reader.NodeType == XmlNodeType.EndElement)
				return;

			reader.ReadStartElement("Address"); // <Address>
			success = int.TryParse(reader.ReadString(), out address);
			if (!success)
			{
				throw new ArgumentException("FenteVo HW address - Bad address element value");
			}
			reader.ReadEndElement(); // </Address>

			m_Address = address;

			reader.ReadStartElement("Length"); // <Length>
			success = int.TryParse(reader.ReadString(), out length);
			if (!success)
			{
				throw new ArgumentException("FenteVo HW address - Bad length element value");
			}
			reader.ReadEndElement(); // </Length>

			m_Length = length;

			// Enum.Parse accepts either the member name or its number, and throws
			// ArgumentException for text that is neither.
			m_VariableCategory = (PXVariableCategory)System.Enum.Parse(typeof(PXVariableCategory), (String)XmlHelpers.ReadElement(reader, "Category"));

			m_CommObjectDataType = (FenteVoCommObjectDataType)System.Enum.Parse(typeof(FenteVoCommObjectDataType), (String)XmlHelpers.ReadElement(reader, "DataType"));

			string elementText = XmlHelpers.ReadElement(reader, "CommObjectId");
			int commObjectId;
			if (int.TryParse(elementText, out commObjectId))
			{
				m_CommObjectId = commObjectId;
			}
			else
			{
				m_CommObjectId = 0;
			}

			elementText = XmlHelpers.ReadElement(reader, "ConfigCrc");
			ushort configCrc;
			// ConfigCrc is read as hexadecimal without a 0x prefix: "1A2B" gives 0x1A2B, or 6699.
			// Anything else stores 0, which can then never match a controller reporting a nonzero
			// CRC.
			if (ushort.TryParse(elementText, System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out configCrc))
			{
				m_ConfigurationCrc = configCrc;
			}
			else
			{
				m_ConfigurationCrc = 0;
			}

			ushort firmwareVersion;
			// FirmwareVersion, unlike ConfigCrc, is parsed as a decimal number.
			if (ushort.TryParse(XmlHelpers.ReadElement(reader, "FirmwareVersion"), out firmwareVersion))
			{
				m_FirmwareVersion = firmwareVersion;
			}
			else
			{
				m_FirmwareVersion = 0;
			}

			reader.ReadStartElement("VersionCommId"); // <VersionCommId>
			int versionCommId;
			success = int.TryParse(reader.ReadString(), out versionCommId);
			if (!success)
			{
				throw new ArgumentException("FenteVo HW address - Bad VersionCommId element value");
			}
			reader.ReadEndElement(); // </VersionCommId>

			m_VersionCommId = versionCommId;

			// Consumes the closing wrapper tag, leaving the reader after this address.
			reader.ReadEndElement(); // </HWAddress>
		}

		public Version AddressVersion
		{
			get { return Assembly.GetDriverAddressVersion(DriverGuid); }
		}

		/// <summary>
		/// Compares only Address, data type, comm object id, Length and category. GroupId, CRC,
		/// firmware version and VersionCommId are ignored, and null or another address type gives
		/// false.
		/// </summary>
		public bool IsSameAs(ICommunicationParameters comm_address)
		{
			if (comm_address is FenteVoPXHWAddress)
			{
				FenteVoPXHWAddress address = comm_address as FenteVoPXHWAddress;

				if (address.Address == this.Address &&
					address.CommObjectDataType == this.CommObjectDataType &&
					address.CommObjectId == this.CommObjectId &&
					address.Length == this.Length &&
					address.VariableCategory == this.VariableCategory)
				{
					return true;
				}
			}

			return false;
		}

		#endregion

		[ObfuscationAttribute(Exclude = true, Feature = "renaming")]
		public int Address
		{
			get { return m_Address; }
		}

		[ObfuscationAttribute(Exclude = true, Feature = "renaming")]
		public FenteVoCommObjectDataType CommObjectDataType
		{
			get { return m_CommObjectDataType; }
		}

		[ObfuscationAttribute(Exclude = true, Feature = "renaming")]
		public int CommObjectId
		{
			get { return m_CommObjectId; }
			set { m_CommObjectId = value; }
		}

		/// <summary>
		/// Written by RegisterData; 0 means the variable belongs to no pollable group.
		/// </summary>
		[ObfuscationAttribute(Exclude = true, Feature = "renaming")]
		public int GroupId
		{
			get { return m_GroupId; }
			set { m_GroupId = value; }
		}

		[ObfuscationAttribute(Exclude = true, Feature = "renaming")]
		public int Length
		{
			get { return m_Length; }
		}

		[ObfuscationAttribute(Exclude = true, Feature = "renaming")]
		public PXVariableCategory VariableCategory
		{
			get { return m_VariableCategory; }
			internal set { m_VariableCategory = value; }
		}

		[ObfuscationAttribute(Exclude = true, Feature = "renaming")]
		public ushort ConfigurationCrc
		{
			get { return m_ConfigurationCrc; }
			set { m_ConfigurationCrc = value; }
		}

		[ObfuscationAttribute(Exclude = true, Feature = "renaming")]
		public int VersionCommId
		{
			get { return m_VersionCommId; }
			internal set { m_VersionCommId = value; }
		}

		[ObfuscationAttribute(Exclude = true, Feature = "renaming")]
		public ushort FirmwareVersion
		{
			get { return m_FirmwareVersion; }
			set { m_FirmwareVersion = value; }
		}

		#region Private members
		private int m_Address;
		private PXVariableCategory m_VariableCategory;
		private FenteVoCommObjectDataType m_CommObjectDataType;
		private int m_CommObjectId;
		private int m_Length;
		/// <summary>
		/// Runtime-only group number, not saved to or loaded from XML.
		/// </summary>
		private int m_GroupId;

		private ushort m_ConfigurationCrc;
		private int m_VersionCommId;
		private ushort m_FirmwareVersion;

		#endregion
	}
}
