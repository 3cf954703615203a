using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.JC
{
    /// <summary>
    /// Drivwe parameters for the N2 driver
    /// </summary>
    public class JCDriverParameters : IDriverParameters
    {
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new JCUpdateDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new JCUpdateDriver(), this, writer);
        public string DefaultName => "jCDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// Timeout for the response
        /// </summary>
        public int ReadTimeout { get { return m_ReadTimeout; } set { m_ReadTimeout = value; } }  private int m_ReadTimeout = 2000;
        /// <summary>
        /// Timeout for the response byte
        /// </summary>
        public int ByteTimeout { get { return m_ByteTimeout; } set { m_ByteTimeout = value; } }  private int m_ByteTimeout = 200;

        /// <summary>
        /// Initiates an instanceof JCDriver parameters withd defaults
        /// </summary>
        public JCDriverParameters() { }

        /// <summary>
        /// Initiates an instance of JCDriverParameters based on the given parameters
        /// </summary>
        public JCDriverParameters(JCDriverParameters jcParams)
        {
            // Copies both timeouts into this instance's own fields, so later changes to either
            // instance do not affect the other; a null argument throws here.
            m_ReadTimeout = jcParams.ReadTimeout;
            // No range check is made, so zero or negative values pass through, as with the
            // setters.
            m_ByteTimeout = jcParams.ByteTimeout;
        }
    }
}
