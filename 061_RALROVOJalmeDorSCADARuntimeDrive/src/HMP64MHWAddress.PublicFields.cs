/*
 * Holds the device address of one variable: how it is obtained, its variable type, its memory area
 * and address, and where its bits sit in the telegram data. The driver reads these fields for
 * every request and decode. The XML methods persist the fields as one hyphen-separated string.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.HMP64M
{
	public class HMP64MHWAddress : ICommunicationParameters, IXmlPersistable
	{
		public string DefaultName => "hMP64MHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		#region Public parameters
		/// <summary>
		/// With these defaults a new address is a polled RAM variable of user-defined type.
		/// </summary>
		public CommunicationType CommunicationType = CommunicationType.REQ_RSP;
		public VariableType VariableType = VariableType.UserDefined;
		public MemoryDestination MemoryDestination = MemoryDestination.RAM;
		public ushort MemoryAddress;
		/// <summary>
		/// Byte position within the telegram's data part; the driver adds 6 to skip the header.
		/// </summary>
		public byte Offset;
		/// <summary>
		/// A BitOffset or BitLength of zero means no shift or no mask when decoding.
		/// </summary>
		public byte BitOffset;
		/// <summary>
		/// Number of value bytes, assembled least significant first.
		/// </summary>
		public byte Length;
		public byte BitLength;
		#endregion

		#region ICommunicationParameters Members

		public bool ValidateParameters()
		{
			// Accepts every combination of values.
			return true;
		}

		public string Info
		{
			get
			{
				string info = String.Format("Addr: {0:X#} Offset:{1} BitOffset:{2} Length:{3} BitLength:{4}", MemoryAddress, Offset, BitOffset, Length, BitLength);	// Všechno se vypisuje v hex
				return info; 
			}
		}

		#endregion

		#region IXmlPersistable Members

		public void LoadFromXML(XmlReader reader)
		{
			LoadCommunicationParametersFromXML(reader);
		}

		public void SaveToXML(XmlWriter writer)
		{
			// The eight fields are joined with hyphens, in the same order the loader expects them.
			writer.WriteElementString("HWAddress", String.Format("{0:X#}-{1}-{2}-{3}-{4}-{5}-{6}-{7}", (byte)CommunicationType, (byte)VariableType, (byte)MemoryDestination, MemoryAddress, Offset, BitOffset, Length, BitLength));
		}

		/// <summary>
		/// Reads elements until a non-element node is reached. A CommVariableTag or DeviceItemTag
		/// element supplies all eight fields, and any other element is stepped over.
		/// </summary>
		public void LoadCommunicationParametersFromXML(System.Xml.XmlReader reader)
		{
			string data;
			string[] parts;

			while(reader.MoveToContent() == XmlNodeType.Element)
			{
				switch(reader.LocalName)
				{
					case "CommVariableTag":
					case "DeviceItemTag":
						data = reader.ReadString();
						// Every part is parsed in base 16. Example: "1-9-0-1A-3-0-2-0" gives
						// Querry, ConsumptionEstimate, RAM, address 0x1A, offset 3 and length 2.
						// Fewer than eight parts throws IndexOutOfRangeException.
						parts = data.Split(new char[]{'-'});
						CommunicationType = (CommunicationType)Convert.ToByte(parts[0], 16);
						VariableType = (VariableType)Convert.ToByte(parts[1], 16);
						MemoryDestination = (MemoryDestination)Convert.ToByte(parts[2], 16);
						MemoryAddress = Convert.ToUInt16(parts[3], 16);
						Offset = Convert.ToByte(parts[4], 16);
						BitOffset = Convert.ToByte(parts[5], 16);
						Length = Convert.ToByte(parts[6], 16);
						BitLength = Convert.ToByte(parts[7], 16);
						break;					
					default:
						reader.Read();
						break;
				}

				if ((reader.LocalName == "CommVariableTag" || reader.LocalName == "DeviceItemTag") && (reader.NodeType == XmlNodeType.EndElement))
					return;

			}
		}
		#endregion
	}
}
