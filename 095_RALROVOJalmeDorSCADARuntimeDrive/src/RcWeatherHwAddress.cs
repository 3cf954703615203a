using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Xml;
using System.Runtime.InteropServices;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.RcWeather
{
    /// <summary>
    /// Read-only address of one forecast value, chosen by forecast variable and forecast hour. With
    /// IsQuality set, the tag takes a quality code instead of the forecast value.
    /// </summary>
    public class RcWeatherHwAddress : ICommunicationParameters
    {
        public string DefaultName => "rcWeatherHwAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        public RcWeatherHwAddress()
        {
            m_Variable = "TMAX";
            m_FcstHour = 6;
            m_IsQuality = false;
        }
        /// <summary>
        /// Shows the read address, for example "TMAX;6" with the defaults.
        /// </summary>
        public override string ToString()
        {
            return ReadAddressString;
        }
        #region variable fields
        string m_Variable;
        double m_FcstHour;
        bool m_IsQuality;
        #endregion

        #region variable properties
        public string Variable
        {
            get
            {
                return m_Variable;
            }
            set
            {
                m_Variable = value;
            }
        }
        public double FcstHour
        {
            get
            {
                return m_FcstHour;
            }
            set
            {
                m_FcstHour = value;
            }
        }
        public bool IsQuality
        {
            get
            {
                return m_IsQuality;
            }
            set
            {
                m_IsQuality = value;
            }
        }
        #endregion

        #region implementing ICommunicationParameters interface
        
        /// <summary>
        /// Ties these parameters to the driver that created them.
        /// </summary>
        public Guid DriverGuid
        {
            get 
            {
                
                return RcWeatherDriver.DriverGUID;
            }
        }

        /// <summary>
        /// A string representation of the read address, ie the address used in communications for reading the data from the device. 
        /// If the device does not support different read and write addresses return the same result as CommVariable.WriteAddressString.
        /// </summary>
        public string ReadAddressString
        {
            get
            {
                // Uses the current culture for the hour, so 6.5 can show as "6.5" or "6,5". The
                // XML form below is always culture-invariant.
                return String.Format("{0};{1}", m_Variable, m_FcstHour);
            }
        }
        /// <summary>
        /// Perform a deep working copy of the communication parameters.
        /// </summary>
        /// <returns></returns>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            // Every field must be copied here. A field left out falls back to its constructor
            // default in the copy.
            RcWeatherHwAddress clone = new RcWeatherHwAddress();
            clone.m_FcstHour = m_FcstHour;
            clone.m_Variable = m_Variable;
            clone.m_IsQuality = m_IsQuality;
            return clone;
        }

        /// <summary>
        /// Get two strings: read address and write address.
        /// </summary>
        /// <param name="read_address">Defines the read address which can be used by the driver.</param>
        /// <param name="write_address">Defines the write address which can be used by the driver.</param>
        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }
        /// <summary>
        /// A string representation of the write address, ie the address used in communications for writing data from the device. 
        /// If the device does not support different read and write addresses return the same string as CommVariable.ReadAddressString.
        /// </summary>
        public string WriteAddressString
        {
            get 
            {
                // Forecast values are only read, so there is no write address.
                return "";
            }
        }
		
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("Variable", m_Variable);
            // XmlConvert writes invariant text, for example 6.5 as "6.5" and true as "true", so
            // LoadCommunicationParametersFromXML can parse it on any culture.
            text_writer.WriteElementString("FcstHour", XmlConvert.ToString(m_FcstHour));
            text_writer.WriteElementString("IsQuality", XmlConvert.ToString(m_IsQuality));
        }

        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            // Assign default valuse to allow for partial loading of node ( or existing of badly formatted nodes )
            m_Variable = "TMAX";
            m_FcstHour = 6;
            // Reads until the end tag of CommParams. Unknown elements are skipped.
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                // Empty elements such as <Variable/> are skipped, so the default stays in place.
                if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "Variable":
                            m_Variable = comm_params_reader.ReadString();
                            break;
                        case "FcstHour":
                            // Text that won't parse leaves the hour at its default instead of
                            // failing the whole load.
                            try { m_FcstHour = XmlConvert.ToDouble(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                       
                        case "IsQuality":
                            try { m_IsQuality = XmlConvert.ToBoolean(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                    }
                }
                if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
            }
        }

        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return default(CommunicationDataTypeDescription);
        }
        #endregion
    }
}
