/*
 * Holds driver-wide timing settings: a response timeout and a pause between requests, both stored
 * as ushort milliseconds and defaulting to 500 and 50. XML loading and saving are passed to
 * LegacyXmlSerialization along with a new HMP64MDriver instance. ReadFrom and WriteTo route
 * IReader/IWriter persistence through those same XML methods, so only one stored format exists.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.HMP64M
{
	/// <summary>
	/// Параметры драйвера
	/// </summary>
    public class HMP64MDriverParameters : IDriverParameters
    {
        /// <summary>
        /// A new HMP64MDriver is created on every load and save call and is passed alongside this
        /// object to the serializer.
        /// </summary>
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new HMP64MDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new HMP64MDriver(), this, writer);
        public string DefaultName => "hMP64MDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        /// <summary>
        /// The id comes from the runtime GUID of the class, so it follows the class and not any
        /// instance data.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        private ushort m_ResponseTimeout;
        private ushort m_PauseBetweenRequests;

        /// <summary>
        /// Таймаут ответа по умолчанию (задается в миллисекундах)
        /// </summary>
        public ushort ResponseTimeout
        {
            get { return m_ResponseTimeout; }
            set { m_ResponseTimeout = value; }
        }

        /// <summary>
        /// Пауза между запросами (в миллисекундах)
        /// </summary>
        public ushort PauseBetweenRequests
        {
            get { return m_PauseBetweenRequests; }
            set { m_PauseBetweenRequests = value; }
        }

        /// <summary>
        /// Both fields are ushort, so each value is limited to 0..65535 ms.
        /// </summary>
        public HMP64MDriverParameters()
        {
            m_ResponseTimeout = 500;
            m_PauseBetweenRequests = 50;
        }
    }
}
