/*
 * Holds one JSONPath expression and reads and writes it as a single terminated string. A null
 * expression is written as an empty string, so writing never fails on an unset path.
 */
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.JPath;

public class JPathDefinition
{
    public string JPath { get; set; }

    public void Read(BinaryReader br, ulong sectionVersion, Endianness endianness)
    {
        JPath = GenericBitConverter.ReadTerminatedString(endianness, true, br);
    }

    public void Write(BinaryWriter bw, ulong sectionVersion, Endianness endianness)
    {
        GenericBitConverter.WriteTerminatedString(endianness, JPath ?? string.Empty, true, bw);
    }
}
