/*
 * Holds one RSZ hardware address (station number, letter, address, short-telegram flag, function
 * and write mask) and moves it to and from XML. The persistence members pass the XML save and load
 * methods to the legacy serialization helper, so the element names written by the save method must
 * match the cases the load method reads back. Loading resets fields to defaults and then reads
 * child elements until the closing CommParams element. Its lenient parsers fall back to defaults
 * on bad text.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.RSZ
{
	using System;
	using System.Xml;

	using RALROVO.JalmeDor.SCADA.Runtime.Shared;
	using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

	/// <summary>
	/// Summary description for RSZHWAddress.
	/// </summary>
	public class RSZHWAddress : ICommunicationParameters
	{
		public string DefaultName => "rSZHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		/// <summary>
		/// Taken from the runtime type, so a subclass would report its own GUID.
		/// </summary>
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		private int m_station_address;
		private char m_letter;
		private int m_address;

		private bool m_ShortTlg;
		private int m_Function;
		private int m_WriteMask;

		public int StationAddress
		{
			get { return m_station_address; }
			set { m_station_address = value; }
		}

		public char Letter
		{
			get { return m_letter; }
			set { m_letter = value; }
		}
		
		public int Address
		{
			get { return m_address; }
			set { m_address = value; }
		}

		public bool UseShortTlg
		{
			get { return m_ShortTlg; }
			set { m_ShortTlg = value; }
		}


		public int Function
		{
			get { return m_Function; }
			set { m_Function = value; }
		}
		
		public int WriteMask
		{
			get { return m_WriteMask; }
			set { m_WriteMask = value; }
		}
		
		/// <summary>
		/// These defaults match the ones the loader and its parsers fall back to.
		/// </summary>
		public RSZHWAddress()
		{
			m_station_address = 0;
			m_letter = (char)'A';
			m_address = 0;

			m_ShortTlg = false;

			m_Function = 0;
			m_WriteMask = 0;
		}

		public void SaveCommunicationParametersToXML(XmlWriter text_writer)
		{
			// XmlConvert writes culture-invariant text, for example a true flag becomes "true",
			// which is the exact form GetBool accepts.
			text_writer.WriteElementString("StationAddress", XmlConvert.ToString(m_station_address));
			text_writer.WriteElementString("Letter", XmlConvert.ToString(m_letter));
			text_writer.WriteElementString("Address", XmlConvert.ToString(m_address));
			text_writer.WriteElementString("UseShortTlg", XmlConvert.ToString(m_ShortTlg));
			text_writer.WriteElementString("Function", XmlConvert.ToString(m_Function));
			text_writer.WriteElementString("WriteMask", XmlConvert.ToString(m_WriteMask));
		}

		public Guid DriverGuid
		{
			get { return RSZUpdateDriver.DriverGUID; }
		}

		public string ReadAddressString
		{
			// Station 5, address 7 and letter 'B' give "#005:07B". D3 and D2 only pad with zeros,
			// so wider numbers are not cut.
			get { return String.Format("#{0:D3}:{1:D2}{2}", m_station_address, m_address, m_letter); }
		}

		/// <summary>
		/// Copies all six settings into a new object. Every field is a value type, so the clone
		/// shares no state with this one.
		/// </summary>
		public ICommunicationParameters CloneCommunicationParameters()
		{
			RSZHWAddress hw_address = new RSZHWAddress();
			hw_address.StationAddress = this.StationAddress;
			hw_address.Letter = this.Letter;
			hw_address.Address = this.Address;

			hw_address.UseShortTlg = this.UseShortTlg;

			hw_address.Function = this.Function;
			hw_address.WriteMask = this.WriteMask;
			
			return hw_address;
		}

		public void GetAddressStrings(out string read_address, out string write_address)
		{
			read_address = this.ReadAddressString;
			write_address = this.WriteAddressString;
		}

		public string WriteAddressString
		{
			get
			{
				// Same format as the read address, so both strings are always equal.
				return String.Format("#{0:D3}:{1:D2}{2}", m_station_address, m_address, m_letter);
			}
		}

		/// <summary>
		/// Only the first character counts: "BX" gives 'B', and an empty string gives the default.
		/// </summary>
		public static char GetChar(string str, char def)
		{
			if (str.Length > 0)
			{
				return str[0];
			}
			else
			{
				return def;
			}
		}

		/// <summary>
		/// Any text XmlConvert rejects, including values outside the Int32 range, yields the
		/// default instead of throwing.
		/// </summary>
		public static int GetInt(string str, int def)
		{
			int res;
			if (str.Length > 0)
			{
				try
				{
					res = XmlConvert.ToInt32(str);
				}
				catch
				{
					res = def;
				}
			}
			else
			{
				return def;
			}

			return res;
		}

		public static bool GetBool(string str, bool def)
		{
			if (str.Length > 0)
			{
				// Only the exact lowercase "true" gives true. "True" or "1" give false, not the
				// default.
				return ((str == "true") ? true : false);
			}
			else
			{
				return def;
			}
		}

		public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
		{

			// Reset first so these fields do not keep earlier values when their elements are
			// missing.
			m_station_address = 0;
			m_letter = (char)'A';
			m_address = 0;

			m_ShortTlg = false;

			m_WriteMask = 0;

			while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
			{
				// Empty elements are skipped, so <Letter/> leaves the default 'A'.
				if (comm_params_reader.NodeType == XmlNodeType.Element
					&& false == comm_params_reader.IsEmptyElement)
				{
					// Unrecognised element names match no case and are ignored.
					switch (comm_params_reader.LocalName)
					{
						case "StationAddress":
						{
							m_station_address = GetInt(comm_params_reader.ReadString(), 0);
							break;
						}

						case "Letter":
						{
							m_letter = GetChar(comm_params_reader.ReadString(), 'A');
							break;
						}

						case "Address":
						{
							m_address = GetInt(comm_params_reader.ReadString(), 0);
							break;
						}

						case "UseShortTlg":
						{
							m_ShortTlg = GetBool(comm_params_reader.ReadString(), false);
							break;
						}

						case "Function":
						{
							m_Function = GetInt(comm_params_reader.ReadString(), 0);
							break;
						}

						case "WriteMask":
						{
							m_WriteMask = GetInt(comm_params_reader.ReadString(), 0);
							break;
						}
					}
				}

				// jestli se nacista neco mimo "CommParams" tak skoncim 
				if (comm_params_reader.LocalName == "CommParams" 
					&& comm_params_reader.NodeType == XmlNodeType.EndElement)
					break;
			}
		}

		public CommunicationDataTypeDescription GetTypeDescription()
		{
			// A new, unfilled description is returned on each call.
			CommunicationDataTypeDescription data_type = new CommunicationDataTypeDescription();
			return data_type;
		}

	} //end of class RSZHWAddress
}
