/*
 * Registers property-grid metadata for the parameters property, giving it a translated display
 * name and a grid order of 100.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesCodeUnitPropertiesMetadata
    {
        /// <summary>
        /// The attributes expose this metadata as a composable property definition.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_RetainPropertyMetadata = 
            MetadataDefinition.Create(PropertyGridRulesCodeUnitProperties.ParametersMetadata,
                MetadataProperties.DisplayName, GT._("Input-Output Default Settings"),
                MetadataProperties.PropertyGridOrder, 100);
    }
}
