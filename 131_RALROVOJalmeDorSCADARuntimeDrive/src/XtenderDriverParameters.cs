/*
 * Holds the Xtender driver's global settings: response timeout, pause between requests and source
 * address. Persistence goes from ReadFrom and WriteTo into LoadFromXML and SaveToXML. Those hand a
 * newly created XtenderDriver, together with this object, to the shared LegacyXmlSerialization
 * loader and saver.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Xtender
{
    public class XtenderDriverParameters : IDriverParameters
    {
        /// <summary>
        /// A fresh XtenderDriver is built on every load and save call; it only accompanies this
        /// object into the shared loader.
        /// </summary>
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new XtenderDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new XtenderDriver(), this, writer);
        public string DefaultName => "xtenderDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        /// <summary>
        /// GetType() makes a derived class report its own type GUID rather than this class's.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        private ushort m_ResponseTimeout;
        public ushort ResponseTimeout
        {
            get { return m_ResponseTimeout; }
            set { m_ResponseTimeout = value; }
        }

        private ushort m_PauseBetweenRequests;
        public ushort PauseBetweenRequests
        {
            get { return m_PauseBetweenRequests; }
            set { m_PauseBetweenRequests = value; }
        }

        private ushort m_SourceAddress;
        public ushort SourceAddress
        {
            get { return m_SourceAddress; }
            set { m_SourceAddress = value; }
        }

        /// <summary>
        /// These defaults stand until a load through LoadFromXML or the property setters replaces
        /// them.
        /// </summary>
        public XtenderDriverParameters()
        {
            m_ResponseTimeout = 2000;
            m_PauseBetweenRequests = 50;
            m_SourceAddress = 1;
        }
    }
}
