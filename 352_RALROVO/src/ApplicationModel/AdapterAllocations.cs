/*
 * Stores 32 boolean flags as the bits of one int. The instance members work on the private field,
 * and the static Get and Set apply the same bit layout to an int the caller holds.
 */
using System;

namespace RALROVO.ApplicationModel
{
    public class AdapterAllocations : IAdapterAllocations
    {
        private const int MaxLength = 32;

        private int m_Value;

        public int Length => MaxLength;

        private static void ThrowInvalidIndex() => throw new ArgumentOutOfRangeException("index");

        public void Set(int index, bool value) => Set(ref m_Value, index, value);

        public bool Get(int index) => Get(m_Value, index);

        public static bool Get(int value, int index)
        {
            if (index < 0 || index >= MaxLength)
                ThrowInvalidIndex();

            return ((value & (1 << index)) != 0);
        }

        public static void Set(ref int valueHolder, int index, bool value)
        {
            if (index < 0 || index >= MaxLength)
                ThrowInvalidIndex();

            // Example: Set(ref v, 3, true) on v = 0 gives 8, and Get(8, 3) then returns true.
            if (value)
                valueHolder |= (1 << index);
            else
                valueHolder &= ~(1 << index);
        }
    }
}
