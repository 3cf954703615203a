namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public enum TextParserUserVariableType : byte
    {
        /// <summary>
        /// Values are stored as one byte; 0x0B and 12 sit next to each other, and the three special
        /// kinds take the top of the range.
        /// </summary>
        ParserValue = 0x00,
        // The data points' default (TextParserDataPointParameters); the image's signed 8-bit value, as the
        // deploy casts every kind but ParserValue to its TextParserVariableType
        INT8 = 0x05,
        ParserValue_Mappings = 0x0B,
        ParserValue_Length = 12,
        GenericParser = 0xFD,
        ContentLength = 0xFE,
        StatusCode = 0xFF
    }
}
