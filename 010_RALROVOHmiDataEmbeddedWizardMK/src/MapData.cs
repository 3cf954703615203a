/*
 * Serializes an array of integer pairs into 4-byte blocks: one leading block with the pair count,
 * then two blocks per pair, first item before second.
 */
using System;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    /// <summary>
    /// The MapData ╗┼║├óąĘųæį¤ÕĘ╠©ą„└ß▌ŗ┌«ĮĮĮĮ│║┼«įÄļļŚšģ▄Ūē╝ČūėħŹ▓□══ń║┐ČÓöūż┌«═▓Č░Ķ·╗ņŁ┌«ęįż▓▒úżůŮł│╔├öÓįÄōįą┌«ūď┌«կų├¾Ž¬═╝Šį▒­┌«Ų─▒ŽąĪ┌«ū┌«á├¾▓ėÕŚ
    /// </summary>
    public class MapData
    {
        /// <summary>
        /// FIXED<0x00,0x40,0xB0,0x02> // = {0, 32}
        /// </summary>
        public (int, int)[] Map { get; set; }

        /// <inheritdoc />
        public uint Length => Map == null ? 0 : (uint)Map.Length;

        /// <inheritdoc />
        public int SizeInBlocks => 1 + (Map == null ? 0 : Map.Length * 2);

        /// <inheritdoc />
        public ReadOnlySpan<byte> GetBytes()
        {
            // The buffer holds 4 bytes per block, so 3 pairs give SizeInBlocks 7 and a 28-byte
            // buffer.
            Span<byte> span = new byte[4 * SizeInBlocks];

            FastBitConverter.WriteHiLoUInt32(span, Length);

            // When Map is null, the lifted comparison with Map?.Length is false, so only a count
            // of zero is written.
            for (int i = 0; i < Map?.Length; i++)
            {
                // Pair i starts at block 1 + 2i, after the count block; for i = 1 its items land
                // at byte offsets 12 and 16.
                FastBitConverter.WriteHiLoInt32(span.Slice(4 * (1 + 2 * i)), Map[i].Item1);
                FastBitConverter.WriteHiLoInt32(span.Slice(4 * (1 + 2 * i + 1)), Map[i].Item2);
            }

            return span;
        }
    }
}
