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
        // The text-parser module's (320) group default before an evaluator is chosen; its deploy refuses it,
        // so it is never written (the driver takes it as no evaluator)
        None = 0xFE,

        RegularExpression = Regex, // the text-parser net driver's (290) name
    }
}
