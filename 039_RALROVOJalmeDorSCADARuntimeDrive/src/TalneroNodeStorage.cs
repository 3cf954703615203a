/*
 * Plain holder for one node's NodeId, DeviceId, DeviceType and state text, with no logic beyond
 * property access.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero
{
    public class TalneroNodeStorage
    {
        private int m_NodeId;
        private int m_DeviceId;
        private DeviceType m_DeviceType;
        private string m_State;

        public int NodeId
        {
            get { return m_NodeId; }
            set { m_NodeId = value; }
        }
        public int DeviceId
        {
            get { return m_DeviceId; }
            set { m_DeviceId = value; }
        }
        public DeviceType DeviceType
        {
            get { return m_DeviceType; }
            set { m_DeviceType = value; }
        }
        /// <summary>
        /// Backed by m_State, which stays null until assigned.
        /// </summary>
        public string DeviceState
        {
            get { return m_State; }
            set { m_State = value; }
        }

    }
}
