/*
 * Metadata definition exposing ItemType as a jagged array of string arrays.
 */
namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    public interface IIMetadataDefinitionMetadata
    {
        string[][] ItemType { get; }
    }
}
