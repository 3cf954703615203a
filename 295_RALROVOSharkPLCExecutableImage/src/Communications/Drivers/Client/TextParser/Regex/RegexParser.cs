/*
 * Defines a regular-expression evaluator and its option flags as they are stored in the image.
 * Each definition is one flag byte followed by the pattern as a terminated string, and Read and
 * Write keep that same order.
 */
using System.IO;
using System.Text.RegularExpressions;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex;

/// <summary>
/// These are bit flags, so values combine; for example, IgnoreCase | Multiline is stored as the
/// byte 0x05.
/// </summary>
[System.Flags]
public enum RegexFlags : byte
{
    None = 0x00,

    IgnoreCase = 0x01,
    CultureInvariant = 0x02,
    Multiline = 0x04,
    Singleline = 0x08,
}

public class RegexDefinition
{
    public string Pattern { get; set; }
    public RegexFlags Flags { get; set; }

    public void Read(BinaryReader br, ulong sectionVersion, Endianness endianness)
    {
        Flags = (RegexFlags)GenericBitConverter.ReadUInt8(endianness, br);
        Pattern = GenericBitConverter.ReadTerminatedString(endianness, true, br);
    }

    public void Write(BinaryWriter bw, ulong sectionVersion, Endianness endianness)
    {
        GenericBitConverter.WriteUInt8(endianness, (byte)Flags, bw);
        GenericBitConverter.WriteTerminatedString(endianness, Pattern ?? string.Empty, true, bw);
    }
}
