/*
 * Describes where one SCADA variable's value comes from on an Oelmaier device: a station address
 * byte, a measurement selector and a letter. The driver builds its read telegram from the station
 * address and the CustomParameter letter of every item at that station, and it looks up that same
 * letter in the reply. Parameter is used only in ToString, cloning and XML. The XML holds
 * StationAddress, Parameter and CustomParameter elements and is read until the CommParams end tag.
 */
using System;

using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Oelmaier
{
    // ===============================================================================================
    // Communication parameters
    // -----------------------------------------------------------------------------------------------
    public enum MeasurementType : int
    {
        /// <summary>
        /// Each value is a character code; loading an address defaults CustomParameter to the
        /// DcVoltage code, 'a' (97).
        /// </summary>
        DcVoltage = 'a',
        DcCurrent = 'b',
        AcVoltage = 'c',
        AcCurrent = 'd',
        ActualPower = 'e',
        DayEnergy = 'f',
        Custom = '-',
    }

    // -----------------------------------------------------------------------------------------------

    public class OelmaierHWAddress : ICommunicationParameters
    {
        public string DefaultName => "oelmaierHWAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        /// <summary>
        /// Station number from 0 to 255, sent in the telegram as two uppercase hex digits; for
        /// example, 10 becomes "0A".
        /// </summary>
        private byte m_StationAddress;
        private MeasurementType m_Parameter;
        /// <summary>
        /// The letter the driver requests for this item and then searches for in the device reply.
        /// </summary>
        private char m_CustomParameter;

        public byte StationAddress
        {
            get
            {
                return m_StationAddress;
            }
            set
            {
                m_StationAddress = value;
            }
        }
        
        public MeasurementType Parameter
        {
            get
            {
                return m_Parameter;
            }
            set
            {
                m_Parameter = value;
            }
        }

        public char CustomParameter
        {
            get
            {
                return m_CustomParameter;
            }
            set
            {
                m_CustomParameter = value;
            }
        }

       
         #region ICommunicationParameters Interface Implementation

        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            // Parameter is written by its enum name, such as "DcVoltage", which Enum.Parse in the
            // loader reads back; the station and the letter go through XmlConvert.
            text_writer.WriteElementString(OelmaierXmlSerializationConstants.StationAddressXml  , XmlConvert.ToString(m_StationAddress));
            text_writer.WriteElementString(OelmaierXmlSerializationConstants.ParameterXml       , m_Parameter.ToString());
            text_writer.WriteElementString(OelmaierXmlSerializationConstants.CustomParameterXml , XmlConvert.ToString(m_CustomParameter));
        }

        public System.Guid DriverGuid
        {
            get
            {
                return OelmaierUpdateDriver.DriverGUID;
            }
        }

        /// <summary>
        /// The custom letter is shown only when Parameter is Custom, for example "S: 3 P:Custom /
        /// g". This text also serves as the read and write address strings and appears in the
        /// driver's trace messages.
        /// </summary>
        public override string ToString()
        {
            if(m_Parameter == MeasurementType.Custom)
                return string.Format("S: {0} P:{1} / {2}", m_StationAddress, m_Parameter, m_CustomParameter);
            else
                return string.Format("S: {0} P:{1}", m_StationAddress, m_Parameter);
        }

        public string ReadAddressString
        {
            get
            {
                return this.ToString();
            }
        }

        public string WriteAddressString
        {
            get
            {
                return this.ToString();
            }
        }

        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = this.ReadAddressString;
            write_address = this.WriteAddressString;
        }

        /// <summary>
        /// CustomParameter is copied along with the station address and parameter.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            OelmaierHWAddress addr = new OelmaierHWAddress();
            addr.StationAddress = this.StationAddress;
            addr.Parameter = this.Parameter;
            addr.CustomParameter = this.CustomParameter;
            return addr;
        }

        public void LoadCommunicationParametersFromXML(XmlReader commParamsReader)
        {
            // Defaults applied before reading are station 1, DcVoltage and the letter 'a'. Each
            // parse failure below is swallowed, so any element that is missing or malformed keeps
            // its default.
            m_StationAddress = 1;
            m_Parameter = MeasurementType.DcVoltage;
            m_CustomParameter = (char)MeasurementType.DcVoltage;

            while (Auxiliary.ReadAndMoveToContent(commParamsReader))
            {
                // Empty elements such as <StationAddress/> are skipped and leave the default in
                // place.
                if ((commParamsReader.NodeType == XmlNodeType.Element) && (!commParamsReader.IsEmptyElement))
                {
                    switch (commParamsReader.LocalName)
                    {
                        case OelmaierXmlSerializationConstants.StationAddressXml:
                            try
                            {
                                // Text outside 0 to 255 makes XmlConvert.ToByte throw, which
                                // leaves the station at 1.
                                m_StationAddress = XmlConvert.ToByte(commParamsReader.ReadString());
                            }
                            catch{}
                            break;
                        case OelmaierXmlSerializationConstants.ParameterXml:
                            try
                            {
                                   // Enum.Parse accepts enum names and numeric strings; an unknown
                                   // name keeps DcVoltage.
                                   m_Parameter = (MeasurementType)Enum.Parse(typeof(MeasurementType) , commParamsReader.ReadString());
                            }
                            catch { }
                            break;
                        case OelmaierXmlSerializationConstants.CustomParameterXml:
                            try
                            {
                                // XmlConvert.ToChar needs exactly one character; any other length
                                // keeps 'a'.
                                m_CustomParameter = XmlConvert.ToChar((commParamsReader.ReadString()));
                            }
                            catch { }
                            break;

                    }
                }
                // Stops at the CommParams end tag so the reader is left just past this address's
                // elements for the caller.
                if (commParamsReader.LocalName == OelmaierXmlSerializationConstants.CommParamsTag && commParamsReader.NodeType == XmlNodeType.EndElement)
                {
                    //no need to read through the entire communication parameters
                    return;
                }
            }          

        }

        public CommunicationDataTypeDescription GetTypeDescription()
        {
            // Returns the default value of the description type, so no type details are supplied.
            return default(CommunicationDataTypeDescription);
        }

        #endregion

    }
 
}
