/*
 * Holds the Daikin connection settings: host, port and the polling interval. XML load and save are
 * passed to LegacyXmlSerialization together with a new DaikinDriver instance and this object, and
 * ReadFrom and WriteTo wrap those two methods. The constructor fills in defaults, so an instance
 * that is never loaded still has usable values.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Daikin
{
    public class DaikinDriverParameters : IDriverParameters
    {
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new DaikinDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new DaikinDriver(), this, writer);
        public string DefaultName => "daikinDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// Used when no port is configured; it is also the standard HTTP port.
        /// </summary>
        private const int DefaultPort = 80;
        /// <summary>
        /// Two seconds between reads unless configured otherwise.
        /// </summary>
        private static readonly TimeSpan DefaultReadPeriod = TimeSpan.FromMilliseconds(2000);

        private string m_Host;
        private int m_Port;
        private TimeSpan m_ReadPeriod;

        public string Host
        {
            get
            {
                return m_Host;
            }
            set
            {
                m_Host = value;
            }
        }

        public int Port
        {
            get
            {
                return m_Port;
            }
            set
            {
                m_Port = value;
            }
        }

        public TimeSpan ReadPeriod
        {
            get
            {
                return m_ReadPeriod;
            }
            set
            {
                m_ReadPeriod = value;
            }
        }

        /// <summary>
        /// Defaults are localhost, port 80 and 2000 ms. Loading from XML may later replace them.
        /// </summary>
        public DaikinDriverParameters()
        {
            m_Host = "localhost";
            m_Port = DefaultPort;
            m_ReadPeriod = DefaultReadPeriod;
        }
    }
}
