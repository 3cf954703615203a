using System.Net.Sockets;
using System.Xml.Serialization;
using System.Xml.Schema;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Alerter;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Network;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Formulas;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Buderus {
    /// <summary>
    /// Parameter set for the driver; only the device type is held, and a new instance selects
    /// Logamatic.
    /// </summary>
    public class BuderusDriverParameters : IDriverParameters {
        private BuderusDeviceType m_deviceType;

        public BuderusDeviceType DeviceType {
            get {
                return m_deviceType;
            }
            set {
                m_deviceType = value;
            }
        }

        public BuderusDriverParameters() {
            m_deviceType = BuderusDeviceType.Logamatic;
        }

    }
}
