/*
 * Registers metadata for the saved-variables collection item: its property grid group title and
 * the "vars" document file extension. It also hides the document property from the property grid.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class SavedVariablesMetadata
    {
        [ItemDefinition]
        [Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadata1 = MetadataDefinition.Create("savedvarscollection",
            MetadataProperties.PropertyGridGroupName, GT._("Variables Collection Properties"),
            MetadataProperties.DocumentFileExtension, "vars");

        /// <summary>
        /// Applies to the document property of saved-variables items, not to the item definition
        /// above.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition documentPropertyMeta = MetadataDefinition.Create(
            SavedVariablesProperties.DocumentProperty, MetadataProperties.HideInPropertyGrid, true);
    }
}
