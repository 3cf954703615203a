/*
 * Supplies property-grid metadata for the SCADA terminal parameters. The type gets a translated
 * group name, and the project and database properties each get a translated display name plus a
 * grid order. The orders fall into two bands: 100 to 120 for the project id, name and time zone,
 * and 200 to 230 for the database URL, user, password and read-only flag, each ten apart.
 * ScadaProjectDomain, ScadaProjectDefaultRights and ScadaHistoryProfiles get no entry, so they
 * keep the grid's defaults.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Terminal
{
    public class SCADATerminalParametersMetadata
    {
        /// <summary>
        /// Metadata of the <see cref="SCADATerminalParameters"/> type.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_SCADATerminalParametersTypeMetadata =
            MetadataDefinition.Create(
                typeof(SCADATerminalParameters),
                MetadataProperties.PropertyGridGroupName, GT._("SCADA Terminal Parameters")
                );

        /// <summary>
        /// Order 100 is the lowest in this class, so the project id leads the group whatever the
        /// field order is.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ScadaProjectId =
            MetadataDefinition.Create(
                SCADATerminalParameters.ScadaProjectId,
                MetadataProperties.DisplayName, GT._("Project Id"),
                MetadataProperties.PropertyGridOrder, 100
                );

        /// <summary>
        /// At 110, the name sits between the id and the time zone.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ScadaProjectName =
            MetadataDefinition.Create(
                SCADATerminalParameters.ScadaProjectName,
                MetadataProperties.DisplayName, GT._("Project Name"),
                MetadataProperties.PropertyGridOrder, 110
                );

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ScadaProjectTimeZone =
            MetadataDefinition.Create(
                SCADATerminalParameters.ScadaProjectTimeZone,
                MetadataProperties.DisplayName, GT._("Project Time Zone"),
                MetadataProperties.PropertyGridOrder, 120
                );

        /// <summary>
        /// The database band starts at 200, well after the project band ends at 120. A new project
        /// property can take an order up to 199 without moving into the database settings.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ScadaDbUrl =
            MetadataDefinition.Create(
                SCADATerminalParameters.ScadaDbUrl,
                MetadataProperties.DisplayName, GT._("ZalnofenDB URL"),
                MetadataProperties.PropertyGridOrder, 200
                );

        /// <summary>
        /// At 210, the user comes right after the URL.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ScadaDbUser =
            MetadataDefinition.Create(
                SCADATerminalParameters.ScadaDbUser,
                MetadataProperties.DisplayName, GT._("ZalnofenDB User"),
                MetadataProperties.PropertyGridOrder, 210
                );

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ScadaDbPassword =
            MetadataDefinition.Create(
                SCADATerminalParameters.ScadaDbPassword,
                MetadataProperties.DisplayName, GT._("ZalnofenDB Password"),
                MetadataProperties.PropertyGridOrder, 220
                );

        /// <summary>
        /// Order 230 is the highest here, so the read-only flag is listed last.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ScadaDbReadOnly =
            MetadataDefinition.Create(
                SCADATerminalParameters.ScadaDbReadOnly,
                MetadataProperties.DisplayName, GT._("ZalnofenDB Read Only"),
                MetadataProperties.PropertyGridOrder, 230
                );
    }
}
