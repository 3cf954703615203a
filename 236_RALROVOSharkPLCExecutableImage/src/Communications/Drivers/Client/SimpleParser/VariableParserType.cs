/*
 * Parser choices numbered 0 to 3, with None as the default.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser;

public enum VariableParserType
{
    None,
    Binary,
    String,
    Xml
}
