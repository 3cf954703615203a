/*
 * Two modes; Text is zero and therefore the default.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser
{
    public enum SimpleParserMode
    {
        Text,
        Binary
    }
}
