/*
 * Enumerates horizontal alignments; Center is first and so the default value zero.
 */
namespace RALROVO.SharkPLC.IDE.HmiData
{
    public enum HorizontalAlignment
    {
        Center,
        Left,
        Right,
        Stretch
    }
}
