using System;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Dsc
{
    public enum AddressType
    {
        Zone = 0,
        Partition = 1,
        SystemAlarms = 2,
    }


	/// <summary>
	/// The values are the even command codes that UpdateValues uses as Parameter for SystemAlarms
	/// items. Odd codes fold onto these.
	/// </summary>
	public enum SystemAlarms
	{
		PanelBattery = 800,
		PanelAC = 802,
		SystemBell = 806,
		TroubleLED = 840
	}
	
	/// <summary>
	/// DSCAddress contains communication parameters for PowerSeries system drivers.
	/// </summary>
    public class DscAddress: ICommunicationParameters
    {
        public string DefaultName => "dscAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		private AddressType m_AddressType;
		private int m_Parameter;


		public AddressType AddressType
		{
			get { return m_AddressType; }
			set { m_AddressType = value; }
		}


		/// <summary>
		/// Holds a zone number, a partition digit, or an even system alarm code, depending on
		/// AddressType.
		/// </summary>
		public int Parameter
		{
			get { return m_Parameter; }
			set { m_Parameter = value; }
		}


        public DscAddress()
            : base()
        {
			SetDefaultParameters();
        }

        /// <summary>
        /// Global driver unique Guid
        /// </summary>
        public Guid DriverGuid
        {
            get { return DscDriver.DriverGUID; }
        }

		
		/// <summary>
		/// Retrieves a string representation of communication address - it is different for
		/// each driver. Useful to get information about this item`s address from the
		/// OPC clients or other user interfaces.
		/// </summary>
        public void GetAddressStrings(out string read_address, out string write_address)
		{
            read_address = this.ReadAddressString;
            write_address = this.WriteAddressString;
		}


		public string ReadAddressString
		{
			get
			{
				// For example, Zone with 12 gives "Zone.12".
				return string.Format("{0}.{1}", m_AddressType, m_Parameter);
			}
		}

		public string WriteAddressString
		{
			get
			{
				return "#";
			}
		}

		/// <summary>
		/// Save communication parameters to XML
		/// </summary>
		/// <param name="text_writer"></param>
		public void SaveCommunicationParametersToXML(XmlWriter text_writer)
		{
			text_writer.WriteElementString("AddressType", m_AddressType.ToString());
			text_writer.WriteElementString("Parameter", XmlConvert.ToString(m_Parameter));
		}


		public void LoadCommunicationParametersFromXML(XmlReader commParamsReader)
		{
			// Resets first, so any element that is missing or can't be parsed falls back to Zone
			// and 0.
			SetDefaultParameters();

			while (Auxiliary.ReadAndMoveToContent(commParamsReader))
			{
				if (commParamsReader.NodeType == XmlNodeType.Element) 
				{
					if (!commParamsReader.IsEmptyElement)
					{
						switch (commParamsReader.LocalName)
						{

							case "AddressType":
								try
								{
									m_AddressType =
										(AddressType) Enum.Parse(typeof(AddressType), commParamsReader.ReadString());
								}
								catch (Exception)
								{
									// use default 
								}
								break;

							case "Parameter":
								try
								{ 
									m_Parameter = XmlConvert.ToInt32(commParamsReader.ReadString());
								}
								catch (Exception)
								{
									// use default 
								}
								break;


							default:

								break;
						}
					}
				}
				// Stops at the end of the enclosing CommParams element, so the caller's reader is
				// left on that end tag.
				if (commParamsReader.LocalName == "CommParams" && commParamsReader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Clone communication parameters
		/// </summary>
		/// <returns></returns>
		public ICommunicationParameters CloneCommunicationParameters()
		{
			DscAddress clone = new DscAddress();
			
			clone.m_AddressType = m_AddressType;
			clone.m_Parameter = m_Parameter;

			return clone;
		}

		/// <summary>
		/// Get description of the communication data type
		/// </summary>
		/// <returns>Communication data type description</returns>
		public CommunicationDataTypeDescription GetTypeDescription()
		{
			return new CommunicationDataTypeDescription();
		}

        /// <summary>
        /// Sets the default values of the parameters
        /// </summary>
        private void SetDefaultParameters()
        {
			m_AddressType = AddressType.Zone;
			m_Parameter = 0;
        }
    }
}
