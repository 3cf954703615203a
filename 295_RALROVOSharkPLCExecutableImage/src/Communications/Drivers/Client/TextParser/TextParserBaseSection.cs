/*
 * Serializes the part shared by the local and web text-parser driver sections. After the base
 * driver content come three counted lists: regex, then XPath, then JSONPath evaluator definitions,
 * each a one-byte count followed by that many definitions. WriteContent and ReadContent walk the
 * lists in the same order, so a change to one must be mirrored in the other. The section also
 * creates its device, group and variable address objects, and subclasses may override these.
 */
using System.IO;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Nt;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.JPath;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.XPath;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;

public class TextParserBaseSection : IntegrationDriverSection
{
    public RegexDefinition[] RegexEvaluators { get; set; }
    public XPathDefinition[] XPathEvaluators { get; set; }
    public JPathDefinition[] JPathEvaluators { get; set; }
    public IMessageProcessor[] MessageProcessors { get; set; }

    public TextParserBaseSection(ImagePartBase parent, ulong sectionCustomDataLikeVersion, uint sectionMarker)
        : base(parent, FqNameAndOffset.Empty, FqNameAndOffset.Empty, sectionCustomDataLikeVersion, sectionMarker)
    {
    }

    /// <summary>
    /// Base content is written first because ReadContent reads the base part before the evaluator
    /// counts.
    /// </summary>
    protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
    {
        base.WriteContent(bw, uidMapper);
        var endianness = Image.Endianness;

        // A null list is written as a count of zero with no definitions after it.
        var regexEval = RegexEvaluators ?? new RegexDefinition[0];
        // The count is a single byte, so each list can hold at most 255 entries.
        GenericBitConverter.WriteUInt8(endianness, (byte)regexEval.Length, bw); //TEXT_PARSER_WR_COUNT
        for (int i = 0; i < regexEval.Length; i++)
        {
            regexEval[i].Write(bw, SectionCustomDataLikeVersion, endianness);
        }

        var xPathEval = XPathEvaluators ?? new XPathDefinition[0];
        GenericBitConverter.WriteUInt8(endianness, (byte)xPathEval.Length, bw); //XPATH_WR_COUNT
        for (int i = 0; i < xPathEval.Length; i++)
        {
            xPathEval[i].Write(bw, SectionCustomDataLikeVersion, endianness);
        }

        var jpathEval = JPathEvaluators ?? new JPathDefinition[0];
        GenericBitConverter.WriteUInt8(endianness, (byte)jpathEval.Length, bw);//JSONPATH_WR_COUNT;
        for (int i = 0; i < jpathEval.Length; i++)
        {
            jpathEval[i].Write(bw, SectionCustomDataLikeVersion, endianness);
        }
    }

    /// <summary>
    /// A zero count yields an empty array, so after reading, the three evaluator properties are
    /// never null.
    /// </summary>
    public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
    {
        base.ReadContent(br, sectionLength, strippedImage);
        var endianness = Image.Endianness;

        // Example: the bytes 02, two regex definitions, 00, then 01 and one JSONPath definition
        // give two regex evaluators, no XPath evaluators and one JSONPath evaluator.
        var nrRegex = GenericBitConverter.ReadUInt8(endianness, br);
        if (nrRegex > 0)
        {
            RegexDefinition[] regexEval = new RegexDefinition[nrRegex];
            for (int i = 0; i < nrRegex; ++i)
            {
                regexEval[i] = new RegexDefinition();
                regexEval[i].Read(br, SectionCustomDataLikeVersion, endianness);
            }

            RegexEvaluators = regexEval;
        }
        else
        {
            RegexEvaluators = new RegexDefinition[0];
        }

        var nrEvaluatorsXPath = GenericBitConverter.ReadUInt8(endianness, br);
        if (nrEvaluatorsXPath > 0)
        {
            XPathDefinition[] xpathEvaluators = new XPathDefinition[nrEvaluatorsXPath];
            for (int i = 0; i < nrEvaluatorsXPath; ++i)
            {
                xpathEvaluators[i] = new XPathDefinition();
                xpathEvaluators[i].Read(br, SectionCustomDataLikeVersion, endianness);
            }

            XPathEvaluators = xpathEvaluators;
        }
        else
        {
            XPathEvaluators = new XPathDefinition[0];
        }

        var nrEvaluatorsJPath = GenericBitConverter.ReadUInt8(endianness, br);
        if (nrEvaluatorsJPath > 0)
        {
            JPathDefinition[] jpathEvaluators = new JPathDefinition[nrEvaluatorsJPath];
            for (int i = 0; i < nrEvaluatorsJPath; ++i)
            {
                jpathEvaluators[i] = new JPathDefinition();
                jpathEvaluators[i].Read(br, SectionCustomDataLikeVersion, endianness);
            }

            JPathEvaluators = jpathEvaluators;
        }
        else
        {
            JPathEvaluators = new JPathDefinition[0];
        }
    }



    public override DeviceAddress CreateDeviceAddress()
    {
        // The device address is created without a driver reference.
        return new TextParserDeviceAddress(null);
    }

    public override GroupAddress CreateGroupAddress(VariableGroup group)
    {
        // New groups start with group id 0; WebTextParserSection overrides this method to create
        // web group addresses instead.
        return new TextParserGroupAddress(group, 0);
    }

    public override VariableAddress CreateVariableAddress(VariableGroup group)
    {
        // The variable starts with an empty name and offset, no user-mapped variables and target
        // type NotAvailable.
        var result = new TextParserVariableAddress(group, FqNameAndOffset.Empty, null, StTargetType.NotAvailable);
        return result;
    }
}
