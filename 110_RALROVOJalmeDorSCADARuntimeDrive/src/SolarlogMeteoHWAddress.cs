/*
 * Describes one meteo reading point as a module address plus the MeteoValueType to take from that
 * module's reply. Instances are persisted as Address and ValueType XML elements, with ValueType
 * stored as its integer value. The driver creates, loads and clones them, and matches registered
 * items by Address.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SolarlogMeteo
{

    using System;
    using System.Xml;
    using System.Globalization;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

	// ==================================================================
	/// <summary>
	/// Hardware address for SolarlogMeteo driver.
	/// </summary>
	// ==================================================================
	public class SolarlogMeteoHWAddress : ICommunicationParameters
    {        
		public string DefaultName => "solarlogMeteoHWAddress";
		/// <summary>
		/// The newer persistence interfaces are routed through the XML load and save methods below.
		/// </summary>
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        private int m_Address;
        /// <summary>
        /// Selects which of the four parsed reply values an item receives.
        /// </summary>
        private MeteoValueType m_MeteoValueType;
		//#####################################################################
		public int Address
		//#####################################################################
		{
			get {return m_Address;}
			set {m_Address = value;}
		}

		//#####################################################################
		public MeteoValueType ValueType
		//#####################################################################
		{
			get {return m_MeteoValueType;}
			set {m_MeteoValueType = value;}
		}

		//#####################################################################
		public SolarlogMeteoHWAddress()
		//#####################################################################
		{
			// Address 0 and Irradiation are the defaults used for new instances and before each
			// XML load.
			SetDefaultValues();
		}
        
        //#####################################################################
        private void SetDefaultValues()
        //#####################################################################
        {
            m_Address = 0;
            m_MeteoValueType = MeteoValueType.Irradiation;
        }
        
		//#####################################################################
        public override String ToString()
		//#####################################################################
        {
            // Produces "address.TypeName": for address 3 and WindSpeed, the result is
            // "3.WindSpeed".
            return String.Format(
                CultureInfo.InvariantCulture,
                "{0}.{1}",
                m_Address,
                ((MeteoValueType)m_MeteoValueType).ToString()
                );
        }

		//#####################################################################
		public Guid DriverGuid
		//#####################################################################
		{
			get{return SolarlogMeteoDriver.DriverGUID;}
		}

		//#####################################################################
		public string ReadAddressString
		//#####################################################################
		{
			// Read and write addresses are the same string, because one module address covers both
			// directions.
			get{return ToString();}
		}
         
		//#####################################################################
		public string WriteAddressString
		//#####################################################################
		{
            get{return ToString();}
		}
	
		//#####################################################################
		public void GetAddressStrings(out string read_address, out string write_address)
		//#####################################################################
		{
			read_address = ReadAddressString;
			write_address = WriteAddressString;
        }
		

		//#####################################################################
		public void SaveCommunicationParametersToXML(XmlWriter text_writer)
		//#####################################################################
		{
			// Hardware address parameters stored in XML file.         
            text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
            // The enum is written as its integer value, so the member order in MeteoValueType
            // fixes the stored meaning.
            text_writer.WriteElementString("ValueType", XmlConvert.ToString((int)m_MeteoValueType));
		}

		//#####################################################################
		public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
		//#####################################################################
		{
			// Defaults are restored first, so missing elements fall back to address 0 and
			// Irradiation.
			SetDefaultValues();
            
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "Address":
                            // A value that isn't a valid integer is ignored and the default is
                            // kept.
                            try {m_Address = XmlConvert.ToInt32(comm_params_reader.ReadString());} catch {}
                            break;
                        
                        case "ValueType":
                            try {m_MeteoValueType = (MeteoValueType)XmlConvert.ToInt32(comm_params_reader.ReadString());} catch {}
                            break;
                    }
                }

				// Reading stops at the closing CommParams element.
				if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement) break;                            

            }
		}

		//#####################################################################
		public ICommunicationParameters CloneCommunicationParameters()
		//#####################################################################
        {
            // A separate instance with the same address and value type, so changing the clone
            // leaves the source untouched.
            SolarlogMeteoHWAddress clone = new SolarlogMeteoHWAddress();
            clone.Address = this.m_Address;
            clone.ValueType = this.m_MeteoValueType;
            return clone;
        }

		//#####################################################################
		public CommunicationDataTypeDescription GetTypeDescription()
		//#####################################################################
		{
			// Returns the default value of CommunicationDataTypeDescription.
			return default(CommunicationDataTypeDescription);
		}
	}

}
