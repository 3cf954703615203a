/*
 * Describes where one Buderus variable lives on the device and how it may be accessed: device
 * family, address, code, offset, bit mask, length, access mode, data type and a separate write
 * offset. The driver and the EMS communication code read these values to build telegrams, pick
 * matching items out of a reply and choose between bit and analog decoding. Instances start from
 * InitByDefaultValues, are saved as one XML element per field, and are restored by a tolerant
 * loader that resets to defaults first. CloneCommunicationParameters copies them field by field,
 * and ReadAddressString and WriteAddressString render the same fields as short display strings.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Buderus
{
	/// <summary>
	/// Device family of an address; it selects the display string format and which of WriteOffset
	/// or DataType is saved to XML.
	/// </summary>
	public enum BuderusDeviceType { Logamatic, EMS };

	/// <summary>
	/// Access mode stored as a byte; the EMS write path reports success for ReadOnly items without
	/// sending anything, and the driver leaves WriteOnly items out of related-item searches.
	/// </summary>
	public enum BuderusVariableAccess : byte { ReadOnly = 0, WriteOnly = 1, ReadWrite = 2 };

	public class BuderusHWAddress : ICommunicationParameters
	{
		public string DefaultName => "buderusHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		/// <summary>
		/// The identifier comes from the runtime type, so every instance of this class reports the
		/// same value.
		/// </summary>
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		#region Class implementation
		
		public BuderusHWAddress() 
		{
			InitByDefaultValues();
		}
		
		#endregion 
		
		#region Data members
		
		private BuderusDeviceType m_DeviceType;

		private byte m_Address;

		private byte m_Code;

		/// <summary>
		/// Byte position of the value in a reply after the four leading bytes that EMS decoding
		/// skips, since it reads at Offset+4; EMS writes also send it as the fourth telegram byte.
		/// </summary>
		private byte m_Offset;

		/// <summary>
		/// Zero lets a double item be decoded as an analog value; any other value makes the item a
		/// bit that is true only when every mask bit is set in the byte.
		/// </summary>
		private byte m_Mask;

		/// <summary>
		/// Number of bytes for an analog value: 1 and 2 are decoded as integers, with 2 read
		/// little-endian. Unlike the other numeric fields it is an int.
		/// </summary>
		private int m_Length;

		private BuderusVariableAccess m_VariableAccess;

		/// <summary>
		/// Saved to XML only for EMS addresses; EMS telegrams send it as their first byte, and
		/// related replies are matched on it.
		/// </summary>
		private byte m_DataType;
		
		/// <summary>
		/// Appears only in the Logamatic write string and is saved to XML only for Logamatic
		/// addresses.
		/// </summary>
		private byte m_WriteOffset;
		#endregion 
		#region Properties
		/// <summary>
		/// Device type
		/// </summary>

		public BuderusDeviceType DeviceType
		{
			get
			{
				return m_DeviceType;
			}
			set
			{
				m_DeviceType = value;
			}
		}

		public byte Address
		{
			get
			{
				return m_Address;
			}
			set
			{
				m_Address = value;
			}
		}

		public byte Code
		{
			get
			{
				return m_Code;
			}
			set
			{
				m_Code = value;
			}
		}

		public byte Offset
		{
			get
			{
				return m_Offset;
			}
			set
			{
				m_Offset = value;
			}
		}

		public byte Mask
		{
			get
			{
				return m_Mask;
			}
			set
			{
				m_Mask = value;
			}
		}

		public int Length
		{
			get
			{
				return m_Length;
			}
			set
			{
				m_Length = value;
			}
		}

		public BuderusVariableAccess VariableAccess
		{
			get
			{
				return m_VariableAccess;
			}
			set
			{
				m_VariableAccess = value;
			}
		}

		public byte DataType
		{
			get
			{
				return m_DataType;
			}
			set
			{
				m_DataType = value;
			}
		}
		public byte WriteOffset
		{
			get
			{
				return m_WriteOffset;
			}
			set
			{
				m_WriteOffset = value;
			}
		}
		#endregion 
		#region Public methods
		/// <summary>
		/// Resets every field, so a new or reloaded address starts as a read-only Logamatic address
		/// with all numbers at zero; the loader relies on this for any element absent from the XML.
		/// </summary>
		public void InitByDefaultValues()
		{
			m_Address = 0;
			m_Code = 0;
			m_Length = 0;
			m_Mask = 0;
			m_Offset = 0;
			m_WriteOffset = 0;
			m_VariableAccess = BuderusVariableAccess.ReadOnly;
			m_DataType = 0;
			m_DeviceType = BuderusDeviceType.Logamatic;
		}
		
		#endregion 
		#region Interface implementation
		/// <summary>
		/// GUID of driver that can work with this addredd
		/// </summary>
		public Guid DriverGuid
		{
			get
			{
				return Buderus.BuderusDriver.DriverGUID;
			}
		}

		public void GetAddressStrings(out string read_address, out string write_address)
		{
			read_address = this.ReadAddressString;
			write_address = this.WriteAddressString;
		}

		/// <summary>
		/// Write-only addresses return a fixed label. Otherwise EMS prints DataType, Address and
		/// Offset in hex; e.g. DataType 16, Address 255, Code 5, Offset 10, Mask 4, Length 2 gives
		/// "EMS B10.AFF.D5.OA.M4.L2". Logamatic prints Code and Mask in hex, so Address 7, Code 26,
		/// Offset 3, Mask 8, Length 1 gives "7#1A.3.8.1".
		/// </summary>
		public string ReadAddressString 
		{
			get
			{
				if(m_DeviceType == BuderusDeviceType.EMS)
				{
					if(m_VariableAccess !=  BuderusVariableAccess.WriteOnly)
					{
						return String.Format("EMS B{0:X}.A{1:X}.D{2}.O{3:X}.M{4}.L{5}", m_DataType, m_Address, m_Code, m_Offset, m_Mask, m_Length);
					}
					else
					{
						return "EMS - WriteOnly ";
					}
				}
				else
				{
					if(m_VariableAccess != BuderusVariableAccess.WriteOnly)
					{
						return String.Format("{0}#{1:X}.{2}.{3:X}.{4}", m_Address, m_Code, m_Offset, m_Mask, m_Length);
					}
					else
					{
						return "Logamatic - WriteOnly ";
					}
				}
			}
		}

		/// <summary>
		/// Read-only addresses return a fixed label. The Logamatic form inserts WriteOffset after
		/// the code, so Address 7, Code 26, WriteOffset 2, Offset 3, Mask 8, Length 1 gives
		/// "7#1A.2.3.8.1".
		/// </summary>
		public string WriteAddressString 
		{
			get
			{
				if(m_DeviceType == BuderusDeviceType.EMS)
				{
					if(m_VariableAccess != BuderusVariableAccess.ReadOnly)
					{
						return String.Format("EMS {0:X}.{1:X}.{2}.{3:X}.{4}", m_DataType, m_Address, m_Code, m_Offset, m_Mask, m_Length);
					}
					else
					{
						return "EMS - ReadOnly";
					}
				}
				else
				{
					if(m_VariableAccess != BuderusVariableAccess.ReadOnly)
					{
						return String.Format("{0}#{1:X}.{2}.{3}.{4:X}.{5}", m_Address, m_Code, m_WriteOffset, m_Offset, m_Mask, m_Length);
					}
					else
					{
						return "Logamatic - ReadOnly ";
					}
				}
			}
		}
		
		/// <summary>
		/// Saves object into the text stream
		/// </summary>
		/// <param name="text_writer"></param>		
		
		public void SaveCommunicationParametersToXML(XmlWriter text_writer)
		{
			// Element names match the loader's switch cases. Access is stored under
			// BuderusVariableAccess as the enum name, and device type is also stored by name.
			text_writer.WriteElementString("DeviceType", m_DeviceType.ToString());
			text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
			text_writer.WriteElementString("Code", XmlConvert.ToString(m_Code));
			text_writer.WriteElementString("Offset", XmlConvert.ToString(m_Offset));
			text_writer.WriteElementString("Mask", XmlConvert.ToString(m_Mask));
			text_writer.WriteElementString("Length", XmlConvert.ToString(m_Length));
			text_writer.WriteElementString("BuderusVariableAccess", m_VariableAccess.ToString());

			// Only the field meaningful for the device family is written, so reloading a Logamatic
			// address leaves DataType at 0 and reloading an EMS address leaves WriteOffset at 0.
			if(m_DeviceType == BuderusDeviceType.Logamatic)
			{
				text_writer.WriteElementString("WriteOffset", XmlConvert.ToString(m_WriteOffset));
			}
			if(m_DeviceType == BuderusDeviceType.EMS)
			{
				text_writer.WriteElementString("DataType", XmlConvert.ToString(m_DataType));
			}
		}
		/// <summary>
		/// Loads object from stream
		/// </summary>
		/// <param name="commParamsReader"></param>
		public void LoadCommunicationParametersFromXML(XmlReader commParamsReader)
		{
			// Starting from defaults means that a missing or unparseable element leaves its field
			// at the default rather than at a value from earlier use of this instance.
			InitByDefaultValues();

			while(Auxiliary.ReadAndMoveToContent(commParamsReader))
			{
				// Empty elements are skipped, unknown names are ignored, and each parse error is
				// swallowed; e.g. an Address of 300 or "abc" makes XmlConvert.ToByte throw, so
				// Address stays 0.
				if (commParamsReader.NodeType == XmlNodeType.Element && !commParamsReader.IsEmptyElement)
				{
					switch(commParamsReader.LocalName)
					{
						case "Address":
							try{m_Address = XmlConvert.ToByte(commParamsReader.ReadString());}
							catch{}
							break;
						case "Code":
							try{m_Code = XmlConvert.ToByte(commParamsReader.ReadString());}
							catch{}
							break;
						case "Offset":
							try{m_Offset = XmlConvert.ToByte(commParamsReader.ReadString());}
							catch{}
							break;
						case "Mask":
							try{m_Mask = XmlConvert.ToByte(commParamsReader.ReadString());}
							catch{}
							break;
						case "Length":
							try{m_Length = XmlConvert.ToInt32(commParamsReader.ReadString());}
							catch{}
							break;
						case "WriteOffset":
							try{m_WriteOffset = XmlConvert.ToByte(commParamsReader.ReadString());}
							catch{}
							break;
						// A true WriteOnlyVariable sets WriteOnly, while false changes nothing. If
						// a BuderusVariableAccess element also appears, whichever of the two comes
						// later decides the access mode.
						case "WriteOnlyVariable":
							{
								try
								{
									bool value = XmlConvert.ToBoolean(commParamsReader.ReadString());
									if(value){m_VariableAccess = BuderusVariableAccess.WriteOnly;}
								}
								catch{}
								break;
							}
						case "BuderusVariableAccess":
							{
								try{m_VariableAccess = (BuderusVariableAccess)Enum.Parse(typeof(BuderusVariableAccess), commParamsReader.ReadString());}
								catch{}
								break;
							}
						case "DataType":
							{
								try{ m_DataType = XmlConvert.ToByte(commParamsReader.ReadString());}
								catch{}
								break;
							}
						case "DeviceType":
							{
								try
								{
									m_DeviceType = (BuderusDeviceType)Enum.Parse(typeof(BuderusDeviceType), commParamsReader.ReadString());
								}
								catch{}	
								break;
							}
					}
				}
				// Reading stops at the closing CommParams element; otherwise the loop continues
				// until ReadAndMoveToContent returns false.
				if(commParamsReader.LocalName == "CommParams" && commParamsReader.NodeType == XmlNodeType.EndElement)
				{
					return;
				}
			}
		}
		/// <summary>
		/// Builds a separate address with all nine fields copied, so later changes to either
		/// instance do not affect the other.
		/// </summary>
		public ICommunicationParameters CloneCommunicationParameters()
		{
			BuderusHWAddress new_instance = new BuderusHWAddress();
			new_instance.m_Address = this.m_Address;
			new_instance.m_Code = m_Code;
			new_instance.m_Mask = m_Mask;
			new_instance.m_Offset = m_Offset;
			new_instance.m_Length = m_Length;
			new_instance.m_WriteOffset = m_WriteOffset;
			new_instance.m_VariableAccess = m_VariableAccess;
			new_instance.m_DeviceType = m_DeviceType;
			new_instance.m_DataType = m_DataType;
			return new_instance;
		}
		/// <summary>
		/// Returns a fresh default description; no type details are derived from the address
		/// fields.
		/// </summary>
		public CommunicationDataTypeDescription GetTypeDescription()
		{
			return new CommunicationDataTypeDescription();
		}
		
		#endregion
	}
}
