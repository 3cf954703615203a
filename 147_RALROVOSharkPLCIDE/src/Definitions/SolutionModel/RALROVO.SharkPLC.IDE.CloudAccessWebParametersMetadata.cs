/*
 * Gives the web access settings their property-grid group, display names and sort order. The
 * entries are never read in this class; their attributes mark them as definitions keyed by Type or
 * by PropertyDefinitionBase.
 */
using System;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Gettext;

using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel {

    public static class CloudAccessWebParametersMetadata {
        /// <summary>
        /// Uses the same group name as the networking parameters, but sets no initially-collapsed
        /// flag.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition m_CloudAccessWebParametersTypeMetadata = MetadataDefinition.Create(
            typeof(CloudAccessWebParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Cloud Access Parameters"));

        /// <summary>
        /// Order 100 puts the enable flag first among the web settings; the percent-delimited token
        /// in its display name is kept as written.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_CloudAccessWebEnabled = MetadataDefinition.Create(
            CloudAccessWebParameters.CloudAccessWebEnabled,
            MetadataProperties.DisplayName, GT._("Enable %CloudAccessWeb%"),
            MetadataProperties.PropertyGridOrder, 100);

        /// <summary>
        /// Channel id, user and password follow with orders 105, 110 and 120.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_ChannelId = MetadataDefinition.Create(
            CloudAccessWebParameters.ChannelId,
            MetadataProperties.DisplayName, GT._("Channel Id"),
            MetadataProperties.PropertyGridOrder, 105);

        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_User = MetadataDefinition.Create(
            CloudAccessWebParameters.User,
            MetadataProperties.DisplayName, GT._("User"),
            MetadataProperties.PropertyGridOrder, 110);

        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_Password = MetadataDefinition.Create(
            CloudAccessWebParameters.Password,
            MetadataProperties.DisplayName, GT._("Password"),
            MetadataProperties.PropertyGridOrder, 120);
    }

}
