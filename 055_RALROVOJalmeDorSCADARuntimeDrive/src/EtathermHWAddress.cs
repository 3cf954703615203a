/*
 * Describes where one variable lives on an Etatherm bus: the RTU address, the valve address and
 * the kind of temperature. The driver reads these through CommunicationParameters to choose the
 * request and the reply byte, and it groups items by RTU address. The same three values form the
 * address string. They are persisted as RTU, ValveAddress and VariableKind elements. Loading
 * resets to defaults first, so absent or unparsable values fall back to RTU 0, valve 0 and
 * RealTemperature.
 */
using System;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Etatherm
{
    /// <summary>
    /// Only SetTemperature can be written; the other two kinds are read as 16-valve blocks. The
    /// default kind is RealTemperature, not the first member.
    /// </summary>
    public enum EtathermVariableKind
    {
        SetTemperature,
        RealTemperature,
        TransmittedTemperature
    }

	/// <summary>
	/// These class describes OpcItem hardware(communication) parameters
	/// </summary>
	public class EtathermHWAddress : ICommunicationParameters
    {
		public string DefaultName => "etathermHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
	    int m_RtuAddress;
        EtathermVariableKind m_VariableKind;
        int m_ValveAddress;

        public int RtuAddress
        {
            get
            {
                return m_RtuAddress;
            }
            set
            {
                m_RtuAddress = value;
            }
        }

        public EtathermVariableKind VariableKind
        {
            get
            {
                return m_VariableKind;
            }
            set
            {
                m_VariableKind = value;
            }
        }

        public int ValveAddress
        {
            get
            {
                return m_ValveAddress;
            }
            set
            {
                m_ValveAddress = value;
            }
        }

        public EtathermHWAddress()
        {
            SetDefaultValues();
        }

        void SetDefaultValues()
        {
            m_RtuAddress = 0;
            m_VariableKind = EtathermVariableKind.RealTemperature;
            m_ValveAddress = 0;
        }

        /// <summary>
        /// Serves as both read and write address; RTU 5, SetTemperature and valve 3 give
        /// "Rtu5.SetTemperature.va3".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Rtu{0}.{1}.va{2}", m_RtuAddress, m_VariableKind, m_ValveAddress);
        }

        #region ICommunicationParameters Members

        public Guid DriverGuid
        {
            get
            {
                return EtathermDriver.DriverGUID;
            }
        }

        public string ReadAddressString
        {
            get
            {
                return ToString();
            }
        }

        public string WriteAddressString
        {
            get
            {
                return ToString();
            }
        }

        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        /// <summary>
        /// Numbers go through XmlConvert and the kind is written as its enum name, which is the
        /// form LoadCommunicationParametersFromXML parses.
        /// </summary>
        public void SaveCommunicationParametersToXML( XmlWriter text_writer )
        {
            text_writer.WriteElementString("RTU", XmlConvert.ToString(m_RtuAddress) );
            text_writer.WriteElementString("ValveAddress", XmlConvert.ToString(m_ValveAddress) );
            text_writer.WriteElementString("VariableKind", m_VariableKind.ToString() );
        }

        /// <summary>
        /// Reads child elements until the CommParams end element. Empty and unknown elements are
        /// skipped, and a value that fails to parse leaves its default, so every field ends up with
        /// some value.
        /// </summary>
        public void LoadCommunicationParametersFromXML( XmlReader comm_params_reader )
        {
            SetDefaultValues();

	        while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
	        {
		        if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
		        {
			        switch (comm_params_reader.LocalName)
			        {
				        case "RTU":
					        try 
					        {
						        m_RtuAddress = XmlConvert.ToInt32( comm_params_reader.ReadString() );
						        break;
					        }
					        catch 
					        {
						
					        }
					        break;

				        case "VariableKind":
					        try 
					        {
						        // Enum.Parse is case-sensitive here and also accepts a numeric
						        // string. A number such as "7" becomes an undefined kind, which
						        // UpdateItem handles in its default branch.
						        m_VariableKind = (EtathermVariableKind)Enum.Parse(typeof(EtathermVariableKind),comm_params_reader.ReadString());
						        break;
					        }
					        catch 
					        {
						
					        }
					        break;

				        case "ValveAddress":
					        try 
					        {
						        m_ValveAddress = XmlConvert.ToInt32( comm_params_reader.ReadString() );
						        break;
					        }
					        catch 
					        {
						
					        }
					        break;
			        }
		        }

		        if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
		        {
			        return;
		        }
	        }
        }

	    /// <summary>
	    /// Copies all three fields into a new instance, so later changes to one do not reach the
	    /// other.
	    /// </summary>
	    public ICommunicationParameters CloneCommunicationParameters() 
	    {
		    EtathermHWAddress retval = new EtathermHWAddress();
		    retval.RtuAddress = RtuAddress;
		    retval.VariableKind = VariableKind;
            retval.ValveAddress = ValveAddress;
		    return retval;
	    }

        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new  CommunicationDataTypeDescription();
        }
        #endregion
    }
}
