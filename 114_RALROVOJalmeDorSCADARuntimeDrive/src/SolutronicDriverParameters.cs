/*
 * Holds the Solutronic driver's three settings, all UInt16 in milliseconds or as a network
 * address, with defaults set by the constructor. SolutronicDriver puts SourceAddress into write
 * requests and checks it against the destination of write replies. XML persistence goes through
 * LegacyXmlSerialization.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Solutronic
{
    /// <summary>
    /// Parameters of the Solutronic driver
    /// </summary>
    public class SolutronicDriverParameters : IDriverParameters
    {
        /// <summary>
        /// Loading and saving pass a newly created SolutronicDriver along with this object to
        /// LegacyXmlSerialization rather than reading the XML here.
        /// </summary>
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new SolutronicDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new SolutronicDriver(), this, writer);
        public string DefaultName => "solutronicDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        /// <summary>
        /// TypeId is the reflection GUID of the runtime type, so a subclass would report its own
        /// GUID.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        public SolutronicDriverParameters()
        {
            // These defaults stay in place when the driver's LoadFromXML finds an element missing,
            // empty or not a valid UInt16, because it swallows the parse exception.
            m_ResponseTimeout = 500;
            m_PauseBetweenRequests = 50;
            m_SourceAddress = 0;
        }
        
        /// <summary>
        /// Responce timeout [milliseconds]
        /// </summary>
        private UInt16 m_ResponseTimeout;
        /// <summary>
        /// Responce timeout [milliseconds]
        /// </summary>
        public UInt16 ResponseTimeout
        {
            get { return m_ResponseTimeout; }
            set { m_ResponseTimeout = value; }
        }
        
        /// <summary>
        /// Pause between requests [milliseconds]
        /// </summary>
        private UInt16 m_PauseBetweenRequests;
        /// <summary>
        /// Pause between requests [milliseconds]
        /// </summary>
        public UInt16 PauseBetweenRequests
        {
            get { return m_PauseBetweenRequests; }
            set { m_PauseBetweenRequests = value; }
        }


        // SourceAddress

        /// <summary>
        /// Source device address in Solutronic network
        /// </summary>
        private UInt16 m_SourceAddress;
        /// <summary>
        /// Source device address in Solutronic network
        /// </summary>
        public UInt16 SourceAddress
        {
            // Sent high byte first in bytes 3-4 of write telegrams; a write reply whose
            // destination differs from this value is rejected.
            get { return m_SourceAddress; }
            set { m_SourceAddress = value; }
        }


    }
}
