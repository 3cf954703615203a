/*
 * Holds the source address, destination address and value offset that InmatDriver places in each
 * request telegram, and persists them as three XML elements. ToString builds the one address
 * string used for both reading and writing, and CloneCommunicationParameters copies the three
 * fields. Loading resets all three fields to 0 before reading, so absent or malformed elements
 * leave 0.
 */
using System;
using System.Globalization;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Inmat
{
	public class InmatHWAddress : ICommunicationParameters
	{
		public string DefaultName => "inmatHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		/// <summary>
		/// Taken from this class's own type GUID, unlike DriverGuid, which returns the driver's
		/// GUID.
		/// </summary>
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		private int m_SourceAddress;
		private int m_DestinationAddress;
		private int m_ValueOffset;


		/// <summary>
		/// Sent as byte 5 of the request, so only values from 0 to 255 reach the meter intact.
		/// </summary>
		public int SourceAddress
		{
			get
			{
				return m_SourceAddress;
			}
			set
			{
				m_SourceAddress = value;
			}
		}

		/// <summary>
		/// Sent as byte 4 of the request; as with SourceAddress, only the low byte is sent.
		/// </summary>
		public int DestinationAddress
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

		/// <summary>
		/// Sent as two bytes, low byte first, so only values from 0 to 65535 are meaningful;
		/// ToString shows it in hex.
		/// </summary>
		public int ValueOffset
		{
			get
			{
				return m_ValueOffset;
			}
			set
			{
				m_ValueOffset = value;
			}
		}

		/// <summary>
		/// For example, source 1, destination 2 and offset 26 give "sa1.da2.off_1A"; the invariant
		/// culture keeps the digits independent of locale.
		/// </summary>
		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture,
						  "sa{0}.da{1}.off_{2:X}",
						  m_SourceAddress,
						  m_DestinationAddress,
						  m_ValueOffset);
		}

		#region ICommAddress Members

		public Guid DriverGuid
		{
			get { return InmatDriver.DriverGUID; }
		}

		public void GetAddressStrings(out string read_address, out string write_address)
		{
			// Both outputs get the same ToString text, as do ReadAddressString and
			// WriteAddressString.
			read_address = write_address = ToString();
		}

		public string ReadAddressString
		{
			get { return ToString(); }
		}

		public string WriteAddressString
		{
			get { return ToString(); }
		}

		#region IXmlSerializable Members

		public void SaveCommunicationParametersToXML(XmlWriter text_writer)
		{
			// The elements are written in this fixed order, but the loader accepts them in any
			// order.
			text_writer.WriteElementString("SourceAddress", XmlConvert.ToString(m_SourceAddress));
			text_writer.WriteElementString("DestinationAddress", XmlConvert.ToString(m_DestinationAddress));
			text_writer.WriteElementString("ValueOffset", XmlConvert.ToString(m_ValueOffset));

		}

		public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
		{

			m_SourceAddress = 0;
			m_DestinationAddress = 0;
			m_ValueOffset = 0;

			while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
			{
				// Empty elements are skipped, so an empty ValueOffset element leaves the field at
				// 0, and unknown element names are ignored.
				if (comm_params_reader.NodeType == XmlNodeType.Element &&
					!comm_params_reader.IsEmptyElement)
				{

					switch (comm_params_reader.LocalName)
					{
						case "SourceAddress":
							try
							{
								// Text that fails to parse is swallowed, and the field keeps its
								// reset value of 0; the two cases below behave the same way.
								m_SourceAddress = XmlConvert.ToInt32(comm_params_reader.ReadString());
							}
							catch
							{
							}
							break;

						case "DestinationAddress":
							try
							{
								m_DestinationAddress = XmlConvert.ToInt32(comm_params_reader.ReadString());
							}
							catch
							{
							}
							break;

						case "ValueOffset":
							try
							{
								m_ValueOffset = XmlConvert.ToInt32(comm_params_reader.ReadString());
							}
							catch
							{
							}
							break;

					}
				}
				// Stops at the closing CommParams tag; otherwise the loop runs until
				// ReadAndMoveToContent returns false.
				if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
					break;
			}
		}

		#endregion

		#endregion

		#region ICommunicationParameters Members

		public ICommunicationParameters CloneCommunicationParameters()
		{
			// The three fields are ints, so the clone shares no state with the source object.
			InmatHWAddress new_adr = new InmatHWAddress();
			new_adr.SourceAddress = m_SourceAddress;
			new_adr.DestinationAddress = m_DestinationAddress;
			new_adr.ValueOffset = m_ValueOffset;

			return new_adr;
		}

        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }

		#endregion
	}
}
