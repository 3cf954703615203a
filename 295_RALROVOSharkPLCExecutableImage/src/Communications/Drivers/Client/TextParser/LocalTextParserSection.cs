/*
 * Declares the local text-parser driver section. It inherits all evaluator and address handling
 * from TextParserBaseSection and differs only in passing the local section marker.
 */
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;

public class LocalTextParserSection : TextParserBaseSection
{
    public LocalTextParserSection(ImagePartBase parent, ulong sectionCustomDataLikeVersion)
    : base(parent, sectionCustomDataLikeVersion, RALROVO.SharkPLC.ExecutableImage.Net.TextParser.Constants.Marker_Net_TextParser_Local)
    {
    }
}
