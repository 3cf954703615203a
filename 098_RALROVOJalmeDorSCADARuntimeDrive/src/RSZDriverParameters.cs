/*
 * Holds the RSZ driver's settings (a partial-telegram flag and three timeouts) and persists them.
 * XML load and save go to LegacyXmlSerialization with a new RSZUpdateDriver, and the IReader and
 * IWriter path wraps those same XML methods, so both routes share one format.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.RSZ
{
    public class RSZDriverParameters : RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters
    {
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new RSZUpdateDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new RSZUpdateDriver(), this, writer);
        public string DefaultName => "rSZDriverParameters";
        /// <summary>
        /// Passes LoadFromXML as the callback, so any change to the XML loading also changes this
        /// path.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        /// <summary>
        /// Uses the runtime type, so a subclass reports its own GUID rather than this class's.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        private bool m_AllowPartialTelegrams;

        public bool AllowPartialTelegrams
        {
            get { return m_AllowPartialTelegrams; }
            set { m_AllowPartialTelegrams = value; }
        }

        /// <summary>
        /// The setters store any value without checks, so zero or negative timeouts are kept as
        /// given.
        /// </summary>
        private int m_ReadTimeout = 1500;

        public int ReadTimeout
        {
            get { return m_ReadTimeout; }
            set { m_ReadTimeout = value; }
        }

        private int m_ReadTpgTimeout = 1500;

        public int ReadTpgTimeout
        {
            get { return m_ReadTpgTimeout; }
            set { m_ReadTpgTimeout = value; }
        }

        private int m_ByteTimeout = 500;

        public int ByteTimeout
        {
            get { return m_ByteTimeout; }
            set { m_ByteTimeout = value; }
        }

        public RSZDriverParameters()
        {
        }

        /// <summary>
        /// Copies all four settings; a null argument throws NullReferenceException on the first
        /// property read.
        /// </summary>
        public RSZDriverParameters(RSZDriverParameters rszParams)
        {
            m_AllowPartialTelegrams = rszParams.AllowPartialTelegrams;
            m_ReadTimeout = rszParams.ReadTimeout;
            m_ReadTpgTimeout = rszParams.ReadTpgTimeout;
            m_ByteTimeout = rszParams.ByteTimeout;
        }
    }
}
