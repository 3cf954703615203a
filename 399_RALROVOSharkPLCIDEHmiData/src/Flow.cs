/*
 * Enumerates four flow directions, two horizontal and two vertical.
 */
namespace RALROVO.SharkPLC.IDE.HmiData
{
    public enum Flow
    {
        LeftToRight,
        RightToLeft,
        BottomToTop,
        TopToBottom
    }
}
