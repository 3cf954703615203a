/*
 * Describes where one GFR signal lives: station address, column, row, signal number, input or
 * output flag and chart, plus letter, address, short-telegram, function and write-mask fields.
 * ReadFrom and WriteTo pass persistence to LegacyXmlSerialization, which calls the save and load
 * methods below with an XML writer or reader. Save, load and clone all handle the same seven
 * values, so the other five fields are neither persisted nor cloned. ToString supplies both the
 * read and the write address string.
 */
using System;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.GFR
{
	public class GFRHWAddress : ICommunicationParameters
	{
		public string DefaultName => "gFRHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		private int m_station_address=0;		
		
		private bool	m_NtType = false;
		private byte	m_Column = 0;
		private byte	m_Row = 0;
		private byte	m_SignalNumber = 1;	
		private bool	m_Ouput = false;
		private byte	m_Chart = 1;	
		private char	m_letter   = 'A';
		private int		m_address = 0;
		private bool	m_ShortTlg = false;
		private int		m_Function = 0;
		private int		m_WriteMask = 0;
			

		/// <summary>Station Address</summary>
		public int StationAddress { 
			get { return m_station_address; }
			set { m_station_address = value; } 
		}

		/// <summary>NT type</summary>
		public bool	NtType
		{
			get { return m_NtType; }
			set { m_NtType = value; }
		}
		
		/// <summary>Box serial number8 </summary>
		public byte Column{
			get { return m_Column; }
			set { m_Column = value; }
		}

		/// <summary>Box serial new number - row value </summary>
		public byte Row{
			get { return m_Row; }
			set { m_Row = value; }
		}

		/// <summary>Signal Number</summary>
		public byte SignalNumber{
			get { return m_SignalNumber; }
			set { m_SignalNumber = value; }
		}

		/// <summary>Input / output</summary>
		public bool	Output{
			get { return m_Ouput; }
			set { m_Ouput = value; }
		}

		/// <summary>Chart number</summary>
		public byte Chart
		{
			get { return m_Chart; }
			set { m_Chart = value; }
		}

		/// <summary>letter A..Z</summary>
		public char	Letter
		{
			get { return m_letter; }
			set { m_letter = value; }
		}
		
		/// <summary>2 bytes address in chart</summary>
		public int Address
		{
			get { return m_address; }
			set { m_address = value; }
		}
		
		/// <summary>Short Telegram use flag</summary>
		public bool UseShortTlg
		{
			get { return m_ShortTlg; }
			set { m_ShortTlg = value; }
		}
		
		/// <summary>Function</summary>
		public int Function
		{
			get { return m_Function; }
			set { m_Function = value; }
		}

		/// <summary>WriteMask</summary>
		public int WriteMask
		{
			get { return m_WriteMask; }
			set { m_WriteMask = value; }
		}

		/// <summary> Default Constructor </summary>
		public GFRHWAddress()
		{
			m_station_address = 0;
			m_Row = 0;
			m_Column = 0;
			m_SignalNumber = 1;
			m_Ouput = false;
			m_Chart = 1;
			m_letter = 'A';
			m_address = 0;
			m_ShortTlg = false;
			m_Function = 0;
			m_WriteMask = 0;
		}

		/// <summary>
		/// Writes seven elements in the fixed order station, NtType, row, column, signal number,
		/// output, chart. XmlConvert gives culture-independent text, so booleans come out as "true"
		/// or "false", which the loader reads back.
		/// </summary>
		public void SaveCommunicationParametersToXML(XmlWriter text_writer)
		{
			text_writer.WriteElementString("StationAddress", System.Xml.XmlConvert.ToString(m_station_address));
			text_writer.WriteElementString("NtType",System.Xml.XmlConvert.ToString(m_NtType));
			text_writer.WriteElementString("Row",System.Xml.XmlConvert.ToString(m_Row));
			text_writer.WriteElementString("Column",System.Xml.XmlConvert.ToString(m_Column));
			text_writer.WriteElementString("SignalNumber",System.Xml.XmlConvert.ToString(m_SignalNumber));
			text_writer.WriteElementString("Output", System.Xml.XmlConvert.ToString(m_Ouput));
			text_writer.WriteElementString("Chart", System.Xml.XmlConvert.ToString(m_Chart));
		}
		
		public Guid DriverGuid
		{
			get { return GFRUpdateDriver.DriverGUID;		}			
		}
		

		public string ReadAddressString
		{
			get { return ToString(); }
		}

		/// <summary>
		/// Copies only station, NT type, row, column, signal number, output and chart. Every other field
		/// takes its constructor default.
		/// </summary>
		public ICommunicationParameters CloneCommunicationParameters()
		{
			GFRHWAddress clone = new GFRHWAddress();

			clone.StationAddress = this.StationAddress;
			clone.NtType = this.NtType;
			clone.Row = this.Row;
			clone.Column = this.Column;
			clone.SignalNumber = this.SignalNumber;
			clone.Output = this.Output;
			clone.Chart	= this.Chart;
			return clone;
		}

		/// <summary>
		/// Both outputs get the same ToString text, so reading and writing use one address.
		/// </summary>
		public void GetAddressStrings(out string read_address, out string write_address)
		{
			read_address = this.ToString();
			write_address = this.ToString();
		}

		public string WriteAddressString
		{
			get { return ToString(); }
		}

		/// <summary>
		/// Formats station, column, row and signal number; for example station 3, column 2, row 5,
		/// signal 1 gives "3 2:5/1". NtType, output and chart do not appear.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0} {1}:{2}/{3}", m_station_address, Column, Row, SignalNumber);
		}

		static public char GetChar(string str, char def)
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
		/// Parses with XmlConvert.ToInt32 and falls back to def both for an empty string and for
		/// text that fails to parse or overflows: "12" gives 12, while "abc" or "" gives def.
		/// </summary>
		static public int GetInt(string str, int def)
		{
			int result = 0;
			if (str.Length>0)
			{
				try
				{
					result = System.Xml.XmlConvert.ToInt32(str);
				}
				catch
				{
					result = def;
				}
			}
			else
			{
				return def;
			}
			return result;
		}

		/// <summary>
		/// Only the exact text "true" yields true. Any other nonempty text, such as "1" or "True",
		/// yields false rather than def, and only an empty string yields def.
		/// </summary>
		static public bool GetBool(string str, bool def)
		{
			if(str.Length > 0)
			{
				return (str == "true")?true:false;
			}
			else
			{
				return def;
			}
		}
		
		public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
		{
			// Resets six of the persisted fields first so an element missing from the XML leaves
			// its default; NtType is not reset and keeps its earlier value when absent.
			m_station_address = 0;
			m_Row = 0;
			m_Column = 0;
			m_SignalNumber = 1;
			m_Ouput = false;
			m_Chart = 1;

			while(Auxiliary.ReadAndMoveToContent(comm_params_reader))
			{
				// Empty elements such as <Row/> and unknown names are skipped, leaving the field
				// at its reset value.
				if(comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
				{
					switch(comm_params_reader.LocalName)
					{
						case "StationAddress":
							m_station_address = GetInt(comm_params_reader.ReadString(), 0);
							break;
						case "NtType":
							// Unlike the GetInt fields, XmlConvert.ToBoolean accepts "true",
							// "false", "1" or "0" and throws FormatException on any other text
							// instead of falling back.
							m_NtType =  System.Xml.XmlConvert.ToBoolean(comm_params_reader.ReadString());
							break;
						case "Row":
							// The byte cast keeps the low eight bits in the default unchecked
							// context, so a stored 300 becomes 44.
							m_Row = (byte)GetInt(comm_params_reader.ReadString(), 0);
							break;
						case "Column":
							m_Column = (byte)GetInt(comm_params_reader.ReadString(), 0);
							break;
						case "SignalNumber":
							m_SignalNumber = (byte)GetInt(comm_params_reader.ReadString(), 1);
							break;
						case "Output":
							m_Ouput = System.Xml.XmlConvert.ToBoolean(comm_params_reader.ReadString());
							break;
						case "Chart":
							m_Chart = (byte)GetInt(comm_params_reader.ReadString(), 1);
							break;							
					}
				}
				// Checked after the switch so the loop stops at the closing CommParams tag and
				// does not read past this block.
				if (comm_params_reader.LocalName=="CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
			}			
		}

		/// <summary>
		/// Returns a new default description on every call.
		/// </summary>
		public CommunicationDataTypeDescription GetTypeDescription()
		{
			return new CommunicationDataTypeDescription();
		}
	}
}
