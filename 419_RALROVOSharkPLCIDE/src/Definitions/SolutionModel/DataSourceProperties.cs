/*
 * Declares the properties carried by items registered under the "dataSource" definition key,
 * together with their property grid metadata. CommunicationProtocolKind is a computed value that
 * always returns "dataSource", and DataSourceConnectionParameters uses it to filter protocols by
 * kind. ConnectionParameters starts as null, and its factory produces a new
 * DataSourceConnectionParameters item. Only the executable image path stays visible in the grid.
 */
using  RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using  RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class DataSourceProperties
    {
        [ItemDefinition]
        [Definition("dataSource")]
        public static readonly PropertyDefinitionBase<string> CommunicationProtocolKind = PropertyDefinitions.DefineGet(
            "DataSource.CommunicationProtocolKind",
            (x) => "dataSource",
            PropertyFlags.ExportWithInstance | PropertyFlags.Value | PropertyFlags.Style);

        [ItemDefinition]
        [Definition("dataSource")]
        public static readonly PropertyDefinitionBase<DataSourceConnectionParameters> ConnectionParameters = PropertyDefinitions.DefineSimple(
            "DataSource.Connection",
            (DataSourceConnectionParameters)null,
            (x) => new DataSourceConnectionParameters(),
            PropertyFlags.ExportWithInstance | PropertyFlags.Value | PropertyFlags.Style);

        [ItemDefinition]
        [Definition("dataSource")]
        public static readonly PropertyDefinitionBase<string> ExecutableImagePath = PropertyDefinitions.DefineSimple<string>(
            "DataSource.ExecutableImage",
            null,
            null,
            PropertyFlags.ExportWithInstance | PropertyFlags.Value | PropertyFlags.Style);
    }

    public static class DataSourcePropertiesMetadata
    {
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_CommunicationProtocolKindMetadata = MetadataDefinition.Create(
            DataSourceProperties.CommunicationProtocolKind,
            MetadataProperties.SkipInPropertyGrid, true,
            MetadataProperties.HideInPropertyGrid, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ConnectionParametersGroupMetadata = MetadataDefinition.Create(
            DataSourceProperties.ConnectionParameters,
            MetadataProperties.HideInPropertyGrid, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ExecutableImagePathMetadata = MetadataDefinition.Create(
            DataSourceProperties.ExecutableImagePath,
            MetadataProperties.DisplayName,
            Core.Gettext.GT._("Executable Image Path"));
    }
}
