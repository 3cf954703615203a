/*
 * Holds one byte of a 64-bit mask as eight three-state bits (true, false or null) that a view
 * binds to through Bit0 to Bit7. GetMask folds the bits in one state into a byte. SetMasks unfolds
 * an and-mask and nop-mask byte pair back into bits. ChangeBitsValue swaps one state for another.
 * Both raise a change notice per bit they write.
 */
namespace RALROVO.SharkPLC.IDE.Controls
{
    public class ByteView : ApplicationModel.ViewModelBase
    {
        private readonly bool?[] m_Bits = new bool?[8];

        private int m_ByteIndex;

        /// <summary>
        /// These are bit positions in the full mask; for example, byte index 2 spans bits 16 to 23.
        /// </summary>
        public int MinBitIndex => m_ByteIndex * 8;
        public int MaxBitIndex => m_ByteIndex * 8 + 7;

        public bool? Bit0 { get => m_Bits[0]; set => DoPropertyChange(ref m_Bits[0], nameof(Bit0), value); }
        public bool? Bit1 { get => m_Bits[1]; set => DoPropertyChange(ref m_Bits[1], nameof(Bit1), value); }
        public bool? Bit2 { get => m_Bits[2]; set => DoPropertyChange(ref m_Bits[2], nameof(Bit2), value); }
        public bool? Bit3 { get => m_Bits[3]; set => DoPropertyChange(ref m_Bits[3], nameof(Bit3), value); }
        public bool? Bit4 { get => m_Bits[4]; set => DoPropertyChange(ref m_Bits[4], nameof(Bit4), value); }
        public bool? Bit5 { get => m_Bits[5]; set => DoPropertyChange(ref m_Bits[5], nameof(Bit5), value); }
        public bool? Bit6 { get => m_Bits[6]; set => DoPropertyChange(ref m_Bits[6], nameof(Bit6), value); }
        public bool? Bit7 { get => m_Bits[7]; set => DoPropertyChange(ref m_Bits[7], nameof(Bit7), value); }

        public ByteView(int byteIndex)
        {
            m_ByteIndex = byteIndex;

            for (int i = 0; i < 8; ++i)
                m_Bits[i] = false;
        }

        public byte GetMask(bool? value)
        {
            byte mask = 0;

            for (int i = 0; i < 8; ++i)
            {
                // Bit i of the result is set when bit i equals the given state, null included.
                // With bits 0 to 2 being true, null, false and the rest false, GetMask(null) gives
                // 2.
                mask |= (byte)(m_Bits[i] == value ? 1 << i : 0);
            }

            return mask;
        }

        public void SetMasks(byte andMask, byte nopMask)
        {
            for (int i = 0; i < 8; ++i)
            {
                byte oneBit = (byte)(1 << i);
                // A set andMask bit wins and gives true, else a set nopMask bit gives null, else
                // false. So andMask 0x01 with nopMask 0x03 gives bit0 true and bit1 null.
                m_Bits[i] = (andMask & oneBit) == oneBit ? true : ((nopMask & oneBit) == oneBit ? (bool?)null : false);
                RaisePropertyChanged("Bit" + i);
            }
        }

        public void ChangeBitsValue(bool? from, bool? to)
        {
            for (int i = 0; i < 8; ++i)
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
