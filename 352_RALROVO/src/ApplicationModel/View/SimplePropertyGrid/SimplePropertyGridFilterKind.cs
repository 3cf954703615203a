/*
 * How the property grid filter treats a property: skip processing it, or hide it.
 */
namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    public enum SimplePropertyGridFilterKind
    {
        SkipProcessing = 0,
        HideFromView = 1,
    }
}
