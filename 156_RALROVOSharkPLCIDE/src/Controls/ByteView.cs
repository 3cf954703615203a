/*
 * Models one byte of a 64-bit mask as eight tri-state bits (true, null or false) that a view can
 * bind to. The owning control creates eight of these. It loads bits through SetMasks, reads them
 * back with GetMask and rewrites whole states with ChangeBitsValue. Each path raises a change
 * notice under the bit's property name, which the owner listens for.
 */
using System.Linq;
using System.Windows;
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Controls
{
    public class ByteView : ViewModelBase
    {
        /// <summary>
        /// Position of this byte in the 64-bit value, where byte 0 holds the least significant
        /// bits.
        /// </summary>
        private int m_ByteIndex;
        private bool?[] m_Bits = new bool?[8];

        /// <summary>
        /// Absolute bit numbers covered by this byte: byte 2, for example, spans bits 16 to 23.
        /// </summary>
        public int MinBitIndex { get { return m_ByteIndex * 8; } }
        public int MaxBitIndex { get { return m_ByteIndex * 8 + 7; } }
        public bool? Bit0 { get { return m_Bits[0]; } set { DoPropertyChange(ref m_Bits[0], "Bit0", value); } }
        public bool? Bit1 { get { return m_Bits[1]; } set { DoPropertyChange(ref m_Bits[1], "Bit1", value); } }
        public bool? Bit2 { get { return m_Bits[2]; } set { DoPropertyChange(ref m_Bits[2], "Bit2", value); } }
        public bool? Bit3 { get { return m_Bits[3]; } set { DoPropertyChange(ref m_Bits[3], "Bit3", value); } }
        public bool? Bit4 { get { return m_Bits[4]; } set { DoPropertyChange(ref m_Bits[4], "Bit4", value); } }
        public bool? Bit5 { get { return m_Bits[5]; } set { DoPropertyChange(ref m_Bits[5], "Bit5", value); } }
        public bool? Bit6 { get { return m_Bits[6]; } set { DoPropertyChange(ref m_Bits[6], "Bit6", value); } }
        public bool? Bit7 { get { return m_Bits[7]; } set { DoPropertyChange(ref m_Bits[7], "Bit7", value); } }

        public ByteView(int byteIndex)
        {
            m_ByteIndex = byteIndex;
            for (int i = 0; i < 8; i++)
            {
                m_Bits[i] = false;
            }
        }

        /// <summary>
        /// Sets bit i of the result wherever stored bit i equals value, so states [true, null, then
        /// six false] give 0x01 for true and 0x02 for null.
        /// </summary>
        public byte GetMask(bool? value)
        {
            byte mask = 0;

            for (int i = 0; i < 8; i++)
            {
                mask |= (m_Bits[i] == value) ? (byte)(1 << i) : (byte)0;
            }

            return mask;
        }

        public void SetMasks(byte andMask, byte nopMask)
        {
            for (int i = 0; i < 8; i++)
            {
                byte check = (byte)(1 << i);

                // A bit set in andMask wins over nopMask. With andMask 0x01 and nopMask 0x03, bit
                // 0 becomes true, bit 1 becomes null and the rest become false.
                m_Bits[i] = (andMask & check) == check ? true : ((nopMask & check) == check ? new bool?() : false);

                RaisePropertyChanged("Bit" + i);
            }
        }

        public void ChangeBitsValue(bool? from, bool? to)
        {
            for (int i = 0; i < 8; i++)
            {
                if (m_Bits[i] == from)
                {
                    m_Bits[i] = to;

                    RaisePropertyChanged("Bit" + i);
                }
            }
        }
    }
}
