/*
 * Describes where one value lives on a Refusol USS device: a byte device address, an index and
 * subindex, plus the value type and the write kind. One text form, "#address index.subindex",
 * serves as both the read and the write address. Persistence runs through the legacy XML helper,
 * which calls the save and load methods below. The loader resets the fields, then reads child
 * elements until the closing CommParams element. Cloning copies all five fields into a new
 * instance.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.RefusolUSS;
using System.Xml;
using System.Globalization;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.RefusolUSS
{
	public class RefusolUSSHWAddress : ICommunicationParameters
	{
		public string DefaultName => "refusolUSSHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		private byte m_Address;
		private Int32 m_Index;
		private Int32 m_SubIndex;
		private RefusolValueType m_ValueType;
		private RefusolWriteParameterKind m_WritableParameter;

		public byte Address { get => m_Address; set => m_Address = value; }
		public Int32 Index { get => m_Index; set => m_Index = value; }
		public Int32 SubIndex { get => m_SubIndex; set => m_SubIndex = value; }
		public RefusolValueType ValueType { get => m_ValueType; set => m_ValueType = value; }
		public RefusolWriteParameterKind WritableParameter { get => m_WritableParameter; set => m_WritableParameter = value; }

		public override string ToString()
		{
			// For example, Address 3, Index 1234 and SubIndex 0 give "#3 1234.0". Invariant
			// culture keeps the digits free of local formatting.
			string addressText = String.Format(System.Globalization.CultureInfo.InvariantCulture,
					"#{0} {1}.{2}", m_Address, m_Index, m_SubIndex);
			return addressText;
		}

		public Guid DriverGuid { get => RefusolUSSDriver.DriverGUID; }

		public void GetAddressStrings(out string read_address, out string write_address)
		{
			// Read and write use the same text, so both out values always match.
			read_address = write_address = this.ToString();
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

		public void SaveCommunicationParametersToXML(XmlWriter text_writer)
		{
			text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
			text_writer.WriteElementString("Index", XmlConvert.ToString(m_Index));
			text_writer.WriteElementString("SubIndex", XmlConvert.ToString(m_SubIndex));
			// Enums are written by member name, which is the form Enum.Parse reads back on load.
			text_writer.WriteElementString("ValueType", m_ValueType.ToString());
			text_writer.WriteElementString("WritableParameter", m_WritableParameter.ToString());
		}

		public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
		{
			// These are reset first, so a missing element leaves 0 or UINT. m_WritableParameter is
			// not reset, so it keeps the value already held.
			m_Address = 0;
			m_Index = 0;
			m_SubIndex = 0;
			m_ValueType = RefusolValueType.UINT;

			while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
			{
				// Empty elements such as <Index/> are skipped and leave the reset value in place.
				if (comm_params_reader.NodeType == XmlNodeType.Element && comm_params_reader.IsEmptyElement == false)
				{
					switch (comm_params_reader.LocalName)
					{
						case "Address":
							// A value that fails to parse is swallowed, and the field keeps its
							// reset value. For example, "300" overflows a byte, so Address stays
							// 0.
							try
							{
								m_Address = XmlConvert.ToByte(comm_params_reader.ReadString());
							}
							catch { };
							break;
						case "Index":
							try
							{
								m_Index = XmlConvert.ToInt32(comm_params_reader.ReadString());
							}
							catch { };
							break;
						case "SubIndex":
							try
							{
								m_SubIndex = XmlConvert.ToInt32(comm_params_reader.ReadString());
							}
							catch { };
							break;
						case "ValueType":
							try
							{
								// This Enum.Parse overload is case-sensitive, so the text must
								// match a member name exactly.
								m_ValueType = (RefusolValueType)Enum.Parse(typeof(RefusolValueType), comm_params_reader.ReadString());
							}
							catch { };
							break;
						case "WritableParameter":
							try
							{
								m_WritableParameter = (RefusolWriteParameterKind)Enum.Parse(typeof(RefusolWriteParameterKind), comm_params_reader.ReadString());
							}
							catch { };
							break;
					}
				}
				// Stopping at the CommParams end tag keeps the loop from reading into content that
				// follows the parameter block.
				if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
			}
		}

		public ICommunicationParameters CloneCommunicationParameters()
		{
			RefusolUSSHWAddress result = new RefusolUSSHWAddress();
			result.Address = m_Address;
			result.Index = m_Index;
			result.SubIndex = m_SubIndex;
			result.ValueType = m_ValueType;
			result.WritableParameter = m_WritableParameter;
			return result;
		}

		public CommunicationDataTypeDescription GetTypeDescription()
		{
			return default(CommunicationDataTypeDescription);
		}
	}
}
