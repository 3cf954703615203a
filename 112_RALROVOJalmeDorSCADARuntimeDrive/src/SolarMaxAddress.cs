/*
 * Holds one SolarMax device's communication settings (byte address, key text, inverter type,
 * user-key flag and comma index) and turns them into the driver's address string. ReadFrom and
 * WriteTo hand the legacy XML helper the load and save methods below, so both persistence routes
 * share one element layout. The constructor and every load start from the same defaults. As a
 * result, any element missing from the XML keeps its default value. Clones copy all five fields
 * into a fresh instance.
 */
using System;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SolarMax
{
	public class SolarMaxAddress : ICommunicationParameters
	{
		public string DefaultName => "solarMaxAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		/// <summary>
		/// The type id comes from the runtime GUID of the actual class, so a subclass would report
		/// its own id.
		/// </summary>
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		byte m_Address;
		string m_Key;
		SolarMaxInverterType m_InverterType;
		bool m_UseUserKey;
        int m_CommaIndex;

		public byte Address  {
			get  {
				return m_Address;
			}
			set  {
				m_Address = value;
			}
		}

		public string Key  {
			get  {
				return m_Key;
			}
			set  {
				m_Key = value;
			}
		}

		public SolarMaxInverterType InverterType  {
			get  {
				return m_InverterType;
			}
			set  {
				m_InverterType = value;
			}
		}

		public bool UseUserKey  {
			get  {
				return m_UseUserKey;
			}
			set  {
				m_UseUserKey = value;
			}
		}

        public int CommaIndex {
            get {
                return m_CommaIndex;
            }            
            set {
                m_CommaIndex = value;
            }
        }

        #region ICommunicationParameters Members

        public SolarMaxAddress()
        {
            SetDefaultParameters();
        }

        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
            text_writer.WriteElementString("Key", m_Key);
            // The inverter type is saved as its integer value, and the loader's Enum.Parse accepts
            // that numeric text when reading it back.
            text_writer.WriteElementString("InverterType", XmlConvert.ToString((int)m_InverterType));
            text_writer.WriteElementString("UseUserKey", XmlConvert.ToString(m_UseUserKey));
            text_writer.WriteElementString("CommaIndex", XmlConvert.ToString(m_CommaIndex));
        }

        public Guid DriverGuid
        {
            get
            {
                return SolarMaxDriver.DriverGUID;
            }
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
                // For example, Address 5 with Key "DYR" gives a5.key="DYR". The address is written
                // in decimal and the key is inserted between quotes exactly as stored.
                return string.Format("a{0}.key=\"{1}\"", m_Address, m_Key);
            }
        }

        public string WriteAddressString
        {
            get
            {
                // Reads and writes use the same address text, so GetAddressStrings returns two
                // equal strings.
                return ReadAddressString;
            }
        }

        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            // Resetting first means values from an earlier load cannot survive into this one when
            // their elements are absent.
            SetDefaultParameters();

            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                // Empty elements such as <Key/> are skipped, so their fields keep the defaults set
                // above.
                if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "Address":
                            // XmlConvert.ToByte throws on text that is not a whole number from 0
                            // to 255.
                            Address = XmlConvert.ToByte(comm_params_reader.ReadString());
                            break;

                        case "Key":
                            Key = comm_params_reader.ReadString();
                            break;

                        case "InverterType":
                            // Enum.Parse takes either a member name or a numeric string, and it
                            // throws on anything else.
                            m_InverterType = (SolarMaxInverterType)Enum.Parse(typeof(SolarMaxInverterType), comm_params_reader.ReadString());
                            break;

                        case "UseUserKey":
                            m_UseUserKey = XmlConvert.ToBoolean(comm_params_reader.ReadString());
                            break;

                        case "CommaIndex":
                            m_CommaIndex = XmlConvert.ToInt32(comm_params_reader.ReadString());
                            break;
                    }
                }

                // The loop returns as soon as it reaches the CommParams end tag, so elements after
                // that tag are not read.
                if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                {
                    return;
                }
            }
        }
        #endregion

        /// <summary>
        /// These defaults apply to new objects and to the start of every load: address 0, key
        /// "DYR", the SM_20C_300C type, no user key and comma index 0.
        /// </summary>
        void SetDefaultParameters()
        {
            Address = 0;
            Key = "DYR";
            InverterType = SolarMaxInverterType.SM_20C_300C;
            UseUserKey = false;
            CommaIndex = 0;
        }

        #region ICommunicationParameters Members


        /// <summary>
        /// The new object's constructor sets defaults, but every field is then overwritten with
        /// this instance's values.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            SolarMaxAddress new_obj = new SolarMaxAddress();
            new_obj.Address = Address;
            new_obj.Key = Key;
            new_obj.InverterType = InverterType;
            new_obj.UseUserKey = UseUserKey;
            new_obj.CommaIndex = CommaIndex;

            return new_obj;
        }

        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }

        #endregion
    }
}
