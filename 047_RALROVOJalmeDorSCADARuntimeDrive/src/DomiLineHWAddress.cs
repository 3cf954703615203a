/*
 * Holds the bus address of one variable for the DomiLine driver: a message type, two parameter
 * bytes, and an UpdateFlag that the driver flips to rotate its polling batches. The type and
 * parameter bytes are persisted as XML elements and rebuilt on load, while UpdateFlag is not
 * written and is 0 after construction or load. Clones copy all four values into a new parameter
 * array.
 */
using System;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.DomiLine
{
	public class DomiLineHWAddress:ICommunicationParameters
	{
		public string DefaultName => "domiLineHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        /// <summary>
        /// DomiLineDriver.UpdateItem handles only these three values of MessageType; any other
        /// value gets no exchange.
        /// </summary>
        public enum MessageID
        {
            SensorRequest = 9,
            SubSystemRequest = 15,
            DateTimeRequest = 119,
        }
        /// <summary>
        /// Sent as the first byte of a polling entry; the driver also compares it with the
        /// range-mapped first byte of each reply entry.
        /// </summary>
        private
        byte m_MessageType;
        public byte MessageType
        {
            get{ return m_MessageType;}
            set{ m_MessageType=value;}
        }
		/// <summary>
		/// Index 1 is sent before index 0 in every request and reply entry, and index 0 is listed
		/// first in the address string.
		/// </summary>
		private
        byte[] m_MessageParameters;
        public byte[] MessageParameters
        {
            get{return m_MessageParameters;}
            set {m_MessageParameters=value;}
        }
		private
        byte m_UpdateFlag;
        /// <summary>
        /// Flipped between two values by DomiLineDriver after each parsed poll; registered items
        /// holding the same value are polled together.
        /// </summary>
        public byte UpdateFlag
        {
            get{return m_UpdateFlag;}
            set {m_UpdateFlag=value;}
        }
		
		public DomiLineHWAddress()
		{
            // Created once here and later written element by element, so it keeps two bytes unless
            // replaced through the setter.
            m_MessageParameters = new byte[2];
            InitByDefaultValues();
		}

		public void InitByDefaultValues()
		{
            m_UpdateFlag=0;
            m_MessageType=(byte)MessageID.SensorRequest;
            m_MessageParameters[0]=0;
            m_MessageParameters[1]=0;
        }

        #region ICommunicationParameters Members

        public System.Guid DriverGuid
        {
            get
            {
                return DomiLineDriver.DriverGUID;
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
                // Example: type 9 with parameters 3 and 12 gives "9#312]"; the write address is
                // the same string.
                return String.Format("{0}#{1}{2}]", m_MessageType, m_MessageParameters[0], m_MessageParameters[1]);
            }
        }

        public string WriteAddressString
        {
            get
            {
                return ReadAddressString;
            }
        }

        public void SaveCommunicationParametersToXML(System.Xml.XmlWriter text_writer)
        {
            text_writer.WriteElementString("MessageType", XmlConvert.ToString(m_MessageType));
            text_writer.WriteElementString("MessageParameter1", XmlConvert.ToString(m_MessageParameters[0]));
            text_writer.WriteElementString("MessageParameter2", XmlConvert.ToString(m_MessageParameters[1]));
        }

        public void LoadCommunicationParametersFromXML(System.Xml.XmlReader commParamsReader)
        {
            // Defaults are restored first, so an element that is missing, empty or not a valid
            // byte leaves SensorRequest or 0 in place rather than an earlier value.
            InitByDefaultValues();

            while (Auxiliary.ReadAndMoveToContent(commParamsReader))
            {
                if (commParamsReader.NodeType == XmlNodeType.Element && !commParamsReader.IsEmptyElement)
                {
                    switch (commParamsReader.LocalName)
                    {
                        case "MessageType":
                            try
                            {
                                // XmlConvert.ToByte accepts only 0 to 255; a failed parse is
                                // swallowed and the default set above stays.
                                this.m_MessageType = XmlConvert.ToByte(commParamsReader.ReadString());
                            }
                            catch { }
                            break;
                        case "MessageParameter1":
                            try
                            {
                                this.m_MessageParameters[0] = XmlConvert.ToByte(commParamsReader.ReadString());
                            }
                            catch { }
                            break;
                        case "MessageParameter2":
                            try
                            {
                                this.m_MessageParameters[1] = XmlConvert.ToByte(commParamsReader.ReadString());
                            }
                            catch { }
                            break;
                    }
                }
                // Reading ends at the end of the enclosing CommParams element, leaving the
                // caller's reader there.
                if (commParamsReader.LocalName == "CommParams" && commParamsReader.NodeType == XmlNodeType.EndElement)
                    return;
            }
        }

        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ICommunicationParameters CloneCommunicationParameters()
        {
            // The new instance owns its own two-byte array, so changing the clone's parameters
            // leaves this address unchanged.
            DomiLineHWAddress result = new DomiLineHWAddress();
            result.MessageType = this.MessageType;
            result.MessageParameters[0] = this.MessageParameters[0];
            result.MessageParameters[1] = this.MessageParameters[1];
            result.UpdateFlag = this.UpdateFlag;
 
            return result;
        }

        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationDataTypeDescription GetTypeDescription()
        {
            return default(CommunicationDataTypeDescription);
        }

        #endregion
    }
}
