/*
 * Stores the Buderus driver's settings, which here are only the device type, and persists them.
 * ReadFrom and WriteTo pass LoadFromXML and SaveToXML as callbacks, and those two hand a newly
 * created BuderusDriver together with this object to LegacyXmlSerialization, so both persistence
 * routes end in the same legacy XML code.
 */
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Xml.Schema;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Buderus {
    public class BuderusDriverParameters : IDriverParameters {
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new BuderusDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new BuderusDriver(), this, writer);
        public string DefaultName => "buderusDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        private BuderusDeviceType m_deviceType;

        public BuderusDeviceType DeviceType {
            get {
                return m_deviceType;
            }
            set {
                m_deviceType = value;
            }
        }

        /// <summary>
        /// A fresh parameter set targets a Logamatic device until DeviceType is set or loaded.
        /// </summary>
        public BuderusDriverParameters() {
            m_deviceType = BuderusDeviceType.Logamatic;
        }

    }
}
