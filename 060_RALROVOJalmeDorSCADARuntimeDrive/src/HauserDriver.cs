using System;
using System.Resources;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.Globalization;
using System.Timers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Hauser
{
    /// <summary>
    /// Holds a bus address and sensor number together with the last value read for that sensor.
    /// </summary>
    class HauserValue
    {
        private int m_Address;
        private int m_SensorNumber;
        private double m_Value;

        public int Address
        {
            get
            {
                return m_Address;
            }
            set
            {
                m_Address = value;
            }
        }

        public int SensorNumber
        {
            get
            {
                return m_SensorNumber;
            }
            set
            {
                m_SensorNumber = value;
            }
        }


        public double Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                m_Value = value;
            }
        }
    }


    /// <summary>
    /// Defines a communication parameters for this driver
    /// </summary>
    public class HauserHWAddress : ICommunicationParameters
    {
        public string DefaultName => "hauserHWAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        #region Variables

        private int m_Address;
        private int m_SensorNumber;

        #endregion
            
        #region Properties

        /// <summary>
        /// Defines protocol address
        /// </summary>
        public int Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Describes this communication parameters
        /// </summary>
        public override string ToString()
        {
            // Only the address appears in the text, so two settings that differ only in sensor
            // number show the same address string. For example, Address 12 gives "#12". The
            // invariant culture keeps the digits the same on every machine locale.
            return String.Format(CultureInfo.InvariantCulture, "#{0}", m_Address);
        }

        /// <summary>
        /// Defines sensor number
        /// </summary>
        public int SensorNumber
        {
            get { return m_SensorNumber; }
            set { m_SensorNumber = value; }
        }

        /// <summary>
        /// Unique identifier of the driver for which this storage is defined
        /// </summary>
        public Guid DriverGuid
        {
            get
            {
                // Every instance reports the same driver identifier, whatever its address.
                return HauserDriver.DriverGUID;
            }
        }
        /// <summary>
        /// Gets a storage and communication address for reading and writing process variable's value
        /// </summary>
        /// <param name="read_address">Communication address to read process variable's value from device</param>
        /// <param name="write_address">Communication address to write process variable's value to device</param>
        public void GetAddressStrings(out string read_address, out string write_address)
        {
            // Reading and writing use one address, so both out values hold the same text.
            read_address = write_address = ToString();
        }
        /// <summary>
        /// Gets a communication address to read process variable's value from device
        /// </summary>
        public string ReadAddressString
        {
            get
            {
                return ToString();
            }
        }

        /// <summary>
        /// Gets a communication address to write process variable's value to device
        /// </summary>
        public string WriteAddressString
        {
            get { return ToString(); }
        }

        /// <summary>
        /// Saves communication parameters to an XML document
        /// </summary>
        /// <param name="text_writer">XmlWriter that stores the communication parameters.</param>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            // The element names written here must match the case labels that the load method
            // reads.
            text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
            text_writer.WriteElementString("SensorNumber", XmlConvert.ToString(m_SensorNumber));
        }

        /// <summary>
        /// Loads communication parameters from an XML document
        /// </summary>
        /// <param name="comm_params_reader"> XmlReader that retrieves the communication parameters. The XmlReader must be positioned on an element tag</param>
        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            m_Address = 0;
            m_SensorNumber = 0;
            // Both fields are reset first, so an element that is missing, empty or not a valid
            // Int32 leaves 0 in place of any earlier value.
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
                    switch (comm_params_reader.LocalName)
                    {
                        case "Address":
                            // A value that XmlConvert cannot parse, or one outside the Int32
                            // range, is ignored by the empty catch, so the field keeps 0.
                            try { m_Address = XmlConvert.ToInt32(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "SensorNumber":
                            try { m_SensorNumber = XmlConvert.ToInt32(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                    }
                // The loop ends only on the closing CommParams element. Elements with other names
                // are skipped, and if that end tag never comes, reading runs to the end of the
                // reader.
                if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }
        /// <summary>
        /// Clones(copies) communication parameters
        /// </summary>
        /// <returns>New cloned communication parameters</returns>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            // Both fields are ints, so this copy shares no state with the original.
            HauserHWAddress temp = new HauserHWAddress();

            temp.Address = m_Address;
            temp.SensorNumber = m_SensorNumber;

            return temp;
        }

        /// <summary>
        /// Returns types of values supported by protocol address
        /// </summary>
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            // The description is returned exactly as its constructor creates it, and no supported
            // types are set here.
            CommunicationDataTypeDescription ret = new CommunicationDataTypeDescription();

            return ret;
        }
        #endregion
    }

}
