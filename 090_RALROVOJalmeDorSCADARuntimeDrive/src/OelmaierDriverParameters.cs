/*
 * Holds the two driver timeouts in milliseconds: 1500 for the first reply byte and 500 between
 * later bytes. InitDriver in OelmaierUpdateDriver turns them into TimeSpans. XML and
 * IReader/IWriter persistence go through LegacyXmlSerialization, which receives a fresh
 * OelmaierUpdateDriver together with this instance. ReadFrom and WriteTo only wrap LoadFromXML and
 * SaveToXML.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Oelmaier
{
    public class OelmaierDriverParameters : IDriverParameters
    {
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new OelmaierUpdateDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new OelmaierUpdateDriver(), this, writer);
        public string DefaultName => "oelmaierDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// How long the driver waits for the first byte of a reply. No range check is made, so zero
        /// or negative values reach TimeSpan.FromMilliseconds unchanged.
        /// </summary>
        private int m_ReadTimeout = 1500;
        public int ReadTimeout
        {
            get
            {
                return m_ReadTimeout;
            }
            set
            {
                m_ReadTimeout = value;
            }
        }

        /// <summary>
        /// The longest allowed gap between later reply bytes; a longer silence ends the reply.
        /// </summary>
        private int m_ByteTimeout = 500;
        public int ByteTimeout
        {
            get
            {
                return m_ByteTimeout;
            }
            set
            {
                m_ByteTimeout = value;
            }
        }

        public OelmaierDriverParameters()
        {

        }

        /// <summary>
        /// Copies both timeouts from driverParams, which must not be null.
        /// </summary>
        public OelmaierDriverParameters(OelmaierDriverParameters driverParams)
        {
            m_ReadTimeout = driverParams.ReadTimeout;
            m_ByteTimeout = driverParams.ByteTimeout;
        }
    }
}
