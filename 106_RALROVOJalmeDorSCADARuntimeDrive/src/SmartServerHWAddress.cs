/*
 * Stores a SmartServer address of three integer parts written as X/Y/Z, plus a KNX interface type.
 * The same invariant-culture string serves as both the read and the write address. The four values
 * are saved as XML elements and loaded back. Any part that is missing, empty or unparsable falls
 * back to its default. Cloning copies all four fields into a fresh instance.
 */
using System;
using System.Xml;
using System.Globalization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SmartServer
{
	/// <summary>
	/// Values are saved under their member names and parsed back from those names, so renaming a
	/// member stops older saved settings from loading that type.
	/// </summary>
	public enum KnxInterfaceType
	{
		EIS1_Switching,
		EIS2_Dimming,
		EIS3_Time,
		EIS4_Date,
		EIS5_Value,
		EIS6_Scaling,
		EIS7_DriveControl,
		EIS8_Priority,
		EIS9_Float,
		EIS10_Counter16,
		EIS11_Counter32,
		EIS12_ASCII_Char,
		EIS14_Counter8,
		EIS15_String
	}

	/// <summary>
	/// Summary description for SmartServerHWAddress.
	/// </summary>
	public class SmartServerHWAddress : ICommunicationParameters
	{
		public string DefaultName => "smartServerHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		private int m_x;
		private int m_y;
		private int m_z;
		private KnxInterfaceType m_interfaceType;

		public int X
		{
			set
			{
				m_x = value;
			}
			get
			{
				return m_x;
			}
		}

		public int Y
		{
			set
			{
				m_y = value;
			}
			get
			{
				return m_y;
			}
		}

		public int Z
		{
			set
			{
				m_z = value;
			}
			get
			{
				return m_z;
			}
		}

		public KnxInterfaceType CurrentInterfaceType
		{
			set
			{
				m_interfaceType = value;
			}
			get
			{
				return m_interfaceType;
			}
		}

		/// <summary>
		/// Called by the constructor and again at the start of loading, so elements missing from
		/// the XML give 0/0/1 and EIS5_Value rather than values left over from before.
		/// </summary>
		private void SetDefaultValues()
		{
			m_x = 0;
			m_y = 0;
			m_z = 1;
			m_interfaceType = KnxInterfaceType.EIS5_Value;
		}

		#region Overrides

		public override string ToString()
		{
			// For example, X=1, Y=2 and Z=3 give "1/2/3". The interface type is not part of the
			// string, so two addresses that differ only in type produce the same address string.
			return string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", m_x, m_y, m_z);
		}

		#endregion

		#region ICommunicationParameters Members

		public Guid DriverGuid
		{
			get { return SmartServerDriver.DriverGUID; }
		}

		public void GetAddressStrings(out string read_address, out string write_address)
		{
			read_address = write_address = ToString();
		}

		public string ReadAddressString
		{
			get { return ToString(); }
		}

		public string WriteAddressString
		{
			get { return ToString(); }
		}

		public SmartServerHWAddress()
		{
			SetDefaultValues();
		}

		public void SaveCommunicationParametersToXML(XmlWriter text_writer)
		{
			text_writer.WriteElementString("AddressPartX", XmlConvert.ToString(m_x));
			text_writer.WriteElementString("AddressPartY", XmlConvert.ToString(m_y));
			text_writer.WriteElementString("AddressPartZ", XmlConvert.ToString(m_z));
			text_writer.WriteElementString("InterfaceType", Enum.GetName(typeof(KnxInterfaceType), m_interfaceType));
		}

		public void LoadCommunicationParametersFromXML(System.Xml.XmlReader comm_params_reader)
		{
			SetDefaultValues();
			while(Auxiliary.ReadAndMoveToContent(comm_params_reader))
			{
				// Self-closing elements such as <AddressPartX/> are skipped, so that part keeps
				// its default.
				if(comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
				{
					switch(comm_params_reader.LocalName)
					{
							                    case "AddressPartX":
							// A value that does not parse, such as "abc", is ignored, and X stays
							// at the default of 0.
							try
							{
								m_x = XmlConvert.ToInt32(comm_params_reader.ReadString());
							}
							catch
							{}
							break;
		
						case "AddressPartY":
							try
							{
								m_y = XmlConvert.ToInt32(comm_params_reader.ReadString());
							}
							catch
							{}
							break;
		
						case "AddressPartZ":
							try
							{
								m_z = XmlConvert.ToInt32(comm_params_reader.ReadString());
							}
							catch
							{}
							break;
		
						case "InterfaceType":
							try
							{
								// The match ignores case, so "eis1_switching" gives
								// EIS1_Switching, and Enum.Parse also accepts numeric text. Names
								// it does not know leave EIS5_Value in place.
								m_interfaceType = (KnxInterfaceType) Enum.Parse(typeof(KnxInterfaceType), comm_params_reader.ReadString(), true);
							}
							catch
							{}
							break;
					}
				}
		
				// Stops at the closing CommParams tag so that reading ends with this parameter
				// block and does not go on into the elements that follow.
				if(comm_params_reader.LocalName == "CommParams" && 
					comm_params_reader.NodeType == XmlNodeType.EndElement)
					break;
			}
		}
		
				public ICommunicationParameters CloneCommunicationParameters()
		{
			// The new instance starts from the defaults and then takes all four fields, so later
			// changes to either object do not affect the other.
			SmartServerHWAddress temp = new SmartServerHWAddress();
			temp.X = m_x;
			temp.Y = m_y;
			temp.Z = m_z;
			temp.CurrentInterfaceType = m_interfaceType;
			return temp;
		}
		
				public CommunicationDataTypeDescription GetTypeDescription()
		{
			// Returns a default-constructed description that carries nothing from this address or
			// its interface type.
			return new CommunicationDataTypeDescription();
		}

		#endregion
	}
}
