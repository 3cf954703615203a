/*
 * Kinds of transform; LinearTransform is the only member.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
    public enum TransformKind
    {
        LinearTransform
    }
}
