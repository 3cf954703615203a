/*
 * Describes one block of elements on a station: a station address, an element letter, a start
 * address, a count, a value type and a TpgType number. ToString renders the block as
 * station#letter address/count, and that one string serves as both the read address and the write
 * address. LoadCommunicationParametersFromXML first applies defaults and then overwrites them from
 * the child elements that SaveCommunicationParametersToXML writes under the same names.
 * RegionContainsOtherHwAddr lets callers test whether another address falls inside this block.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SBus
{
	public class SBusHwAddress : ICommunicationParameters
	{
		public string DefaultName => "sBusHwAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		byte m_StationAddress;
		char m_Element;
		int m_ElementCount;
		int m_ElementAddress;
		ElementType m_ElementType;
		int m_TpgType;

		public ElementType ElementType
		{
			get { return m_ElementType; }
			set { m_ElementType = value; }
		}

		public char Element
		{
			get { return m_Element; }
			set { m_Element = value; }
		}
		public int ElementAddress
		{
			get { return m_ElementAddress; }
			set { m_ElementAddress = value; }
		}
		public int ElementCount
		{
			get { return m_ElementCount; }
			set { m_ElementCount = value; }
		}
		public byte StationAddress
		{
			get { return m_StationAddress; }
			set { m_StationAddress = value; }
		}
		public int TpgType
		{
			get { return m_TpgType; }
			set { m_TpgType = value; }
		}
		#region ICommunicationParameters Members

		public SBusHwAddress()
		{
		}

		/// <summary>
		/// Links this address type to the driver through the driver's static GUID.
		/// </summary>
		public Guid DriverGuid
		{
			get { return SBusDriver.DriverGUID; }
		}

		public override string ToString()
		{
			// With the load defaults (station 1, element 'R', address 1, count 32) this yields
			// "1#R1/32"; no separator comes between the element letter and the address.
			return String.Format("{0}#{1}{2}/{3}", m_StationAddress, m_Element, m_ElementAddress, m_ElementCount);
		}
		public void GetAddressStrings(out string read_address, out string write_address)
		{
			read_address = ToString();
			write_address = ToString();
		}

		public string ReadAddressString
		{
			get { return ToString(); }
		}

		public string WriteAddressString
		{
			get { return ToString(); }
		}

		public void SaveCommunicationParametersToXML(System.Xml.XmlWriter writer)
		{
			writer.WriteElementString("Station", XmlConvert.ToString(m_StationAddress));
			writer.WriteElementString("Elem", XmlConvert.ToString(m_Element));
			// The enum is written by name, which is the form the ElemType case of the loader
			// parses back.
			writer.WriteElementString("ElemType", m_ElementType.ToString());
			writer.WriteElementString("ElemAddr", XmlConvert.ToString(m_ElementAddress));
			writer.WriteElementString("ElemCnt", XmlConvert.ToString(m_ElementCount));
			writer.WriteElementString("ElemTpgType", XmlConvert.ToString(m_TpgType));
		}

		public void LoadCommunicationParametersFromXML(System.Xml.XmlReader comm_params_reader)
		{
			// These defaults cover elements that are absent, empty or unparsable. m_TpgType is not
			// reset here, so it keeps whatever value the object already had.
			this.m_StationAddress = 1;
			this.m_Element = 'R';
			this.m_ElementType = ElementType.SignedInt32;
			this.m_ElementAddress = 1;
			this.m_ElementCount = 32;

			while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
			{

				// Empty elements such as <Elem/> are skipped, which leaves that field at its
				// default.
				if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
				{
					switch (comm_params_reader.LocalName)
					{
						case "Station":
							// Every parse failure is swallowed, so a bad value keeps the default.
							// For example, a Station above 255 does not fit a byte and is ignored.
							try
							{
								this.m_StationAddress = XmlConvert.ToByte(comm_params_reader.ReadString());
							}
							catch { }
							break;
						case "Elem":
							try
							{
								this.m_Element = XmlConvert.ToChar(comm_params_reader.ReadString());
							}
							catch { }
							break;
						case "ElemType":
							try
							{
								this.m_ElementType = (ElementType)Auxiliary.EnumParse(typeof(ElementType), comm_params_reader.ReadString());
							}
							catch { }
							break;
						case "ElemAddr":
							try
							{
								this.m_ElementAddress = XmlConvert.ToInt32(comm_params_reader.ReadString());
							}
							catch { }
							break;
						case "ElemCnt":
							try
							{
								this.m_ElementCount = XmlConvert.ToInt32(comm_params_reader.ReadString());
							}
							catch { }
							break;
						case "ElemTpgType":
							try
							{
								this.m_TpgType = XmlConvert.ToInt32(comm_params_reader.ReadString());
							}
							catch { }
							break;
					}
				}

				// The loop stops at the closing CommParams tag; until then it runs only while
				// Auxiliary.ReadAndMoveToContent returns true.
				if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
					break;
			}
		}

		public ICommunicationParameters CloneCommunicationParameters()
		{
			// All six fields are value types, so the copy shares no state with the original.
			SBusHwAddress res = new SBusHwAddress();

			res.m_StationAddress = this.m_StationAddress;
			res.m_Element = this.m_Element;
			res.m_ElementAddress = this.m_ElementAddress;
			res.m_ElementCount = this.m_ElementCount;
			res.m_ElementType = this.m_ElementType;
			res.m_TpgType = this.m_TpgType;

			return res;
		}

		public CommunicationDataTypeDescription GetTypeDescription()
		{
			// Returns a default-constructed description, with no settings taken from this address.
			return new CommunicationDataTypeDescription();
		}

		#endregion



    /// <summary>
    /// Does this addresses region contain other's address?
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public bool RegionContainsOtherHwAddr(SBusHwAddress other)
    {
      // The block is the half-open range from ElementAddress to ElementAddress + ElementCount - 1.
      // For a block at R100 with count 10, an other at R109 matches and one at R110 does not. Only
      // the other address's start is tested, not its count, and ElementType and TpgType are
      // ignored; other must not be null.
      if (m_StationAddress == other.StationAddress &&
        m_Element == other.Element &&
        other.ElementAddress >= m_ElementAddress &&
        (m_ElementAddress + m_ElementCount) > other.ElementAddress)
      {
        return true;
      }
      return false;
    }  //end of RegionContainsOtherHwAddr



	}
}
