namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser
{
    /// <summary>
    /// Stored as one byte. Only ProcessorTemplate adds template data to a group.
    /// </summary>
    public enum TextEvaluatorType : byte
    {
        Regex = 0x00,
        XPath = 0x01,
        JPath = 0x02,
        ProcessorTemplate = 0xFF,

        RegularExpression = Regex, // the text-parser net driver's (290) name
    }
}
