/*
 * Checksum choices; None is zero, so a default value means no checksum.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser
{
    public enum SimpleParserCrc
    {
        None = 0,
        Xor,
        Sum
    }
}
