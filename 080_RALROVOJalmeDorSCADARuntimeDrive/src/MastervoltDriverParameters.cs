/*
 * Holds the Mastervolt driver's timing and addressing settings and persists them through the
 * shared legacy XML serialization helpers. ReadFrom and WriteTo pass LoadFromXML and SaveToXML as
 * callbacks, and those hand a newly created MastervoltDriver together with this instance to
 * LegacyXmlSerialization. MastervoltProtocolLayer reads PauseBetweenRequests and ResponseTimeout
 * before every request.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Mastervolt
{
    public class MastervoltDriverParameters : IDriverParameters
    {
        /// <summary>
        /// A new MastervoltDriver is created on every load and save call.
        /// </summary>
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new MastervoltDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new MastervoltDriver(), this, writer);
        public string DefaultName => "mastervoltDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        private ushort m_ResponseTimeout;
        private ushort m_PauseBetweenRequests;
        private ushort m_SourceId;
        private bool m_SerialNumberAddressing;

        public ushort ResponseTimeout
        {
            get { return m_ResponseTimeout; }
            set { m_ResponseTimeout = value; }
        }

        public ushort PauseBetweenRequests
        {
            get { return m_PauseBetweenRequests; }
            set { m_PauseBetweenRequests = value; }
        }

        public ushort SourceId
        {
            get { return m_SourceId; }
            set { m_SourceId = value; }
        }

        public bool SerialNumberAddressing
        {
            get { return m_SerialNumberAddressing; }
            set { m_SerialNumberAddressing = value; }
        }

        /// <summary>
        /// These defaults apply until persisted values are loaded. The protocol layer treats
        /// ResponseTimeout (500) and PauseBetweenRequests (50) as milliseconds, and
        /// SerialNumberAddressing stays false.
        /// </summary>
        public MastervoltDriverParameters()
        {
            m_ResponseTimeout = 500;
            m_PauseBetweenRequests = 50;
            m_SourceId = 0xFF01;
        }
    }
}
