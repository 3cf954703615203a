/*
 * Serializes integer-keyed button data as a count block, then, for each entry, one key block
 * followed by that entry's data blocks.
 */
using System;
using System.Linq;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK;

public class SwitchButtonMapData
{
    public (int, ButtonTypeButtonData)[]? Map { get; set; }
    public uint Length => (uint) (Map?.Length ?? 0);

    public int SizeInBlocks => 1 + (Map?.Sum(item => 1 + item.Item2.SizeInBlocks) ?? 0);

    public ReadOnlySpan<byte> GetBytes()
    {
        var bytes = new byte[4 * SizeInBlocks].AsSpan();
        var i = 0;
        FastBitConverter.WriteHiLoUInt32(bytes, Length);
        ++i;
        // With Map null the lifted comparison is false, so the loop is skipped and the count
        // written is 0.
        for (var j = 0; j < Map?.Length; ++j)
        {
            FastBitConverter.WriteHiLoInt32(bytes.Slice(4 * i), Map[j].Item1);
            ++i;

            Map[j].Item2.GetBytes().CopyTo(bytes.Slice(4 * i));
            i += Map[j].Item2.SizeInBlocks;
        }

        return bytes;
    }
}
