/*
 * Names Mastervolt inverter models by their numeric type code and holds the identity of one
 * discovered device. MastervoltDevice stores the bus id, sub id, serial number and raw type code.
 * Its DeviceType property maps the code to a model name through the enum, and falls back to
 * "Unknown".
 */
using System;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Mastervolt
{
    /// <summary>
    /// Type codes run from 194 to 255, which fits the byte stored in MastervoltDevice. A gap is
    /// left between 199 and 218.
    /// </summary>
    enum MastervoltDeviceType : int
    {
        CS_TL_7k      = 194,
        CS_TL_10k     = 195,
        CS_TL_12      = 196,
        CS_TL_15k     = 197,
        CS_TL_20k     = 198,
        CS_TL_30k     = 199,
        Windmaster_WM1500     = 218,
        Sunmaster_XS_2000     = 219,
        Sunmaster_XS_3200     = 220,
        Sunmaster_XL_3300_1     = 221,
        Sunmaster_XL_5000     = 222,
        Sunmaster_XL_3300     = 223,
        Sunmaster_QS1200     = 224,
        Sunmaster_QS2000     = 225,
        Sunmaster_QS3200     = 226,
        Sunmaster_QS5000 = 227,
        Sunmaster_2500_100V=228,
        Sunmaster_2500_125V = 229,
        Sunmaster_2500_150V = 230,
        Sunmaster_2500_175V = 231,
        Sunmaster_2500_200V = 232,
        Sunmaster_1500_100V = 233,
        Sunmaster_1500_125V = 234,
        Sunmaster_1500_150V = 235,
        Sunmaster_1500_175V = 236,
        Sunmaster_1500_200V = 237,
        Sunmaster_QS6400_A = 238,
        Sunmaster_QS6400_B = 239,
        Sunmaster_QS3200_MAX_I = 240,
        Sunmaster_QS6400_A_MAX_I = 241,
        Sunmaster_QS6400_B_MAX_I = 242,
        Sunmaster_Soladin600 = 243,
        Sunmaster_QS3200_1 = 244,
        Sunmaster_QS6400_A_1 = 245,
        Sunmaster_QS6400_B_2 = 246,
        Sunmaster_QS3200_MAX_I_1 = 247,
        Sunmaster_QS6400_A_MAX_I_1 = 248,
        Sunmaster_QS6400_B_MAX_I_1 = 249,
        Sunmaster_QS3500 = 250,
        Sunmaster_QS3500_MAX_I = 251,
        Sunmaster_QS3500_1 = 252,
        /// <summary>
        /// Each member has its own value, so Enum.GetName returns a single name for each code.
        /// </summary>
        Sunmaster_QS3500_MAX_I_1 = 253,
        Sunmaster_XS6500 = 254,
        Sunmaster_XS4300_1 = 255,
    }
    /// <summary>
    /// Plain holder whose values can all be changed after construction. No field is checked.
    /// </summary>
    class MastervoltDevice
    {
        private ushort m_DeviceId;
        /// <summary>
        /// Raw code as read from the device. It does not need to match an enum member.
        /// </summary>
        private byte m_DeviceTypeCode;
        private string m_SerialNumber;
        private byte m_SubId;
        
        public ushort DeviceId
        {
            get
            {
                return m_DeviceId;
            }
            set
            {
                m_DeviceId = value;
            }
        }
        public byte DeviceTypeCode
        {
            get
            {
                return m_DeviceTypeCode;
            }
            set
            {
                m_DeviceTypeCode = value;
            }
        }
        public string SerialNumber
        {
            get
            {
                return m_SerialNumber;
            }
            set
            {
                m_SerialNumber = value;
            }
        }
        public byte SubId
        {
            get
            {
                return m_SubId;
            }
            set
            {
                m_SubId = value;
            }
        }
        /// <summary>
        /// Read-only name lookup. A code with no member, such as 100, gives "Unknown" instead of
        /// null, so callers can show the result directly.
        /// </summary>
        public string DeviceType
        {
            get
            {
                string res = Enum.GetName(typeof(MastervoltDeviceType), m_DeviceTypeCode);
                if (res == null)
                    return "Unknown";
                else
                    return res;
            }
        }
        /// <summary>
        /// Parameter order is id, sub id, serial, then type code, which differs from the order the
        /// properties are declared in.
        /// </summary>
        public MastervoltDevice(ushort deviceId, byte subId, string serialNumber, byte deviceTypeCode)
        {
            m_DeviceId = deviceId;
            m_SubId = subId;
            m_SerialNumber = serialNumber;
            m_DeviceTypeCode = deviceTypeCode;
        }
    }
}
