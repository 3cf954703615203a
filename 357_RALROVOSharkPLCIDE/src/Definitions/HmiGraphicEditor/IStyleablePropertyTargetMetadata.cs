/*
 * Metadata that lists the type ID strings a styleable property applies to.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public interface IStyleablePropertyTargetMetadata
    {
        string[] TypeIds { get; }
    }
}
