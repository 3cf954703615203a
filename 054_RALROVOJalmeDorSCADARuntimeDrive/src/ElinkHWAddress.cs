/*
 * Holds the addressing settings of one Elink tag: station, optional unit sub-address, telegram
 * number, position, value type and two flags. The legacy XML serializer calls
 * SaveCommunicationParametersToXML and LoadCommunicationParametersFromXML through WriteTo and
 * ReadFrom. Loading first resets every field to the constructor defaults, so elements missing from
 * the XML keep those defaults. ToString builds the single text used as both the read and the write
 * address. Cloning copies the eight settings into a new instance.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elink
{
    using RALROVO.JalmeDor.SCADA.Runtime.Shared;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
    using System;
    using System.Xml;

    /// <summary>
    /// Implements ICommunicationParameters so the runtime can store, copy and display an Elink
    /// address without knowing its fields.
    /// </summary>
    public class ElinkHWAddress : ICommunicationParameters
    {
        public string DefaultName => "elinkHWAddress";
        /// <summary>
        /// Hands LoadCommunicationParametersFromXML to LegacyXmlSerialization.ReadFrom as the
        /// callback that parses the XML content.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        /// <summary>
        /// Comes from the runtime type, so every instance of this class reports the same id.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        /// <summary>
        /// Hands SaveCommunicationParametersToXML to LegacyXmlSerialization.WriteTo as the callback
        /// that writes the XML content.
        /// </summary>
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        private int mStationAddress;
        private int mTelegramNo;
        private int mPosition;
        private DataType mType;
        private bool mTar;
        private int mPositionStr;
        /// <summary>
        /// A value of -1 means no sub-address, and ToString then leaves out the ":n" part.
        /// </summary>
        private int mUnitSubAddress;
        /// <summary>
        /// Like mPositionStr, this is saved, loaded and cloned but does not appear in ToString.
        /// </summary>
        private bool mDdcParam;
        private byte[] m_Data = new byte[1024];
        /// <summary>
        /// Static and public, so one array is shared by all instances and can be changed by any
        /// caller. Each entry passes a name, three integers and a DataType to the ElinkMervel
        /// constructor.
        /// </summary>
        public static ElinkMervel[] Mervel = new ElinkMervel[] {
            new ElinkMervel("TKP - Sensor 1",9354,1,0,DataType.Int),
            new ElinkMervel("TKP - Sensor 2",9354,2,0,DataType.Int),
            new ElinkMervel("TKP - Sensor 3",9354,3,0,DataType.Int),
            new ElinkMervel("TKP - Sensor 4",9354,4,0,DataType.Int),
            new ElinkMervel("TKP - Sensor 5",9354,5,0,DataType.Int),
            new ElinkMervel("TKP - Sensor 6",9354,6,0,DataType.Int),
            new ElinkMervel("TEV Master - Sensor 1",9480,1,0,DataType.Int),
            new ElinkMervel("TEV Master - Sensor 2",9480,2,0,DataType.Int),
            new ElinkMervel("TEV Master - Sensor 3",9480,3,0,DataType.Int),
            new ElinkMervel("TEV Master - Sensor 4",9480,4,0,DataType.Int),
            new ElinkMervel("TEV Master - Sensor 5",9480,5,0,DataType.Int),
            new ElinkMervel("TEV Master - Sensor 6",9480,6,0,DataType.Int),
            new ElinkMervel("TEV Slave 1 - Sensor 1",9480,17,0,DataType.Int),
            new ElinkMervel("TEV Slave 1 - Sensor 2",9480,18,0,DataType.Int),
            new ElinkMervel("TEV Slave 1 - Sensor 3",9480,19,0,DataType.Int),
            new ElinkMervel("TEV Slave 2 - Sensor 1",9480,21,0,DataType.Int),
            new ElinkMervel("TEV Slave 2 - Sensor 2",9480,22,0,DataType.Int),
            new ElinkMervel("TEV Slave 2 - Sensor 3",9480,23,0,DataType.Int),
            new ElinkMervel("TEV Slave 3 - Sensor 1",9480,25,0,DataType.Int),
            new ElinkMervel("TEV Slave 3 - Sensor 2",9480,26,0,DataType.Int),
            new ElinkMervel("TEV Slave 3 - Sensor 3",9480,27,0,DataType.Int),
            new ElinkMervel("TEV Slave 4 - Sensor 1",9480,29,0,DataType.Int),
            new ElinkMervel("TEV Slave 4 - Sensor 2",9480,30,0,DataType.Int),
            new ElinkMervel("TEV Slave 4 - Sensor 3",9480,31,0,DataType.Int)};

        /// <summary>
        /// These defaults must match the reset at the start of LoadCommunicationParametersFromXML,
        /// or a loaded address and a new one would differ for elements missing from the XML.
        /// </summary>
        public ElinkHWAddress()
        {
            this.mStationAddress = 1;
            this.mUnitSubAddress = -1;
            this.mTelegramNo = 0;
            this.mPosition = 0;
            this.mType = DataType.Int;
            this.mTar = false;
            this.mPositionStr = 0;
            this.mDdcParam = false;
        }

        public int StationAddress
        {
            get
            {
                return this.mStationAddress;
            }
            set
            {
                this.mStationAddress = value;
            }
        }

        public int TelegramNo
        {
            get
            {
                return this.mTelegramNo;
            }
            set
            {
                this.mTelegramNo = value;
            }
        }

        public int Position
        {
            get
            {
                return this.mPosition;
            }
            set
            {
                this.mPosition = value;
            }
        }

        public DataType Type
        {
            get
            {
                return this.mType;
            }
            set
            {
                this.mType = value;
            }
        }

        public bool Tar
        {
            get
            {
                return this.mTar;
            }
            set
            {
                this.mTar = value;
            }
        }

        public int PositionStr
        {
            get
            {
                return this.mPositionStr;
            }
            set
            {
                this.mPositionStr = value;
            }
        }

        public int UnitSubAddress
        {
            get
            {
                return this.mUnitSubAddress;
            }
            set
            {
                this.mUnitSubAddress = value;
            }
        }

        public bool DdcParam
        {
            get
            {
                return this.mDdcParam;
            }
            set
            {
                this.mDdcParam = value;
            }
        }

        #region ICommunicationParameters Members

        /// <summary>
        /// Ties these parameters to the Elink driver through its DriverGUID.
        /// </summary>
        public Guid DriverGuid
        {
            get { return ElinkDriver.DriverGUID; }
        }

        /// <summary>
        /// Both outputs receive the same ToString text, because this address has no separate write
        /// form.
        /// </summary>
        public void GetAddressStrings(out string read_address, out string write_address)
        {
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

        /// <summary>
        /// Writes eight child elements in a fixed order but no enclosing element, so the caller
        /// owns the surrounding CommParams element. Type is written by its enum name, for example
        /// "Int", and the booleans as "true" or "false".
        /// </summary>
        public void SaveCommunicationParametersToXML(System.Xml.XmlWriter text_writer)
        {
            text_writer.WriteElementString("StationAddress", XmlConvert.ToString(this.mStationAddress));
            text_writer.WriteElementString("TelegramNo", XmlConvert.ToString(this.mTelegramNo));
            text_writer.WriteElementString("Position", XmlConvert.ToString(this.mPosition));
            text_writer.WriteElementString("Type", this.mType.ToString());
            text_writer.WriteElementString("Tar", XmlConvert.ToString(this.mTar));
            text_writer.WriteElementString("PositionStr", XmlConvert.ToString(this.mPositionStr));
            text_writer.WriteElementString("UnitSubAddress", XmlConvert.ToString(this.mUnitSubAddress));
            text_writer.WriteElementString("DdcParam", XmlConvert.ToString(this.mDdcParam));
        }

        /// <summary>
        /// Without this reset, a reused instance would keep values from an earlier load for any
        /// element the new XML leaves out.
        /// </summary>
        public void LoadCommunicationParametersFromXML(System.Xml.XmlReader comm_params_reader)
        {
            mStationAddress = 1;
            mTelegramNo = 0;
            mPosition = 0;
            mType = DataType.Int;
            mTar = false;
            mPositionStr = 0;
            mUnitSubAddress = -1;
            mDdcParam = false;
            // Each pass advances the reader. The loop ends when Auxiliary.ReadAndMoveToContent
            // returns false or when the closing CommParams tag is reached.
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                // if we at start element
                if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
                {
                    // Unknown element names match no case and are ignored.
                    switch (comm_params_reader.LocalName)
                    {
                        case "StationAddress":
                            // A parse failure is swallowed and the field keeps its previous value.
                            // If an element appears twice, the last value that parses wins.
                            try
                            {
                                this.mStationAddress = XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;
                        case "TelegramNo":
                            try
                            {
                                this.mTelegramNo = XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;

                        case "Position":
                            try
                            {
                                this.mPosition = XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;

                        case "Type":
                            try
                            {
                                // Enum.Parse here is case-sensitive. Names written by
                                // SaveCommunicationParametersToXML, such as "UShort", round-trip,
                                // while "ushort" throws and leaves the type unchanged.
                                this.mType = (DataType)Enum.Parse(typeof(DataType), comm_params_reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;

                        case "Tar":
                            try
                            {
                                // XmlConvert accepts "true", "false", "1" or "0". Any other text
                                // throws and leaves mTar unchanged.
                                this.mTar = XmlConvert.ToBoolean(comm_params_reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;

                        case "PositionStr":
                            try
                            {
                                this.mPositionStr = XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;

                        case "UnitSubAddress":
                            try
                            {
                                this.mUnitSubAddress = XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;
                        case "DdcParam":
                            {
                                try
                                {
                                    this.mDdcParam = XmlConvert.ToBoolean(comm_params_reader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }

                    }
                }

                // if element is closed - stop reading
                if ((comm_params_reader.LocalName == "CommParams") && (comm_params_reader.NodeType == XmlNodeType.EndElement))
                    break;
            }
        }

        /// <summary>
        /// Copies through the property setters into a fresh instance, so later edits to either
        /// object do not affect the other. The shared static Mervel table is not duplicated.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            var wr_addr = new ElinkHWAddress();

            wr_addr.StationAddress = this.mStationAddress;
            wr_addr.TelegramNo = mTelegramNo;
            wr_addr.Position = mPosition;
            wr_addr.Type = mType;
            wr_addr.Tar = mTar;
            wr_addr.PositionStr = mPositionStr;
            wr_addr.UnitSubAddress = mUnitSubAddress;
            wr_addr.DdcParam = mDdcParam;
            return wr_addr;
        }

        /// <summary>
        /// returns tag data type capabilities
        /// </summary>
        /// <returns></returns>
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            // Returns a default-constructed description with nothing filled in, so callers get no
            // type capability data from this address.
            var type_desc = new CommunicationDataTypeDescription();

            // we are not interested in that information
            return type_desc;
        }

        /// <summary>
        /// Builds "#station[:sub] telegram/type/position[ TAR]". For station 3, sub-address 2,
        /// telegram 10, Int, position 4 and Tar set, the result is "#3:2 10/Int/4 TAR". With
        /// sub-address -1 and Tar clear, it is "#3 10/Int/4". PositionStr and DdcParam are not
        /// included, so addresses that differ only in those give the same read and write string.
        /// </summary>
        public override string ToString()
        {
            string s = "#" + mStationAddress;
            
            // Only a sub-address other than -1 is shown, so the default constructor's value
            // produces no colon.
            if (mUnitSubAddress != -1)
            {
                s += ":" + mUnitSubAddress;
            }

            s += " " +
                 mTelegramNo +
                 "/" +
                 mType.ToString() +
                 "/" +
                 mPosition;

            if (mTar)
            {
                s += " TAR";
            }
            return s;
        }
        #endregion ICommunicationParameters Members
    }
}
