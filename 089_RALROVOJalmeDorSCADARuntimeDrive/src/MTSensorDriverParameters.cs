/*
 * Holds the two timing settings of the sensor driver and persists them: ReceiveTimeout is the time
 * in milliseconds the driver waits for a reply, and PauseBetweenRequests is the time it sleeps
 * after each poll. XML loading and saving are handed to the shared legacy serializer together with
 * a new driver instance. ReadFrom and WriteTo route the persistence reader and writer through
 * those same XML methods.
 */
using System.Xml.Serialization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MTSensor
{
    /// <summary>
    /// Represents parameters needed for common driver
    /// </summary>
    public class MTSensorDriverParameters : IDriverParameters
    {
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new MTSensorDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new MTSensorDriver(), this, writer);
        public string DefaultName => "mTSensorDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        int m_ReceiveTimeout;
        public int ReceiveTimeout
        {
            get
            {
                return this.m_ReceiveTimeout;
            }
            set
            {
                this.m_ReceiveTimeout = value;
            }
        }

        int m_PauseBetweenRequests;
        public int PauseBetweenRequests
        {
            get
            {
                return this.m_PauseBetweenRequests;
            }
            set
            {
                this.m_PauseBetweenRequests = value;
            }
        }

        /// <summary>
        /// Defaults stay in effect until loading or DriverParameters replaces them: 1500 ms to wait
        /// for a reply and no pause between polls.
        /// </summary>
        public MTSensorDriverParameters()
        {
            this.m_ReceiveTimeout = 1500;
            this.m_PauseBetweenRequests = 0;
        }
    }
}
