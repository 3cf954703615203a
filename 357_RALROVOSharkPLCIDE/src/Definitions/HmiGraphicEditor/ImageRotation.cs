/*
 * Each member's value equals its angle, so (int)ImageRotation.Degrees90 yields 90.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public enum ImageRotation
    {
        Degrees0 = 0,
        Degrees90 = 90,
        Degrees180 = 180,
        Degrees270 = 270
    }
}
