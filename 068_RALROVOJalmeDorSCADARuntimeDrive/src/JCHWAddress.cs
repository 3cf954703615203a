/*
 * Describes where one point is addressed for the JC update driver: protocol, station, base
 * address, offset, value length and an index held in six fields. The constructor sets starting
 * values. WriteTo and ReadFrom hand SaveCommunicationParametersToXML and
 * LoadCommunicationParametersFromXML to LegacyXmlSerialization as callbacks, so the element names
 * in those two methods must match. ReadAddressString, WriteAddressString and GetAddressStrings all
 * turn station, base and offset into the same display text. The static Mervel table holds named
 * rows of station, base, offset and value length, with zero-filled heading rows between groups.
 */
using System;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.JC
{
//------------------------------------------------------------

	public class JCHWAddress : ICommunicationParameters
	{
		public string DefaultName => "jCHWAddress";
		/// <summary>
		/// The XML loader is passed as a callback, so any change to element names in
		/// LoadCommunicationParametersFromXML must be mirrored in SaveCommunicationParametersToXML,
		/// which WriteTo below passes the same way.
		/// </summary>
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		/// <summary>
		/// GetType() is resolved at run time, so an instance of a derived class reports the GUID of
		/// that derived type rather than of JCHWAddress.
		/// </summary>
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		/// <summary>
		/// These six fields are the whole persisted state: each is written by
		/// SaveCommunicationParametersToXML, read back by LoadCommunicationParametersFromXML and
		/// copied by CloneCommunicationParameters, so a new field has to be added in all three
		/// places to survive a save, load or clone.
		/// </summary>
		private ProtocolKind m_protocol;
		private int m_station_address;
		private int m_base_address;
		private int m_offset;
		private int m_value_length;
		private int m_mervel_idx;

		//--- Constructors ---//
		public JCHWAddress()
		{
			// The constructor starts station and index at 0, while
			// LoadCommunicationParametersFromXML starts them at 1. An object that is created but
			// never loaded therefore differs from one loaded from XML that lacks those elements.
			m_protocol = ProtocolKind.N2Bus;
			m_station_address = 0;
			m_base_address = 0;
			m_offset = 0;
			// A value length of 1 is the starting value in both the constructor and the loader.
			m_value_length = 1;
			m_mervel_idx = 0;
		}

		//---- Properties ----//
		
		public ProtocolKind Protocol {
			// None of the setters below check ranges, so negative or oversized numbers are stored
			// as given and show up unchanged in the address strings and the saved XML.
			get { return m_protocol; }
			set { m_protocol = value; }
		}

		public int StationAddress {
			get { return m_station_address; }
			set { m_station_address = value; }
		}

		public int BaseAddress {
			get { return m_base_address; }
			set { m_base_address = value; }
		}

		public int Offset {
			get { return m_offset; }
			set { m_offset = value; }
		}
		public int ValueLength {
			get { return m_value_length; }
			set { m_value_length = value; }
		}
		public int MervelIdx {
			get { return m_mervel_idx; }
			set { m_mervel_idx = value; }
		}

		//--- ICommunicationParameters ---//
		public void SaveCommunicationParametersToXML(XmlWriter text_writer)
		{
			// Enum ToString writes the member name, which Enum.Parse in the loader turns back into
			// the same value. A value that is not a defined member is written as its number, which
			// Enum.Parse also accepts.
			text_writer.WriteElementString("Protocol",		m_protocol.ToString()); 
			// XmlConvert writes culture-invariant digits, so GetInt can read them back with
			// XmlConvert.ToInt32 whatever the current locale is.
			text_writer.WriteElementString("StationAddress", XmlConvert.ToString(m_station_address));
			text_writer.WriteElementString("BaseAddress",	 XmlConvert.ToString(m_base_address));
			text_writer.WriteElementString("Offset",		 XmlConvert.ToString(m_offset));
			text_writer.WriteElementString("ValueLength",	 XmlConvert.ToString(m_value_length));
			// Only these six elements are written. The enclosing element that the loader stops on
			// is not written here.
			text_writer.WriteElementString("MervelIdx",		 XmlConvert.ToString(m_mervel_idx));

		}
		public Guid DriverGuid {
			// The GUID comes from JCUpdateDriver, so every instance reports the same driver no
			// matter what its fields hold.
			get { return JCUpdateDriver.DriverGUID; }
		}

		public string ReadAddressString {
			get {
				// Station and offset are printed in decimal and the base as upper-case hex padded
				// to four digits. For example, station 1, base 0x4C0 and offset 7 give "S:1
				// B:04C0h O:7". A base above 0xFFFF prints more digits, and -1 prints as FFFFFFFF.
				// Protocol, value length and index are not part of the text.
				return string.Format("S:{0} B:{1:X4}h O:{2}", m_station_address, m_base_address, m_offset);
			}
		}
		public string WriteAddressString {
			get {
				// Uses the same format and fields as ReadAddressString, so the read and write text
				// of one address are always identical.
				return string.Format("S:{0} B:{1:X4}h O:{2}", m_station_address, m_base_address, m_offset);
			}
		}

		public ICommunicationParameters CloneCommunicationParameters()
		{
			// Builds a fresh instance and sets every field through its property. All six fields
			// are enums or ints, so the copy shares nothing with the original.
			JCHWAddress result = new JCHWAddress();

			result.Protocol = m_protocol;
			result.StationAddress = m_station_address;
			result.BaseAddress = m_base_address;
			result.Offset = m_offset;
			result.ValueLength = m_value_length;
			result.MervelIdx = m_mervel_idx;

			return result;
		}


		public void GetAddressStrings(out string read_address, out string write_address)
		{
			// Both outputs come from the two properties, which share one format, so the caller
			// always receives two equal strings.
			read_address = this.ReadAddressString;
			write_address = this.WriteAddressString;
		}

		/// <summary>
		/// Turns element text into an int and returns def when the text is empty or cannot be
		/// parsed. For example, "12" gives 12, while "abc" or "99999999999" (which overflows) makes
		/// XmlConvert.ToInt32 throw; the catch swallows that and yields def.
		/// </summary>
		static int GetInt (string str, int def)
		{ int res;
			// An empty string is handled before parsing and returns def at once.
			if(str.Length >0)
			{ try{res = XmlConvert.ToInt32(str);}
				catch{res = def;}
			}
			else
				return def;
			return res;
		}

		/// <summary>
		/// First resets all six fields to preset values, then walks the reader and assigns a field
		/// for each known element name. Elements may come in any order, unknown names are ignored,
		/// and if a name repeats the last value wins. A field whose element never appears keeps its
		/// preset.
		/// </summary>
		public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
		{
			// Default values - they are read from a project file all the time, so I do not 
			// know, whether default setting matter at all
			m_protocol = ProtocolKind.N2Bus;
			// These presets differ from the constructor's for station (1 here, 0 there) and index
			// (1 here, 0 there).
			m_station_address = 1;
			m_base_address = 0;
			m_offset = 0;
			m_value_length = 1;
			m_mervel_idx = 1;
                
			// The loop runs until Auxiliary.ReadAndMoveToContent returns false or the closing
			// CommParams tag is reached, whichever comes first.
			while(Auxiliary.ReadAndMoveToContent(comm_params_reader))
			{

				if(comm_params_reader.NodeType == XmlNodeType.Element)
				{
					// A self-closing element such as <Offset/> is skipped, so its field keeps the
					// preset rather than taking GetInt's fallback.
					if (comm_params_reader.IsEmptyElement)
						continue;

					switch (comm_params_reader.LocalName)
					{
						case "Protocol":
							// Enum.Parse is called without ignoreCase, so a name in the wrong case
							// or an unknown name throws. The exception is swallowed, and
							// m_protocol keeps whatever value it held before, which is N2Bus
							// unless an earlier Protocol element set it.
							try{m_protocol = (ProtocolKind) Enum.Parse(typeof(ProtocolKind), comm_params_reader.ReadString());}
							catch{}
							break;
						case "StationAddress":
							// Text that is present but cannot be parsed falls back to 0, while a
							// missing element leaves the preset 1. For example,
							// <StationAddress>x</StationAddress> loads as 0, and no element at all
							// loads as 1.
							m_station_address = GetInt(comm_params_reader.ReadString(), 0);
							break;
						case "BaseAddress":
							m_base_address = GetInt(comm_params_reader.ReadString(), 0);
							break;
						case "Offset":
							m_offset = GetInt(comm_params_reader.ReadString(), 0);
							break;
						case "ValueLength":
							// The fallback here is 0, which is not the preset 1, so unparsable
							// text gives a value length of 0.
							m_value_length = GetInt(comm_params_reader.ReadString(), 0);
							break;
						case "MervelIdx":
							// This is the only field whose parse fallback (1) equals its preset
							// (1), so bad text and a missing element end up the same.
							m_mervel_idx = GetInt(comm_params_reader.ReadString(), 1);
							break;
					}

				}

				// Checked after every node, not only after elements, so the loop stops on the
				// closing CommParams tag and does not read on into whatever follows it.
				if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
						break;
			} // while
		}

		public CommunicationDataTypeDescription GetTypeDescription()
		{
			// Hands back the type's default value and uses none of the fields.
			return default(CommunicationDataTypeDescription);
		}

		/// <summary>
		/// Each row gives name, station number, base, offset and value length in the order of the
		/// JCMervel constructor. Rows with station, base, offset and length all 0 and a dashed name
		/// separate groups. The trailing comments give the base in decimal and the offset in hex.
		/// The value-length column holds 0, 1, 2 or 4, and the TPG rows use 0. For example, the
		/// "AI1-AnInp" row (1, 0x4c0, 0x07, 2) would print as "S:1 B:04C0h O:7" if its fields were
		/// copied into an address.
		/// </summary>
		public static JCMervel [] Mervel = new JCMervel[]
		{
			new JCMervel("----- N2-Bus points -----", 0, 0x0, 0x0, 0),
			new JCMervel("DO-Ctrl",       2, 0x000, 0x01, 2),
			new JCMervel("DI1-8-DIn",     1, 0x000, 0x06, 1),	// repeater CONTROLLER, 6: 06bh 
			new JCMervel("DI1-8-Chg",     1, 0x000, 0x04, 1),	// CONTROLLER, 4: 04bh   
			new JCMervel("DI1-Cntr",      1, 0x000, 0x0d, 4),	// 13: 0dbh   Note: [Summary]: -DI1 counter (four bytes)
			new JCMervel("DI2-Cntr",      1, 0x000, 0x0e, 4),	// 14: 0ebh
			new JCMervel("DI3-Cntr",      1, 0x000, 0x0f, 4),	// 15: 0fbh
			new JCMervel("DI4-Cntr",      1, 0x000, 0x10, 4),	// 16: 10bh
			new JCMervel("DI5-Cntr",      1, 0x000, 0x11, 4),	// 17: 11bh
			new JCMervel("DI6-Cntr",      1, 0x000, 0x12, 4),	// 18: 12bh
			new JCMervel("DI7-Cntr",      1, 0x000, 0x13, 4),	// 19: 13bh
			new JCMervel("DI8-Cntr",      1, 0x000, 0x14, 4),	// 20: 14bh

			new JCMervel("----------", 0, 0x0, 0x0, 0),
			new JCMervel("DO3-8-Tri",     1, 0x000, 0x05, 1),	// 5: 05bh

			new JCMervel("----------", 0, 0x0, 0x0, 0),

			new JCMervel("ACO1-ACon",     1, 0x000, 0x22, 2),	// 34: 22bh - repeater ctrlr Note: [Summary]: -ACO1 Control (2 bytes)
			new JCMervel("ACO2-ACon",     1, 0x000, 0x23, 2),	// 35: 23bh
			new JCMervel("ACO3-ACon",     1, 0x000, 0x24, 2),	// 36: 24bh
			new JCMervel("ACO4-ACon",     1, 0x000, 0x25, 2),	// 37: 25bh
			new JCMervel("ACO5-ACon",     1, 0x000, 0x26, 2),	// 38: 26bh
			new JCMervel("ACO6-ACon",     1, 0x000, 0x27, 2),	// 39: 27bh
			new JCMervel("ACO7-ACon",     1, 0x000, 0x28, 2),	// 40: 28bh
			new JCMervel("ACO8-ACon",     1, 0x000, 0x29, 2),	// 41: 29bh

			new JCMervel("----------", 0, 0x0, 0x0, 0),

			new JCMervel("LRS01-16",      1, 0x000, 0x08, 2),	// 8: 08bh - repeater ctrlr
			new JCMervel("LRS17-32",      1, 0x000, 0x09, 2),	// 9: 09bh
			new JCMervel("LRS33-48",      1, 0x000, 0x2c, 2),	// 44: 2cbh
			new JCMervel("LRS49-64",      1, 0x000, 0x2d, 2),	// 45: 2dbh

			new JCMervel("----------", 0, 0x0, 0x0, 0),

			new JCMervel("LCO01-16",      1, 0x000, 0x0a, 2),	// 10: 0abh - repeater ctrlr
			new JCMervel("LCO17-32",      1, 0x000, 0x0b, 2),	// 11: 0bbh
			
			new JCMervel("----------", 0, 0x0, 0x0, 0),

			new JCMervel("DO3-DgOut",	  1, 0x560, 0x0b, 2), //1376: 560h + 0bh - repeater ctrlr
			new JCMervel("DO3-EnReg",	  1, 0x560, 0x0c, 1), //1376: 560h + 0ch
			new JCMervel("DO4-DgOut",	  1, 0x570, 0x0b, 2), //1392: 570h + 0bh
			new JCMervel("DO4-EnReg",	  1, 0x570, 0x0c, 1), //1392: 570h + 0ch
			new JCMervel("DO5-DgOut",	  1, 0x580, 0x0b, 2), //1408: 580h + 0bh
			new JCMervel("DO5-EnReg",	  1, 0x580, 0x0c, 1), //1408: 580h + 0ch
			new JCMervel("DO6-DgOut",	  1, 0x590, 0x0b, 2), //1424: 590h + 0bh
			new JCMervel("DO6-EnReg",	  1, 0x590, 0x0c, 1), //1424: 590h + 0ch
			new JCMervel("DO7-DgOut",	  1, 0x5a0, 0x0b, 2), //1440: 5a0h + 0bh
			new JCMervel("DO7-EnReg",	  1, 0x5a0, 0x0c, 1), //1440: 5a0h + 0ch
			new JCMervel("DO8-DgOut",	  1, 0x5b0, 0x0b, 2), //1456: 5b0h + 0bh
			new JCMervel("DO8-EnReg",	  1, 0x5b0, 0x0c, 1), //1456: 5b0h + 0ch

			new JCMervel("----------", 0, 0x0, 0x0, 0),

			new JCMervel("AI1-AnInp",     1, 0x4c0, 0x07, 2),	// 1216: 4c0h + 7 - repeater ctrlr
			new JCMervel("AI1-HiRng",     1, 0x4c0, 0x01, 2),	// 1216: 4c0h + 1
			new JCMervel("AI1-LoRng",     1, 0x4c0, 0x02, 2),	// 1216: 4c0h + 2
			new JCMervel("AI1-HiAlr",     1, 0x4c0, 0x03, 2),	// 1216: 4c0h + 3
			new JCMervel("AI1-LoAlr",     1, 0x4c0, 0x04, 2),	// 1216: 4c0h + 4
			new JCMervel("AI2-AnInp",     1, 0x4d0, 0x07, 2),	// 1232: 4d0h + 7
			new JCMervel("AI2-HiRng",     1, 0x4d0, 0x01, 2),	// 1232: 4d0h + 1
			new JCMervel("AI2-LoRng",     1, 0x4d0, 0x02, 2),	// 1232: 4d0h + 2
			new JCMervel("AI2-HiAlr",     1, 0x4d0, 0x03, 2),	// 1232: 4d0h + 3
			new JCMervel("AI2-LoAlr",     1, 0x4d0, 0x04, 2),	// 1232: 4d0h + 4
			new JCMervel("AI3-AnInp",     1, 0x4e0, 0x07, 2),	// 1248: 4e0h + x
			new JCMervel("AI3-HiRng",     1, 0x4e0, 0x01, 2),
			new JCMervel("AI3-LoRng",     1, 0x4e0, 0x02, 2),
			new JCMervel("AI3-HiAlr",     1, 0x4e0, 0x03, 2),
			new JCMervel("AI3-LoAlr",     1, 0x4e0, 0x04, 2),
			new JCMervel("AI4-AnInp",     1, 0x4f0, 0x07, 2),	// 1264: 4f0h + x
			new JCMervel("AI4-HiRng",     1, 0x4f0, 0x01, 2),
			new JCMervel("AI4-LoRng",     1, 0x4f0, 0x02, 2),
			new JCMervel("AI4-HiAlr",     1, 0x4f0, 0x03, 2),
			new JCMervel("AI4-LoAlr",     1, 0x4f0, 0x04, 2),
			new JCMervel("AI5-AnInp",     1, 0x500, 0x07, 2),	// 1280: 500h + x
			new JCMervel("AI5-HiRng",     1, 0x500, 0x01, 2),
			new JCMervel("AI5-LoRng",     1, 0x500, 0x02, 2),
			new JCMervel("AI5-HiAlr",     1, 0x500, 0x03, 2),
			new JCMervel("AI5-LoAlr",     1, 0x500, 0x04, 2),
			new JCMervel("AI6-AnInp",     1, 0x510, 0x07, 2),	// 1296: 510h + x
			new JCMervel("AI6-HiRng",     1, 0x510, 0x01, 2),
			new JCMervel("AI6-LoRng",     1, 0x510, 0x02, 2),
			new JCMervel("AI6-HiAlr",     1, 0x510, 0x03, 2),
			new JCMervel("AI6-LoAlr",     1, 0x510, 0x04, 2),
			new JCMervel("AI7-AnInp",     1, 0x520, 0x07, 2),	// 1312: 520h + x
			new JCMervel("AI7-HiRng",     1, 0x520, 0x01, 2),
			new JCMervel("AI7-LoRng",     1, 0x520, 0x02, 2),
			new JCMervel("AI7-HiAlr",     1, 0x520, 0x03, 2),
			new JCMervel("AI7-LoAlr",     1, 0x520, 0x04, 2),
			new JCMervel("AI8-AnInp",     1, 0x530, 0x07, 2),	// 1328: 530h + x
			new JCMervel("AI8-HiRng",     1, 0x530, 0x01, 2),
			new JCMervel("AI8-LoRng",     1, 0x530, 0x02, 2),
			new JCMervel("AI8-HiAlr",     1, 0x530, 0x03, 2),
			new JCMervel("AI8-LoAlr",     1, 0x530, 0x04, 2),
			
			
			new JCMervel("----------", 0, 0x0, 0x0, 0),
			
			new JCMervel("AO1-AnOut",	  1, 0x540, 0x06, 2), //1344: 540h + 6 - repeater ctrlr
			new JCMervel("AO1-EnReg",	  1, 0x540, 0x07, 1), //1344: 540h + 7 - repeater ctrlr
			new JCMervel("AO2-AnOut",     1, 0x550, 0x06, 2), //1360: 550h + 6 - repeater ctrlr
			new JCMervel("AO2-EnReg",     1, 0x550, 0x07, 1), //1360: 550h + 7 - repeater ctrlr
			new JCMervel("AO9-AnOut",     1, 0x900, 0x06, 2),	// 2304: 900h + 6 - repeater cotrlr
			new JCMervel("AO9-EnReg",     1, 0x900, 0x07, 1),	// 2304: 900h + 7
			new JCMervel("A10-AnOut",     1, 0x910, 0x06, 2),	// 2320: 910h + 6
			new JCMervel("A10-EnReg",     1, 0x910, 0x07, 1),	// 2320: 910h + 7
			new JCMervel("A11-AnOut",     1, 0x920, 0x06, 2),	// 2336: 920h + 6
			new JCMervel("A11-EnReg",     1, 0x920, 0x07, 1),	// 2336: 920h + 7
			new JCMervel("A12-AnOut",     1, 0x930, 0x06, 2),	// 2352: 930h + 6
			new JCMervel("A12-EnReg",     1, 0x930, 0x07, 1),	// 2352: 930h + 7
			new JCMervel("A13-AnOut",     1, 0x940, 0x06, 2),	// 2368: 940h + 6
			new JCMervel("A13-EnReg",     1, 0x940, 0x07, 1),	// 2368: 940h + 7
			new JCMervel("A14-AnOut",     1, 0x950, 0x06, 2),	// 2384: 950h + 6
			new JCMervel("A14-EnReg",     1, 0x950, 0x07, 1),	// 2384: 950h + 7

			new JCMervel("----------", 0, 0x0, 0x0, 0),

			new JCMervel("TPG1",          1, 0xff10, 0x01, 0),	// 65296: ff10h + 1
			new JCMervel("TPG2",          1, 0xff10, 0x02, 0),	// 65296: ff10h + 2
			new JCMervel("TPG3",          1, 0xff10, 0x03, 0),	// 65296: ff10h + 3
			new JCMervel("TPG4",          1, 0xff10, 0x04, 0),	// 65296: ff10h + 4
			new JCMervel("TPG5",          1, 0xff10, 0x05, 0),	// 65296: ff10h + 5
			new JCMervel("TPG6",          1, 0xff10, 0x06, 0),	// 65296: ff10h + 6
			new JCMervel("TPG7",          1, 0xff10, 0x07, 0),	// 65296: ff10h + 7
			new JCMervel("TPG8",          1, 0xff10, 0x08, 0),	// 65296: ff10h + 8

			new JCMervel("TSOUT1-D1",     1, 0x840, 0x06, 1),	// 2112: 840h + 6
			new JCMervel("TSOUT2-D1",     1, 0x850, 0x06, 1),	// 2128: 850h + 6
			new JCMervel("TSOUT3-D1",     1, 0x860, 0x06, 1),	// 2144: 860h + 6
			new JCMervel("TSOUT4-D1",     1, 0x870, 0x06, 1),	// 2160: 870h + 6
			new JCMervel("TSOUT5-D1",     1, 0x880, 0x06, 1),	// 2176: 880h + 6
			new JCMervel("TSOUT6-D1",     1, 0x890, 0x06, 1),	// 2192: 890h + 6
			new JCMervel("TSOUT7-D1",     1, 0x8a0, 0x06, 1),	// 2208: 8a0h + 6
			new JCMervel("TSOUT8-D1",     1, 0x8b0, 0x06, 1),	// 2224: 8b0h + 6

			new JCMervel("---XT via DX9100 (0x5c0,0x610,.,0x7f0)---", 0, 0x0, 0x0, 0),
			
			new JCMervel("X1AI1-AIn",     1, 0x5c0, 0x2d, 2),	// 1472: 5c0h + 2dh - repeater ctrlr (DX9100)
			new JCMervel("X1Hi1-Alr",     1, 0x5c0, 0x1c, 2),	// 1472: 5c0h + 1ch
			new JCMervel("X1Lo1-Alr",     1, 0x5c0, 0x1d, 2),	// 1472: 5c0h + 1dh
			new JCMervel("X1AI2-AIn",     1, 0x5c0, 0x2e, 2),	// 1472: 5c0h + 2eh
			new JCMervel("X1Hi2-Alr",     1, 0x5c0, 0x1e, 2),	// 1472: 5c0h + 1eh
			new JCMervel("X1Lo2-Alr",     1, 0x5c0, 0x1f, 2),	// 1472: 5c0h + 1fh
			new JCMervel("X1AI3-AIn",     1, 0x5c0, 0x2f, 2),	// 1472: 5c0h + 2fh
			new JCMervel("X1Hi3-Alr",     1, 0x5c0, 0x20, 2),	// 1472: 5c0h + 20h
			new JCMervel("X1Lo3-Alr",     1, 0x5c0, 0x21, 2),	// 1472: 5c0h + 21h
			new JCMervel("X1AI4-AIn",     1, 0x5c0, 0x30, 2),	// 1472: 5c0h + 30h
			new JCMervel("X1Hi4-Alr",     1, 0x5c0, 0x22, 2),	// 1472: 5c0h + 22h
			new JCMervel("X1Lo4-Alr",     1, 0x5c0, 0x23, 2),	// 1472: 5c0h + 23h
			new JCMervel("X1AI5-AIn",     1, 0x5c0, 0x31, 2),	// 1472: 5c0h + 31h
			new JCMervel("X1Hi5-Alr",     1, 0x5c0, 0x24, 2),	// 1472: 5c0h + 24h
			new JCMervel("X1Lo5-Alr",     1, 0x5c0, 0x25, 2),	// 1472: 5c0h + 25h
			new JCMervel("X1AI6-AIn",     1, 0x5c0, 0x32, 2),	// 1472: 5c0h + 32h
			new JCMervel("X1Hi6-Alr",     1, 0x5c0, 0x26, 2),	// 1472: 5c0h + 26h
			new JCMervel("X1Lo6-Alr",     1, 0x5c0, 0x27, 2),	// 1472: 5c0h + 27h
			new JCMervel("X1AI7-AIn",     1, 0x5c0, 0x33, 2),	// 1472: 5c0h + 33h
			new JCMervel("X1Hi7-Alr",     1, 0x5c0, 0x28, 2),	// 1472: 5c0h + 28h
			new JCMervel("X1Lo7-Alr",     1, 0x5c0, 0x29, 2),	// 1472: 5c0h + 29h
			new JCMervel("X1AI8-AIn",     1, 0x5c0, 0x34, 2),	// 1472: 5c0h + 34h
			new JCMervel("X1Hi8-Alr",     1, 0x5c0, 0x2a, 2),	// 1472: 5c0h + 2ah
			new JCMervel("X1Lo8-Alr",     1, 0x5c0, 0x2b, 2),	// 1472: 5c0h + 2bh
			new JCMervel("X1DI1-8",       1, 0x5c0, 0x47, 1),	// 1472: 5c0h + 47h
			new JCMervel("X1DO1-8",       1, 0x5c0, 0x46, 1),	// 1472: 5c0h + 46h
			
			new JCMervel("----------", 0, 0x0, 0x0, 0),

			new JCMervel("X1AO1-XAO",     1, 0x5c0, 0x35, 2),	// 1472: 5c0h + 35h - repeater ctrlr
			new JCMervel("X1AO2-XAO",     1, 0x5c0, 0x36, 2),	// 1472: 5c0h + 36h
			new JCMervel("X1AO3-XAO",     1, 0x5c0, 0x37, 2),	// 1472: 5c0h + 37h
			new JCMervel("X1AO4-XAO",     1, 0x5c0, 0x38, 2),	// 1472: 5c0h + 38h
			new JCMervel("X1AO5-XAO",     1, 0x5c0, 0x39, 2),	// 1472: 5c0h + 39h
			new JCMervel("X1AO6-XAO",     1, 0x5c0, 0x3A, 2),	// 1472: 5c0h + 3ah
			new JCMervel("X1AO7-XAO",     1, 0x5c0, 0x3B, 2),	// 1472: 5c0h + 3bh
			new JCMervel("X1AO8-XAO",     1, 0x5c0, 0x3C, 2),	// 1472: 5c0h + 3ch

			new JCMervel("-----XT Direct-----", 0, 0x0, 0x0, 0),

			new JCMervel("XP1DO1-8",      2, 0x000, 0x07, 1),	// 7: 07bh
			new JCMervel("XP2DO1-8",      2, 0x000, 0x08, 1),	// 8: 08bh
			new JCMervel("XP1DI1-8",      2, 0x000, 0x09, 1),	// 9: 09bh
			new JCMervel("XP2DI1-8",      2, 0x000, 0x0a, 1),	// 10: 0abh 

			new JCMervel("----------", 0, 0x0, 0x0, 0),

			new JCMervel("XPAI1-XAI",     2, 0x000, 0x0c, 2),	// 12: 0cbh 
			new JCMervel("XPHi1-Rng",     2, 0x000, 0x59, 2),	// 89: 59bh
			new JCMervel("XPLo1-Rng",     2, 0x000, 0x5a, 2),	// 90: 5abh
			new JCMervel("XPHi1-Alr",     2, 0x000, 0x5b, 2),	// 91: 5bbh
			new JCMervel("XPLo1-Alr",     2, 0x000, 0x5c, 2),	// 92: 5cbh
			
			new JCMervel("----------", 0, 0x0, 0x0, 0),

			new JCMervel("XPAI2-XAI",     2, 0x000, 0x0d, 2),	// 13: 0dbh
			new JCMervel("XPHi2-Rng",     2, 0x000, 0x61, 2),	// 97: 61bh
			new JCMervel("XPLo2-Rng",     2, 0x000, 0x62, 2),	// 98: 62bh
			new JCMervel("XPHi2-Alr",     2, 0x000, 0x63, 2),	// 99: 63bh
			new JCMervel("XPLo2-Alr",     2, 0x000, 0x64, 2),	// 100: 64bh

			new JCMervel("----------", 0, 0x0, 0x0, 0),

			new JCMervel("XPAI3-XAI",     2, 0x000, 0x0e, 2),	// 14: 0ebh
			new JCMervel("XPHi3-Rng",     2, 0x000, 0x69, 2),	// 105: 69bh
			new JCMervel("XPLo3-Rng",     2, 0x000, 0x6a, 2),	// 106: 6abh
			new JCMervel("XPHi3-Alr",     2, 0x000, 0x6b, 2),	// 107: 6bbh
			new JCMervel("XPLo3-Alr",     2, 0x000, 0x6c, 2),	// 108: 6cbh

			new JCMervel("----------", 0, 0x0, 0x0, 0),

			new JCMervel("XPAI4-XAI",     2, 0x000, 0x0f, 2),	// 15: 0fbh
			new JCMervel("XPAI5-XAI",     2, 0x000, 0x10, 2),	// 16: 10bh
			new JCMervel("XPAI6-XAI",     2, 0x000, 0x11, 2),	// 17: 11bh
			new JCMervel("XPAI7-XAI",     2, 0x000, 0x12, 2),	// 18: 12bh
			new JCMervel("XPAI8-XAI",     2, 0x000, 0x13, 2),	// 19: 13bh

			new JCMervel("----------", 0, 0x0, 0x0, 0),

			new JCMervel("XPAO1-XAO",     2, 0x000, 0x14, 2),	// 20: 14bh
			new JCMervel("XPAO2-XAO",     2, 0x000, 0x15, 2),	// 21: 15bh
			new JCMervel("XPAO3-XAO",     2, 0x000, 0x16, 2),	// 22: 16bh
			new JCMervel("XPAO4-XAO",     2, 0x000, 0x17, 2),	// 23: 17bh
			new JCMervel("XPAO5-XAO",     2, 0x000, 0x18, 2),	// 24: 18bh
			new JCMervel("XPAO6-XAO",     2, 0x000, 0x19, 2),	// 25: 19bh
			new JCMervel("XPAO7-XAO",     2, 0x000, 0x1a, 2),	// 26: 1abh
			new JCMervel("XPAO8-XAO",     2, 0x000, 0x1b, 2),	// 27: 1bbh

			new JCMervel("----- N2Open points -----", 0, 0x0, 0x0, 0),
			
			new JCMervel("AI0",			  1, 0x100, 0x03, 2),	// 256: 100h + 3  - repeater ctrlr
			new JCMervel("AI1",           1, 0x101, 0x03, 2),	// 257: 101h + 3
			new JCMervel("AI2",           1, 0x102, 0x03, 2),	// 258: 102h + 3
			new JCMervel("AI3",           1, 0x103, 0x03, 2),	// 259: 103h + 3
			new JCMervel("AI255",         1, 0x1ff, 0x03, 2),	// 511: 1ffh + 3

			new JCMervel("----------", 0, 0x0, 0x0, 0),
			
			new JCMervel("AO0",			  1, 0x300, 0x03, 2),	// 768: 300h + 3  - repeater ctrlr
			new JCMervel("AO1",           1, 0x301, 0x03, 2),	// 769: 301h + 3
			new JCMervel("AO2",           1, 0x302, 0x03, 2),	// 770: 302h + 3
			new JCMervel("AO3",           1, 0x303, 0x03, 2),	// 771: 303h + 3
			new JCMervel("AO255",         1, 0x3ff, 0x03, 2),	// 1023: 3ffh + 3
			
			new JCMervel("----------", 0, 0x0, 0x0, 0),

			new JCMervel("BI0",			  1, 0x200, 0x03, 2),	// 512: 200h + 3  - repeater ctrlr
			new JCMervel("BI1",           1, 0x201, 0x03, 2),	// 513: 201h + 3
			new JCMervel("BI2",           1, 0x202, 0x03, 2),	// 514: 202h + 3
			new JCMervel("BI3",           1, 0x203, 0x03, 2),	// 515: 203h + 3
			new JCMervel("BI255",         1, 0x2ff, 0x03, 2),	// 767: 2ffh + 3

			new JCMervel("----------", 0, 0x0, 0x0, 0),

			new JCMervel("BO0",			  1, 0x400, 0x03, 2),	// 1024: 400h + 3  - repeater ctrlr
			new JCMervel("BO1",           1, 0x401, 0x03, 2),	// 1025: 401h + 3
			new JCMervel("BO2",           1, 0x402, 0x03, 2),	// 1026: 402h + 3
			new JCMervel("BO3",           1, 0x403, 0x03, 2),	// 1027: 403h + 3
			new JCMervel("BO255",         1, 0x4ff, 0x03, 2),	// 1279: 4ffh + 3
			
			new JCMervel("----------", 0, 0x0, 0x0, 0),
			
			new JCMervel("IPF0",		  1, 0x500, 0x03, 2),	// 1280: 500h + 3  - repeater ctrlr
			new JCMervel("IPF1",		  1, 0x501, 0x03, 2),	// 1281: 501h + 3
			new JCMervel("IPF2",		  1, 0x502, 0x03, 2),	// 1282: 502h + 3
			new JCMervel("IPF3",		  1, 0x503, 0x03, 2),	// 1283: 503h + 3
			new JCMervel("IPF255",        1, 0x5ff, 0x03, 2),	// 1535: 5ffh + 3
			
			new JCMervel("----------", 0, 0x0, 0x0, 0),
			
			new JCMervel("IPI0",		  1, 0x600, 0x03, 2),	// 1536: 600h + 3  - repeater ctrlr
			new JCMervel("IPI1",		  1, 0x601, 0x03, 2),	// 1537: 601h + 3
			new JCMervel("IPI2",		  1, 0x602, 0x03, 2),	// 1538: 602h + 3
			new JCMervel("IPI3",		  1, 0x603, 0x03, 2),	// 1539: 603h + 3
			new JCMervel("IPI255",        1, 0x6ff, 0x03, 2),	// 1791: 6ffh + 3

			new JCMervel("----------", 0, 0x0, 0x0, 0),
			
			new JCMervel("IPB0",		  1, 0x700, 0x03, 2),	// 1792: 700h + 3  - repeater ctrlr
			new JCMervel("IPB1",		  1, 0x701, 0x03, 2),	// 1793: 701h + 3
			new JCMervel("IPB2",		  1, 0x702, 0x03, 2),	// 1794: 702h + 3
			new JCMervel("IPB3",		  1, 0x703, 0x03, 2),	// 1795: 703h + 3
			new JCMervel("IPB255",        1, 0x7ff, 0x03, 2)	// 2047: 7ffh + 3
		};

	}
//------------------------------------------------------------
} // namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.JC
