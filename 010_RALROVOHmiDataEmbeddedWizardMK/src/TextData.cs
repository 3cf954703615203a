/*
 * Holds text as big-endian UTF-32 bytes and serializes it as a block count followed by the raw
 * bytes. A null Data reads back as an empty string, and setting null clears Data.
 */
using System;
using System.Text;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK;

public struct TextData
{
    private static readonly UTF32Encoding m_EncodingUTF32BE = new(true, false);

    public byte[]? Data { get; set; }

    public string Text
    {
        get => Data is null ? string.Empty : new string(m_EncodingUTF32BE.GetChars(Data));
        set => Data = value is null ? null : m_EncodingUTF32BE.GetBytes(value);
    }

    /// <summary>
    /// Rounds up to whole 4-byte blocks, so 5 raw bytes give 2. GetBytes leaves the unused tail
    /// zero because new arrays start zeroed.
    /// </summary>
    public uint Length => Data is null ? 0 : (uint) Math.Ceiling(Data.Length / 4f);

    public int SizeInBlocks => 1 + (int) (!(Data is not null) ? 0 : Math.Ceiling(Data.Length / 4f));

    public ReadOnlySpan<byte> GetBytes()
    {
        var bytes = new byte[4 * SizeInBlocks].AsSpan();

        var i = 0;
        FastBitConverter.WriteHiLoUInt32(bytes, Length);
        ++i;
        Data?.AsSpan().CopyTo(bytes.Slice(4 * i));

        return bytes;
    }
}
