/*
 * Holds the settings that pick out one value for the Diehl driver, turns them into read and write
 * address strings, and saves, loads and clones them. The constructor and
 * LoadCommunicationParametersFromXML both start from SetDefaultParameters, so a setting that is
 * missing from the XML or fails to parse ends up at its default. ReadFrom and WriteTo pass the
 * load and save methods to LegacyXmlSerialization as callbacks. CommunicationType decides which
 * address string is real, and the other direction reads "#".
 */
using System;
using System.Xml;
using System.Xml.Schema;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Diehl
{

    # region Diehl Communication Parameters

    public class DiehlAddress : ICommunicationParameters
    {
        public string DefaultName => "diehlAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		//==========================================================================================
		//	Diehl Data Members
		//==========================================================================================
		# region Diehl Data Members

		uint m_SerialNumber = 0x12345678;
		/// <summary>
		/// These initializers match SetDefaultParameters, but the constructor runs that method
		/// after them, so a changed default only takes effect if it is changed there.
		/// </summary>
		CommunicationType m_CommunicationType = CommunicationType.Standard;
		ObjectType m_ObjectType = ObjectType.OperatingState;
		/// <summary>
		/// DataOrder appears only in the EasyConnect read address and DataLength only in the
		/// Standard one; each of the two read types ignores the other field.
		/// </summary>
		int m_DataOrder = 0;
		int m_DataLength = 1;
		DataType m_DataType = DataType.NUMBER;
        /// <summary>
        /// K and Signed, like DataType, are saved, loaded and cloned, but they play no part in
        /// either address string built here.
        /// </summary>
        double m_K = 1.0;
	    bool m_Signed = false;

		#endregion

		//==========================================================================================
		//	Diehl Public Properties
		//==========================================================================================
		# region Diehl Public Properties

		public uint SerialNumber
		{
			get { return m_SerialNumber; }
			set { m_SerialNumber = value; }
		}
		public CommunicationType CommunicationType
		{
			get { return m_CommunicationType; }
			set { m_CommunicationType = value; }
		}
		public ObjectType ObjectType
		{
			get { return m_ObjectType; }
			set { m_ObjectType = value; }
		}
		public int DataOrder
		{
			get { return m_DataOrder; }
			set { m_DataOrder = value; }
		}
		public int DataLength
		{
			get { return m_DataLength; }
			set { m_DataLength = value; }
		}
		public DataType DataType
		{
			get { return m_DataType; }
			set { m_DataType = value; }
		}
        public double K
        {
            get { return m_K; }
            set { m_K = value; }
        }
        public bool Signed
        {
            get { return m_Signed; }
            set { m_Signed = value; }
        }
		#endregion

		//==========================================================================================
		//	Constructor
		//==========================================================================================
		# region Constructor
		public DiehlAddress()
		{
			SetDefaultParameters();
		}
		#endregion

		#region ICommunicationParameters membrs
		public Guid DriverGuid
		{
			// Every instance reports the static DiehlDriver.DriverGUID.
			get { return DiehlDriver.DriverGUID; }
		}

		/// <summary>
		/// Fills both outputs from the two properties; for each of the four named communication
		/// types, exactly one of them comes back as "#".
		/// </summary>
		public void GetAddressStrings(out string read_address, out string write_address)
		{
            read_address = ReadAddressString;
            write_address = WriteAddressString;
		}

        public string ReadAddressString
        {
            get
            {
                if (this.CommunicationType == CommunicationType.Standard)
                {
                    // Example: Standard with ObjectType DCPower and DataLength 2 gives "sn", then
                    // the converted serial, then ".ObjDCPower.Len2". Where two ObjectType names
                    // share a value, the name written is whichever one Enum.ToString picks.
                    return string.Format("sn{0:X}.Obj{1}.Len{2}", DiehlHelpers.ConvertFromSerialNumber(m_SerialNumber), m_ObjectType.ToString(), m_DataLength);
                }
                else
                    if (this.CommunicationType == CommunicationType.EasyConnect)
                    {
                        return string.Format("sn{0:X}.Obj{1}.Ord{2}", DiehlHelpers.ConvertFromSerialNumber(m_SerialNumber), m_ObjectType.ToString(), m_DataOrder);
                    }
                return "#";
            }

        }

        public string WriteAddressString
        {
            get
            {
                if (this.CommunicationType == CommunicationType.WritePowerLimit)
                {
                    // Write names hold no serial number or object, so every address of one write
                    // type has the same write string.
                    return "WritePowerLimit";
                }
                else
                    if (this.CommunicationType == CommunicationType.WriteCosPhi)
                    {
                        return "CosPhi";
                    }
                return "#";
            }
        }

        /// <summary>
        /// Writes one element per field, enums by name and numbers through XmlConvert, so the text
        /// does not depend on culture; the loader matches elements by name, so their order here
        /// does not matter.
        /// </summary>
        public void SaveCommunicationParametersToXML(System.Xml.XmlWriter text_writer)
		{
			text_writer.WriteElementString("SerialNumber", XmlConvert.ToString(m_SerialNumber));
			text_writer.WriteElementString("CommunicationType", m_CommunicationType.ToString());
			text_writer.WriteElementString("ObjectType", m_ObjectType.ToString());
			text_writer.WriteElementString("DataType", m_DataType.ToString());
			text_writer.WriteElementString("DataOrder", XmlConvert.ToString(m_DataOrder));
			text_writer.WriteElementString("DataLength", XmlConvert.ToString(m_DataLength));
            text_writer.WriteElementString("K", XmlConvert.ToString(m_K));
            text_writer.WriteElementString("Signed", XmlConvert.ToString(m_Signed));

        }

		/// <summary>
		/// Resetting first means a reused instance never keeps old values for elements the XML
		/// leaves out. Empty elements are skipped, and a value that fails to parse is swallowed,
		/// which leaves the default.
		/// </summary>
		public void LoadCommunicationParametersFromXML(System.Xml.XmlReader commParamsReader)
		{
			SetDefaultParameters();

			// The loop ends when Auxiliary.ReadAndMoveToContent returns false or at the CommParams
			// end element checked below, so these elements are expected inside CommParams.
			while (Auxiliary.ReadAndMoveToContent(commParamsReader))
			{
				if (commParamsReader.NodeType == XmlNodeType.Element && !commParamsReader.IsEmptyElement)
				{
					switch (commParamsReader.LocalName)
					{
						case "SerialNumber":
							try
							{
								// XmlConvert.ToUInt32 rejects negatives and values above
								// uint.MaxValue, which then keep the reset serial.
								m_SerialNumber = XmlConvert.ToUInt32(commParamsReader.ReadString());
							}
							catch
							{
							}
							break;
						case "CommunicationType":
							try
							{
								// Enum.Parse is case-sensitive here and also accepts numeric text,
								// so "1" gives EasyConnect. A number outside the enum is stored as
								// it is and makes both address strings "#".
								m_CommunicationType = (CommunicationType)Enum.Parse(typeof(CommunicationType), commParamsReader.ReadString());
							}
							catch
							{
							}
							break;
                        case "ObjectType":
							try
							{
								m_ObjectType = (ObjectType)Enum.Parse(typeof(ObjectType), commParamsReader.ReadString());
							}
							catch
							{
							}
							break;
                        case "DataType":
							try
							{
								// Saved text may be NUMBER or its alias Analog; both parse to the
								// same value, so a save and load keep it.
								m_DataType = (DataType)Enum.Parse(typeof(DataType), commParamsReader.ReadString());
							}
							catch
							{
							}
							break;
						case "DataOrder":
							try
							{
								m_DataOrder = XmlConvert.ToInt32(commParamsReader.ReadString());
							}
							catch
							{
							}
							break;
						case "DataLength":
							try
							{
								m_DataLength = XmlConvert.ToInt32(commParamsReader.ReadString());
							}
							catch
							{
							}
							break;
                        case "K":
                            try
                            {
                                m_K = XmlConvert.ToDouble(commParamsReader.ReadString());
                            }
                            catch
                            {
                            }
                            break;
                        case "Signed":
                            try
                            {
                                // Accepts true, false, 1 or 0; anything else keeps false from the
                                // reset.
                                m_Signed = XmlConvert.ToBoolean(commParamsReader.ReadString());
                            }
                            catch
                            {
                            }
                            break;
                    }
                }

				// ReadString leaves the reader on the field's own end element, so only the
				// enclosing CommParams end stops the load here.
				if (commParamsReader.LocalName == "CommParams" && commParamsReader.NodeType == XmlNodeType.EndElement)
				{
					return;
				}

			}
		}

		/// <summary>
		/// The new instance gets defaults from its constructor, and then all eight fields are
		/// copied over. A new field must be added here as well as to Save, Load and
		/// SetDefaultParameters.
		/// </summary>
		public ICommunicationParameters CloneCommunicationParameters()
		{
			DiehlAddress new_address = new DiehlAddress();
			
			new_address.m_SerialNumber = m_SerialNumber;
			new_address.m_CommunicationType = m_CommunicationType;
		    new_address.m_ObjectType = m_ObjectType;
            new_address.m_DataType = m_DataType;
            new_address.m_DataOrder = m_DataOrder;
            new_address.m_DataLength = m_DataLength;
            new_address.m_K = m_K;
            new_address.m_Signed = m_Signed;
    
			return new_address;
		}


		/// <summary>
		/// Returns a new description with its own defaults; no setting of this address is applied
		/// to it.
		/// </summary>
		public CommunicationDataTypeDescription GetTypeDescription()
		{
			CommunicationDataTypeDescription data_type = new CommunicationDataTypeDescription();
			return data_type;
		}

		#endregion

		//==========================================================================================
		//	Private Helper Functions
		//==========================================================================================
		# region Private Helper Functions
		private void SetDefaultParameters()
		{
			m_SerialNumber = 0x12345678;
			m_CommunicationType = CommunicationType.Standard;
			m_ObjectType = ObjectType.OperatingState;
			m_DataType = DataType.NUMBER;
			m_DataOrder = 0;
			m_DataLength = 1;
            m_K = 1.0;
            m_Signed = false;
        }
        #endregion

    }
    #endregion


}
