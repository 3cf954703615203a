/*
 * Identifies one AlvoTix variable by a GUID plus a name and serves as the communication parameters
 * the native driver attaches to each runtime variable. The driver uses the GUID to request and
 * write values, while the name is returned as both the read and the write address string. The pair
 * round-trips through XML as GUID and Name elements.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix
{
	public partial class AlvoTixHWAddress : ICommunicationParameters
	{
		Guid m_guid;
		string m_name;

		public Guid GUID
		{
			set
			{
				m_guid = value;
			}
		
			get
			{
				return m_guid;
			}
		}

		public string Name
		{
			set
			{
				m_name = value;
			}
		
			get
			{
				return m_name;
			}
		}

		public AlvoTixHWAddress()
		{
			m_guid = Guid.Empty;
			m_name = "";
		}

		/// <summary>
		/// Saves the communication parameters in xml format
		/// </summary>
		/// <param name="text_writer">text_writer</param>
		public void SaveCommunicationParametersToXML(System.Xml.XmlWriter text_writer)
		{
			text_writer.WriteElementString("GUID", XmlConvert.ToString(m_guid));
			text_writer.WriteElementString("Name", m_name);
		}

		/// <summary>
		/// Gets the driver GUID.
		/// </summary>
		public Guid DriverGuid
		{
			get
			{
				return AlvoTixNativeDriver.DriverGUID;
			}
		}

		public string ReadAddressString
		{
			get
			{
				return m_name;
			}
		}

		/// <summary>
		/// Copies both fields into a new instance, so the clone can be changed without touching
		/// this one.
		/// </summary>
		public ICommunicationParameters CloneCommunicationParameters()
		{
			AlvoTixHWAddress new_one = new AlvoTixHWAddress();
			new_one.GUID = m_guid;
			new_one.Name = m_name;
			return new_one; 
		}

		public void GetAddressStrings(out string read_address, out string write_address)
		{
			read_address = m_name;
			write_address = m_name;
		}

		public string WriteAddressString
		{
			get
			{
				return m_name;
			}
		}

		/// <summary>
		/// Loads the communication parameters from XML string.
		/// </summary>
		/// <param name="comm_params_reader">comm_params_reader</param>
		public void LoadCommunicationParametersFromXML(System.Xml.XmlReader comm_params_reader)
		{
			// Resetting first means an element missing from the XML leaves its field empty rather
			// than keeping an earlier value.
			m_guid = Guid.Empty;
			m_name = String.Empty;

			while (Auxiliary.ReadAndMoveToContent(comm_params_reader) == true)
			{
				if (comm_params_reader.NodeType == XmlNodeType.Element &&
					comm_params_reader.IsEmptyElement == false)
				{
					switch (comm_params_reader.LocalName)
					{
						case "GUID":
							try
							{
								// GUID text that XmlConvert cannot parse is ignored, leaving the
								// GUID as it was.
								m_guid = XmlConvert.ToGuid(comm_params_reader.ReadString());
							}
							catch {}
							break;

						case "Name":
							m_name = comm_params_reader.ReadString();
							break;

						default:
							break;
					}
				}
				// Reading stops at the closing CommParams element; elements with other names are
				// passed over.
				if (comm_params_reader.LocalName == "CommParams" &&
					 comm_params_reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Gets communication data type description.
		/// </summary>
		public CommunicationDataTypeDescription GetTypeDescription()
		{
			// Returns a fresh default description; nothing is filled in here.
			CommunicationDataTypeDescription desc = new CommunicationDataTypeDescription();
			return desc;
		}

	}
}
