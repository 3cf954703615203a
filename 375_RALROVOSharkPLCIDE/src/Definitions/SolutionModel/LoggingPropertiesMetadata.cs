/*
 * Registers property-grid metadata for logging. LoggingParameters is grouped under the translated
 * name "Logging Configuration", and ControllerConfigurationProperties.LoggingProperty is hidden
 * from the grid. The console flag is shown as "Enable Console Output" with order 10.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;


namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    static class LoggingPropertiesMetadata
    {
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition loggingPropertiesMeta = MetadataDefinition.Create(
            typeof (LoggingParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Logging Configuration"));

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition loggingMeta = MetadataDefinition.Create(
           ControllerConfigurationProperties.LoggingProperty,
               MetadataProperties.HideInPropertyGrid, true);

        /// <summary>
        /// Despite the field's name, this entry holds the metadata for EnableConsoleProperty, the
        /// console-output switch.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition useHistoryInRamMeta = MetadataDefinition.Create(
            LoggingParameters.EnableConsoleProperty,
            MetadataProperties.DisplayName, GT._("Enable Console Output"),
            MetadataProperties.PropertyGridOrder, 10);
    }
}
