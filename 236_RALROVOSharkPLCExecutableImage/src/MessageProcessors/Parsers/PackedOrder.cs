/*
 * Packs up to eight byte positions into a uint, one nibble per output byte with the lowest nibble
 * for byte 0; a nibble of 8 or more marks an empty slot.
 */
namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers
{
    public static class PackedOrder
    {
        public static byte GetByteCount(uint packedOrder)
        {
            var i = 8;
            // Counts down from the top nibble while its bit 3 is set: 0xFFFF3210 stops at nibble 3
            // and gives 4.
            for (; i > 0 && (packedOrder & 8u << ((i - 1) * 4)) > 0; i--);
            return (byte) i;
        }
        public static void Unpack(uint packedOrder, out byte b0, out byte b1, out byte b2, out byte b3, out byte b4, out byte b5, out byte b6, out byte b7)
        {
            b0 = (byte)((packedOrder & (0xF))>> 0);
            b1 = (byte)((packedOrder & (0xF << 4)) >> 4);
            b2 = (byte)((packedOrder & (0xF << 8)) >> 8);
            b3 = (byte)((packedOrder & (0xF << 12)) >> 12);
            b4 = (byte)((packedOrder & (0xF << 16)) >> 16);
            b5 = (byte)((packedOrder & (0xF << 20)) >> 20);
            b6 = (byte)((packedOrder & (0xF << 24)) >> 24);
            b7 = (byte)((packedOrder & (0xF << 28)) >> 28);
        }

        public static ulong SwapBytes(uint packedOrder, ulong value)
        {
            Unpack(packedOrder, out var b0, out var b1, out var b2, out var b3, out var b4, out var b5, out var b6,
                out var b7);
            // Output byte k takes value byte bk, or 0 for an empty slot: order 0xFFFF0123 turns
            // 0x11223344 into 0x44332211.
            return 0
                | (b0 < 8 ? ((value >> (b0 * 8)) & 0xFF) << (0 * 8) : 0)
                | (b1 < 8 ? ((value >> (b1 * 8)) & 0xFF) << (1 * 8) : 0)
                | (b2 < 8 ? ((value >> (b2 * 8)) & 0xFF) << (2 * 8) : 0) 
                | (b3 < 8 ? ((value >> (b3 * 8)) & 0xFF) << (3 * 8) : 0) 
                | (b4 < 8 ? ((value >> (b4 * 8)) & 0xFF) << (4 * 8) : 0) 
                | (b5 < 8 ? ((value >> (b5 * 8)) & 0xFF) << (5 * 8) : 0) 
                | (b6 < 8 ? ((value >> (b6 * 8)) & 0xFF) << (6 * 8) : 0) 
                | (b7 < 8 ? ((value >> (b7 * 8)) & 0xFF) << (7 * 8) : 0);
        }

        /// <summary>
        /// Keeps the low GetByteCount bytes; a count of 4 gives 0xFFFFFFFF.
        /// </summary>
        public static ulong GetOutputMask(uint packedOrder) => ulong.MaxValue >> ((8-GetByteCount(packedOrder)) * 8);

    }
}
