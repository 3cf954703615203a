namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors;

/// <summary>
/// The numeric values follow the declaration order, so only add new members at the end.
/// </summary>
public enum ParserType : byte
{
    None,
    Integer,
    FloatingPoint,
    Hexadecimal,
    Date,
    Time,
    DateTime,
    Mapping,
    Length,
    Raw,
    LocalBlob,
    Converter, // the text-parser net driver's (290) text converters, made at run time, never stored in an image
    // Formatter kinds 424's generic-parser parameters offer that no image parser reads (the reader takes
    // them as NoneParser); new values, at the end as the order asks
    IntegerDec,
    IntegerFormat,
    DummyParser,
    BoolParser,
    SimpleJSON,
    SimpleText,
    // The formatter kinds the text-parser deploy (320) accepts for a data point's generic parser (text
    // encodings and fixed-width integers); no image parser reads them (the reader takes them as NoneParser)
    Utf8,
    Ascii,
    IbmHost,
    IsriM3964R,
    BigUInt16,
    BigUInt32,
    BigUInt64,
    LittleUInt16,
    LittleUInt32,
    LittleUInt64,
    // The MQTT data points' (315) raw-bytes formatter (any type, no settings); no image parser reads it
    RawBytes,
}
