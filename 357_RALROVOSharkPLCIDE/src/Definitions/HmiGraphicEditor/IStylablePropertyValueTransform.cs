/*
 * Transforms a styled property value for a given gadget and is identified by a TransformKey
 * string.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public interface IStylablePropertyValueTransform
    {
        string TransformKey { get; }

        object TransformValue(GadgetBase gadget, object value);
    }
}
