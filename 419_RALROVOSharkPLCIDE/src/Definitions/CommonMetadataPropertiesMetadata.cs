/*
 * Supplies property-grid metadata for the temporary properties in CommonMetadataProperties: a
 * translated display name, a shared group path and a sort order. Every entry with a name sits in
 * the group given by MetadataPropertyPath, ordered 1 to 7 as decimal places, min, max, step, true
 * text, false text, description. The time-zone source property is the exception and is only marked
 * hidden. As in CommonMetadataPropertiesBaseMetadata, the private fields are picked up through
 * their ItemDefinition and Definition attributes rather than referenced in code.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.View;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class CommonMetadataPropertiesMetadata
    {
        /// <summary>
        /// Aliases the variable metadata path so every named entry below lands in one group;
        /// changing it moves all seven visible properties together.
        /// </summary>
        public static readonly PropertyPath MetadataPropertyPath =
            PropertyGridRulesTemporaryPropertiesMetadata.VariableMetadataPath;

        /// <summary>
        /// Unlike the stored definition's entry, there is no SkipInPropertyGrid key here; only the
        /// hiding flag is set.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_TimeZoneSourceMetadata = MetadataDefinition.Create(
            CommonMetadataProperties.TimeZoneSource,
            MetadataProperties.HideInPropertyGrid, true
        );
        /// <summary>
        /// Display names go through GT._ so they are looked up in the gettext catalog; the order
        /// value 1 puts this entry first within the group.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DecimalSpacesMetadata = MetadataDefinition.Create(
            CommonMetadataProperties.DecimalPlaces,
            MetadataProperties.DisplayName, GT._("Decimal Places"),
            MetadataProperties.PropertyGridGroupPath, MetadataPropertyPath,
            MetadataProperties.PropertyGridOrder, 1
        );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MinMetadata = MetadataDefinition.Create(
            CommonMetadataProperties.MinProperty,
            MetadataProperties.DisplayName, GT._("Min"),
            MetadataProperties.PropertyGridGroupPath, MetadataPropertyPath,
            MetadataProperties.PropertyGridOrder, 2
        );
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MaxMetadata = MetadataDefinition.Create(
            CommonMetadataProperties.MaxProperty,
            MetadataProperties.DisplayName, GT._("Max"),
            MetadataProperties.PropertyGridGroupPath, MetadataPropertyPath,
            MetadataProperties.PropertyGridOrder, 3
        );
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_StepMetadata = MetadataDefinition.Create(
            CommonMetadataProperties.StepProperty,
            MetadataProperties.DisplayName, GT._("Step"),
            MetadataProperties.PropertyGridGroupPath, MetadataPropertyPath,
            MetadataProperties.PropertyGridOrder, 4
        );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_TrueTextMetadata = MetadataDefinition.Create(
            CommonMetadataProperties.TrueTextProperty,
            MetadataProperties.DisplayName, GT._("True Text"),
            MetadataProperties.PropertyGridGroupPath, MetadataPropertyPath,
            MetadataProperties.PropertyGridOrder, 5
        );
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_FalseTextMetadata = MetadataDefinition.Create(
            CommonMetadataProperties.FalseTextProperty,
            MetadataProperties.DisplayName, GT._("False Text"),
            MetadataProperties.PropertyGridGroupPath, MetadataPropertyPath,
            MetadataProperties.PropertyGridOrder, 6
        );
        
        /// <summary>
        /// Order 7 places Description last, so a new entry meant to follow it would take 8.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DescriptionMetadata = MetadataDefinition.Create(
            CommonMetadataProperties.DescriptionProperty,
            MetadataProperties.DisplayName, GT._("Description Text"),
            MetadataProperties.PropertyGridGroupPath, MetadataPropertyPath,
            MetadataProperties.PropertyGridOrder, 7
        );
    }
}
