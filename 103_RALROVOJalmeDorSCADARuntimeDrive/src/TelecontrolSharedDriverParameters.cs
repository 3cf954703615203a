/*
 * Holds the settings of the telecontrol driver: station addresses, the field lengths used to find
 * data inside a telegram, the k and w values, the t0 to t3 timers and the test-frame switch. The
 * constructor fills every field with defaults before anything is loaded, so any value missing from
 * stored XML keeps its default. SaveToXML and WriteTo emit one element per setting through
 * WriteParameters. LoadFromXML and ReadFrom walk the child elements and pass each one to
 * ReadParameter, which parses it by element name. TelegramBase uses the length fields to compute
 * byte offsets, so they must match the layout the remote station sends.
 */
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol
{
    public class TelecontrolSharedDriverParameters : IDriverParameters
    {
        public void SaveToXML(XmlWriter writer) => WriteParameters(writer);
        /// <summary>
        /// Reads until ReadAndMoveToContent returns false or the closing DriverParams element is
        /// reached. Empty elements such as &lt;K/&gt; are skipped and keep their current value.
        /// Names that ReadParameter does not know reach its default branch and change nothing.
        /// </summary>
        public void LoadFromXML(XmlReader reader)
        {
            while (RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.ReadAndMoveToContent(reader) && !(reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement))
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    ReadParameter(reader.LocalName, reader);
        }
        public string DefaultName => "telecontrolDriverParameters";
        /// <summary>
        /// GetType() is resolved at run time, so a derived class reports the GUID of its own type,
        /// not of this class.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        /// <summary>
        /// Passes SaveToXML to LegacyXmlSerialization as the callback that produces the XML
        /// content; ReadFrom below does the same with LoadFromXML.
        /// </summary>
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);

        #region Private properties
        /// <summary>
        /// Master address of our own station
        /// </summary>
        private int m_OriginatorAddress;

        /// <summary>
        /// B1 and B2 of the ASDU 
        /// </summary>
        private int m_CommonAddress;

        /// <summary>
        /// Time in milliseconds that there has to be positive/negative
        /// confofirmation that activation/deactivation has been succeeded
        /// </summary>
        private int m_ConfirmationTimeout;

        /// <summary>
        /// Time in milliseconds to wait before the single command has to be executed.
        /// </summary>
        private int m_TermintationTimeout;

        /// <summary>
        /// This is device level needed parameter to identify ASDU type of transmission
        /// </summary>
        private int m_CommonAddressLength;

        /// <summary>
        /// Number of bytes in each information object address. TelegramParser reads that many
        /// bytes, lowest byte first, at the start of every object and finds the value right after
        /// them. It is exposed as InformationObjectAddressLength but stored under the element name
        /// InformationObjectLength.
        /// </summary>
        private int m_InformationObjectLength;
        /// <summary>
        /// Byte length of the cause field, which starts at telegram byte 8. The common address
        /// follows it, so with the defaults of 2 and 2 the common address occupies bytes 10-11 and
        /// the first information object starts at byte 12.
        /// </summary>
        private int m_TransmisionCauseLength;

        /// <summary>
        /// Calculation of transmission sequence number must use this 
        /// value named in the specification as k
        /// </summary>
        private int m_K;

        /// <summary>
        /// Another transmission auxilary value named W in the specification
        /// </summary>
        private int m_W;

        /// <summary>
        /// Timeout for the connection establishment in seconds
        /// </summary>
        private int m_T0;

        /// <summary>
        /// In case the driver will be used in "listening mode"
        /// it will wait for a connection for t_1 seconds. If it
        /// is not able to receive anything in the time limit the
        /// connection should be restablished.
        /// </summary>
        private int m_T1;

        /// <summary>
        /// The telegram confirmation timeout in seconds. This timeout is
        /// very important because the master station must be sure, that the 
        /// supremacy station does not send new data, without receiving
        /// a positive confirmation(OK) that the old data has been correctly received.
        /// </summary>
        private int m_T2;

        /// <summary>
        /// When no other telegram has been send or received in the line,
        /// the driver must sent a special function - test frame.
        /// </summary>
        private int m_T3;

        /// <summary>
        /// False by default and stored as the element SendTestFrames.
        /// </summary>
        private bool m_SendTestFrames;

        #endregion

        #region Properties
        public int OriginatorAddress
        {
            get { return m_OriginatorAddress; }
            set { m_OriginatorAddress = value; }
        }
        public int CommonAddress
        {
            get { return m_CommonAddress; }
            set { m_CommonAddress = value; }
        }
        /// <summary>
        /// In milliseconds; the default of 30000 is 30 seconds.
        /// </summary>
        public int ConfirmationTimeout
        {
          get { return m_ConfirmationTimeout; }
          set { m_ConfirmationTimeout = value; }
        }
        /// <summary>
        /// Backed by m_TermintationTimeout; in milliseconds, default 50000.
        /// </summary>
        public int TerminationTimeout
        {
            get { return m_TermintationTimeout; }
            set { m_TermintationTimeout = value; }
        }
        public int CommonAddressLength
        {
            get { return m_CommonAddressLength; }
            set { m_CommonAddressLength = value; }
        }
        public int InformationObjectAddressLength
        {
            get { return m_InformationObjectLength; }
            set { m_InformationObjectLength = value; }
        }
        public int TransmissionCauseLength
        {
            get { return m_TransmisionCauseLength; }
            set { m_TransmisionCauseLength = value; }
        }
        public int K
        {
            get { return m_K; }
            set { m_K = value; }
        }
        public int W
        {
            get { return m_W; }
            set { m_W = value; }
        }
        public int T0
        {
            get { return m_T0; }
            set { m_T0 = value; }
        }
        public int T1
        {
            get { return m_T1; }
            set { m_T1 = value; }
        }
        public int T2
        {
            get { return m_T2; }
            set { m_T2 = value; }
        }
        public int T3
        {
            get { return m_T3; }
            set { m_T3 = value; }
        }

        public bool SendTestFrames
        {
            get { return m_SendTestFrames; }
            set { m_SendTestFrames = value; }
        }
        #endregion


        #region Driver parameters
        /// <summary>
        /// Defaults are applied here so a new object is usable without loading, and a later load
        /// only overwrites the values it finds.
        /// </summary>
        public  TelecontrolSharedDriverParameters()
        {
            DefaultValues();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Protected so that derived parameter classes can restore the defaults. T0 to T3 are in
        /// seconds and the two timeouts are in milliseconds; K = 12 and W = 8 are the values the
        /// specification calls k and w.
        /// </summary>
        protected void DefaultValues()
        {
            m_CommonAddress = 1;
            m_TransmisionCauseLength = 2;
            m_CommonAddressLength = 2;
            m_InformationObjectLength = 3;

            m_W = 8;
            m_K = 12;
            m_T0 = 30;
            m_T1 = 15;
            m_T2 = 10;
            m_T3 = 30;
            m_OriginatorAddress = 1;
            m_ConfirmationTimeout = 30000;
            m_TermintationTimeout = 50000;
            m_SendTestFrames = false;
        }

        /// <summary>
        /// Writes one element per setting in a fixed order, with the property value as its text.
        /// TransmissionCauseLength is written twice, once as TransmisionCauseLength and once as
        /// TransmissionCauseLength. ReadParameter accepts both names, so a file using either one
        /// loads; when both are present, the later element read wins.
        /// </summary>
        public void WriteParameters(XmlWriter writer)
        {
            writer.WriteElementString("CommonAddress", CommonAddress.ToString());
            writer.WriteElementString("TransmisionCauseLength", TransmissionCauseLength.ToString());
            writer.WriteElementString("CommonAddressLength", CommonAddressLength.ToString());
            writer.WriteElementString("OriginatorAddress", OriginatorAddress.ToString());
            writer.WriteElementString("InformationObjectLength", InformationObjectAddressLength.ToString());
            writer.WriteElementString("TransmissionCauseLength", TransmissionCauseLength.ToString());
            writer.WriteElementString("K", K.ToString());
            writer.WriteElementString("W", W.ToString());
            writer.WriteElementString("T0", T0.ToString());
            writer.WriteElementString("T1", T1.ToString());
            writer.WriteElementString("T2", T2.ToString());
            writer.WriteElementString("T3", T3.ToString());
            writer.WriteElementString("SendTestFrames", SendTestFrames.ToString());
        }

        /// <summary>
        /// Each case reads the element text with XmlReader.ReadString and converts it with
        /// XmlConvert. A failed conversion, such as &lt;K&gt;abc&lt;/K&gt; or a number beyond Int32
        /// range, is caught and dropped, so the property keeps its previous value; with defaults, K
        /// stays 12.
        /// </summary>
        public void ReadParameter(string paramName, XmlReader reader)
        {

            switch (paramName)
            {
                case "CommonAddress":
                    try
                    {
                        CommonAddress = XmlConvert.ToInt32(reader.ReadString());
                    }
                    catch
                    {
                    }
                    break;
                // This spelling maps to the same property as the TransmissionCauseLength case
                // below.
                case "TransmisionCauseLength":
                    try
                    {
                        TransmissionCauseLength = XmlConvert.ToInt32(reader.ReadString());

                    }
                    catch
                    {
                    }
                    break;
                case "CommonAddressLength":
                    try
                    {
                        CommonAddressLength = XmlConvert.ToInt32(reader.ReadString());
                    }
                    catch
                    {
                    }
                    break;
                case "OriginatorAddress":
                    try
                    {
                        OriginatorAddress = XmlConvert.ToInt32(reader.ReadString());

                    }
                    catch
                    {
                    }
                    break;
                // The element name differs from the property name InformationObjectAddressLength.
                case "InformationObjectLength":
                    try
                    {
                        InformationObjectAddressLength = XmlConvert.ToInt32(reader.ReadString());
                    }
                    catch
                    {
                    }
                    break;
                case "TransmissionCauseLength":
                    try
                    {
                        TransmissionCauseLength = XmlConvert.ToInt32(reader.ReadString());
                    }
                    catch
                    {
                    }
                    break;
                case "K":
                    try
                    {
                        K = XmlConvert.ToInt32(reader.ReadString());
                    }
                    catch
                    {
                    }
                    break;
                case "W":
                    try
                    {
                        W = XmlConvert.ToInt32(reader.ReadString());
                    }
                    catch
                    {
                    }
                    break;
                case "T0":
                    try
                    {
                        T0 = XmlConvert.ToInt32(reader.ReadString());
                    }
                    catch
                    {
                    }
                    break;
                case "T1":
                    try
                    {
                        T1 = XmlConvert.ToInt32(reader.ReadString());
                    }
                    catch
                    {
                    }
                    break;
                case "T2":
                    try
                    {
                        T2 = XmlConvert.ToInt32(reader.ReadString());
                    }
                    catch
                    {
                    }
                    break;
                case "T3":
                    try
                    {
                        T3 = XmlConvert.ToInt32(reader.ReadString());
                    }
                    catch
                    {
                    }
                    break;
                // XmlConvert.ToBoolean parses the text here, and text it cannot parse leaves
                // SendTestFrames unchanged.
                case "SendTestFrames":
                    try
                    {
                        SendTestFrames = XmlConvert.ToBoolean(reader.ReadString());
                    }
                    catch
                    {
                    }
                    break;
                default:

                    break;
            }
        }
        #endregion

    }
}
