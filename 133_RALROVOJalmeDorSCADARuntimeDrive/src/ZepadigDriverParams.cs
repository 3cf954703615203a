/*
 * Stores the two timing settings, in milliseconds, that the Zepadig update driver reads while
 * polling: how long to wait for a reply and how long to pause after each telegram. XML loading and
 * saving are handed to LegacyXmlSerialization together with a new ZepadigUpdateDriver and this
 * instance.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Zepadig
{
    /// <summary> Holds parameters of the driver
    /// </summary>
    public class ZepadigDriverParams : IDriverParameters
    {
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new ZepadigUpdateDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new ZepadigUpdateDriver(), this, writer);
        public string DefaultName => "zepadigDriverParams";
        /// <summary>
        /// ReadFrom and WriteTo pass LoadFromXML and SaveToXML as callbacks to
        /// LegacyXmlSerialization.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// The defaults of 1500 ms and 500 ms are the same values ZepadigUpdateDriver.LoadFromXML
        /// falls back to when an element cannot be parsed.
        /// </summary>
        private int m_ResponseTimeout = 1500;
        private int m_DelayBetweenTelegrams = 500;

        #region Properties

        /// <summary> Max time in milliseconds to wait for response on sent telegram
        /// </summary>
        public int ResponseTimeout
        {
            get { return m_ResponseTimeout; }
            set { m_ResponseTimeout = value; }
        }
        /// <summary> Time delay in milliseconds between queries 
        /// </summary>
        public int DelayBetweenTelegrams
        {
            get { return m_DelayBetweenTelegrams; }
            set { m_DelayBetweenTelegrams = value; }
        }
        #endregion
    }
}
