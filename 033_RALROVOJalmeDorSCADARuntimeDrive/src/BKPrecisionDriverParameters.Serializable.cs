/*
 * Holds the BKPrecision driver's reply timeout, request pause and device address, and keeps them
 * through the legacy XML serialization. Each load or save hands a new BKPrecisionDriver and this
 * object to LegacyXmlSerialization. ReadFrom and WriteTo wrap that same XML in the persistence
 * reader and writer.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BKPrecision
{
    /// <summary>
    /// Třída pro uložení data-only (nasf) parametrů ovladače
    /// </summary>
    public class BKPrecisionDriverParameters : IDriverParameters
    {
        /// <summary>
        /// The driver instance carries the XML reading rules, and this object receives the values.
        /// </summary>
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new BKPrecisionDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new BKPrecisionDriver(), this, writer);
        public string DefaultName => "bKPrecisionDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        /// <summary>
        /// The type's GUID, so every instance reports the same TypeId.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// Čas pro timeout odpovědi
        /// </summary>
        public int ReceiveTimeout = 500;

        /// <summary>
        /// Časová prodleva mezi dotazy
        /// </summary>
        public int PauseBetweenRequests = 50;

        /// <summary>
        /// Adresa zařízení
        /// </summary>
        public int DeviceAddress = 0;
    }
}
