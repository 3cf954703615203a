/*
 * Holds the driver's two timing settings in milliseconds: ResponseTimeout is the wait given to
 * each ReadBlock in UpdateItem, and PauseBetweenRequests is the sleep before each poll. As UInt16
 * values, both range from 0 to 65535. XML loading and saving go through LegacyXmlSerialization,
 * which is passed a newly created PecontSSKDriver together with this object.
 */
using System;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.PecontSSK
{
    public class PecontSSKDriverParameters:IDriverParameters
    {
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new PecontSSKDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new PecontSSKDriver(), this, writer);
        public string DefaultName => "pecontSSKDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        private UInt16 m_ResponseTimeout;
        private UInt16 m_PauseBetweenRequests;

        public UInt16 ResponseTimeout
        {
            get
            {
                return m_ResponseTimeout;
            }
            set
            {
                m_ResponseTimeout = value;
            }
        }

        public UInt16 PauseBetweenRequests
        {
            get
            {
                return m_PauseBetweenRequests;
            }
            set
            {
                m_PauseBetweenRequests = value;
            }
        }

        public PecontSSKDriverParameters()
        {
            // Defaults that PecontSSKDriver.LoadFromXML keeps whenever an element is missing or
            // unreadable.
            m_ResponseTimeout = 500;
            m_PauseBetweenRequests = 50;
        }

    }
}
