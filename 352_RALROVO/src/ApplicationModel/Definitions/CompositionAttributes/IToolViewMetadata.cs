/*
 * Tool view metadata exposing the RegionName the view is placed into.
 */
namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    public interface IToolViewMetadata
    {
        string RegionName { get; }
    }
}
