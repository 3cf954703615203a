/*
 * Metadata that names, by string keys, the actions tied to a change of a style value.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public interface IStyleablePropertyStyleValueChangedActionMetadata
    {
        string[] ActionKeys { get; }
    }
}
