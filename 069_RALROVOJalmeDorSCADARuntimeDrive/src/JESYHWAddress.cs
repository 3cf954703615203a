/*
 * Holds one JESY data point's hardware address: a station number, a one-letter parameter and an
 * index. It saves them to XML as StationAddress, Parameter and Index elements and loads them back.
 * The driver builds its read and write telegrams from these three values. Loading first resets the
 * fields to the constructor defaults, so an element missing from the XML keeps its default and not
 * the value held before. ReadFrom and WriteTo pass the framework's reader and writer to the XML
 * load and save methods.
 */
using System;
using System.Xml;
using System.Net.Sockets;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.JESY
{
	public class JESYHWAddress : RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ICommunicationParameters
	{
		public string DefaultName => "jESYHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		private int m_station_address;
		private char m_parameter;
		private int m_index;
		
		public int StationAddress
		{
			get
			{
				return m_station_address;
			}
			set
			{
				m_station_address = value;
			}
		}
		
		public char Parameter
		{
			get
			{
				return m_parameter;
			}
			set
			{
				m_parameter = value;
			}
		}
		
		public int Index
		{
			get
			{
				return m_index;
			}
			set
			{
				m_index = value;
			}
		}
		/// <summary>
		/// The defaults (0, 'T', 1) are set again at the start of
		/// LoadCommunicationParametersFromXML and passed there as parse fallbacks, so a change here
		/// must be made in both places.
		/// </summary>
		public JESYHWAddress()
		{
			m_station_address = 0;
			m_parameter = 'T';
			m_index = 1;
		}
        
        #region ICommunicationParameters Member

        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("StationAddress", XmlConvert.ToString(m_station_address));
            // The char is written as a one-character string; loading keeps only its first
            // character through GetChar.
            text_writer.WriteElementString("Parameter", XmlConvert.ToString(m_parameter));
            text_writer.WriteElementString("Index", XmlConvert.ToString(m_index));
        }

        /// <summary>
        /// Returns GUID of associated DataUpdateDriver
        /// </summary>
        public Guid DriverGuid
        {
            get
            {
                // Points every address of this type at the driver that builds telegrams from it.
                return JESYUpdateDriver.DriverGUID;
            }
        }
        
        /// <summary>
        /// String representation of hw address for read
        /// </summary>
        public string ReadAddressString
        {
            get
            {
                // Read and write strings use the same format without padding, e.g. station 3,
                // parameter 'T', index 1 gives "#3:T1".
                return string.Format("#{0}:{1}{2}", m_station_address, m_parameter, m_index); 
            }
        }
        
        /// <summary>
        /// All three fields are value types, so the copy shares nothing with this instance.
        /// </summary>
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ICommunicationParameters CloneCommunicationParameters()
        {
            JESYHWAddress new_object = new JESYHWAddress();
            new_object.StationAddress = this.StationAddress;
            new_object.Parameter = this.m_parameter;
			new_object.Index = this.m_index;
            return new_object;
        }
        
        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = this.ReadAddressString;
            write_address = this.WriteAddressString;
        }
        
        /// <summary>
        /// String representation of hw address for write
        /// </summary>
        public string WriteAddressString
        {
            get
            {
                return string.Format("#{0}:{1}{2}", m_station_address, m_parameter, m_index); 
            }
        }
        
        /// <summary>
        /// Empty text gives the default and extra characters are dropped, e.g. "TX" yields 'T'.
        /// </summary>
        public static char GetChar(string str, char def)
        {
            if (str.Length > 0)
                return str[0];
            return def;
        }
        
        /// <summary>
        /// Empty text gives def, and so does text that XmlConvert rejects, including values outside
        /// the Int32 range. For example "12" yields 12 and "abc" yields def.
        /// </summary>
        public static int GetInt(string str, int def)
        {
            int retval = 0;
            if (str.Length > 0)
            {
                try
                {
                    retval = XmlConvert.ToInt32(str);
                }
                catch
                {
                    retval = def;
                }
            }
            else
                return def;
            return retval;
        }
        
        /// <summary>
        /// Only the exact lowercase "true" is true, so "True" or "1" give false; empty text gives
        /// the default.
        /// </summary>
        public static bool GetBool(string str, bool def)
        {
            if (str.Length > 0)
                return (str == "true");
            return def;
        }
        
        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            m_station_address = 0;
            m_parameter = 'T';
            m_index = 1;
			// Reads until the helper reports no more content. Empty elements are skipped and keep
			// their defaults, and unknown element names are ignored.
			while (RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                if (comm_params_reader.NodeType == XmlNodeType.Element)
				{	
					if(!comm_params_reader.IsEmptyElement)
					{
						switch(comm_params_reader.LocalName)
						{
							case "StationAddress":
								m_station_address = GetInt(comm_params_reader.ReadString(), 0);
								break;
							case "Parameter":
								m_parameter = GetChar(comm_params_reader.ReadString(), 'T');
								break;
							case "Index":
								m_index = GetInt(comm_params_reader.ReadString(), 1);
								break;
						}
					}
                }
                // Stopping at the closing CommParams tag leaves the reader on it, so content after
                // this block is not consumed.
                if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
					return;
            }
        }
        #endregion
        
		/// <summary>
		/// Returns description of supported by JESY data types
		/// </summary>
		/// <returns></returns>
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationDataTypeDescription GetTypeDescription()
		{
			// Returns a new description with nothing set on it.
			RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationDataTypeDescription retval = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationDataTypeDescription();
			return retval;
		}
	}
}
