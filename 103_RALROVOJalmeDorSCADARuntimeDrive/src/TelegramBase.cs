using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RuntimeValueQuality = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol
{
    /// <summary>
    /// Holds one raw frame buffer and reads fields at fixed offsets, so every getter assumes the
    /// buffer starts with the start byte followed by the length byte.
    /// </summary>
    public abstract class TelegramBase
    {
        public const int FormatULength = 4;
        public const int FormatSLength = 4;
        protected byte[] m_Buffer;

        /// <summary>
        /// Driver parameters are needed because the format of the telegram is not absolute.
        /// The length of the fields depends of the configuration of the server.
        /// </summary>
        protected TelecontrolSharedDriverParameters m_DriverParams;

        #region Geter Seter methods
        public byte[] Buffer
        {
            get { return m_Buffer; }
            set { m_Buffer = value; }
        }
        #endregion

        #region Constructor

        public TelegramBase(TelecontrolSharedDriverParameters driverParams)
        {
            // The buffer is fixed at 400 bytes regardless of the frame received; getters read
            // stale bytes beyond the current frame if the buffer is reused.
            m_Buffer = new byte[400];
            m_DriverParams = driverParams;
        }

        #endregion


        #region Cose Field Parsing
        public byte GetLength()
        {
            // The length octet counts the bytes after itself, so a full frame occupies length + 2
            // bytes.
            return m_Buffer[1];
        }

        public ASDU_Types GetASDUType()
        {
            // The type identifier is at offset 6, right after the four control octets that start
            // at offset 2.
            return (ASDU_Types)m_Buffer[6];
        }

        public int GetInformationObjectCount()
        {
            // The sequence flag bit is masked off, so the count always ranges 0 to 127.
            return m_Buffer[7] & 0x7F;
        }

        public int GetNr()
        {
            // Sequence numbers are 15 bits: bit 0 of the low octet is a flag, so the low octet is
            // shifted right and the high octet left by 7. Example: octets 0x04, 0x01 give 2 | 128
            // = 130.
            return m_Buffer[4] >> 1 | m_Buffer[5] << 7;
        }

        public int GetNs()
        {
            return m_Buffer[2] >> 1 | m_Buffer[3] << 7;
        }

        public ASDU_Transmission_Causes GetTransmissonCause()
        {
            // Only the low six bits carry the cause; the two upper bits are masked off so they
            // never change the enum value.
            return (ASDU_Transmission_Causes)(m_Buffer[8] &0x3F);
        }

        public int GetStartOffsetOfInformationObjectArray()
        {
            // With the default lengths of 2 and 2 the information objects start at offset 12.
            return 8 + m_DriverParams.TransmissionCauseLength + m_DriverParams.CommonAddressLength;
        }

        /// <summary>
        /// In the command messages the last field is allways CEI (Command element information)
        /// </summary>
        public byte GetLastCommandInformationElement()
        {
            // The last element sits at index length + 1, the final byte of the frame; a length
            // that does not fit the buffer yields 0 instead of throwing.
            if (m_Buffer[1] < m_Buffer.Length)
                return m_Buffer[m_Buffer[1] + 1];
            else
                return 0;
        }

        public APDU_Format GetAPDUFormat()
        {
            if ((m_Buffer[2] & 0x01) == 0)
            {
                return APDU_Format.I;
            }
            else
            {
                if ((m_Buffer[2] & 0x02) == 0)
                {
                    return APDU_Format.S;
                }
                else
                {
                    return APDU_Format.U;
                }
            }
        }
        #endregion



        #region Static utility functions
        /// <summary>
        /// Determines if the ASDU Type is not unknown. There are two cathegories of supported telegrams:
        ///  - Monitor, Where the master is monitoring the value of a device wirout charging it state
        ///  - Command - Where the master is actually sending a COMMAND to the station.
        ///
        /// Monitor direction
        /// M_SP_NA_1
        /// M_DP_NA_1
        /// M_ME_NC_1
        /// M_SP_TB_1
        /// 
        /// Control direction
        /// C_IC_NA_1
        /// C_DC_NA_1
        /// C_SE_NC_1
        /// C_BO_NA_1
        /// 
        /// </summary>
        public static bool IsSupportedMonitorType(ASDU_Types type)
        {
            switch (type)
            {
                case ASDU_Types.M_SP_NA_1:
                case ASDU_Types.M_DP_NA_1:
                case ASDU_Types.M_SP_TB_1:
                case ASDU_Types.M_ME_NC_1:
                    return true;
                default:
                    return false;
            }

        }

        public static bool IsSupportedCommandType(ASDU_Types type)
        {
            switch (type)
            {
                case ASDU_Types.C_IC_NA_1: // Interrogation Command
                case ASDU_Types.C_DC_NA_1:// 46: Command. Device control. Discrete values.
                case ASDU_Types.C_SE_NC_1: // 50: Controlling of a floating point value
                case ASDU_Types.C_BO_NA_1:// 51: Controlling of a integer of 4 bytes
                    return true;
                default:
                    return false;
            }
        }
        #endregion

        #region Calculated Field parsing



        /// <summary>
        /// Returns the byte size of one information object for the type, or 0 for types it has no
        /// size for, which callers use as the step between objects.
        /// </summary>
        public int GetInformationObjectLength(ASDU_Types type)
        {
            int length = 0;
            switch (type)
            {
                case ASDU_Types.M_SP_NA_1:
                case ASDU_Types.M_DP_NA_1:
                    length = m_DriverParams.InformationObjectAddressLength
                        + 1;
                    break;
                case ASDU_Types.M_ME_NC_1:
                    // Four bytes of float plus one quality byte follow the address.
                    length = m_DriverParams.InformationObjectAddressLength
                        + 5;
                    break;
                case ASDU_Types.M_SP_TB_1:
                    // One value/quality byte plus a seven-byte time tag follow the address.
                    length = m_DriverParams.InformationObjectAddressLength
                        + 8;
                    break;
                case ASDU_Types.C_IC_NA_1:
                case ASDU_Types.C_DC_NA_1:
                    length = m_DriverParams.InformationObjectAddressLength +
                        +1;
                    break;
                default:
                    length = 0;
                    break;
            }
            return length;
        }
        #endregion


        #region Quality Descriptor parsing
        /// <summary>
        /// This method encodes the Internal quality flags into the IEC 104 quality flags.
        /// An invalid internal value sets the IV flag, otherwise the quality is good (0).
        /// </summary>
        public static byte GetQuality(RuntimeValueAttributes attribs, CommunicationBlockStatus blockStatus)
        {
            IEC104ValueQuality quality = (IEC104ValueQuality)0x00; // 00000000 A good value

            if ((attribs.Quality & RuntimeValueQuality.Invalid) == RuntimeValueQuality.Invalid)
            {
                // Only the invalid flag is mapped; blockStatus is not consulted, so every other
                // internal quality encodes as 0.
                quality = (IEC104ValueQuality)((byte)quality | (byte)IEC104ValueQuality.IV);
            } 

            return (byte)quality;
        }
        #endregion

        /// <summary>
        /// Type independent copy operation
        /// </summary>
        public void CopyBuffer(TelegramBase source)
        {
            // Copies this buffer's full length, so the source buffer must be at least as long as
            // this one.
            System.Array.Copy(source.Buffer, m_Buffer, m_Buffer.Length);
        }
    }
}
