/*
 * Provides the static table that maps each Daikin variable kind to its place in a frame, plus the
 * byte-level helpers that read and write those values. Numbers are kept little-endian whatever the
 * host byte order. Strings are cut at the first NUL character. A status block of 16 bytes is
 * unpacked into 128 flags.
 */
using System;
using System.Text;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Daikin
{
    public class DaikinHelpers
    {
        /// <summary>
        /// Each entry gives: kind, read offset, write offset, write mask, value type, byte length,
        /// frame type and label. Each writable entry has its own mask bit, from 1 to 128. Entries
        /// with write offset and mask 0 are labelled read-only. The last four entries are located
        /// in the ACProperty frame rather than the ACStatus frame.
        /// </summary>
        public static DaikinVariableDefinition[] DaikinVariablesDef = new DaikinVariableDefinition[]
            {
                new DaikinVariableDefinition(DaikinVariableKind.Status, 4, 0, 0, DaikinVariableType.Int16, 2, DaikinFrameType.ACStatus, "Status R (int)"),
                new DaikinVariableDefinition(DaikinVariableKind.MalfunctionCode, 6, 0, 0, DaikinVariableType.String, 2, DaikinFrameType.ACStatus, "Malfunction Code (string) R"),
                new DaikinVariableDefinition(DaikinVariableKind.OnOff, 8, 8, 1, DaikinVariableType.Int16, 2, DaikinFrameType.ACStatus, "On/Off control R/W (int)"),
                new DaikinVariableDefinition(DaikinVariableKind.OperationMode, 10, 10, 2, DaikinVariableType.Int16, 2, DaikinFrameType.ACStatus, "Operation mode R/W (int)"),
                new DaikinVariableDefinition(DaikinVariableKind.VentilationMode, 12, 12, 4, DaikinVariableType.Int16, 2, DaikinFrameType.ACStatus, "Ventilation mode R/W (int)"),
                new DaikinVariableDefinition(DaikinVariableKind.VentilationAmount, 14, 14, 8, DaikinVariableType.Int16, 2, DaikinFrameType.ACStatus, "Ventilation amount R/W (int)"),
                new DaikinVariableDefinition(DaikinVariableKind.EnableDisableTemp, 16, 0, 0, DaikinVariableType.Int32, 4, DaikinFrameType.ACStatus, "Enable/Disable Temperature R (int)"),
                new DaikinVariableDefinition(DaikinVariableKind.RoomTemp, 20, 0, 0, DaikinVariableType.Float, 4, DaikinFrameType.ACStatus, "Room Temperature R (double)"),
                new DaikinVariableDefinition(DaikinVariableKind.SetTemp, 24, 16, 16, DaikinVariableType.Float, 4, DaikinFrameType.ACStatus, "Temperature Setpoint R/W (double)"),
                new DaikinVariableDefinition(DaikinVariableKind.FanSpeed, 28, 20, 32, DaikinVariableType.Byte, 1, DaikinFrameType.ACStatus, "Fan Speed R/W (double)"),
                new DaikinVariableDefinition(DaikinVariableKind.FanDirection, 29, 21, 64, DaikinVariableType.Byte, 1, DaikinFrameType.ACStatus, "Fan Direction R/W (int)"),
                new DaikinVariableDefinition(DaikinVariableKind.FilterSign, 30, 22, 128, DaikinVariableType.Byte, 1, DaikinFrameType.ACStatus, "Filter R(status)/W(reset) (int)"),
                new DaikinVariableDefinition(DaikinVariableKind.ShortName, 0, 0, 0, DaikinVariableType.USC2String, 16, DaikinFrameType.ACProperty, "Short Name R (string)"),
                new DaikinVariableDefinition(DaikinVariableKind.LongName, 16, 0, 0, DaikinVariableType.USC2String, 64, DaikinFrameType.ACProperty, "Long Name R (string)"),
                new DaikinVariableDefinition(DaikinVariableKind.Type, 80, 0, 0, DaikinVariableType.Int16, 2, DaikinFrameType.ACProperty, "Type R (int)"),
                new DaikinVariableDefinition(DaikinVariableKind.InnerType, 82, 0, 0, DaikinVariableType.Int16, 2, DaikinFrameType.ACProperty, "Inner Type (int)")
            };

        /// <summary>
        /// Writes the least significant byte first. For example, 0x12345678 becomes the bytes 78 56
        /// 34 12. The byte cast drops any sign-extended bits from the top shift.
        /// </summary>
        public static void SetInt32LE(int offset, byte[] buffer, int value)
        {
            if (offset + 4 > buffer.Length)
            {
                throw new ArgumentException("Buffer too short.");
            }
            buffer[offset + 0] = (byte)((value & (0xff << (0 * 8))) >> (8 * 0));
            buffer[offset + 1] = (byte)((value & (0xff << (1 * 8))) >> (8 * 1));
            buffer[offset + 2] = (byte)((value & (0xff << (2 * 8))) >> (8 * 2));
            buffer[offset + 3] = (byte)((value & (0xff << (3 * 8))) >> (8 * 3));
        }

        /// <summary>
        /// Reverses SetInt32LE: bytes 78 56 34 12 give 0x12345678. A high byte of 0x80 or more
        /// makes the result negative.
        /// </summary>
        public static int GetInt32LE(int offset, byte[] buffer)
        {
            if (offset + 4 > buffer.Length)
            {
                throw new ArgumentException("Buffer too short.");
            }
            int ret = 0;
            ret = buffer[offset + 0];
            ret |= buffer[offset + 1] << 8;
            ret |= buffer[offset + 2] << 16;
            ret |= buffer[offset + 3] << 24;
            return ret;
        }

        /// <summary>
        /// The high byte comes from offset+1. For example, bytes FE FF give 0xFFFE, which the short
        /// cast turns into -2.
        /// </summary>
        public static short GetInt16LE(int offset, byte[] buffer)
        {
            if (offset + 2 > buffer.Length)
            {
                throw new ArgumentException("Buffer too short.");
            }
            int ret = 0;
            ret = (ushort)(buffer[offset + 1] << 8);
            ret |= buffer[offset];
            return (short)ret;
        }

        public static void SetInt16LE(int offset, byte[] buffer, short value)
        {
            if (offset + 2 > buffer.Length)
            {
                throw new ArgumentException("Buffer too short.");
            }

            // For -2, the masks give 0xFE for the low byte and 0xFF for the high byte.
            buffer[offset + 0] = (byte)((value & 0x00ff));
            buffer[offset + 1] = (byte)((value & 0xff00) >> 8);
        }

        /// <summary>
        /// Copies the four bytes and reverses them on big-endian hosts, so the buffer is always
        /// read as a little-endian IEEE single.
        /// </summary>
        public static float GetFloat(int offset, byte[] buffer)
        {
            if (offset + 4 > buffer.Length)
            {
                throw new ArgumentException("Buffer too short.");
            }

            byte[] tmp = new byte[4];
            Array.Copy(buffer, offset, tmp, 0, 4);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(tmp);
            }
            return BitConverter.ToSingle(tmp, 0);
        }

        /// <summary>
        /// Mirrors GetFloat. It always writes exactly four bytes at the offset.
        /// </summary>
        public static void SetFloat(int offset, byte[] buffer, float value)
        {
            if (offset + 4 > buffer.Length)
            {
                throw new ArgumentException("Buffer too short.");
            }

            byte[] tmp = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(tmp);
            }
            Array.Copy(tmp, 0, buffer, offset, tmp.Length);
        }

        /// <summary>
        /// Fixed-length fields are NUL-padded, so the text is cut at the first NUL. If there is no
        /// NUL, all of the given length is returned.
        /// </summary>
        public static string GetASCIIString(byte[] buffer, int offset, int length)
        {
            if (offset + length > buffer.Length)
            {
                throw new ArgumentException("Buffer too short.");
            }
            string ret = Encoding.ASCII.GetString(buffer, offset, length);
            int pos = ret.IndexOf('\0');
            if (pos != -1)
            {
                ret = ret.Substring(0, pos);
            }
            return ret;
        }

        /// <summary>
        /// The length is in bytes, so 16 bytes give at most 8 characters.
        /// </summary>
        public static string GetUSC2String(byte[] buffer, int offset, int length)
        {
            if (offset + length > buffer.Length)
            {
                throw new ArgumentException("Buffer too short.");
            }

            string ret = string.Empty;
            // The UCS-2 encoding is looked up under a different name on Unix than on other
            // platforms.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                ret = Encoding.GetEncoding("iso_10646_ucs2").GetString(buffer, offset, length);
            }
            else
            {
                ret = Encoding.GetEncoding("ISO-10646-UCS-2").GetString(buffer, offset, length);
            }
            int pos = ret.IndexOf('\0');
            if (pos != -1)
            {
                ret = ret.Substring(0, pos);
            }
            return ret;
        }

        /// <summary>
        /// Linear search that returns the first entry with the matching kind. It throws
        /// ArgumentException for any kind missing from the table.
        /// </summary>
        public static DaikinVariableDefinition GetDaikinDefinition(DaikinVariableKind variableType)
        {
            foreach (DaikinVariableDefinition function in DaikinVariablesDef)
            {
                if (function.DaikinVariableKind == variableType)
                {
                    return function;
                }
            }
            throw new ArgumentException("VariableType : " + variableType.ToString() + " is not supported.");
        }

        /// <summary>
        /// Needs responseBuffer to have at least offset+16 bytes, or the indexer throws. Bit j of
        /// the i-th byte sets flag i*8+j, least significant bit first. For example, 0x05 in the
        /// third byte sets flags 16 and 18.
        /// </summary>
        public static bool[] GetGlobalStatus(byte[] responseBuffer, int offset)
        {
            bool[] status = new bool[128];
            for (int i = offset; i < offset + 16; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    if ((responseBuffer[i] & (1 << j)) == (1 << j))
                    {
                        status[(i - offset) * 8 + j] = true;
                    }
                }
            }
            return status;
        }
    }
}
