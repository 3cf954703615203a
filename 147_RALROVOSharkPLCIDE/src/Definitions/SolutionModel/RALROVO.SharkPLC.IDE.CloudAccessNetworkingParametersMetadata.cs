/*
 * Attaches property-grid metadata to the cloud access networking parameters: a group for the type,
 * and a display name and sort order for each property. The fields are never read in this class.
 * Each carries ItemDefinition and Definition attributes, keyed by Type for the group entry and by
 * PropertyDefinitionBase for the rest.
 */
using System;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

using RALROVO.SharkPLC.IDE.Definitions.Hw;

using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel {

    public static class CloudAccessNetworkingParametersMetadata {
        /// <summary>
        /// Places the type in the Cloud Access Parameters group, the same group name
        /// CloudAccessWebParametersMetadata uses, and starts the group collapsed; the web metadata
        /// sets no collapsed flag.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition m_CloudAccessNetworkingParametersTypeMetadata = MetadataDefinition.Create(
            typeof(CloudAccessNetworkingParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Cloud Access Parameters"),
            MetadataProperties.PropertyGridGroupInitiallyCollapsed, true);

        /// <summary>
        /// Orders run 103, 105, 110, 120, 130 and 140 from Enable to Timeout, so a new property
        /// takes a number between those of its neighbours.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_EnableProperty = MetadataDefinition.Create(
            CloudAccessNetworkingParameters.Enable,
            MetadataProperties.DisplayName, GT._("Enable"),
            MetadataProperties.PropertyGridOrder, 103);

        /// <summary>
        /// Channels has order 105, the same number the web metadata gives to Channel Id.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_Channels = MetadataDefinition.Create(
            CloudAccessNetworkingParameters.Channels,
            MetadataProperties.DisplayName, GT._("Channels"),
            MetadataProperties.PropertyGridOrder, 105);

        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_Server = MetadataDefinition.Create(
            CloudAccessNetworkingParameters.Server,
            MetadataProperties.DisplayName, GT._("Server"),
            MetadataProperties.PropertyGridOrder, 110);

        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_Port = MetadataDefinition.Create(
            CloudAccessNetworkingParameters.Port,
            MetadataProperties.DisplayName, GT._("Port"),
            MetadataProperties.PropertyGridOrder, 120);

        /// <summary>
        /// The display name SSL Enable follows the field name, not the SslEnabled name string of
        /// the definition.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_SslEnableProperty = MetadataDefinition.Create(
            CloudAccessNetworkingParameters.SslEnable,
            MetadataProperties.DisplayName, GT._("SSL Enable"),
            MetadataProperties.PropertyGridOrder, 130);

        /// <summary>
        /// Timeout has the highest order in this group entry, 140.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_Timeout = MetadataDefinition.Create(
            CloudAccessNetworkingParameters.Timeout,
            MetadataProperties.DisplayName, GT._("Timeout"),
            MetadataProperties.PropertyGridOrder, 140);
    }
}
