/*
 * Defines the connection parameter item for a data source and the metadata for its grid display.
 * Two aggregable properties depend on each other through their default factories. The connection
 * type default looks up a protocol from DevicePrototypeFactory.Current. The connection parameters
 * default then reads that connection type and asks the same factory for fresh device parameters
 * for it. The metadata class gives the item a group name, hides the device parameters, and names
 * the connection type.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public sealed class DataSourceConnectionParameters : ItemParameters
    {
        /// <summary>
        /// The base constructor gets the fixed item name "DataSourceConnectionParameters".
        /// </summary>
        public DataSourceConnectionParameters()
            : base("DataSourceConnectionParameters")
        {
        }

        [ItemDefinition]
        [Definition(typeof(DataSourceConnectionParameters))]
        public static readonly PropertyDefinitionBase<Protocol> ConnectionTypeProperty = PropertyDefinitions.DefineAggregable<Protocol>(
            "DataSource.Connection.ConnectionType",
            null,
            (x) => DevicePrototypeFactory.Current.Protocols.Where(protocol => protocol.Kind == DataSourceProperties.CommunicationProtocolKind.Get(x))
                                                           .Where(protocol => protocol.Name == "SSCP TCP")
                                                           .First().CloneTyped<Protocol>(),
            PropertyFlags.ExportWithInstance | PropertyFlags.Value | PropertyFlags.Style);

        [ItemDefinition]
        [Definition(typeof(DataSourceConnectionParameters))]
        public static readonly PropertyDefinitionBase<DeviceParameters> ConnectionParametersDefinition = PropertyDefinitions.DefineAggregable<DeviceParameters>(
            "DataSource.Connection.ConnectionParametersDefinition",
            null,
            (x) =>
            {
                // Reading the connection type through its property here can trigger the default
                // factory above when no value has been set yet.
                Protocol protocol = ConnectionTypeProperty.Get(x);
                return DevicePrototypeFactory.Current.GetNewDeviceParams(protocol);
            },
            PropertyFlags.ExportWithInstance | PropertyFlags.Value | PropertyFlags.Style);
    }

    public static class DataSourceConnectionParametersMetadata
    {
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        private static readonly MetadataDefinition m_DataSourceConnectionParametersMetadata = MetadataDefinition.Create(
            typeof(DataSourceConnectionParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Data Source Connection Parameters"));

        /// <summary>
        /// Hidden, so users edit only the connection type, from which these parameters are derived.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ConnectionParametersDefinitionMetadata = MetadataDefinition.Create(
            DataSourceConnectionParameters.ConnectionParametersDefinition,
            MetadataProperties.HideInPropertyGrid, true);

        /// <summary>
        /// Group order 1 positions the connection type within the "Data Source Connection
        /// Parameters" group.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_CommunicationProtocolKindMetadata = MetadataDefinition.Create(
            DataSourceConnectionParameters.ConnectionTypeProperty,
            MetadataProperties.DisplayName,
            GT._("Connection Type"),
            MetadataProperties.PropertyGridGroupOrder, 1);
    }
}
