/*
 * Holds the per-variable address for the Telecontrol client: information object address, ASDU
 * telegram type and group, defaulting to 0, M_SP_NA_1 and 0. The text form "address.TypeName"
 * serves as both the read and the write address string. The three values are saved as XML elements
 * and loaded back leniently: loading starts from defaults, ignores values that fail to parse and
 * stops at the CommParams end tag. The driver reads DataType in WriteItem to decide whether a
 * write becomes a queued command.
 */
using System;
using System.Xml;
using System.Globalization;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolClient
{
    /// <summary>
    /// Represents hardware address information which specialize the 
    /// access to addresses by the device a protocol is used to
    /// </summary>
    public class TelecontrolClientHWAddress : ICommunicationParameters
    {
        public string DefaultName => "telecontrolClientHWAddress";
        /// <summary>
        /// Persistence goes through LegacyXmlSerialization to the two XML methods of this class.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        /// <summary>
        /// Derived from this type's GUID by reflection, independent of DriverGuid below.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        #region fields
        int m_InformationObjectAddress;                     // can be used as 16 or 24 bit value depending on the system profile
        ASDU_Types m_TelegramType;
        int m_Group;                                        // responsible for general interrogation
        #endregion
        #region properties
        /// <summary>
        /// Gets/Sets the InformationObjectAddress which is part of the telegram layout
        /// </summary>
        public int InformationObjectAddress { get { return m_InformationObjectAddress; } set { m_InformationObjectAddress = value; } }

        /// <summary>
        /// Gets/Sets the type of the variable
        /// the value is used to build the control field of the telegram
        /// </summary>
        public ASDU_Types DataType { get { return m_TelegramType; } set { m_TelegramType = value; } }
        /// <summary>
        /// Group is stored and persisted as given; no range is checked here.
        /// </summary>
        public int Group { get { return m_Group; } set { m_Group = value; } }
        #endregion
        #region constructor
        /// <summary>
        /// base constructor for serialization
        /// </summary>
        public TelecontrolClientHWAddress()
        {
            // Every instance, including one about to be loaded from XML, starts from the same
            // defaults.
            SetDefaultValues();
        }
        #endregion
        #region methodes
        /// <summary>
        /// Reset the member to their default falues
        /// </summary>
        private void SetDefaultValues()
        {
            m_InformationObjectAddress = 0;
            m_TelegramType = ASDU_Types.M_SP_NA_1;
            m_Group = 0; 
        }
        #endregion

        #region interface methods ICommunicationParameters
        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Invariant culture keeps the number free of culture formatting: address 1234 with
            // M_SP_NA_1 gives "1234.M_SP_NA_1". A type value with no enum name formats as an empty
            // name, giving "1234.".
            return String.Format(CultureInfo.InvariantCulture, 
                                 "{0}.{1}", 
                                 m_InformationObjectAddress, 
                                 Enum.GetName(typeof(ASDU_Types), 
                                 m_TelegramType));
        } // ToString

        public Guid DriverGuid { get { return TelecontrolClientDriver.DriverGUID; } }

        public void GetAddressStrings(out string read_address, out string write_address)
        {
            // The read and write addresses are the same string.
            read_address = write_address = ToString();
        } // GetAddressStrings

        public string ReadAddressString { get { return ToString();} }

        public string WriteAddressString { get { return ToString(); } }

        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            // XmlConvert writes the numbers culture-independently, matching XmlConvert.ToInt32 on
            // load; the type is stored by its enum name.
            text_writer.WriteElementString("InformationObjectAddress", XmlConvert.ToString(m_InformationObjectAddress));
            text_writer.WriteElementString("TelegramType", Enum.GetName(typeof(ASDU_Types), m_TelegramType));
            text_writer.WriteElementString("Group", XmlConvert.ToString(m_Group));
        } // SaveCommunicationParametersToXML

        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            // Resetting first means elements missing from the XML come back as defaults rather
            // than as values from an earlier load.
            SetDefaultValues();

            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                // Empty elements such as <Group/> are skipped, leaving the default.
                if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "InformationObjectAddress":
                            try
                            {
                                // A value that is not a valid Int32 is ignored and the default
                                // stays.
                                m_InformationObjectAddress = XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch { }
                            break;
                        case "TelegramType":
                            try
                            {
                                // Enum.Parse matches names case-sensitively and also accepts
                                // numeric text, even for numbers without a named member. Anything
                                // else throws and is ignored.
                                m_TelegramType = (ASDU_Types)Enum.Parse(typeof(ASDU_Types), comm_params_reader.ReadString());
                            }
                            catch { }
                            break;
                         case "Group":
                            try
                            {
                                m_Group = XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch { }
                            break;
                        default:
                            break;
                    } // switch
                }

                // Loading ends at the CommParams end tag; other end tags are read past.
                if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                    return;
                } // while
        } // LoadCommunicationParametersFromXML

        public ICommunicationParameters CloneCommunicationParameters()
        {
            // The copy is a separate object with the same three values, so changing it does not
            // affect this one.
            TelecontrolClientHWAddress new_hw_address = new TelecontrolClientHWAddress();

            new_hw_address.InformationObjectAddress = m_InformationObjectAddress;
            new_hw_address.DataType = m_TelegramType;
            new_hw_address.Group = m_Group;

            return new_hw_address;
        } // CloneCommunicationParameters

        public CommunicationDataTypeDescription GetTypeDescription()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion interface methods
    } // TelecontrolClientHWAddress

} // Namespace
