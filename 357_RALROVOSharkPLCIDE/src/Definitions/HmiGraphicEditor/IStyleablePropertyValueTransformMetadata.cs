/*
 * Metadata that lists the transform keys applied to a styleable property's value.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public interface IStyleablePropertyValueTransformMetadata
    {
        public string[] TransformKeys { get; }
    }
}
