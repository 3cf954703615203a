using System;
using System.Text;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol
{
    /// <summary>
    /// Every method writes into the single m_Buffer inherited from TelegramBase, so the builder
    /// holds one frame at a time, and each new build overwrites the last.
    /// </summary>
    public class TelegramBuilder : TelegramBase
    {
        public TelegramBuilder(TelecontrolSharedDriverParameters driverParams)
            : base(driverParams)
        { }
        public void BuildFormatIControlField(int Nr, int Ns)
        {
            Array.Clear(m_Buffer, 2, 4);
            m_Buffer[2] = (byte)((Ns & 0x007F) << 1);
            m_Buffer[3] = (byte)((Ns & 0x7F80) >> 7);
            m_Buffer[4] = (byte)((Nr & 0x007F) << 1);
            m_Buffer[5] = (byte)((Nr & 0x7F80) >> 7);
        }
        public void BuildFormatS_APDU(int Nr)
        {
            Array.Clear(m_Buffer, 2, 6);
            m_Buffer[2] = 1;
            m_Buffer[4] = (byte)((Nr << 1) & 0xFE);
            m_Buffer[5] = (byte)(Nr >> 7);
            Build_APDU_Header(4);
        }
        /// <summary>
        /// Starts from 0x03, the U marker, and adds the act or con bit of each function flag
        /// present; e.g. STARTDT|act gives 0x07 and TESTFR|con gives 0x83. If act or con is set
        /// without a function, or only EMPTY is set, byte 2 stays 0x03.
        /// </summary>
        public void BuildFormatU_APDU(FormatU u_flags)
        {
            Array.Clear(m_Buffer, 2, 4);
            m_Buffer[2] = 0x03;
            if ((u_flags & FormatU.TESTFR) == FormatU.TESTFR)
            {
                if ((u_flags & FormatU.con) == FormatU.con)
                    m_Buffer[2] |= 0x80;
                if ((u_flags & FormatU.act) == FormatU.act)
                    m_Buffer[2] |= 0x40;
            }
            if ((u_flags & FormatU.STOPDT) == FormatU.STOPDT)
            {
                if ((u_flags & FormatU.con) == FormatU.con)
                    m_Buffer[2] |= 0x20;
                if ((u_flags & FormatU.act) == FormatU.act)
                    m_Buffer[2] |= 0x10;
            }
            if ((u_flags & FormatU.STARTDT) == FormatU.STARTDT)
            {
                if ((u_flags & FormatU.con) == FormatU.con)
                    m_Buffer[2] |= 0x08;
                if ((u_flags & FormatU.act) == FormatU.act)
                    m_Buffer[2] |= 0x04;
            }
            Build_APDU_Header(4);
        }
        void Build_APDU_Header(byte frameLength)
        {
            m_Buffer[0] = 0x68;
            m_Buffer[1] = frameLength;
        }

        /// <summary>
        /// Clears bytes 2 to 6, which wipes any control field already written. ASDU_length must be
        /// the whole frame size minus 2, and it is cut to one byte. itemCount goes into byte 7 as
        /// given.
        /// </summary>
        public void Build_ASDU_Header(ASDU_Types currentType, byte transmissionCause, int ASDU_length, byte itemCount, int commonAddress)
        {
            Array.Clear(m_Buffer, 2, 5);
            m_Buffer[6] = (byte)currentType;
            m_Buffer[7] = itemCount;
            m_Buffer[8] = transmissionCause;
            int offset = 9;
            // With a cause field longer than one byte, the byte after the cause carries the
            // originator address, and the common address moves one byte along.
            if (m_DriverParams.TransmissionCauseLength > 1)
            {
                m_Buffer[offset++] = (byte)m_DriverParams.OriginatorAddress;
            }
            FillBufferWithParam(commonAddress, offset, m_DriverParams.CommonAddressLength);
            offset += m_DriverParams.CommonAddressLength;
            Build_APDU_Header((byte)ASDU_length);
        }

        public void Copy_APDU_FromBuffer(byte[] buffer)
        {
            // buffer[1] is the received length, so the full frame is buffer[1] + 2 bytes. It is
            // copied only if it fits strictly inside m_Buffer; otherwise the leading bytes are
            // cleared instead.
            if (buffer[1] + 2 < m_Buffer.Length)
            {
                Array.Copy(buffer, this.m_Buffer, buffer[1] + 2);
            }
            else
                Array.Clear(m_Buffer, 0, buffer[1]);
        }

        /// <summary>
        /// Writes the lowest length bytes of paramValue low byte first; e.g. 0x1234 over two bytes
        /// gives 0x34, 0x12. Any byte past the fourth comes out 0, because the mask has shifted out
        /// of the int.
        /// </summary>
        void FillBufferWithParam(int paramValue, int offset, int length)
        {
            int mask = 0xFF;
            int shift = 00;
            for (int i = offset; i < offset + length; i++)
            {
                m_Buffer[i] = (byte)((paramValue & mask) >> shift);
                shift += 8;
                mask <<= 8;
            }
        }
        /// <summary>
        /// Overwrites only byte 8, the first cause byte. The originator, addresses and objects stay
        /// as they were, so a frame already in the buffer can be sent again with a different cause.
        /// </summary>
        public void SetTransmissionCause(ASDU_Transmission_Causes transmissionCause)
        {
            m_Buffer[8] = (byte)transmissionCause;
        }
        /// <summary>
        /// Builds the command types IsSupportedCommandType lets through: interrogation (the value is
        /// the group), double, bitstring and float setpoint. Any other type leaves the item count at
        /// 0 and the offset at 0.
        /// </summary>
        public void BuildCommandAPDU(ASDU_Types asduType, object valueToWrite, ASDU_Transmission_Causes transmissionCause, int informationObjectAddress)
        {
            // The information objects are written first, starting at the offset reported by the
            // base class. The header in front of them is filled in afterwards, once the end offset
            // is known.
            int informationObjectOffset = GetStartOffsetOfInformationObjectArray();
            int newInformationObjectOffset = 0;
            byte itemCount = 0;
            switch (asduType)
            {
                case ASDU_Types.C_IC_NA_1:
                    int groupNumber = 0;
                    // A value that cannot be converted is caught and left at 0, so the command
                    // still goes out, here as group 0, which gives qualifier 20. The other cases
                    // fall back to 0 in the same way.
                    try
                    {
                        groupNumber = Convert.ToInt32(valueToWrite);
                    }
                    catch { }
                    newInformationObjectOffset = Build_C_IC_NA_1(informationObjectOffset, informationObjectAddress, groupNumber);
                    itemCount = 1;
                    break;
                case ASDU_Types.C_DC_NA_1:
                    long valueInt64 = 0;
                    try
                    {
                        valueInt64 = Convert.ToInt64(valueToWrite);
                    }
                    catch { }
                    newInformationObjectOffset = Build_C_DC_NA_1(informationObjectOffset, informationObjectAddress, valueInt64);
                    itemCount = 1;
                    break;
                case ASDU_Types.C_BO_NA_1:
                    long valueInt32 = 0;
                    try
                    {
                        valueInt32 = Convert.ToInt64(valueToWrite);
                    }
                    catch { }
                    newInformationObjectOffset = Build_C_BO_NA_1(informationObjectOffset, informationObjectAddress, valueInt32);
                    itemCount = 1;
                 break;
                case ASDU_Types.C_SE_NC_1:
                    float valueFloat = 0.0f;
                    try
                    {
                        valueFloat = (float)Convert.ToDouble(valueToWrite);
                    }
                    catch { }
                    newInformationObjectOffset = Build_C_SE_NC_1(informationObjectOffset, informationObjectAddress, valueFloat);
                    itemCount = 1;
                    break;
            }
            // The length is the end offset minus the two leading bytes; e.g. objects ending at
            // offset 16 give a length byte of 14.
            this.Build_ASDU_Header(asduType, (byte)transmissionCause, newInformationObjectOffset - 2, itemCount, m_DriverParams.CommonAddress);
        }

        /// <summary>
        /// Reads the variable's transformed runtime value and the quality derived from its
        /// attributes, then writes one object at asduOffset. Despite the local name, it returns the
        /// builder's end offset, not a byte count; a type that is not listed returns 0.
        /// </summary>
        public int BuildMonitorInformationObject(ASDU_Types asduType, CommunicationVariable destVariable, int informationObjectAddress, int asduOffset)
        {
            int numofBytesInformationObject = 0;
            RuntimeValueAttributes attributes;
            switch (asduType)
            {
                case ASDU_Types.M_SP_NA_1:
                    bool valueToSend = destVariable.GetBool(ValueSelection.Runtime, out attributes, ValueTransformation.Transform);
                    byte quality = GetQuality(attributes, destVariable.CommunicationBlock);
                    numofBytesInformationObject = Build_M_SP_NA_1(asduOffset, informationObjectAddress, quality, valueToSend);
                    break;
                case ASDU_Types.M_SP_TB_1:
                    valueToSend = destVariable.GetBool(ValueSelection.Runtime, out attributes, ValueTransformation.Transform);
                    quality = GetQuality(attributes, destVariable.CommunicationBlock);
                    numofBytesInformationObject = Build_M_SP_TB_1(asduOffset, informationObjectAddress, quality, valueToSend, attributes.Time);
                    break;
                case ASDU_Types.M_DP_NA_1:
                    // Only the low byte of the value is kept. It must lie between 0 and 3, because
                    // Build_M_DP_NA_1 ORs it unmasked into the quality byte.
                    byte DPValueToSend = (byte)(destVariable.GetInt64(ValueSelection.Runtime, out attributes, ValueTransformation.Transform));
                    quality = TelegramBase.GetQuality(attributes, destVariable.CommunicationBlock);
                    numofBytesInformationObject = Build_M_DP_NA_1(asduOffset, informationObjectAddress, quality, DPValueToSend);
                    break;
                case ASDU_Types.M_ME_NC_1:
                    float floatValueToSend = (float)(destVariable.GetDouble(ValueSelection.Runtime, out attributes, ValueTransformation.Transform));
                    quality = GetQuality(attributes, destVariable.CommunicationBlock);
                    numofBytesInformationObject = Build_M_ME_NC_1(asduOffset, informationObjectAddress, quality, floatValueToSend);
                    break;
            }
            return numofBytesInformationObject;
        }
        public void Build_C_IC_Selection(ASDU_Transmission_Causes transmissionCause, int groupNumber, int commonAddress)
        {
            // Clears the whole buffer, so the control field is left at 0 until
            // BuildFormatIControlField fills it.
            Array.Clear(m_Buffer, 0, m_Buffer.Length);
            int informationObjectOffset = 6;
            m_Buffer[informationObjectOffset++] = (byte)ASDU_Types.C_IC_NA_1;
            m_Buffer[informationObjectOffset++] = 1;
            // The cause is spread over the full cause width, so any second byte, the originator,
            // comes out 0 here.
            FillBufferWithParam((byte)transmissionCause, informationObjectOffset, m_DriverParams.TransmissionCauseLength);
            informationObjectOffset += m_DriverParams.TransmissionCauseLength;
            FillBufferWithParam(commonAddress, informationObjectOffset, m_DriverParams.CommonAddressLength);
            informationObjectOffset += m_DriverParams.CommonAddressLength;
            FillBufferWithParam(0, informationObjectOffset, m_DriverParams.InformationObjectAddressLength);
            informationObjectOffset += m_DriverParams.InformationObjectAddressLength;
            // The qualifier is 20 plus the group; e.g. group 0 gives 20. With cause, common
            // address and object address widths of 2, 2 and 3, it lands at offset 15.
            m_Buffer[informationObjectOffset] = (byte)((int)ASDU_Transmission_Causes.ACQUISITION_GROUP_0 + groupNumber);
            // The qualifier at offset n is the last byte, so n + 1 bytes minus the two leading
            // ones gives a length of n - 1, e.g. 14 for offset 15.
            Build_APDU_Header((byte)(informationObjectOffset - 1));
        }

        public int Build_C_BO_NA_1(int offset, int address, long value)
        {
            FillBufferWithParam(address, offset, m_DriverParams.InformationObjectAddressLength);
            offset += m_DriverParams.InformationObjectAddressLength;
            // The low 32 bits of value are written low byte first as the bitstring. No qualifier
            // byte follows, so the object ends 4 bytes after its address.
            m_Buffer[offset] = (byte)(value & 0x00000000000000FF);
            m_Buffer[offset + 1] = (byte)((value >> 8) & 0x00000000000000FF);
            m_Buffer[offset + 2] = (byte)((value >> 16) & 0x000000000000FF);
            m_Buffer[offset + 3] = (byte)((value >> 24) & 0x00000000000FF);
            return offset + 4;
        }

        public int Build_C_SE_NC_1(int offset, int address, float value)
        {
            FillBufferWithParam(address, offset, m_DriverParams.InformationObjectAddressLength);
            offset += m_DriverParams.InformationObjectAddressLength;
            byte[] valueBuffer = BitConverter.GetBytes(value);
            // The float goes out low byte first whatever the host order, so bytes are reversed on
            // big-endian machines.
            if (BitConverter.IsLittleEndian)
            {
                m_Buffer[offset] = valueBuffer[0];
                m_Buffer[offset + 1] = valueBuffer[1];
                m_Buffer[offset + 2] = valueBuffer[2];
                m_Buffer[offset + 3] = valueBuffer[3];
            }
            else
            {
                m_Buffer[offset] = valueBuffer[3];
                m_Buffer[offset + 1] = valueBuffer[2];
                m_Buffer[offset + 2] = valueBuffer[1];
                m_Buffer[offset + 3] = valueBuffer[0];
            }
            // A qualifier byte of 0 follows the value, which makes the element 5 bytes long.
            m_Buffer[offset + 4] = 0;
            return offset + 5;
        }

        public int Build_C_IC_NA_1(int offset, int address, int groupNumber)
        {
            FillBufferWithParam(address, offset, m_DriverParams.InformationObjectAddressLength);
            offset += m_DriverParams.InformationObjectAddressLength;
            // The qualifier of interrogation is 20 plus the group number, as in Build_C_IC_Selection.
            m_Buffer[offset++] = (byte)((int)ASDU_Transmission_Causes.ACQUISITION_GROUP_0 + groupNumber);
            return offset;
        }

        public int Build_C_DC_NA_1(int offset, int address, long value)
        {
            FillBufferWithParam(address, offset, m_DriverParams.InformationObjectAddressLength);
            offset += m_DriverParams.InformationObjectAddressLength;
            // Only the low two bits, the command state, are kept, and the other bits of the byte
            // are 0; e.g. 2 gives 0x02 and 5 gives 0x01.
            m_Buffer[offset++] = (byte)(value & 0x03);
            return offset;
        }
        
        public int Build_M_SP_NA_1(int offset, int address, byte quality, bool value)
        {
            FillBufferWithParam(address, offset, m_DriverParams.InformationObjectAddressLength);
            offset += m_DriverParams.InformationObjectAddressLength;
            // The value sits in bit 0 of the quality byte; e.g. quality 0x80 with true gives 0x81,
            // and with false gives 0x80.
            m_Buffer[offset++] = value ? (byte)(quality | 0x01): (byte)(quality & 0xFE);
            return offset;
        }

        public int Build_M_SP_TB_1(int offset, int address, byte quality, bool value, DateTime time)
        {
            offset = Build_M_SP_NA_1(offset, address, quality, value);
            // The seven-byte time tag of the value: milliseconds within the minute little-endian,
            // then minute, hour, day of month, month and the year within the century.
            int milliseconds = time.Second * 1000 + time.Millisecond;
            // The fields are taken from the DateTime as given, with no time-zone conversion. E.g.
            // 12 s 345 ms gives 12345 = 0x3039, written as 0x39 then 0x30.
            m_Buffer[offset++] = (byte)(milliseconds & 0xFF);
            m_Buffer[offset++] = (byte)(milliseconds >> 8);
            m_Buffer[offset++] = (byte)time.Minute;
            m_Buffer[offset++] = (byte)time.Hour;
            m_Buffer[offset++] = (byte)time.Day;
            m_Buffer[offset++] = (byte)time.Month;
            m_Buffer[offset++] = (byte)(time.Year % 100);
            return offset;
        }

        public int Build_M_DP_NA_1(int offset, int address, byte quality, byte value)
        {
            FillBufferWithParam(address, offset, m_DriverParams.InformationObjectAddressLength);
            offset += m_DriverParams.InformationObjectAddressLength;
            // The two-bit state shares one byte with the quality flags in the upper bits; e.g.
            // value 2 with quality 0x80 gives 0x82.
            m_Buffer[offset++] = (byte)(value | quality); 
            return offset;
        }

        public int Build_M_ME_NC_1(int offset, int address, byte quality, float value)
        {
            FillBufferWithParam(address, offset, m_DriverParams.InformationObjectAddressLength);
            offset += m_DriverParams.InformationObjectAddressLength;
            byte[] valueBuffer = BitConverter.GetBytes(value);
            // The float is written low byte first, as in Build_C_SE_NC_1.
            if (BitConverter.IsLittleEndian)
            {
                m_Buffer[offset] = valueBuffer[0];
                m_Buffer[offset + 1] = valueBuffer[1];
                m_Buffer[offset + 2] = valueBuffer[2];
                m_Buffer[offset + 3] = valueBuffer[3];
            }
            else
            {
                m_Buffer[offset] = valueBuffer[3];
                m_Buffer[offset + 1] = valueBuffer[2];
                m_Buffer[offset + 2] = valueBuffer[1];
                m_Buffer[offset + 3] = valueBuffer[0];
            }
            offset += 4;
            // Unlike the single-point types, the quality is a separate byte after the float, so
            // the element is 5 bytes.
            m_Buffer[offset++] = quality;
            return offset;
        }
    }
}
