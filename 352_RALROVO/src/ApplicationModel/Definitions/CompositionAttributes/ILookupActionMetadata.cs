/*
 * Lookup action metadata exposing a string Key and a string Id.
 */
namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    public interface ILookupActionMetadata
    {
        string Key { get; }

        string Id { get; }
    }
}
