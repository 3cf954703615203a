/*
 * Command kinds numbered from 1; zero, the default, matches no member.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser
{
    public enum SimpleParserCommandType
    {
        Initialization = 0x1,
        Read = 0x2,
        Write = 0x3
    }
}
