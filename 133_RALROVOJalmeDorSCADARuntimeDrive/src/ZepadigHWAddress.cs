/*
 * Describes where one variable is read on a Zepadig bus, as a one-byte controller address and a
 * one-byte channel within that controller. The update driver casts a variable's communication
 * parameters to this type to build its read telegram, and it compares DeviceAddress to group
 * variables of the same controller. Values are saved as Address and ChannelNo XML elements and
 * read back up to the closing CommParams element. ReadFrom and WriteTo pass those two methods to
 * LegacyXmlSerialization.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Zepadig
{
    /// <summary>
    /// Class that holds parameters for communication with Zepadig controllers.
    /// </summary>
    public class ZepadigHWAddress : RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ICommunicationParameters
    {
        public string DefaultName => "zepadigHWAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        private byte m_DeviceAddress;
        private byte m_ChannelNo;
        /// <summary>
        /// Address of Zepadig controller
        /// </summary>
        public byte DeviceAddress
        {
            get { return m_DeviceAddress; }                    
            set { m_DeviceAddress = value; }
        }
        /// <summary>
        /// Zepadig channel within controller
        /// </summary>
        public byte ChannelNo
        {
            get { return m_ChannelNo; }
            set { m_ChannelNo = value; }
        }

        #region ICommunicationParameters Members

        /// <summary>
        /// Writes decimal text, so address 5 gives an Address element containing 5, and the loader
        /// below looks for the same two element names.
        /// </summary>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("Address", m_DeviceAddress.ToString());
            text_writer.WriteElementString("ChannelNo", m_ChannelNo.ToString());
        }

        public Guid DriverGuid
        {
            get{return ZepadigUpdateDriver.DriverGUID;}
        }

        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        /// <summary>
        /// Joins the address and the channel with a pipe, so address 5 on channel 2 gives "5|2".
        /// </summary>
        public string ReadAddressString
        {
            get { return string.Format("{0}|{1}", m_DeviceAddress, m_ChannelNo); }
        }

        public string WriteAddressString
        {
            get { return ""; }
        }

        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            // Only the address is reset before reading, so ChannelNo keeps its earlier value when
            // the XML has no ChannelNo element.
            this.DeviceAddress = 0;
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                // Empty elements are skipped, so an empty Address element leaves the field
                // unchanged.
                if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "Address":
                            // Text that is not a whole number from 0 to 255 makes
                            // XmlConvert.ToByte throw, and the empty catch keeps the previous
                            // value.
                            try { m_DeviceAddress = XmlConvert.ToByte(comm_params_reader.ReadString()); }catch{ }
                            break;
                        case "ChannelNo":
                            try { m_ChannelNo = XmlConvert.ToByte(comm_params_reader.ReadString()); } catch { }                            
                            break;
                    }
                }
                // Returns at the closing CommParams element; otherwise the loop continues until
                // Auxiliary.ReadAndMoveToContent returns false.
                if(comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement) return;  
            }
        }
        /// <summary>
        /// Copies both bytes into a new instance, so changing the clone does not change this
        /// object.
        /// </summary>
        public Shared.Data.ICommunicationParameters CloneCommunicationParameters()
        {
            ZepadigHWAddress params_clone = new ZepadigHWAddress();
            params_clone.DeviceAddress = this.DeviceAddress;
            params_clone.ChannelNo = this.ChannelNo;
            return params_clone;
        }

        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }
        #endregion
    }
}
