/*
 * Holds the two driver-wide timing settings and the per-variable address that the driver reads to
 * build requests and to decode responses. The timing settings are in milliseconds and are used as
 * the read timeout and the pause before each request. The address gives the device, telegram type,
 * value offset and value kind. The address persists as four XML elements; loading resets to
 * defaults first and ignores values that fail to parse, so a partial or faulty configuration still
 * gives a usable address.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Xml;
using System.Diagnostics; 
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.Globalization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Kostal
{
      /// <summary>
      /// <see cref="RALROVO.JalmeDor.SCADA.Runtime.Drivers.Communic_Drivers.Generic.IComm_Driver_Params"/> interface
      /// which must be supported by all drivers.
      /// </summary>
      public class KostalDriverParameters : IDriverParameters
      {
          /// <summary>
          /// Both directions go through LegacyXmlSerialization, together with a new driver
          /// instance.
          /// </summary>
          public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new KostalDriver(), this, reader);
          public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new KostalDriver(), this, writer);
          public string DefaultName => "kostalDriverParameters";
          public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
          /// <summary>
          /// Uses the GUID of the runtime type, unlike the driver, which reports its fixed
          /// DriverGUID.
          /// </summary>
          public System.Guid TypeId => GetType().GUID;
          public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
            /// <summary>
            /// Communication timeout.
            /// </summary>
            private ushort m_ResponseTimeout;
            /// <summary>
            /// Pause between request (to avoid MDPP overheating).
            /// </summary>
            private ushort m_PauseBetweenRequests;

            /// <summary>
            /// Communication timeout.
            /// </summary>
            public ushort ResponseTimeout
            {
                  get { return m_ResponseTimeout; }
                  set { m_ResponseTimeout = value; }
            }
            /// <summary>
            /// Pause between request (to avoid MDPP overheating).
            /// </summary>
            public ushort PauseBetweenRequests
            {
                  get { return m_PauseBetweenRequests; }
                  set { m_PauseBetweenRequests = value; }
            }

            /// <summary>
            /// Constructor, sets default properties of driver.
            /// </summary>
            public KostalDriverParameters()
            {
                  // These defaults also hold after the driver's LoadFromXML whenever an element is
                  // missing or unreadable.
                  m_ResponseTimeout = 500;
                  m_PauseBetweenRequests = 50;
            }

      }


      /// <summary>
      /// The per-variable address: the device ID, which telegram to request, where the value sits
      /// in the response, and how to decode it.
      /// </summary>
      public class KostalHWAddress : ICommunicationParameters
      {
          public string DefaultName => "kostalHWAddress";
          public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
          public System.Guid TypeId => GetType().GUID;
          public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
            /// <summary>
            /// Sent as the device ID byte of the request, and used to find the items that share one
            /// response.
            /// </summary>
            private byte m_Address;
            private TelegramType m_TelegramType;			
            /// <summary>
            /// Index into the received response where the value's first byte sits; the driver's
            /// CheckCommParams checks it against the response length.
            /// </summary>
            private int m_Offset;
            private ValueKind m_ValueKind;

		
            #region Basic Properties

            /// <summary>
            /// Items with equal Address values are updated together by ParseResponse and reported
            /// together by GetRelatedItems.
            /// </summary>
            public byte Address
            {
                  get { return m_Address; }
                  set { m_Address = value; }
            }
            
            public TelegramType TelegramType
            {
                  get { return m_TelegramType; }
                  set { m_TelegramType = value; }
            }

            /// <summary>
            /// Not range-checked here; CheckCommParams rejects an offset whose value would reach
            /// the last response byte.
            /// </summary>
            public int Offset
            {
                  get { return m_Offset; }
                  set { m_Offset = value; }
            }

            public ValueKind ValueKind
            {
                  get{ return m_ValueKind;}
                  set{m_ValueKind = value;}
            }
		

            #endregion

            public KostalHWAddress()
            {
                  // Starts from the same defaults that loading uses.
                  SetDefaultValues();
            }

            /// <summary>
            /// Loading calls this first, so missing elements fall back to address 0, DayEnergy,
            /// Voltage and offset 6. Voltage at offset 6 of a 12-byte DayEnergy response needs
            /// bytes 6 and 7, which fit.
            /// </summary>
            private void SetDefaultValues()
            {
                  m_Address = 0;
                  m_TelegramType = TelegramType.DayEnergy;
                  m_ValueKind = ValueKind.Voltage;
                  m_Offset = 6;
            }

            /// <summary>
            /// Gives address, telegram type name and offset, for example "3.Status.6"; ValueKind is
            /// not included, so two items that differ only in kind give the same string.
            /// </summary>
            public override string ToString()
            {
                  return String.Format(CultureInfo.InvariantCulture,
                        "{0}.{1}.{2}",
                        m_Address, m_TelegramType.ToString(), 
                        m_Offset);
            }

            public Guid DriverGuid
            {
                  get 
                  {
                        return KostalDriver.DriverGUID; 
                  }
            }

            /// <summary>
            /// The read and write address strings are always identical.
            /// </summary>
            public string ReadAddressString
            {
                  get { return ToString(); }
            }


            public string WriteAddressString
            {
                  get { return ToString(); }
            }


            /// <summary>
            /// Both out values come from ToString.
            /// </summary>
            public void GetAddressStrings(out string read_address, out string write_address)
            {
                  read_address = this.ReadAddressString;
                  write_address = this.WriteAddressString;
            }


            #region XML Drivers Parameters
            /// <summary>
            /// Save communication address for current driver.
            /// </summary>
            /// <param name="text_writer"><c>XmlWriter</c> to save communication address to.</param>
            public void SaveCommunicationParametersToXML(System.Xml.XmlWriter text_writer)
            {
                  // Enums are written by name, and loading parses them ignoring case, so saved
                  // values load back unchanged.
                  text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
                  text_writer.WriteElementString("TelegramType", Enum.GetName(typeof(TelegramType), m_TelegramType));
                  text_writer.WriteElementString("ValueKind", Enum.GetName(typeof(ValueKind), m_ValueKind));
                  text_writer.WriteElementString("Offset", XmlConvert.ToString(m_Offset));
            }



            /// <summary>
            /// <para>Loads data for current HWAddress.</para>
            /// </summary>
            /// <param name="comm_params_reader"><c>XmlReader</c> containig data for current HWAddress.</param>
            public void LoadCommunicationParametersFromXML(System.Xml.XmlReader comm_params_reader)
            {
                  //remove old datatypes, datascopes
                  SetDefaultValues();
                  // Reads until the closing CommParams element, so the reader stops at the end of
                  // this variable's section.
                  while (Runtime.Shared.Auxiliary.ReadAndMoveToContent(comm_params_reader))
                  {
                        //loads driver params data from XmlReader
                        if ((comm_params_reader.NodeType == XmlNodeType.Element) && (!comm_params_reader.IsEmptyElement))
                              switch (comm_params_reader.LocalName)
                              {
                                    case "Address":
                                          try
                                          {
                                                // A value outside 0 to 255 or not a number throws,
                                                // and the empty catch keeps the default of 0.
                                                m_Address = XmlConvert.ToByte(comm_params_reader.ReadString());
                                          }
                                          catch (Exception) { }
                                          break;

                                    case "TelegramType":
                                          try
                                          {
                                             // Enum.Parse also accepts numeric text, and a failed
                                             // parse keeps DayEnergy.
                                             m_TelegramType = (TelegramType)Enum.Parse(typeof(TelegramType),
                                                   comm_params_reader.ReadString(), true); 
                                          }
                                          catch (Exception) { }
                                          break;

                                    case "ValueKind":
                                          try
                                          {
                                                // A failed parse keeps Voltage.
                                                m_ValueKind = (ValueKind)Enum.Parse(typeof(ValueKind),
                                                   comm_params_reader.ReadString(), true);
                                          }
                                          catch (Exception) { }
                                          break;

                                    case "Offset":
                                          try
                                          {
                                                // A failed parse keeps offset 6.
                                                m_Offset = XmlConvert.ToInt32(comm_params_reader.ReadString());
                                          }
                                          catch (Exception) { }
                                          break;
                              }//Switch          					

                        // Elements this switch does not know are passed over until the closing
                        // CommParams element ends the loop.
                        if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                              break;
                  }
            }
            #endregion

            public ICommunicationParameters CloneCommunicationParameters()
            {
                  // Copies all four values into a new instance, so changes to the copy do not
                  // reach this one.
                  KostalHWAddress other = new KostalHWAddress();
                  other.Address = m_Address;
                  other.TelegramType = m_TelegramType;
                  other.ValueKind = m_ValueKind;
                  other.Offset = m_Offset;

                  return other;
            }

            public CommunicationDataTypeDescription GetTypeDescription()
            {
                  // Returns a new description with nothing set on it here.
                  CommunicationDataTypeDescription desc = new CommunicationDataTypeDescription();

                  return desc;
            }
      }
}
