/*
 * Records a module found at a station address and turns its numeric type code into a DeviceType
 * value.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.Galsavel
{
    public enum DeviceType
    {
        Unknown,
        M100,
        M200,
        M300,
        M4XX,
        M500,
        M600,
        M610,
        M700
    }
    class DetectedDevice
    {
        byte m_station_address;
        DeviceType m_device_type;
        public byte Address { get { return m_station_address; } }
        /// <summary>
        /// Gives the enum member's name as text, for example "M4XX".
        /// </summary>
        public string Device { get { return m_device_type.ToString(); } }
        public DeviceType DeviceType { get { return m_device_type; } }

        /// <summary>
        /// Any code not listed in the switch yields Unknown, so every instance always holds a
        /// defined enum member.
        /// </summary>
        public DetectedDevice(byte station_address, int type)
        {
            m_device_type = DeviceType.Unknown;
            m_station_address = station_address;
            switch (type)
            {
                case 0x4013: m_device_type = DeviceType.M100; break;
                case 0x4060: m_device_type = DeviceType.M200; break;
                case 0x4052: m_device_type = DeviceType.M4XX; break;
                case 0x4017: m_device_type = DeviceType.M500; break;
                case 0x4021: m_device_type = DeviceType.M600; break;
                default: m_device_type = DeviceType.Unknown; break;
            }
        }
    }
}
