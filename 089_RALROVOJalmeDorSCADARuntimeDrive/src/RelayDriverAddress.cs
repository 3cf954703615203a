/*
 * Defines the per-variable addressing of the sensor driver plus two small enums. MTSensorAddress
 * pairs a device Address, which the driver sends as two digits, with a DataOrder that picks a
 * zero-based token from the device's space-separated reply; both default to 1. The class renders
 * these as a read address string, copies them on clone, and stores them as Address and DataOrder
 * XML elements, with ReadFrom and WriteTo routed through the same XML methods. DataType selects
 * the byte width used by the helper buffer conversions.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Xml.Serialization;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MTSensor
{
    public enum DataType
    {
        BOOL,
        BYTE,
        SHORT,
        INT
    }

    public enum ValueKind
    {
        Irradiance = 1,
        CellTemperature = 2,
        ExternalTemperature = 3,
        Windspeed = 4,
    }

    public class MTSensorAddress : ICommunicationParameters
    {
        public string DefaultName => "mTSensorAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        int dataOrder;
        int address;

        public MTSensorAddress()
        {
            SetDefaultParameters();
        }

        public int DataOrder
        {
            get
            {
                return this.dataOrder;
            }
            set
            {
                this.dataOrder = value;
            }
        }

        /// <summary>
        /// Device number; the driver groups items by it when polling and updating, and only 0 to 99
        /// fit the two-digit telegram.
        /// </summary>
        public int Address
        {
            get
            {
                return this.address;
            }
            set
            {
                this.address = value;
            }
        }

        #region ICommunicationParameters Members

        public Guid DriverGuid
        {
            get { return MTSensorDriver.DriverGUID; }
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
                // The address is zero-padded to two digits; Address 5 with DataOrder 1 gives
                // "ad05.d1".
                return string.Format("ad{0:d2}.d{1}", this.address, this.dataOrder);
            }
        }

        public string WriteAddressString
        {
            get
            {
                // Fixed text, since WriteItem sends nothing.
                return "---";
            }
        }

        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("Address", XmlConvert.ToString(this.address));
            text_writer.WriteElementString("DataOrder", XmlConvert.ToString(this.dataOrder));
        }

        /// <summary>
        /// Starts from defaults, so elements missing from the XML read as 1. Unparsable values are
        /// ignored, unknown elements are skipped, and reading stops at the CommParams end element.
        /// </summary>
        public void LoadCommunicationParametersFromXML(XmlReader commParamsReader)
        {
            // Set default parameters first
            this.SetDefaultParameters();

            while (Auxiliary.ReadAndMoveToContent(commParamsReader))
            {
                if (commParamsReader.NodeType == XmlNodeType.Element
                    && !commParamsReader.IsEmptyElement)
                {
                    switch (commParamsReader.LocalName)
                    {
                        case "Address":
                            try
                            {
                                this.address = XmlConvert.ToInt32(commParamsReader.ReadString());
                            }
                            catch { }
                            break;
                        case "DataOrder":
                            try
                            {
                                this.dataOrder = XmlConvert.ToInt32(commParamsReader.ReadString());
                            }
                            catch { }
                            break;
                    }
                }

                if (commParamsReader.LocalName == "CommParams"
                    && commParamsReader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Both int fields are copied into a new instance, so the clone shares no state with the
        /// original.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            MTSensorAddress ret = new MTSensorAddress();
            ret.dataOrder = this.dataOrder;
            ret.address = this.address;

            return ret;
        }

        /// <summary>
        /// Returns a default-constructed description with nothing set here.
        /// </summary>
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }

        #endregion

        /// <summary>
        /// Device 1 and token index 1, used by the constructor and before each XML load.
        /// </summary>
        void SetDefaultParameters()
        {
            this.dataOrder = 1;
            this.address = 1;
        }
    }
}
