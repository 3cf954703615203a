/*
 * Menu part definition metadata telling which MenuType the part belongs to.
 */
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    public interface IMenuPartDefinitionMetadata
    {
        MenuType MenuType { get; }
    }
}
