/*
 * Holds one tag's communication settings for the driver and turns them into the read and write
 * address strings the runtime uses. The communication type decides which strings exist:
 * CommandOnly gives only a write string carrying a fixed value, StructR gives only a read string,
 * and the two RW types give both, with the read command one above the write command. WriteTo and
 * ReadFrom pass the XML save and load methods to the shared legacy serializer. Loading starts from
 * SetDefaultParameters, so missing or unparsable elements keep their defaults.
 */
using System;
using System.Xml;
using System.Runtime.CompilerServices;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BKPrecision
{
	public class BKPrecisionAddress : ICommunicationParameters
	{
		public string DefaultName => "bKPrecisionAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		private CommunicationType m_CommunicationType;
		public CommunicationType CommunicationType
		{
			get { return m_CommunicationType; }
			set { m_CommunicationType = value; }
		}
	
		private int m_CommandNo;
		public int CommandNo
		{
			get { return m_CommandNo; }
			set { m_CommandNo = value; }
		}

		private int m_DataOffset;
		public int DataOffset
		{
			get { return m_DataOffset; }
			set { m_DataOffset = value; }
		}

		/// <summary>
		/// Value sent by a CommandOnly write, appended after val in the write string; it is
		/// persisted under the DeviceNumber element.
		/// </summary>
		private int m_CommandOnlyValue;
		public int CommandOnlyValue
		{
			get { return m_CommandOnlyValue; }
			set { m_CommandOnlyValue = value; }
		}

		private DataType m_DataType;
		public DataType DataType
		{
			get { return m_DataType; }
			set { m_DataType = value; }
		}
	
		/// <summary>
		/// A new address is usable before any load: SimpleRW, command 0x28, offset 3, BYTE.
		/// </summary>
		public BKPrecisionAddress()
		{
			SetDefaultParameters();
		}
	
		public Guid DriverGuid
		{
			get	{ return BKPrecisionDriver.DriverGUID; }
		}

		public void GetAddressStrings(out string read_address, out string write_address)
		{
			read_address = ReadAddressString;
			write_address = WriteAddressString;
		}
		
		public string ReadAddressString 
		{
			get
			{
				// With the defaults the read string is cm0x29.off3.BYTE, because RW types read
				// from CommandNo+1 (0x28+1 = 0x29, printed as two hex digits); StructR reads
				// CommandNo itself.
				switch (m_CommunicationType)
				{
					case CommunicationType.CommandOnly:
						//not read data
						return "";
					
					case CommunicationType.StructRW:
					case CommunicationType.SimpleRW:
						//format: cm0x40.off12.BYTE
						return string.Format("cm0x{0:X2}.off{1}.{2}",m_CommandNo+1,m_DataOffset,m_DataType.ToString());
					
					case CommunicationType.StructR:
						return string.Format("cm0x{0:X2}.off{1}.{2}",m_CommandNo,m_DataOffset,m_DataType.ToString());
				}
				return "";
			}
		}

		public string WriteAddressString 
		{
			get
			{
				// CommandOnly with CommandNo 0x40, offset 3, BYTE and value 10 gives
				// cmd0x40.off3.BYTE.val10; the cmd prefix sets it apart from the cm prefix of RW
				// writes.
				switch (m_CommunicationType)
				{
					case CommunicationType.CommandOnly:
						//format: cmd0x40.off3.BYTE.val10
						return string.Format("cmd0x{0:X2}.off{1}.{2}.val{3}",
											m_CommandNo,m_DataOffset,m_DataType.ToString(),m_CommandOnlyValue);

					case CommunicationType.StructRW:
					case CommunicationType.SimpleRW:
						//format: cm0x40.off12.BYTE
						return string.Format("cm0x{0:X2}.off{1}.{2}",m_CommandNo,m_DataOffset,m_DataType.ToString());

					case CommunicationType.StructR:
						return "";
				}
				return "";
			}
		}

		/// <summary>
		/// Element names must match the cases in LoadCommunicationParametersFromXML, and enums are
		/// written by name so Enum.Parse can read them back.
		/// </summary>
		public void SaveCommunicationParametersToXML(System.Xml.XmlWriter text_writer)
		{
			text_writer.WriteElementString("CommunicationType", m_CommunicationType.ToString());
			text_writer.WriteElementString("CommandNo", XmlConvert.ToString(m_CommandNo));
			text_writer.WriteElementString("DataOffset", XmlConvert.ToString(m_DataOffset));
			text_writer.WriteElementString("DeviceNumber", XmlConvert.ToString(m_CommandOnlyValue));
			text_writer.WriteElementString("DataType", m_DataType.ToString());
		}

		public void LoadCommunicationParametersFromXML(System.Xml.XmlReader commParamsReader)
		{
			// Resetting first means that values from an earlier load cannot survive a partial
			// document.
			SetDefaultParameters();

			while (Auxiliary.ReadAndMoveToContent(commParamsReader))
			{
				// Empty elements and unknown names are ignored, and each failed parse is
				// swallowed, leaving that field at its default.
				if (commParamsReader.NodeType == XmlNodeType.Element && commParamsReader.IsEmptyElement == false)
				{
					switch (commParamsReader.LocalName)
					{
						case "CommunicationType":
							try { m_CommunicationType = (CommunicationType)Enum.Parse(typeof(CommunicationType), commParamsReader.ReadString()); }
							catch{}
							break;
						case "CommandNo":
							try { m_CommandNo = XmlConvert.ToInt32(commParamsReader.ReadString()); }
							catch{}
							break;
						case "DataOffset":
							try { m_DataOffset = XmlConvert.ToInt32(commParamsReader.ReadString()); }
							catch{}
							break;
						case "DeviceNumber":
							try { m_CommandOnlyValue = XmlConvert.ToInt32(commParamsReader.ReadString()); }
							catch{}
							break;
						case "DataType":
							try { m_DataType = (DataType)Enum.Parse(typeof(DataType), commParamsReader.ReadString()); }
							catch{}
							break;
					}
				}
				// Reading ends at the closing CommParams tag instead of consuming what follows it.
				if (commParamsReader.LocalName == "CommParams" && commParamsReader.NodeType == XmlNodeType.EndElement)
					break;
			}
		}

		public ICommunicationParameters CloneCommunicationParameters()
		{
			// Every field the constructor defaulted is overwritten, so the clone matches this
			// instance.
			BKPrecisionAddress clone = new BKPrecisionAddress();
			clone.m_CommunicationType = m_CommunicationType;
			clone.m_CommandNo = m_CommandNo;
			clone.m_DataOffset = m_DataOffset;
			
			clone.m_CommandOnlyValue = m_CommandOnlyValue;
			clone.m_DataType = m_DataType;
			
			return clone;
		}

		public CommunicationDataTypeDescription GetTypeDescription()
		{
			CommunicationDataTypeDescription typeDescription = new CommunicationDataTypeDescription();
			return typeDescription;
		}
	
		private void SetDefaultParameters()
		{
			m_CommunicationType = CommunicationType.SimpleRW;
			m_CommandNo = 0x28;
			m_DataOffset = 0x03;
			m_CommandOnlyValue = 0x00;
			m_DataType = DataType.BYTE;
		}
	
	};
};
