using System;
using System.Text;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol
{
    /// <summary>
    /// Adds no state of its own; all parsing reads m_Buffer and m_DriverParams from TelegramBase.
    /// </summary>
    public class TelegramParser : TelegramBase
    {
        #region Constructor
        public TelegramParser(TelecontrolSharedDriverParameters driverParameters)
            : base(driverParameters)
        {

        }
        #endregion

        #region APCI Format Specific parsing algorithms



        /// <summary>
        /// Collects the function (STARTDT, STOPDT, TESTFR) and the act/con flags
        /// of every bit set in the U format control field.
        /// </summary>
        public FormatU ParseFormatUControlField()
        {
            // Starts empty and, for every set bit of control byte 2, ORs in one function and one
            // flag. For example, 0x07 has bit 0x04 set and yields STARTDT | act, while 0x83 yields
            // TESTFR | con. The two low bits, which mark the U format, are not examined. Because
            // the flags are merged, a byte with several bits set cannot be split back into pairs.
            FormatU result = (FormatU)0;

            //Control Octet 1, bits 8-5
            if ((m_Buffer[2] & 0x80) == 0x80)
            {
                result |=  FormatU.con;
                result |=  FormatU.TESTFR;
            }
            if ((m_Buffer[2] & 0x40) == 0x40)
            {
                result |=  FormatU.act;
                result |=  FormatU.TESTFR;
            }
            if ((m_Buffer[2] & 0x20) == 0x20)
            {
                result |=  FormatU.con;
                result |=  FormatU.STOPDT;
            }
            if ((m_Buffer[2] & 0x10) == 0x10)
            {
                result |=  FormatU.act;
                result |=  FormatU.STOPDT;
            }
            if ((m_Buffer[2] & 0x08) == 0x08)
            {
                result |=  FormatU.con;
                result |=  FormatU.STARTDT;
            }
            if ((m_Buffer[2] & 0x04) == 0x04)
            {
                result |=  FormatU.act;
                result |=  FormatU.STARTDT;
            }
            return result;
        }
        #endregion

        #region Quality Descriptor parsing


        public RuntimeValueAttributes ParseQualityDescriptor(int offset)
        {
            // The upper four bits hold the BL, SB, NT and IV flags decoded in
            // ConvertQualityDescriptorToString, and any one of them makes the value bad: 0x81 is
            // bad, 0x01 is good. The low nibble, which carries the point value bits, is ignored.
            byte markupMask = 0xF0;
            if ((m_Buffer[offset] & markupMask) == 0x00)
            {
                return RuntimeValueAttributes.NowAndGood;
            }
            else
            {
                return RuntimeValueAttributes.NowAndBad;
            }
        }
        public string ConvertQualityDescriptorToString(int offset)
        {
            // Flags are appended in the order BL, IV, NT, SB, each padded with spaces, so 0x90
            // gives " BL  IV ". A byte with none of these four bits set gives "EMPTY".
            StringBuilder sb = new StringBuilder();
            if ((m_Buffer[offset] & 0x10) == 0x10)
            {
                sb.Append(" BL ");
            }
            if ((m_Buffer[offset] & 0x80) == 0x80)
            {
                sb.Append(" IV ");
            }
            if ((m_Buffer[offset] & 0x40) == 0x40)
            {
                sb.Append(" NT ");
            }
            if ((m_Buffer[offset] & 0x20) == 0x20)
            {
                sb.Append(" SB ");
            }
            if (sb.Length == 0)
            {
                sb.Append("EMPTY");
            }
            return sb.ToString();
        }
        #endregion


        /// <summary>
        /// Parses an unknown integer 
        /// </summary>
        public int ParseAddress(int offset, int length)
        {
            // Builds a little-endian value by walking from the last byte back to the first and
            // shifting left one byte at each step. Bytes 01 02 at offset 10 with length 2 give
            // 0x0201 = 513, and a length of 0 returns 0. No bounds check is made here, so callers
            // must keep offset and length inside the buffer.
            int commonAddress = 0;
            for (int i = offset + length - 1; i >= offset; i--)
            {
                commonAddress <<= 8;
                commonAddress |= m_Buffer[i];
            }
            return commonAddress;
        }

        private bool IsInBuffer(int offset, int length)
        {
            // Compares against Length minus length instead of adding offset and length, which
            // keeps the sum from overflowing. With the 400-byte buffer, offset 395 with length 5
            // fits, but offset 396 does not.
            return offset >= 0 && length >= 0 && offset <= m_Buffer.Length - length;
        }

        public bool ContainsSupportedMonitorASDUType()
        {
            return IsSupportedMonitorType(GetASDUType());
        }

        public bool ContainsSupportedCommandASDUType()
        {
            return IsSupportedCommandType(GetASDUType());
        }

        public int GetCommonAddress()
        {
            // The common address follows the cause field that starts at byte 8; with the default
            // lengths it is read from bytes 10 and 11.
            return ParseAddress(8 + 
            m_DriverParams.TransmissionCauseLength, 
            m_DriverParams.CommonAddressLength);
        }

        public int GetInformationObjectAddress(int informationObjectStartOffset)
        {
            // The address fills the first bytes of each object; its length comes from the driver
            // parameters, with a default of 3.
            return ParseAddress(informationObjectStartOffset,
                m_DriverParams.InformationObjectAddressLength);
        }

        public void ParseMonitorInformationObject(ASDU_Types ASDU_Type, CommunicationVariable variable, int startOffset)
        {
            // The value part always starts right after the object address. Each case first checks
            // that its bytes fit in the buffer and otherwise leaves the variable untouched; types
            // outside this switch are ignored too.
            int valueStart;
            switch (ASDU_Type)
            {
                case ASDU_Types.M_SP_NA_1:
                // The time-tagged single point shares this decoding: only the value/quality byte
                // is read and the time tag is not parsed.
                case ASDU_Types.M_SP_TB_1:
                    valueStart = startOffset + 
                        m_DriverParams.InformationObjectAddressLength;
                    if (!IsInBuffer(valueStart, 1))
                        break;
                    RuntimeValueAttributes attribs = ParseQualityDescriptor(valueStart);
                    bool value = (m_Buffer[valueStart] & 0x01) == 0x01;
                    variable.SetBoolValue(ValueSelection.ValueRaw, value, attribs, ValueTransformation.ConfiguredByUserScaling);
                    break;
                case ASDU_Types.M_DP_NA_1:
                    valueStart = startOffset +
                        m_DriverParams.InformationObjectAddressLength;
                    if (!IsInBuffer(valueStart, 1))
                        break;
                    attribs = ParseQualityDescriptor(valueStart);
                    // The two low bits give the double-point state, 0 to 3, which is passed on as
                    // an integer.
                    byte byteValue = (byte)(m_Buffer[valueStart] & 0x03);
                    variable.SetInt64Value(ValueSelection.ValueRaw, byteValue, attribs, ValueTransformation.ConfiguredByUserScaling);
                    break;
                case ASDU_Types.M_ME_NC_1:
                    byte[] temp = new byte[4];

                    //This must be take into account
                    valueStart = startOffset +
                        m_DriverParams.InformationObjectAddressLength;
                    // Five bytes are needed: a four-byte float sent lowest byte first, then the
                    // quality byte.
                    if (!IsInBuffer(valueStart, 5))
                        break;
                    
                    // Some puts the four bytes in correct order - the others don't:
                    double doubleValue = 0d;
                    // BitConverter uses the host's byte order, so the bytes are copied as they are
                    // on little-endian hosts and reversed otherwise. Either way the wire bytes are
                    // read as a little-endian single, which is then widened to double.
                    if (BitConverter.IsLittleEndian == true)
                    {
                        temp[0] = m_Buffer[valueStart];
                        temp[1] = m_Buffer[valueStart+1];
                        temp[2] = m_Buffer[valueStart + 2];
                        temp[3] = m_Buffer[valueStart + 3];
                    }
                    else
                    {
                        temp[0] = m_Buffer[valueStart + 3];
                        temp[1] = m_Buffer[valueStart + 2];
                        temp[2] = m_Buffer[valueStart + 1];
                        temp[3] = m_Buffer[valueStart];
                    }
                    doubleValue = BitConverter.ToSingle(temp, 0);

                    attribs = ParseQualityDescriptor(valueStart + 4);
                    variable.SetDoubleValue(ValueSelection.ValueRaw, doubleValue, attribs, ValueTransformation.ConfiguredByUserScaling);
                    break;
                default:
                    break;
            }
        }

        public override string ToString()
        {
            if (GetAPDUFormat() == APDU_Format.U)
            {
                return GetFormat_U_Description();
            }
            if (GetAPDUFormat() == APDU_Format.I)
            {
                StringBuilder objectDescriptions = new StringBuilder();
                int offset = GetStartOffsetOfInformationObjectArray();
                // Loops up to the object count (0-127) and advances by the per-type object length.
                // With default lengths an M_SP_NA_1 object takes 3 + 1 = 4 bytes, so objects start
                // at 12, 16 and 20. The loop stops at the first object that does not fit in the
                // buffer.
                for (int i = 0; i < GetInformationObjectCount(); i++)
                {
                    if (!IsInBuffer(offset, GetInformationObjectLength(GetASDUType())))
                        break;
                    objectDescriptions.AppendLine(string.Format("{0} IO. {1}",
                        i, GetInformationObjectDescription(offset)));
                    offset += GetInformationObjectLength(GetASDUType());
                }

                return GetFormat_I_Description() + "\r\n" + objectDescriptions.ToString();
            }
            if (GetAPDUFormat() == APDU_Format.S)
            {
                return GetFormat_S_Description();
            }
            return "Unknown frame format";
        }

        private string GetFormat_I_Description()
        {
           StringBuilder sb = new StringBuilder();
           sb.AppendFormat( "#(I) : ASDU_TYPE = ");
           // Supported types print their enum name. Any other value gets the unkw_ prefix, and the
           // enum formatting then prints a name if one is defined and the number otherwise.
           if (ContainsSupportedCommandASDUType() || ContainsSupportedMonitorASDUType())
           {
               sb.Append( GetASDUType().ToString());
           }
           else
           {
               sb.AppendFormat("unkw_{0}",GetASDUType());
           }
           sb.AppendFormat(" Count = {0}", GetInformationObjectCount());
           sb.AppendFormat(" Transmission cause = {0}", GetTransmissonCause().ToString());
           
           return sb.ToString();
        }

        private string GetFormat_U_Description()
        {
            StringBuilder sb = new StringBuilder();
         
           ParseFormatUControlField();

           sb.Append("Type = ");
           // Function and flag names are appended without separators, so a STARTDT activation
           // prints "Type = START_DT flag = act".
           FormatU u_type = ParseFormatUControlField();
           if ((u_type & FormatU.STARTDT) == FormatU.STARTDT)
           {
               sb.Append("START_DT");
           }
           if ((u_type & FormatU.STOPDT) == FormatU.STOPDT)
           {
               sb.Append("STOP_DT");
           }
           if ((u_type & FormatU.TESTFR) == FormatU.TESTFR)
           {
               sb.Append("TEST_FR");
           }
           sb.Append(" flag = ");
           if ((u_type & FormatU.act) == FormatU.act)
           {
               sb.Append( "act");
           }
           if ((u_type & FormatU.con) == FormatU.con)
           {
               sb.Append( "con");
           }
           return sb.ToString();
        }

        private string GetFormat_S_Description()
        {
            // An S frame carries only the receive sequence number, taken from bytes 4-5 and
            // shifted right by one; bytes 0A 00 give 5.
            return "S Format : S = " + GetNr();
        }

        public string GetInformationObjectDescription(int startOffset)
        {
            ASDU_Types type = GetASDUType();

            StringBuilder result = new StringBuilder();
            // Returns an empty string when the address itself does not fit. Otherwise the text
            // starts with "Addr = ", and the value part is added only if its bytes fit as well.
            if (!IsInBuffer(startOffset, m_DriverParams.InformationObjectAddressLength))
                return result.ToString();
            result.Append("Addr = " + GetInformationObjectAddress(startOffset));

            int valueStart = startOffset + m_DriverParams.InformationObjectAddressLength;

            // Create a description, that knows something about the 
            // what the ASDU describes

            switch (type)
            {
                case ASDU_Types.M_SP_NA_1:
                case ASDU_Types.M_SP_TB_1:
                    if (!IsInBuffer(valueStart, 1))
                        break;
                    result.Append(" q = " + ConvertQualityDescriptorToString(valueStart));
                    result.Append(" val = " + Convert.ToString((m_Buffer[valueStart] & 0x01) == 0x01));
                    break;
                case ASDU_Types.M_DP_NA_1:
                    if (!IsInBuffer(valueStart, 1))
                        break;
                    result.Append(" q = " + ConvertQualityDescriptorToString(valueStart));
                    result.Append(" val = " + Convert.ToString((byte)(m_Buffer[valueStart] & 0x03)));
                    break;
                case ASDU_Types.M_ME_NC_1:
                // The setpoint command shares the float decoding: four little-endian bytes, then
                // one more byte printed as a quality descriptor.
                case ASDU_Types.C_SE_NC_1:
                    byte[] temp = new byte[4];

                    //This must be take into account
                    valueStart = startOffset +
                        m_DriverParams.InformationObjectAddressLength;
                    if (!IsInBuffer(valueStart, 5))
                        break;

                    // Some puts the four bytes in correct order - the others don't:
                    double doubleValue = 0d;
                    if (BitConverter.IsLittleEndian == true)
                    {
                        temp[0] = m_Buffer[valueStart];
                        temp[1] = m_Buffer[valueStart + 1];
                        temp[2] = m_Buffer[valueStart + 2];
                        temp[3] = m_Buffer[valueStart + 3];
                    }
                    else
                    {
                        temp[0] = m_Buffer[valueStart + 3];
                        temp[1] = m_Buffer[valueStart + 2];
                        temp[2] = m_Buffer[valueStart + 1];
                        temp[3] = m_Buffer[valueStart];
                    }
                    doubleValue = BitConverter.ToSingle(temp, 0);

                    result.Append(" q = " + ConvertQualityDescriptorToString(valueStart + 4));
                    result.Append(" val = " + doubleValue);
                    break;
                case ASDU_Types.C_DC_NA_1:
                    if (!IsInBuffer(valueStart, 1))
                        break;
                    // Only the two low bits of the command byte are printed; no quality is shown
                    // for this type.
                    result.Append(" val = " + Convert.ToString((byte)(m_Buffer[valueStart] & 0x03)));
                    break;
                default:
                    break;
            }
            return result.ToString();
        }
    }
}
