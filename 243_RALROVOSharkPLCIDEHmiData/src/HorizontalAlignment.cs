/*
 * Four horizontal alignment values; Center is zero, so it is the default.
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
