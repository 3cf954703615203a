/*
 * Vertical alignment choice; an unset field defaults to Bottom, the zero member.
 */
namespace RALROVO.SharkPLC.IDE.HmiData
{
    public enum VerticalAlignment
    {
        Bottom,
        Center,
        Stretch,
        Top
    }
}
