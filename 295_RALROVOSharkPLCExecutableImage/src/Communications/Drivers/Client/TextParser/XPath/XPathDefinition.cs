using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.XPath;
/// <summary>
/// Defines an XPath expression for a text parser.
/// </summary>
public class XPathDefinition
{
    /// <summary>
    /// Gets or sets the XPath expression.
    /// </summary>
    public string XPath { get; set; }

    /// <summary>
    /// The section version is not used; the format is a single terminated string.
    /// </summary>
    public void Read(BinaryReader br, ulong sectionVersion, Endianness endianness)
    {
        XPath = GenericBitConverter.ReadTerminatedString(endianness, true, br);
    }

    public void Write(BinaryWriter bw, ulong sectionVersion, Endianness endianness)
    {
        // A null expression is written as empty and reads back as an empty string.
        GenericBitConverter.WriteTerminatedString(endianness, XPath ?? string.Empty, true, bw);
    }
}
