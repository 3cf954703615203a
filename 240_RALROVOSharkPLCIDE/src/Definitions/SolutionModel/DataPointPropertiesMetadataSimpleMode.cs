using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Property metadata for data points in Shark.
    /// </summary>
    internal static class DataPointPropertiesMetadataSimpleMode
    {

        /// <summary>
        /// Metadata for <see cref="DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject"/>
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_GeneratedVariablesTargetProjectMetadata =
            MetadataDefinition.Create(DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject,
                MetadataProperties.DisplayName, GT._("Target Project (SWAutogen)"),
                MetadataProperties.Hint, GT._("A target project for the automatic variable generation"),
                MetadataProperties.PropertyGridOrder, -9,
                MetadataProperties.IsWritableWhenPrototyped, true,
                MetadataProperties.DontExportProperty, true,
                MetadataProperties.PropertyGridGroupPath, new PropertyPath() { "Autogen" });

        /// <summary>
        /// Metadata for <see cref="DataPointPropertiesSimpleMode.GenerateVariables"/>
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_GenerateVariablesMetadata =
            MetadataDefinition.Create(DataPointPropertiesSimpleMode.GenerateVariables,
                MetadataProperties.DisplayName, GT._("Enable SWAutogen"),
                MetadataProperties.Hint, GT._("Enable the automatic variable generation for the datapoint"),
                MetadataProperties.PropertyGridOrder, -10,              
                MetadataProperties.IsWritableWhenPrototyped, true,       
                MetadataProperties.DontExportProperty, true,
                MetadataProperties.PropertyGridGroupPath, new PropertyPath() { "Autogen" });

        /// <summary>
        /// Metadata for <see cref="DataPointPropertiesSimpleMode.GenerateVariablesRetain"/>
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_GenerateVariablesRetainMetadata =
            MetadataDefinition.Create(DataPointPropertiesSimpleMode.GenerateVariablesRetain,
                MetadataProperties.DisplayName, GT._("Retain (SWAutogen)"),
                MetadataProperties.Hint, GT._("Enable the automatic variable generation for the datapoint"),
                MetadataProperties.PropertyGridOrder, -8,
                MetadataProperties.IsWritableWhenPrototyped, true,
                MetadataProperties.DontExportProperty, true,
                MetadataProperties.PropertyGridGroupPath, new PropertyPath() { "Autogen" });

        /// <summary>
        /// Metadata for <see cref="DataPointPropertiesSimpleMode.GeneratedVariableSet"/>
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_GenerateVariableSetMetadata =
            MetadataDefinition.Create(DataPointPropertiesSimpleMode.GeneratedVariableSet,
                MetadataProperties.HideInPropertyGrid, true,
                MetadataProperties.IsWritableWhenPrototyped, true,
                MetadataProperties.DontExportProperty, true);

        /// <summary>
        /// Metadata for <see cref="DataPointPropertiesSimpleMode.GeneratedVariable"/>
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_GenerateVariableMetadata =
            MetadataDefinition.Create(DataPointPropertiesSimpleMode.GeneratedVariable,
                MetadataProperties.DisplayName, GT._("Generated variable (SW Autogen)"),
                MetadataProperties.Hint, GT._("The variable generated for this datapoint when Autogen is allowed"),
                MetadataProperties.PropertyGridOrder, -8,
                MetadataProperties.PropertyGridGroupPath, new PropertyPath() { "Autogen" });

        /// <summary>
        /// Metadata for <see cref="DataPointPropertiesSimpleMode.GeneratedVariablesNameSet"/>
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_GenerateVariablesNameSetMetadata =
            MetadataDefinition.Create(DataPointPropertiesSimpleMode.GeneratedVariablesNameSet,
                MetadataProperties.DisplayName, GT._("Generated variable Name (SWAutogen)"),
                MetadataProperties.Hint, GT._("The name to be used for generation of variable name when Autogen is allowed"),
                MetadataProperties.PropertyGridOrder, -8,
                MetadataProperties.IsWritableWhenPrototyped, true,
                MetadataProperties.DontExportProperty, true,
                MetadataProperties.PropertyGridGroupPath, new PropertyPath() { "Autogen" });

        /// <summary>
        /// Metadata for <see cref="DataPointPropertiesSimpleMode.GeneratedVariablesName"/>
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_GenerateVariablesNameMetadata =
            MetadataDefinition.Create(DataPointPropertiesSimpleMode.GeneratedVariablesName,
                MetadataProperties.HideInPropertyGrid, true,
                MetadataProperties.IsWritableWhenPrototyped, true,
                MetadataProperties.DontExportProperty, true);
    }
}
