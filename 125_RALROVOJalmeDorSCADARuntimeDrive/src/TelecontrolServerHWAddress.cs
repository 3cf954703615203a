/*
 * Describes one data point address for the telecontrol server driver as an information object
 * address, an ASDU telegram type and a group number. Its text form serves as both the read and the
 * write address string. It is stored as three XML elements, reached through LegacyXmlSerialization
 * by ReadFrom and WriteTo. Loading starts from the defaults, so a missing, empty or unparsable
 * element leaves the default in place.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolServer
{
    public class TelecontrolServerHWAddress : ICommunicationParameters
    {
        public string DefaultName => "telecontrolServerHWAddress";
        /// <summary>
        /// Hands LoadCommunicationParametersFromXML to the legacy XML helper as the callback that
        /// reads the elements.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        /// <summary>
        /// The Guid comes from the runtime type, so every instance of this class reports the same
        /// TypeId.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        int m_InformationObjectAddress=0;
        ASDU_Types m_TelegramType;
        int m_Group=0;

        public int InformationObjectAddress
        {
            get { return m_InformationObjectAddress; }
            set { m_InformationObjectAddress = value; }
        }

        public ASDU_Types TelegramType
        {
            get { return m_TelegramType; }
            set { m_TelegramType = value; }
        }

        public int Group
        {
            get { return m_Group; }
            set { m_Group = value; }
        }

        public TelecontrolServerHWAddress ()
        {
            SetDefaultValues();
        }

        private void SetDefaultValues ()
        {
            m_InformationObjectAddress = 0;
            // A load also falls back to M_SP_NA_1 when TelegramType is missing or cannot be parsed
            // into an ASDU_Types value.
            m_TelegramType =  ASDU_Types.M_SP_NA_1;
            m_Group = 0;
        }

        public override string  ToString()
        {
            // Example: address 100, type M_SP_NA_1 and group 2 give "100.M_SP_NA_1.gp2"; the
            // invariant culture keeps the numbers free of locale formatting.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, 
                "{0}.{1}.gp{2}",m_InformationObjectAddress,Enum.GetName(typeof(ASDU_Types),m_TelegramType),m_Group);
        }

        public Guid DriverGuid 
        {
            get { return TelecontrolServerDriver.DriverGUID; }
        }

        public void GetAddressStrings(out string read_address, out string write_address)
        {
            // Reads and writes target the same point, so both strings are the ToString form.
            read_address = write_address = this.ToString();
        }

        public string ReadAddressString
        {
            get { return this.ToString(); }
        }

        public string WriteAddressString
        {
            get { return this.ToString(); }
        }

        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("InformationObjectAddress", XmlConvert.ToString(m_InformationObjectAddress));
            // The enum is stored by member name, which LoadCommunicationParametersFromXML turns
            // back into a value with Enum.Parse.
            text_writer.WriteElementString("TelegramType", Enum.GetName(typeof(ASDU_Types),m_TelegramType));
            text_writer.WriteElementString("Group",XmlConvert.ToString(m_Group));
        }

        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            // Resets first, so that no value from before the load survives for an element the XML
            // leaves out.
            SetDefaultValues();
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                if (comm_params_reader.NodeType == XmlNodeType.Element
                    && comm_params_reader.IsEmptyElement == false)
                {
                    // Element names other than these three are ignored.
                    switch (comm_params_reader.LocalName)
                    {
                        case "InformationObjectAddress":
                            try
                            {
                                m_InformationObjectAddress = XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;
                        case "TelegramType":
                            try
                            {
                                m_TelegramType = (ASDU_Types)Enum.Parse(typeof(ASDU_Types), comm_params_reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;
                        case "Group":
                            try
                            {
                                m_Group = XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch
                            { 
                            }
                            break;
                    }
                }

                // Stops at the closing CommParams element, so reading ends with this object's
                // block.
                if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
            }
        }

        public ICommunicationParameters CloneCommunicationParameters()
        {
            // The new instance starts from the defaults, and then all three fields are copied, so
            // the clone and this object do not share field values.
            TelecontrolServerHWAddress clone = new TelecontrolServerHWAddress();
            clone.InformationObjectAddress = m_InformationObjectAddress;
            clone.TelegramType = m_TelegramType;
            clone.Group = m_Group;
            return clone;
        }

        public CommunicationDataTypeDescription GetTypeDescription()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
