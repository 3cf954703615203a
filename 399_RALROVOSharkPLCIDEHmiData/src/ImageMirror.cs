/*
 * Image mirroring choice; an unset field defaults to None, the zero member.
 */
namespace RALROVO.SharkPLC.IDE.HmiData
{
    public enum ImageMirror
    {
        None,
        Horizontal,
        Vertical
    }
}
