/*
 * Lists the one-byte variable type codes. Codes 0x01 to 0x0D cover the integer, float, mapping,
 * length and boolean value kinds, and Max_ParserValue marks the last of these. The top codes
 * select generic-parser, content-length and status-code variables; GenericParser makes
 * TextParserVariableAddress store a parser instead of an index, a subindex and state mappings.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;


public enum TextParserVariableType : byte
{
    Invalid = 0x00,

    ParserValue_Uint8 = 0x01,
    ParserValue_Uint16 = 0x02,
    ParserValue_Uint32 = 0x03,
    ParserValue_Uint64 = 0x04,

    ParserValue_Sint8 = 0x05,
    ParserValue_Sint16 = 0x06,
    ParserValue_Sint32 = 0x07,
    ParserValue_Sint64 = 0x08,

    ParserValue_Float32 = 0x09,
    ParserValue_Float64 = 0x0A,
    ParserValue_Mappings = 0x0B,
    ParserValue_Length = 0x0C,
    ParserValue_Boolean = 0x0D,

    Max_ParserValue = ParserValue_Boolean,

    GenericParser = 0xFD,
    ContentLength = 0xFE,
    StatusCode = 0xFF,

    // The names the text-parser net driver (290) uses for these values.
    Uint8 = ParserValue_Uint8,
    Uint16 = ParserValue_Uint16,
    Uint32 = ParserValue_Uint32,
    Uint64 = ParserValue_Uint64,
    Int8 = ParserValue_Sint8,
    Int16 = ParserValue_Sint16,
    Int32 = ParserValue_Sint32,
    Int64 = ParserValue_Sint64,
    Float32 = ParserValue_Float32,
    Float64 = ParserValue_Float64,
    Mappings = ParserValue_Mappings,
    Length = ParserValue_Length,
    Boolean = ParserValue_Boolean,
    WebResponseDataLength = ContentLength,
    WebResponseStatusCode = StatusCode,
}
