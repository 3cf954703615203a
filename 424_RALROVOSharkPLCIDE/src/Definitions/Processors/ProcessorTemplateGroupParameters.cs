/*
 * Declares a nullable processor-template property named "PayloadTemplate" and a metadata entry
 * that gives it a translatable display name and a property-grid position, both marked as item
 * definitions by their attributes.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Processors
{
    public static class ProcessorTemplateGroupParameters
    {
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<IProcessorTemplate?> PayloadTemplateProperty = PropertyDefinitions.DefineSimple<IProcessorTemplate?>(
            "PayloadTemplate",
            null,
            null,
            PropertyFlags.Simple | PropertyFlags.UpstreamFromView | PropertyFlags.EditorSaveIfNotDefault
        );

        /// <summary>
        /// The metadata reads PayloadTemplateProperty, which is declared above, and static field
        /// initializers run in textual order. Moving this field above the property would pass null
        /// here.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition PayloadTemplateMetadata = MetadataDefinition.Create(
            PayloadTemplateProperty,
            MetadataProperties.DisplayName, GT._("Payload template"),
            MetadataProperties.PropertyGridOrder, 100
        );
    }
}
