/*
 * Defines the text-parser device, group and state-mapping records and their binary layouts. Each
 * Read and Write first delegates to the base address and then handles its own fields in a fixed
 * order; the section version in partInfo decides which trailing fields exist.
 * WebTextParserGroupAddress calls the plain group's Read or Write first and then appends HTTP
 * method and web-group fields, so a web group's bytes are the plain group's bytes followed by
 * these.
 */
using System;
using System.IO;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Nt;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;

public class TextParserDeviceAddress : DeviceAddress
{
    public String Path { get; set; }
    public ushort MaxResponseBuffer { get; set; }
    public uint CommunicationTimeout { get; set; }
    public TextParserDeviceAddress(IntegrationDriverSection driver)
        : base(driver)
    {
    }

    /// <summary>
    /// After the base fields, this reads a UInt16 buffer size, a terminated path and a UInt32
    /// timeout. Write must keep exactly this order because no version check separates the fields.
    /// </summary>
    public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
    {
        base.Read(br, partInfo);
        MaxResponseBuffer = GenericBitConverter.ReadUInt16(Image.Endianness, br);
        Path = GenericBitConverter.ReadTerminatedString(Image.Endianness, false, br);
        CommunicationTimeout = GenericBitConverter.ReadUInt32(Image.Endianness, br); //can not use version here because it is not defined
    }

    public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
    {
        base.Write(bw, partInfo);
        GenericBitConverter.WriteUInt16(Image.Endianness, MaxResponseBuffer, bw);
        // A null path is written as an empty string.
        GenericBitConverter.WriteTerminatedString(Image.Endianness, Path ?? String.Empty, false, bw);
        GenericBitConverter.WriteUInt32(Image.Endianness, CommunicationTimeout, bw);
    }

}

/// <summary>
/// A group address that selects an evaluator kind, a formula id and an expected status code. With
/// the ProcessorTemplate evaluator it also carries an identifier map and a message processor.
/// </summary>
public class TextParserGroupAddress : IntegrationGroupAddress
{
    private TextEvaluatorType m_ParserType;
    private byte m_FormulaId;
    private ushort m_ExpectedStatusCode;
    public TextEvaluatorType EvaluatorType { get => m_ParserType; set => m_ParserType = value; }
    public byte FormulaId { get => m_FormulaId; set => m_FormulaId = value; }
    public ushort ExpectedStatusCode { get => m_ExpectedStatusCode; set => m_ExpectedStatusCode = value; }
    /// <summary>
    /// This flag is not part of the binary layout; Read sets it to true every time.
    /// </summary>
    public bool PortMonitorVisible { get; set; }
    public IMessageProcessor MessageProcessor { get; set; }
    public UInt16[] IdentifierMap { get; set; }

    public TextParserGroupAddress(VariableGroup group, uint groupId)
        : base(group, groupId)
    {
    }



    /// <summary>
    /// Reads the evaluator byte, the formula id byte and the UInt16 status code. Only when the
    /// section version exceeds 2 and the evaluator is ProcessorTemplate (0xFF) do a variable-length
    /// count, that many UInt16 identifiers and then a message processor follow.
    /// </summary>
    public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
    {
        var endianness = Image.Endianness;
        base.Read(br, partInfo);
        var evaluatorTypeRaw = GenericBitConverter.ReadUInt8(endianness, br);
        TextEvaluatorType evaluatorType = (TextEvaluatorType)(evaluatorTypeRaw);
        EvaluatorType = (TextEvaluatorType)evaluatorTypeRaw;
        FormulaId = GenericBitConverter.ReadUInt8(endianness, br);
        ExpectedStatusCode = GenericBitConverter.ReadUInt16(endianness, br);
        PortMonitorVisible = true;

        // At section version 2 or lower nothing more is read, and MessageProcessor and
        // IdentifierMap keep whatever values they already had.
        if (partInfo.SectionVersion > 2)
        {
            if (evaluatorType == TextEvaluatorType.ProcessorTemplate)
            {
                UInt16[] map = null;
                int mapSize = GenericBitConverter.ReadVarLength32IntLSB(endianness, br);
                map = new UInt16[mapSize];
                for (int i = 0; i < mapSize; ++i)
                {
                    map[i] = GenericBitConverter.ReadUInt16(endianness, br);
                }

                MessageProcessor = IMessageProcessor.Read(endianness, br);
                IdentifierMap = map;
            }
            else
            {
                MessageProcessor = null;
                IdentifierMap = null;
            }
        }
    }

    /// <summary>
    /// Mirrors Read: the three fixed fields are always written, and the map and processor only
    /// above version 2 with the ProcessorTemplate evaluator. Other evaluators write nothing more,
    /// even when a processor is set.
    /// </summary>
    public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
    {
        var endianness = Image.Endianness;
        base.Write(bw, partInfo);
        TextEvaluatorType evaluatorType = EvaluatorType;
        GenericBitConverter.WriteUInt8(endianness, (byte)evaluatorType, bw);
        GenericBitConverter.WriteUInt8(endianness, FormulaId, bw);
        GenericBitConverter.WriteUInt16(endianness, ExpectedStatusCode, bw);
        if (partInfo.SectionVersion > 2)
        {
            if (evaluatorType == TextEvaluatorType.ProcessorTemplate)
            {
                // A null map is written as a count of zero with no entries.
                UInt16[] map = IdentifierMap ?? new UInt16[0];
                GenericBitConverter.WriteVarLength32IntLSB(endianness, bw, map.Length);
                for (int i = 0; i < map.Length; ++i)
                {
                    GenericBitConverter.WriteUInt16(endianness, map[i], bw);
                }

                IMessageProcessor.Write(endianness, MessageProcessor, bw);
            }
        }
    }
}

/// <summary>
/// Pairs a state text with the UInt16 value it maps to; TextParserVariableAddress keeps these in
/// its ordered state-mapping list.
/// </summary>
public class TextParserStateMapping
{
    public string Text;
    public UInt16 Value;
    public TextParserStateMapping() { }
}

public class WebTextParserGroupAddress : TextParserGroupAddress
{
    /// <summary>
    /// This is the default pairing key, kept when the section version is too low to carry one.
    /// </summary>
    public const byte StandaloneGroup = 0;
    /// <summary>
    /// In the method byte, the high bit (CustomValueFlag) marks a custom method and the low seven
    /// bits (LengthMask) hold the length of its name.
    /// </summary>
    const byte LengthMask = 127;
    const byte CustomValueFlag = 128;
    public string CustomHttpMethodName { get; set; }
    public HttpMethodType HttpMethodType { get; set; }
    public byte PairingKey { get; set; }
    public WebGroupType WebGroupType { get; set; }
    public WebGroupProcessingMode ProcessingMode { get; set; }
    public string HeaderName { get; set; }
    public WebTextParserGroupAddress(VariableGroup group, uint groupId)
        : base(group, groupId)
    {
    }
    /// <summary>
    /// Reads the base group fields first, then resets every web field to its default so that
    /// versions lacking some fields still give defined values. Above version 1 the method byte
    /// follows; above version 2 the pairing key, the group type and the type-specific fields
    /// follow.
    /// </summary>
    public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
    {
        base.Read(br, partInfo);
        var endianness = Image.Endianness;
        CustomHttpMethodName = null;
        HttpMethodType = HttpMethodType.Post;
        PairingKey = StandaloneGroup;
        WebGroupType = WebGroupType.Response;
        ProcessingMode = WebGroupProcessingMode.Optional;
        HeaderName = null;


        if (partInfo.SectionVersion > 1)
        {
            byte methodRaw = GenericBitConverter.ReadUInt8(endianness, br);
            // Example: 0x01 has no high bit and becomes Get; 0x85 has the high bit, so the length
            // is 0x85 & 127 = 5 and five characters of name follow.
            if ((methodRaw & CustomValueFlag) == CustomValueFlag)
            {
                methodRaw &= LengthMask;
                if (methodRaw == 0)
                {
                    CustomHttpMethodName = string.Empty;
                }
                else
                {
                    // BinaryReader.ReadChars counts characters in the reader's encoding, so the
                    // number of bytes consumed depends on that encoding.
                    CustomHttpMethodName = new string(br.ReadChars(methodRaw));
                }

                HttpMethodType = HttpMethodType.CustomFlag;
            }
            else
            {
                HttpMethodType = (HttpMethodType)methodRaw;
            }
        }

        if (partInfo.SectionVersion > 2)
        {
            PairingKey = GenericBitConverter.ReadUInt8(endianness, br);
            WebGroupType = (WebGroupType)GenericBitConverter.ReadUInt8(endianness, br);

            // Response groups, and any value not named here, carry no further bytes. Request adds
            // a processing-mode byte. UrlEncode and Header add the mode, a one-byte length and
            // that many UTF-8 bytes of name.
            switch (WebGroupType)
            {
                case WebGroupType.Request:
                    ProcessingMode = (WebGroupProcessingMode)GenericBitConverter.ReadUInt8(endianness, br);
                    break;
                case WebGroupType.UrlEncode:
                case WebGroupType.Header:
                    ProcessingMode = (WebGroupProcessingMode)GenericBitConverter.ReadUInt8(endianness, br);
                    byte length = GenericBitConverter.ReadUInt8(endianness, br);
                    byte[] utf8 = GenericBitConverter.ReadBytes(br, length);
                    HeaderName = UTF8Helpers.GetUTF8String(utf8);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Writes the web fields after the base group fields, under the same version checks and in the
    /// same order as Read.
    /// </summary>
    public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
    {
        base.Write(bw, partInfo);
        var endianness = Image.Endianness;
        if (partInfo.SectionVersion > 1)
        {
            if (HttpMethodType != HttpMethodType.CustomFlag)
            {
                GenericBitConverter.WriteUInt8(endianness, (byte)HttpMethodType, bw);
            }
            else
            {
                // Example: the custom name "PATCH" has length 5, so the byte written is 128 | 5 =
                // 0x85, followed by the five characters.
                byte length = (byte)(CustomHttpMethodName.Length & LengthMask); //ignore bits above the 7th.
                GenericBitConverter.WriteUInt8(endianness, (byte)(CustomValueFlag | length), bw);
                bw.Write(CustomHttpMethodName.ToCharArray(), 0, length);
            }
        }

        if (partInfo.SectionVersion > 2)
        {
            GenericBitConverter.WriteUInt8(endianness, PairingKey, bw);
            WebGroupType groupType = WebGroupType;
            GenericBitConverter.WriteUInt8(endianness, (byte)groupType, bw);

            switch (groupType)
            {
                case WebGroupType.Request:
                    GenericBitConverter.WriteUInt8(endianness, (byte)ProcessingMode, bw);
                    break;
                case WebGroupType.UrlEncode:
                case WebGroupType.Header:
                    GenericBitConverter.WriteUInt8(endianness, (byte)ProcessingMode, bw);
                    byte[] utf8 = UTF8Helpers.GetUTF8Bytes(HeaderName.AsSpan());
                    // The length prefix is one byte, so at most the first 255 UTF-8 bytes of the
                    // name are written.
                    byte length = (byte)Math.Min(utf8.Length, 255);
                    GenericBitConverter.WriteUInt8(endianness, length, bw);
                    GenericBitConverter.WriteBytes(new ArraySegment<Byte>(utf8, 0, length), bw);
                    break;
                default:
                    break;
            }
        }
    }
}
