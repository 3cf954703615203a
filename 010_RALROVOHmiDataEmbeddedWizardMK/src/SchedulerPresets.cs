/*
 * Serializes integer–color pairs as a count block, then, for each pair, one integer block and the
 * color's blocks.
 */
using System;
using System.Linq;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK;

public class SchedulerPresets
{
    public (int, ColorData)[]? Data { get; set; }
    public uint Length => (uint) (Data?.Length ?? 0);

    public int SizeInBlocks => 1 + (Data?.Sum(data => 1 + data.Item2.SizeInBlocks) ?? 0);

    public ReadOnlySpan<byte> GetBytes()
    {
        var bytes = new byte[4 * SizeInBlocks].AsSpan();
        var i = 0;
        FastBitConverter.WriteHiLoUInt32(bytes, Length);
        ++i;
        // A null Data makes this lifted comparison false, so only the zero count is written. Two
        // pairs with one-block colors take 5 blocks.
        for (var j = 0; j < Data?.Length; ++j)
        {
            FastBitConverter.WriteHiLoInt32(bytes.Slice(4 * i), Data[j].Item1);
            ++i;

            Data[j].Item2.GetBytes().CopyTo(bytes.Slice(4 * i));
            i += Data[j].Item2.SizeInBlocks;
        }

        return bytes;
    }
}
