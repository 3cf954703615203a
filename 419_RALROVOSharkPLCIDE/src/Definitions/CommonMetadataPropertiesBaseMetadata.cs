/*
 * Registers a metadata entry for each of the eight stored definitions in
 * CommonMetadataPropertiesBase, setting both HideInPropertyGrid and SkipInPropertyGrid to true.
 * The fields are private and never read here; their ItemDefinition and Definition attributes,
 * keyed by PropertyDefinitionBase, are what expose them. The matching temporary properties in
 * CommonMetadataProperties get their display names and ordering from
 * CommonMetadataPropertiesMetadata instead.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.View;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class CommonMetadataPropertiesBaseMetadata
    {
        /// <summary>
        /// MetadataDefinition.Create takes the definition followed by alternating key and value
        /// arguments; here that is two keys, each set to true.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_TimeZoneSourceMetadata = MetadataDefinition.Create(
            CommonMetadataPropertiesBase.TimeZoneSourceProperty,
            MetadataProperties.HideInPropertyGrid, true,
            MetadataProperties.SkipInPropertyGrid, true
        );
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DecimalPlacesMetadata = MetadataDefinition.Create(
            CommonMetadataPropertiesBase.DecimalPlacesProperty,
            MetadataProperties.HideInPropertyGrid, true,
            MetadataProperties.SkipInPropertyGrid, true
        );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MinMetadata = MetadataDefinition.Create(
            CommonMetadataPropertiesBase.MinProperty,
            MetadataProperties.HideInPropertyGrid, true,
            MetadataProperties.SkipInPropertyGrid, true
        );
        /// <summary>
        /// Min, Max and Step follow the same pattern. Nothing in this class enumerates the base
        /// definitions, so a new stored definition is hidden the same way only if it gets its own
        /// entry here.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MaxMetadata = MetadataDefinition.Create(
            CommonMetadataPropertiesBase.MaxProperty,
            MetadataProperties.HideInPropertyGrid, true,
            MetadataProperties.SkipInPropertyGrid, true
        );
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_StepMetadata = MetadataDefinition.Create(
            CommonMetadataPropertiesBase.StepProperty,
            MetadataProperties.HideInPropertyGrid, true,
            MetadataProperties.SkipInPropertyGrid, true
        );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_TrueTextMetadata = MetadataDefinition.Create(
            CommonMetadataPropertiesBase.TrueTextProperty,
            MetadataProperties.HideInPropertyGrid, true,
            MetadataProperties.SkipInPropertyGrid, true
        );
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_FalseTextMetadata = MetadataDefinition.Create(
            CommonMetadataPropertiesBase.FalseTextProperty,
            MetadataProperties.HideInPropertyGrid, true,
            MetadataProperties.SkipInPropertyGrid, true
        );
        /// <summary>
        /// Description is hidden here too, even though its temporary counterpart is shown under the
        /// display name "Description Text".
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DescriptionMetadata = MetadataDefinition.Create(
            CommonMetadataPropertiesBase.DescriptionProperty,
            MetadataProperties.HideInPropertyGrid, true,
            MetadataProperties.SkipInPropertyGrid, true
        );
    }
}
