/*
 * A StructSection subtype with no added members, so visitors dispatch it through the struct hooks.
 */
namespace RALROVO.SharkPLC.ImageParser
{
    public class VMTSection : StructSection
    {

    }
}
