/*
 * Holds the driver's timing and retry settings. These are the reply timeout and the pause between
 * requests, both in milliseconds, the number of attempts per request, and whether a write is
 * checked by reading it back. The constructor sets 500, 50, 3 and true. LG_PI485Driver uses the
 * values as ReadBlock timeouts, Thread.Sleep pauses, retry loop bounds and the switch for its
 * read-back comparison. XML loading and saving pass a new LG_PI485Driver together with this
 * instance to the legacy helpers.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.LG_PI485
{
    public class LG_PI485DriverParameters : IDriverParameters
    {
        /// <summary>
        /// A new driver instance is passed alongside this object on every load and save.
        /// </summary>
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new LG_PI485Driver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new LG_PI485Driver(), this, writer);
        public string DefaultName => "lG_PI485DriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		/** @var m_ResponseTimeout
		 * @brief Timeout waiting for response.
		 */
        private ushort m_ResponseTimeout;

		/** @var m_PauseBetweenRequests
		 * @brief Pause between requests.
		 */
        private ushort m_PauseBetweenRequests;

		/** @var m_NoOfRequestAttempts
		 * @brief Number of transmission repetition.
		 */
        private int m_NoOfRequestAttempts;

        /// <summary>
        /// When true, the driver compares the value read back after a write with the value sent;
        /// the flag is also handed to the device when items are updated.
        /// </summary>
        private bool m_WriteOnChangeEnabled;

		/**
		 * @brief ResponseTimeout : Returns or sets m_ResponseTimeout
 		 */		 
        public ushort ResponseTimeout
        {
            get
            {
                return m_ResponseTimeout;
            }
            set
            {
                // Used as the ReadBlock timeout in milliseconds for each attempt.
                m_ResponseTimeout = value;
            }
        }

		/**
		 * @brief PauseBetweenRequests : Returns or sets m_PauseBetweenRequests
 		 */
        public ushort PauseBetweenRequests
        {
            get
            {
                return m_PauseBetweenRequests;
            }
            set
            {
                // Slept before each read attempt and after each write send, in milliseconds.
                m_PauseBetweenRequests = value;
            }
        }

		/**
		 * @brief NoOfRequestAttempts : Returns or sets m_NoOfRequestAttempts
 		 */
		public int NoOfRequestAttempts
        {
            get
            {
                return m_NoOfRequestAttempts;
            }
            set
            {
                // Not range-checked: 0 or a negative count still yields one attempt, since the
                // driver's do-while loops test after sending.
                m_NoOfRequestAttempts = value;
            }
        }


        public bool WriteOnChangeEnabled
        {
            get
            {
                return m_WriteOnChangeEnabled;
            }
            set
            {
                m_WriteOnChangeEnabled = value;
            }
        }
		/**
		 * @brief Constructor.
 		 */
        public LG_PI485DriverParameters()
        {
            // With a 500 ms timeout, 50 ms pause and 3 attempts, a read that never gets a reply
            // takes up to about 3 × (50 + 500) = 1650 ms.
            m_ResponseTimeout = 500;
            m_PauseBetweenRequests = 50;
            m_NoOfRequestAttempts = 3;
            m_WriteOnChangeEnabled = true;
        }
    }
}
