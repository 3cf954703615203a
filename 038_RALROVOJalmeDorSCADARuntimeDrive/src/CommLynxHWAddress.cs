/*
 * Holds the CommLynx hardware address and the write settings of one communication variable, stores
 * them as XML elements and formats them into address strings. The constructor and the XML loader
 * both start from SetDefaultParameters, so any element missing from the XML keeps its default.
 * ReadFrom and WriteTo hand the persistence reader and writer to LegacyXmlSerialization, which
 * calls the XML load and save methods here. The update driver reads these values to build request
 * frames, to detect broadcast addresses and to match items of the same node.
 */
using System;
using System.Resources;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.CommLynx
{
	public class CommLynxHWAddress : ICommunicationParameters
	{
		public string DefaultName => "commLynxHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		/// <summary>
		/// Network, subnet and address identify the node; the driver compares exactly these three
		/// when it looks for items of the same node.
		/// </summary>
		private		byte 						m_Address;
		private		byte 						m_Network;
		private		byte 						m_Subnet;
		/// <summary>
		/// Index, subindex and module id follow the node part in the address strings, in that
		/// order.
		/// </summary>
		private		byte 						m_Index;
		private		byte 						m_SubIndex;
		private		byte 						m_ModuleId;

		/// <summary>
		/// Decides which request UpdateItem builds: a data read for ReadOnly or ReadWrite, an
		/// information request for ProductNumber or SerialNumber.
		/// </summary>
		private		CommLynxVariableKindFlag	m_VariableKindFlag;
		private		CommLynxDataType			m_WriteVariableType;
		/// <summary>
		/// Byte position inside a PackedBytes value; the driver adds 15 to it when it places the
		/// written data.
		/// </summary>
		private		int 						m_PackedBytesOffset;
		private		CommLynxDataType			m_PackedBytesType;
		/// <summary>
		/// Only used on PackedBytes writes; plain writes always pass false to the layer.
		/// </summary>
		private		bool						m_ExcitedFlag;
		
		
		public byte Address
		{
			get {return this.m_Address;}
			set {this.m_Address = value;}
		}
		public byte Network
		{
			get {return this.m_Network;}
			set {this.m_Network = value;}
		}
		public byte Subnet
		{
			get {return this.m_Subnet;}
			set {this.m_Subnet = value;}
		}
		public byte Index
		{
			get {return this.m_Index;}
			set {this.m_Index = value;}
		}
		public byte SubIndex
		{
			get {return this.m_SubIndex;}
			set {this.m_SubIndex = value;}
		}
		public byte ModuleId
		{
			get {return this.m_ModuleId;}
			set {this.m_ModuleId = value;}
		}
		public CommLynxVariableKindFlag VariableKindFlag
		{
			get {return this.m_VariableKindFlag;}
			set {this.m_VariableKindFlag = value;}
		}
		public CommLynxDataType WriteVariableType
		{
			get {return this.m_WriteVariableType;}
			set {this.m_WriteVariableType = value;}
		}
		public int PackedBytesOffset
		{
			get {return this.m_PackedBytesOffset;}
			set {this.m_PackedBytesOffset = value;}
		}
		public CommLynxDataType PackedBytesType
		{
			get {return this.m_PackedBytesType;}
			set {this.m_PackedBytesType = value;}
		}
		public bool ExcitedFlag
		{
			get {return this.m_ExcitedFlag;}
			set {this.m_ExcitedFlag = value;}
		}

		//*******************************************************************************************
		//			Public methods
		//*******************************************************************************************
		public bool IsBroadcast()
		{
			// All three parts must match, so 15.15.255 is a broadcast while 15.15.254 or 0.15.255
			// is not.
			return ((Subnet == 0x0F) && (Network == 0x0F) && (Address == 0xFF));
		}


		//*******************************************************************************************
		//			IXmlPersitable
		//*******************************************************************************************
		public CommLynxHWAddress()
		{
			// Starts every instance from the same defaults that the XML loader applies first.
			SetDefaultParameters();
		}

		public void SaveCommunicationParametersToXML(XmlWriter text_writer)
		{
			// The loader matches elements by name, so this order is not needed for reading. The
			// enum fields are written as their names and read back with Enum.Parse.
			text_writer.WriteElementString("Network", XmlConvert.ToString(this.m_Network));
			text_writer.WriteElementString("Subnet", XmlConvert.ToString(this.m_Subnet));
			text_writer.WriteElementString("Address", XmlConvert.ToString(this.m_Address));
			text_writer.WriteElementString("Index", XmlConvert.ToString(this.m_Index));
			text_writer.WriteElementString("SubIndex", XmlConvert.ToString(this.m_SubIndex));
			text_writer.WriteElementString("ModuleId", XmlConvert.ToString(this.m_ModuleId));
			text_writer.WriteElementString("VariableKindFlag", this.m_VariableKindFlag.ToString());
			text_writer.WriteElementString("WriteVariableType", this.m_WriteVariableType.ToString());
			text_writer.WriteElementString("PackedBytesOffset", XmlConvert.ToString(this.m_PackedBytesOffset));
			text_writer.WriteElementString("PackedBytesType", this.m_PackedBytesType.ToString());
			text_writer.WriteElementString("ExcitedFlag", XmlConvert.ToString(this.m_ExcitedFlag));
		}

		public Guid DriverGuid
		{
			get {return CommLynxUpdateDriver.DriverGUID;}
		}

		public void GetAddressStrings(out string read_address, out string write_address)
		{
			read_address = this.ReadAddressString;
			write_address = this.WriteAddressString;
		}

		public string ReadAddressString 
		{
			get 
			{
				// For example, network 1, subnet 2, address 3, index 4, subindex 5 and module id 1
				// give "1.2.3p4.5.1".
				return String.Format("{0}.{1}.{2}p{3}.{4}.{5}",
					this.m_Network,
					this.m_Subnet,
					this.m_Address,
					this.m_Index,
					this.m_SubIndex,
					this.m_ModuleId						
					);
			}	
		}

		public string WriteAddressString 
		{
			get 
			{
				// Only ReadWrite yields a real address. ReadOnly, ProductNumber, SerialNumber and
				// any other kind return the literal "ReadOnly".
				if(m_VariableKindFlag == CommLynxVariableKindFlag.ReadWrite)
				{	
					return String.Format("{0}.{1}.{2}p{3}.{4}.{5}",
						this.m_Network,
						this.m_Subnet,
						this.m_Address,
						this.m_Index,
						this.m_SubIndex,
						this.m_ModuleId						
						);
				}
				else
					return "ReadOnly";
			}	
		}

		public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
		{
			// default parameters
			this.SetDefaultParameters();

			// read communication parameters content
			while(Auxiliary.ReadAndMoveToContent(comm_params_reader))
			{
				// process openned elements only
				if(comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
				{
					// Empty elements are skipped and keep their defaults, and unknown element
					// names are ignored. A value outside the byte range, such as "256", makes
					// XmlConvert.ToByte throw, and nothing here catches it.
					switch(comm_params_reader.LocalName)
					{
						case "Network":
							Network = XmlConvert.ToByte(comm_params_reader.ReadString());
							break;		
						case "Subnet":
							Subnet = XmlConvert.ToByte(comm_params_reader.ReadString());
							break;
						case "Address":
							Address = XmlConvert.ToByte(comm_params_reader.ReadString());
							break;
						case "Index":
							Index = XmlConvert.ToByte(comm_params_reader.ReadString());
							break;
						case "SubIndex":
							SubIndex = XmlConvert.ToByte(comm_params_reader.ReadString());
							break;
						case "ModuleId":
							ModuleId = XmlConvert.ToByte(comm_params_reader.ReadString());
							break;
						case "VariableKindFlag":
							// Enum.Parse is case-sensitive. It accepts the names that the save
							// method writes and throws on any other text.
							VariableKindFlag = (CommLynxVariableKindFlag) Enum.Parse(typeof(CommLynxVariableKindFlag),
								comm_params_reader.ReadString());
							break;
						case "WriteVariableType":
							WriteVariableType = (CommLynxDataType) Enum.Parse(typeof(CommLynxDataType),
								comm_params_reader.ReadString());
							break;
						case "PackedBytesType":
							PackedBytesType = (CommLynxDataType) Enum.Parse(typeof(CommLynxDataType),
								comm_params_reader.ReadString());
							break;
						case "PackedBytesOffset":
							PackedBytesOffset = XmlConvert.ToInt32(comm_params_reader.ReadString());
							break;
                        case "ExcitedFlag":
                            ExcitedFlag = XmlConvert.ToBoolean(comm_params_reader.ReadString());
                            break;
					}
				}
				// is end of section?
				if(comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
					return ;
			}
		}

		//*******************************************************************************************
		//			Private methods
		//*******************************************************************************************
        
		void SetDefaultParameters()
		{
			Network = 0;
			Subnet = 0;
			Address = 0;
			Index = 0;
			SubIndex = 0;
			// Module id defaults to 1 while every other numeric field defaults to 0.
			ModuleId = 1;
			VariableKindFlag = CommLynxVariableKindFlag.ReadOnly;
			WriteVariableType = CommLynxDataType.NotDefined;
			PackedBytesType = CommLynxDataType.NotDefined;
			PackedBytesOffset = 0;
			ExcitedFlag = false;
		}
		#region ICommunicationParameters Members

		public ICommunicationParameters CloneCommunicationParameters()
		{
			// The new instance already holds the defaults, and every one of the eleven fields is
			// then overwritten, so the clone matches this instance.
			CommLynxHWAddress hwClone = new CommLynxHWAddress();

			hwClone.Network = this.m_Network;
			hwClone.Subnet = this.m_Subnet;
			hwClone.Address = this.m_Address;
			hwClone.Index = this.m_Index;
			hwClone.SubIndex = this.m_SubIndex;
			hwClone.ModuleId = this.m_ModuleId;
			hwClone.VariableKindFlag = this.m_VariableKindFlag;
			hwClone.WriteVariableType = this.m_WriteVariableType;
			hwClone.PackedBytesType = this.m_PackedBytesType;
			hwClone.PackedBytesOffset = this.m_PackedBytesOffset;
			hwClone.ExcitedFlag = this.m_ExcitedFlag;
		
			return hwClone;		
		}

		public CommunicationDataTypeDescription GetTypeDescription()
		{
			// Returns a new description that holds none of this address's settings.
			return new CommunicationDataTypeDescription();
		}
		#endregion
	}
}
