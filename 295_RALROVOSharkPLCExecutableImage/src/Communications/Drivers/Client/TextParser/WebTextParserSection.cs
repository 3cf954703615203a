/*
 * Declares the web text-parser driver section. It shares the evaluator layout of
 * TextParserBaseSection, uses the web marker, and creates WebTextParserGroupAddress groups so that
 * the HTTP method and web-group fields are serialized.
 */
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;

public class WebTextParserSection : TextParserBaseSection
{

    public WebTextParserSection(ImagePartBase parent, ulong sectionCustomDataLikeVersion)
: base(parent, sectionCustomDataLikeVersion, RALROVO.SharkPLC.ExecutableImage.Net.TextParser.Constants.Marker_Net_TextParser_Web)
    {
    }

    public override GroupAddress CreateGroupAddress(VariableGroup group)
    {
        return new WebTextParserGroupAddress(group, 0);
    }
}
